<%@ Page Language="C#" %>
<%@ Import Namespace="System.Data" %>
<script runat="server">
    // The CMS's export and import: the module's data as a DataSet, written and read as XML. The
    // module works on the user's default provider, which the user picks here as in personal settings.
    protected void Page_Load(object sender, EventArgs e)
    {
        if (!Telerik.Security.SecurityManager.IsCurrentUserUnrestricted())
            throw new HttpException(403, "Only administrators export and import.");
        if (!IsPostBack)
        {
            provider.DataSource = Telerik.Lists.ListManager.Providers.Keys;
            provider.DataBind();
            provider.SelectedValue = new Telerik.Lists.ListManager().Provider.Name;
        }
        else
            Telerik.Personalization.PersonalizationManager.DefaultInstance.SaveModuleValue("defaultProvider", "Lists", provider.SelectedValue);
    }

    protected void Export(object sender, EventArgs e)
    {
        DataSet data = new Telerik.Lists.ListModule().Export();
        Response.Clear();
        Response.ContentType = "text/xml";
        Response.AddHeader("Content-Disposition", "attachment; filename=" + data.DataSetName + ".xml");
        data.WriteXml(Response.OutputStream, XmlWriteMode.WriteSchema);
        Response.End();
    }

    protected void Import(object sender, EventArgs e)
    {
        DataSet data = new DataSet();
        data.ReadXml(file.FileContent);
        new Telerik.Lists.ListModule().Import(data);
        message.Text = "Imported into " + Server.HtmlEncode(provider.SelectedValue) + ".";
    }
</script>
<!DOCTYPE html>
<html>
<head><title>Export and import lists</title></head>
<body>
  <p><a href="../../Default.aspx">Home</a></p>
  <h1>Export and import lists</h1>
  <form id="form1" runat="server" enctype="multipart/form-data">
    <p><asp:Label runat="server" AssociatedControlID="provider" Text="Provider" /> <asp:DropDownList ID="provider" runat="server" /></p>
    <p><asp:Button ID="export" runat="server" Text="Export" OnClick="Export" /></p>
    <p><asp:FileUpload ID="file" runat="server" /> <asp:Button ID="import" runat="server" Text="Import" OnClick="Import" /></p>
    <p><asp:Literal ID="message" runat="server" /></p>
  </form>
</body>
</html>
