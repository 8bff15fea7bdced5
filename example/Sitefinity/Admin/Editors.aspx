<%@ Page Language="C#" ValidateRequest="false" %>
<script runat="server">
    // A page author's page: a list editor for ?ListId (none: a new list) and an item editor that
    // adds to that list, or edits ?ItemId; the list's items link to their editor.
    Guid listId, itemId;

    protected override void OnInit(EventArgs e)
    {
        base.OnInit(e);
        Guid.TryParse(Request.QueryString["ListId"], out listId);
        Guid.TryParse(Request.QueryString["ItemId"], out itemId);
        listEditor.ListId = itemEditor.ParentId = listId;
        itemEditor.ItemId = itemId;
    }

    protected override void OnPreRender(EventArgs e)
    {
        base.OnPreRender(e);
        if (listId != Guid.Empty)
        {
            items.DataSource = new Telerik.Lists.ListManager(Telerik.Lists.ListManager.DefaultProviderName).GetListItems(listId);
            items.DataBind();
        }
    }

    protected void ListSaved(object sender, Telerik.Lists.WebControls.DataItemEventArgs e)
    {
        Response.Redirect("Editors.aspx?ListId=" + e.DataItemID);
    }

    protected void Back(object sender, EventArgs e)
    {
        Response.Redirect(listId == Guid.Empty ? "Editors.aspx" : "Editors.aspx?ListId=" + listId);
    }
</script>
<!DOCTYPE html>
<html>
<head><title>List editors</title></head>
<body>
  <p><a href="../../Default.aspx">Home</a> | <a href="Editors.aspx">New list</a></p>
  <form id="form1" runat="server">
    <lists:NamedListEditor ID="listEditor" runat="server" OnSaved="ListSaved" OnCanceled="Back" />
    <ol><asp:Repeater ID="items" runat="server"><ItemTemplate>
      <li><a href="Editors.aspx?ListId=<%# listId %>&amp;ItemId=<%# Eval("ID") %>"><%# Server.HtmlEncode((string)Eval("Headline")) %></a></li>
    </ItemTemplate></asp:Repeater></ol>
    <lists:ListItemEditor ID="itemEditor" runat="server" OnSaved="Back" OnCanceled="Back" />
  </form>
</body>
</html>
