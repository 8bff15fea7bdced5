<%@ Control Language="C#" %>
<%-- The Lists setting panel: the user's default provider. --%>
<p><asp:Label runat="server" AssociatedControlID="ProviderDropDownList" Text="Default provider" />
  <asp:DropDownList ID="ProviderDropDownList" runat="server" />
  <asp:Button ID="SaveListButton" runat="server" Text="Save" /></p>
