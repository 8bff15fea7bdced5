<%@ Control Language="C#" %>
<div class="listSelector">
  <asp:DropDownList ID="providersList" runat="server" AutoPostBack="true" />
  <h3>All lists</h3>
  <asp:GridView ID="lists" runat="server" AutoGenerateColumns="false" AllowPaging="true" PageSize="10" CssClass="grid">
    <Columns>
      <asp:BoundField DataField="Name" HeaderText="Name" />
      <asp:ButtonField CommandName="select" Text="Add" />
    </Columns>
  </asp:GridView>
  <h3>Chosen lists</h3>
  <asp:GridView ID="selectedLists" runat="server" AutoGenerateColumns="false" CssClass="grid">
    <Columns>
      <asp:BoundField DataField="Name" HeaderText="Name" />
      <asp:ButtonField CommandName="moveUp" Text="Up" />
      <asp:ButtonField CommandName="moveDown" Text="Down" />
      <asp:ButtonField CommandName="remove" Text="Remove" />
    </Columns>
  </asp:GridView>
</div>
