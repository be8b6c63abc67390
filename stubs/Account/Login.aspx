<%@ Page Language="C#" %>
<%-- Stand-in for the larger program's sign-in service, not the real one: it signs in the user whose id is given,
     with no password, by a forms-authentication ticket (name: the user's id; user data: the user's NickName). --%>
<script runat="server">
    protected void Page_Load(object sender, EventArgs e)
    {
        int userId;
        if (int.TryParse(Request["UserId"], out userId))
        {
            string nickName = new QuasaLia.WADAL.Users.User().GetModel(userId).NickName;
            FormsAuthenticationTicket ticket = new FormsAuthenticationTicket(1, userId.ToString(), DateTime.Now, DateTime.Now.AddDays(1), false, nickName);
            Response.Cookies.Add(new HttpCookie(FormsAuthentication.FormsCookieName, FormsAuthentication.Encrypt(ticket)));
            Response.Redirect(FormsAuthentication.GetRedirectUrl(userId.ToString(), false));
        }
    }
</script>
<!DOCTYPE html>
<html><body>
<form method="get">
    用户 ID：<input name="UserId" />
    <input type="hidden" name="ReturnUrl" value="<%= Server.HtmlEncode(Request["ReturnUrl"]) %>" />
    <input type="submit" value="登录" />
</form>
</body></html>
