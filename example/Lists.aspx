<%@ Page Language="C#" %>
<%@ Import Namespace="System.ComponentModel" %>
<script runat="server">
    // The CMS's part: it sets the ListDisplay's properties as the page designer saved them in
    // ~/App_Data/ListDisplay.txt ("Name=Value" lines), converted as the page parser converts markup.
    protected override void OnPreInit(EventArgs e)
    {
        base.OnPreInit(e);
        string file = Server.MapPath("~/App_Data/ListDisplay.txt");
        if (!System.IO.File.Exists(file))
            return;
        foreach (string line in System.IO.File.ReadAllLines(file))
        {
            int at = line.IndexOf('=');
            if (at < 0)
                continue;
            PropertyDescriptor property = TypeDescriptor.GetProperties(display)[line.Substring(0, at).Trim()];
            property.SetValue(display, property.Converter.ConvertFromInvariantString(line.Substring(at + 1).Trim()));
        }
    }

    // An empty control shows its message, as the CMS shows it in place of an empty control.
    protected override void OnPreRender(EventArgs e)
    {
        base.OnPreRender(e);
        empty.Text = display.IsEmpty ? Server.HtmlEncode(display.SetEmptyControlDefaultMessage()) : string.Empty;
    }
</script>
<!DOCTYPE html>
<html>
<head><title>Lists</title></head>
<body>
  <form id="form1" runat="server">
    <p><a href="Default.aspx">Home</a></p>
    <p class="emptyControl"><asp:Literal ID="empty" runat="server" /></p>
    <lists:ListDisplay ID="display" runat="server" />
  </form>
</body>
</html>
