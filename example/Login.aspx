<%@ Page Language="C#" %>
<script runat="server">
    protected void Page_Load(object sender, EventArgs e)
    {
        if (Request.QueryString["signout"] != null)
        {
            FormsAuthentication.SignOut();
            Response.Redirect("~/Default.aspx");
        }
    }

    protected void SignIn(object sender, EventArgs e)
    {
        if (FormsAuthentication.Authenticate(user.Text, password.Text))
            FormsAuthentication.RedirectFromLoginPage(user.Text, false);
        else
            message.Text = "Wrong user name or password.";
    }
</script>
<!DOCTYPE html>
<html>
<head><title>Sign in</title></head>
<body>
  <h1>Sign in</h1>
  <form id="form1" runat="server">
    <p><asp:Label runat="server" AssociatedControlID="user" Text="User" /> <asp:TextBox ID="user" runat="server" /></p>
    <p><asp:Label runat="server" AssociatedControlID="password" Text="Password" /> <asp:TextBox ID="password" runat="server" TextMode="Password" /></p>
    <p><asp:Button ID="signIn" runat="server" Text="Sign in" OnClick="SignIn" /> <asp:Literal ID="message" runat="server" /></p>
  </form>
  <p><a href="Default.aspx">Home</a></p>
</body>
</html>
