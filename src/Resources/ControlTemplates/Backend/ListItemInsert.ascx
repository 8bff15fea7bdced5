<%@ Control Language="C#" %>
<div id="pnlBackToAllLists" runat="server"><asp:HyperLink ID="backButton" runat="server" Text="All lists" /></div>
<div id="divWorkArea" runat="server" class="workArea">
  <div id="pnlHeader" runat="server"><h2><asp:Literal ID="listTitle" runat="server" /></h2> <asp:HyperLink ID="renameButton" runat="server" Text="Rename" /></div>
  <telerik:MessageControl ID="messageControl" runat="server" />
  <h3><asp:Literal ID="title" runat="server" /></h3>
  <p><asp:Label runat="server" AssociatedControlID="headline" Text="Headline" /> <asp:TextBox ID="headline" runat="server" /></p>
  <p><asp:Label runat="server" AssociatedControlID="content" Text="Content" /><br /><telerik:RadEditor ID="content" runat="server" Rows="8" Cols="60" /></p>
  <p><asp:LinkButton ID="saveButton" runat="server" CssClass="button"><asp:Literal ID="saveButtonLiteral" runat="server" /></asp:LinkButton> <asp:HyperLink ID="cancelButton" runat="server" Text="Cancel" /></p>
  <asp:Repeater ID="listItems" runat="server">
  <HeaderTemplate><ol class="listItems"></HeaderTemplate>
  <ItemTemplate>
    <li>
      <strong><%# Eval("Headline") %></strong>
      <span id="buttons" runat="server" class="buttons">
        <asp:HyperLink ID="edit" runat="server" Text="Edit" />
        <asp:LinkButton ID="up" runat="server" CommandName="moveUp" Text="Up" />
        <asp:LinkButton ID="down" runat="server" CommandName="moveDown" Text="Down" />
        <asp:LinkButton ID="delete" runat="server" CommandName="delete" Text="Delete" />
      </span>
      <div class=content><asp:Literal ID=Content runat=server /></div>
    </li>
  </ItemTemplate>
  <FooterTemplate></ol></FooterTemplate>
</asp:Repeater>
  <asp:HyperLink ID="backButton2" runat="server" Text="Back to all lists" />
</div>
<div id="divFaq" runat="server" class="faq"><p>Lists are collections of headlines with content, shown on pages by the list control.</p></div>
