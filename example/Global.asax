<%@ Application Language="C#" %>
<script runat="server">
    void Application_Start(object sender, EventArgs e)
    {
        // Granted rights are kept in a file, so that they survive a restart.
        string file = Server.MapPath("~/App_Data/Rights.xml");
        System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(file));
        Telerik.Security.SecurityManager.DataFile = file;
    }
</script>
