<%@ Page Language="C#" ValidateRequest="false" %>
<script runat="server">
    // The CMS's part: it creates the module's control panel and shows the panel's command panels beside it.
    Telerik.Web.IControlPanel panel;

    protected override void OnInit(EventArgs e)
    {
        base.OnInit(e);
        Control control = new Telerik.Lists.ListModule().CreateControlPanel(this);
        control.ID = "panel";
        main.Controls.Add(control);
        panel = (Telerik.Web.IControlPanel)control;
        int i = 0;
        foreach (Telerik.Web.ICommandPanel command in panel.CommandPanels)
        {
            ((Control)command).ID = "command" + i++;
            side.Controls.Add((Control)command);
        }
    }

    protected override void OnPreRender(EventArgs e)
    {
        base.OnPreRender(e);
        title.Text = Server.HtmlEncode(panel.Title);
    }
</script>
<!DOCTYPE html>
<html>
<head><title>Lists</title></head>
<body>
  <form id="form1" runat="server">
    <p><a href="../../Default.aspx">Home</a> | Signed in as <%= Server.HtmlEncode(User.Identity.Name) %> |
      <a href="../../Login.aspx?signout=1">Sign out</a></p>
    <h1><asp:Literal ID="title" runat="server" /></h1>
    <div style="float: left; width: 14em"><asp:PlaceHolder ID="side" runat="server" /></div>
    <div style="margin-left: 15em"><asp:PlaceHolder ID="main" runat="server" /></div>
  </form>
</body>
</html>
