<%@ Page Language="C#" %>
<%@ Import Namespace="System.ComponentModel" %>
<script runat="server">
    // The CMS's page editor: it shows the designer of a ListDisplay and keeps the properties the
    // designer sets in ~/App_Data/ListDisplay.txt ("Name=Value" lines, values as the property's
    // TypeConverter writes them), where the public page Lists.aspx reads them.
    static readonly string[] names = { "ProviderName", "Mode", "ListsIds" };
    Telerik.Lists.WebControls.ListDisplay display = new Telerik.Lists.WebControls.ListDisplay();
    PropertyDescriptorCollection properties;
    object mode;

    string File
    {
        get { return Server.MapPath("~/App_Data/ListDisplay.txt"); }
    }

    protected override void OnInit(EventArgs e)
    {
        base.OnInit(e);
        properties = TypeDescriptor.GetProperties(display);
        if (System.IO.File.Exists(File))
        {
            foreach (string line in System.IO.File.ReadAllLines(File))
            {
                PropertyDescriptor property = properties[line.Substring(0, line.IndexOf('='))];
                property.SetValue(display, property.Converter.ConvertFromInvariantString(line.Substring(line.IndexOf('=') + 1)));
            }
        }
        mode = display.Mode;
        Telerik.Lists.Design.ListsControlDesigner designer = new Telerik.Lists.Design.ListsControlDesigner { ID = "designer", DesignedControl = display };
        designer.PropertyChanged += delegate { Save(); };
        main.Controls.Add(designer);
    }

    protected override void OnPreRender(EventArgs e)
    {
        base.OnPreRender(e);
        // The designer sets Mode without raising PropertyChanged.
        if (!display.Mode.Equals(mode))
            Save();
    }

    protected override void OnPreRenderComplete(EventArgs e)
    {
        base.OnPreRenderComplete(e);
        // Mono keeps saving the control state of controls taken out of the page, by position, so
        // that controls made anew read a removed one's state on the next request; forget them.
        var registered = (System.Collections.Generic.List<Control>)typeof(Page).GetField("requireStateControls", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(this);
        if (registered != null)
            registered.RemoveAll(control => { while (control.Parent != null) control = control.Parent; return control != this; });
    }

    void Save()
    {
        System.IO.File.WriteAllLines(File, Array.ConvertAll(names, name => name + "=" + properties[name].Converter.ConvertToInvariantString(properties[name].GetValue(display))));
    }
</script>
<!DOCTYPE html>
<html>
<head><title>Design a list display</title></head>
<body>
  <form id="form1" runat="server">
    <p><a href="../../Default.aspx">Home</a> | <a href="../../Lists.aspx">Public page</a> | Signed in as <%= Server.HtmlEncode(User.Identity.Name) %></p>
    <h1>List display</h1>
    <asp:PlaceHolder ID="main" runat="server" />
  </form>
</body>
</html>
