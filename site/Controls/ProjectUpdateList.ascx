<%@ Control Language="C#" %>
<script runat="server">
    public System.Data.DataTable UpdateList
    {
        set
        {
            rUpdates.DataSource = value;
            rUpdates.DataBind();
        }
    }
</script>
<asp:Repeater ID="rUpdates" runat="server"><ItemTemplate>
    <div class="update"><h3><%# Server.HtmlEncode(Eval("Title") + "") %></h3><p><%# Server.HtmlEncode(Eval("Content") + "") %></p><%# Eval("CreatedTime") %></div>
</ItemTemplate></asp:Repeater>
