<%@ Control Language="C#" %>
<div id="providersPanel" runat="server" class="providers">
  <asp:Label runat="server" AssociatedControlID="providersList" Text="Provider" />
  <asp:DropDownList ID="providersList" runat="server" AutoPostBack="true" />
</div>
<ul class="commands">
  <li><asp:HyperLink ID="allListsButton" runat="server" CssClass="allLists" Text="All lists" /></li>
  <li id="permissionsCommand" runat="server"><asp:HyperLink ID="permissionsButton" runat="server" CssClass="permissions" Text="Permissions" /></li>
</ul>
