<%@ Control Language="C#" %>
<div class="listsDesigner">
  <h3>Lists shown</h3>
  <asp:GridView ID="selectedLists" runat="server" AutoGenerateColumns="false" CssClass="grid" EmptyDataText="No lists chosen yet.">
    <Columns>
      <asp:BoundField DataField="Name" HeaderText="Name" />
      <asp:ButtonField CommandName="View" Text="View" />
      <asp:ButtonField CommandName="Remove" Text="Remove" />
    </Columns>
  </asp:GridView>
  <p><asp:Button ID="picker" runat="server" Text="Choose lists" /> <asp:HyperLink ID="edit" runat="server" Text="Edit lists" /></p>
  <p>
    <asp:Label runat="server" AssociatedControlID="Mode" Text="Mode" />
    <asp:DropDownList ID="Mode" runat="server">
      <asp:ListItem Value="SimpleList">Simple list</asp:ListItem>
      <asp:ListItem Value="ExpandedLists">Expanded lists</asp:ListItem>
      <asp:ListItem Value="ExpandableLists">Expandable lists</asp:ListItem>
      <asp:ListItem Value="AnchorList">Anchor list</asp:ListItem>
      <asp:ListItem Value="PageList">Page list</asp:ListItem>
      <asp:ListItem Value="RotatingListsSimple">Rotating lists (simple)</asp:ListItem>
      <asp:ListItem Value="RotatingListsExpanded">Rotating lists (expanded)</asp:ListItem>
    </asp:DropDownList>
    <asp:Label runat="server" AssociatedControlID="AllModes" Text="All modes" />
    <asp:DropDownList ID="AllModes" runat="server" />
  </p>
</div>
