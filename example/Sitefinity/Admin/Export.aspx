<%@ Page Language="C#" %>
<script runat="server">
    // The CMS's part: its export of a module's data (IExporterModule.Export), here as XML.
    protected override void OnLoad(EventArgs e)
    {
        Response.ContentType = "text/xml";
        new Telerik.Lists.ListModule().Export().WriteXml(Response.Output);
        Response.End();
    }
</script>
