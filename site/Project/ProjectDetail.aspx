<%@ Page Language="C#" AutoEventWireup="true" CodeFile="ProjectDetail.aspx.cs" Inherits="Project_ProjectDetail" %>
<%@ Register Src="~/Controls/ProjectTitle.ascx" TagPrefix="wa" TagName="ProjectTitle" %>
<%@ Register Src="~/Controls/ProjectUpdateList.ascx" TagPrefix="wa" TagName="ProjectUpdateList" %>
<!DOCTYPE html>
<html>
<head runat="server"><meta charset="utf-8" /></head>
<body>
<form id="form1" runat="server">
<wa:ProjectTitle ID="pt1" runat="server" />
<% if (ProjectStatus != QuasaLia.WAModel.Projects.ProjectStatus.审核通过.ToString()) { %><p class="status"><%= ProjectStatus %></p><% } %>
<img class="adphoto" src="<%= Server.HtmlEncode(ADPhoto) %>" alt="" />
<div class="owner">
    <asp:Image ID="imgOwner80x80" runat="server" />
    发起人：<asp:HyperLink ID="hylProjectOwner" runat="server" />
    <asp:Label ID="lblOwnerAddr" runat="server" />
    <asp:Label ID="lblUserInfo" runat="server" />
</div>
<div class="stats">
    目标 ￥<asp:Label ID="lblProjectGoal" runat="server" />，已筹 ￥<asp:Label ID="lblCurrentBackSum" runat="server" />，
    <asp:Label ID="lblBackCount" runat="server" /> 次支持，<asp:Label ID="lblBackUserCount" runat="server" /> 位支持者，
    剩余 <asp:Label ID="lblProjectDueDays" runat="server" />，
    截止 <asp:Label ID="lblDueMonth" runat="server" />月<asp:Label ID="lblDueDay" runat="server" />日 <asp:Label ID="lblDueTime" runat="server" />
    <p>分类：<asp:Label ID="lblProjectCategory" runat="server" /> 地点：<asp:Label ID="lblProjectAddr2" runat="server" /></p>
    <asp:Label ID="lblCompanyProjectDesc" runat="server" />
</div>
<asp:ImageButton ID="ibtnBackThisProject" runat="server" ImageUrl="~/images/back_project.gif" AlternateText="支持此项目" OnClick="ibtnBackThisProject_Click" />
<asp:LinkButton ID="lbtnManageBack" runat="server" Text="管理我的支持" OnClick="lbtnManageBack_Click" />
<% if (ShowWA) { %><span class="wa">我已支持</span><% } %>
<div class="subscribe">
    <asp:TextBox ID="txtEmailSubscribe" runat="server" />
    <asp:Button ID="btnRemindMe" runat="server" Text="提醒我" CssClass="email_subcr_button" OnClick="btnRemindMe_Click" />
</div>
<div class="tabs">
    <a href="?ProjectID=<%= ProjectID %>&amp;tab=home">首页</a>
    <a href="?ProjectID=<%= ProjectID %>&amp;tab=update">动态(<asp:Label ID="lblUpdateCount1" runat="server" />)</a>
    <a href="?ProjectID=<%= ProjectID %>&amp;tab=supporter">支持者(<asp:Label ID="lblBackUserCount2" runat="server" />)</a>
    <a href="?ProjectID=<%= ProjectID %>&amp;tab=comments">评论(<asp:Label ID="lblProjectCommentsCount1" runat="server" />)</a>
</div>
<% if (CurrentTab == "home") { %>
<div class="home">
    <asp:Label ID="lblVideoCode" runat="server" />
    <asp:Label ID="lblProjectDescription" runat="server" />
    <p>目标 ￥<asp:Label ID="lblProjectGoal2" runat="server" />，<asp:Label ID="lblBackUserCount3" runat="server" /> 位支持者，<asp:Label ID="lblUpdateCount2" runat="server" /> 条动态，<asp:Label ID="lblProjectCommentsCount2" runat="server" /> 条评论</p>
    编辑：<asp:Label ID="lblEditor" runat="server" />
</div>
<% } else if (CurrentTab == "update") { %>
<div class="update">共 <asp:Label ID="lblUpdateCount3" runat="server" /> 条动态<wa:ProjectUpdateList ID="pul1" runat="server" /></div>
<% } else if (CurrentTab == "supporter") { %>
<div class="supporter">共 <asp:Label ID="lblBackUserCount4" runat="server" /> 位支持者
    <asp:Repeater ID="rBackUser" runat="server"><ItemTemplate>
        <p><a href="../MyAngels/Index.aspx?adr=<%# Eval("HomepageAddress") %>"><%# Server.HtmlEncode(Eval("NickName") + "") %></a> ￥<%# Eval("Amount", "{0:n0}") %></p>
    </ItemTemplate></asp:Repeater>
</div>
<% } else { %>
<div class="comments">共 <asp:Label ID="lblProjectCommentsCount3" runat="server" /> 条评论
    <ul><asp:Repeater ID="rProjectComments" runat="server" OnItemDataBound="rProjectComments_ItemDataBound"><ItemTemplate>
        <li id="itemLi" runat="server"><%# Server.HtmlEncode(Eval("NickName") + "") %>：<%# Server.HtmlEncode(Eval("Content") + "") %> <%# Eval("CreatedTime") %></li>
    </ItemTemplate></asp:Repeater></ul>
    <% if (CurrentUserIsBacker) { %>
    <asp:TextBox ID="txtComment" runat="server" TextMode="MultiLine" />
    <asp:Button ID="btnSubmitComment" runat="server" Text="发表评论" OnClick="btnSubmitComment_Click" />
    <% } %>
</div>
<% } %>
<div class="rewards">
    <asp:Repeater ID="rRewards" runat="server" OnItemDataBound="rRewards_ItemDataBound"><ItemTemplate>
        <div class="reward">
            <asp:HyperLink ID="availableReward" runat="server" Text='<%# Eval("Amount", "支持 ￥{0:n0}") %>' />
            <span id="disableReward" runat="server">￥<%# Eval("Amount", "{0:n0}") %></span>
            <%# Server.HtmlEncode(Eval("Description") + "") %>，<%# Eval("BackCount") %> 位支持者
        </div>
    </ItemTemplate></asp:Repeater>
</div>
<div class="faq">
    <asp:Repeater ID="rFAQ" runat="server"><ItemTemplate>
        <dl><dt><%# Server.HtmlEncode(Eval("Question") + "") %></dt><dd><%# Server.HtmlEncode(Eval("Answer") + "") %></dd></dl>
    </ItemTemplate></asp:Repeater>
    共 <asp:Label ID="lblUpdateCount4" runat="server" /> 条动态，<asp:Label ID="lblProjectCommentsCount4" runat="server" /> 条评论
</div>
<div class="message">
    给 <asp:Label ID="lblProjectOwnerMessage" runat="server" /> 发私信
    <asp:TextBox ID="txtMessageContent" runat="server" TextMode="MultiLine" />
    <asp:Button ID="btnSendMessage" runat="server" Text="发送" OnClick="btnSendMessage_Click" />
    <asp:Label ID="lblProjectOwnerMessage1" runat="server" /> 会在站内信中收到
</div>
<div class="feedback">
    举报此项目：
    <asp:RadioButton ID="RadioButton1" runat="server" GroupName="FeedBack" Text="内容虚假" Checked="true" />
    <asp:RadioButton ID="RadioButton2" runat="server" GroupName="FeedBack" Text="侵犯版权" />
    <asp:RadioButton ID="RadioButton3" runat="server" GroupName="FeedBack" Text="违法违规" />
    <asp:RadioButton ID="RadioButton4" runat="server" GroupName="FeedBack" Text="重复发布" />
    <asp:RadioButton ID="RadioButton5" runat="server" GroupName="FeedBack" Text="其他" />
    <asp:TextBox ID="txtFeedBackText" runat="server" />
    <asp:Button ID="btnFeedBackProject" runat="server" Text="举报" OnClick="btnFeedBackProject_Click" />
</div>
</form>
</body>
</html>
