<%@ Control Language="C#" %>
<div id="divWorkArea" runat="server" class="workArea">
  <h3><asp:Literal ID="title" runat="server" /></h3>
  <p><asp:Label runat="server" AssociatedControlID="headline" Text="Headline" /> <asp:TextBox ID="headline" runat="server" /></p>
  <p><asp:Label runat="server" AssociatedControlID="content" Text="Content" /><br /><telerik:RadEditor ID="content" runat="server" Rows="8" Cols="60" /></p>
  <p><asp:LinkButton ID="saveButton" runat="server" CssClass="button"><asp:Literal ID="saveButtonLiteral" runat="server" /></asp:LinkButton> <asp:HyperLink ID="cancelButton" runat="server" Text="Cancel" /></p>
</div>
<div id="divFaq" runat="server" class="faq"><p>Lists are collections of headlines with content, shown on pages by the list control.</p></div>
