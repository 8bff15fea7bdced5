<%@ Control Language="C#" %>
<div id="divWorkArea" runat="server" class="workArea">
  <h2>Create a list</h2>
  <telerik:MessageControl ID="messageControl" runat="server" />
  <p><asp:Label runat="server" AssociatedControlID="listName" Text="Title" /> <asp:TextBox ID="listName" runat="server" /></p>
  <p><asp:Button ID="createButton" runat="server" Text="Create this list" /> <asp:HyperLink ID="cancelButton" runat="server" Text="Cancel" /></p>
</div>
<div id="divFaq" runat="server" class="faq"><p>Lists are collections of headlines with content, shown on pages by the list control.</p></div>
