<%@ Control Language="C#" %>
<div id="pnlBackToAllLists" runat="server"><asp:HyperLink ID="backButton" runat="server" Text="All lists" /></div>
<div id="divWorkArea" runat="server" class="workArea">
  <h2>Rename the list</h2>
  <telerik:MessageControl ID="messageControl" runat="server" />
  <p><asp:Label runat="server" AssociatedControlID="titleText" Text="Title" /> <asp:TextBox ID="titleText" runat="server" /></p>
  <p><asp:Button ID="saveButton" runat="server" Text="Save changes" /> <asp:HyperLink ID="cancelButton" runat="server" Text="Cancel" /></p>
  <div id="pnlToolsAll" runat="server">
    <asp:Repeater ID="listItems" runat="server">
  <HeaderTemplate><p><asp:HyperLink ID="addNewListItemButton" runat="server" Text="Add new list item" /></p><ol class="listItems"></HeaderTemplate>
  <ItemTemplate>
    <li>
      <strong><%# Eval("Headline") %></strong>
      <span id="buttons" runat="server" class="buttons">
        <asp:HyperLink ID="edit" runat="server" Text="Edit" />
        <asp:LinkButton ID="up" runat="server" CommandName="moveUp" Text="Up" />
        <asp:LinkButton ID="down" runat="server" CommandName="moveDown" Text="Down" />
        <asp:LinkButton ID="delete" runat="server" CommandName="delete" Text="Delete" />
      </span>
      
    </li>
  </ItemTemplate>
  <FooterTemplate></ol><p><asp:HyperLink ID="addNewListItemButton2" runat="server" Text="Add new list item" /></p></FooterTemplate>
</asp:Repeater>
  </div>
  <asp:HyperLink ID="backButton2" runat="server" Text="Back to all lists" />
</div>
<div id="divFaq" runat="server" class="faq"><p>Lists are collections of headlines with content, shown on pages by the list control.</p></div>
