<%@ Page Language="C#" %>
<script runat="server">
    // The CMS's part: the signed-in user's dashboard shows the module's boxes, the user's recent
    // items, the module's dashboard settings (which boxes show) and, when the module offers it to
    // this user, the module's personal setting panel.
    Telerik.Lists.ListModule module = new Telerik.Lists.ListModule();

    protected override void OnInit(EventArgs e)
    {
        base.OnInit(e);
        int i = 0;
        foreach (Telerik.Personalization.IPersonalizedDashboardItem item in module.DashboardItems)
        {
            ((Control)item).ID = "box" + i++;
            boxes.Controls.Add((Control)item);
        }
        foreach (var entry in module.DashboardSettings)
            dashboardSettings.Items.Add(new ListItem(entry.Value, entry.Key));
        dashboardSection.Visible = dashboardSettings.Items.Count > 0;
        Telerik.Personalization.IPersonalizationSetting setting = module.CreateSettingPanel();
        if (setting.CanBecomeVisible)
        {
            Telerik.Personalization.PersonalizationSettingPanel panel = (Telerik.Personalization.PersonalizationSettingPanel)setting;
            panel.ID = "setting";
            panel.SaveClicked += delegate(object sender, CommandEventArgs args) { message.Text = Server.HtmlEncode((string)args.CommandArgument); };
            settings.Controls.Add(new LiteralControl("<h2>" + Server.HtmlEncode(setting.SettingText) + "</h2>"));
            settings.Controls.Add(panel);
        }
    }

    protected void SaveDashboardSettings(object sender, EventArgs e)
    {
        foreach (ListItem entry in dashboardSettings.Items)
            Telerik.Personalization.PersonalizationManager.DefaultInstance.SaveGlobalValue(entry.Value, entry.Selected);
        Response.Redirect(Request.RawUrl);
    }

    protected override void OnPreRender(EventArgs e)
    {
        base.OnPreRender(e);
        foreach (ListItem entry in dashboardSettings.Items)
            entry.Selected = Telerik.Personalization.PersonalizationManager.DefaultInstance.GetGlobalValue<bool>(entry.Value,
                Telerik.Personalization.Configuration.ConfigHelper.Handler.DashboardVisibilitySettings.IsVisible(entry.Value));
        recent.DataSource = module.GetRecentItems(User.Identity.Name, 10);
        recent.DataBind();
    }
</script>
<!DOCTYPE html>
<html>
<head><title>Dashboard</title></head>
<body>
  <form id="form1" runat="server">
    <p><a href="../../Default.aspx">Home</a> | Signed in as <%= Server.HtmlEncode(User.Identity.Name) %> |
      <a href="../../Login.aspx?signout=1">Sign out</a></p>
    <h1>Dashboard</h1>
    <asp:PlaceHolder ID="boxes" runat="server" />
    <asp:Repeater ID="recent" runat="server" EnableViewState="false">
      <HeaderTemplate><h2>Your recent items</h2><ul id="recentItems"></HeaderTemplate>
      <ItemTemplate><li><asp:HyperLink runat="server" NavigateUrl='<%# Eval("Url") %>' Text='<%# Server.HtmlEncode((string)Eval("Title")) %>' /> (<%# Eval("Type") %>)</li></ItemTemplate>
      <FooterTemplate></ul></FooterTemplate>
    </asp:Repeater>
    <asp:PlaceHolder ID="dashboardSection" runat="server">
      <h2>Dashboard settings</h2>
      <asp:CheckBoxList ID="dashboardSettings" runat="server" EnableViewState="false" />
      <asp:Button ID="saveDashboardSettings" runat="server" Text="Save" OnClick="SaveDashboardSettings" />
    </asp:PlaceHolder>
    <asp:PlaceHolder ID="settings" runat="server" />
    <p><asp:Literal ID="message" runat="server" /></p>
  </form>
</body>
</html>
