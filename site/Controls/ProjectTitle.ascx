<%@ Control Language="C#" %>
<script runat="server">
    public QuasaLia.WAModel.Projects.Project Project
    {
        set
        {
            lblTitle.Text = Server.HtmlEncode(value.ADContent);
            lblCategory.Text = Server.HtmlEncode(value.CategoryDesc);
        }
    }
</script>
<h1><asp:Label ID="lblTitle" runat="server" /></h1>
<asp:Label ID="lblCategory" runat="server" />
