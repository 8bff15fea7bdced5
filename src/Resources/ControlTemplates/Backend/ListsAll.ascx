<%@ Control Language="C#" %>
<div id="divWorkArea" runat="server" class="workArea">
  <h2>All lists</h2>
  <telerik:MessageControl ID="messageControl" runat="server" />
  <p><asp:HyperLink ID="newListButton" runat="server" Text="Create a list" /></p>
  <asp:GridView ID="allLists" runat="server" AutoGenerateColumns="false" AllowPaging="true" AllowSorting="true" PageSize="10" CssClass="grid">
    <Columns>
      <asp:ButtonField CommandName="Delete" Text="Delete" />
      <asp:TemplateField HeaderText="Name" SortExpression="Name">
        <ItemTemplate><asp:HyperLink ID="listName" runat="server" Text='<%# Eval("Name") %>' /></ItemTemplate>
      </asp:TemplateField>
      <asp:BoundField DataField="Created" HeaderText="Created" SortExpression="Created" />
      <asp:BoundField DataField="Owner" HeaderText="Owner" SortExpression="Owner" />
    </Columns>
  </asp:GridView>
  <asp:PlaceHolder ID="emptyWindow" runat="server">
    <p class="empty">You don't have any lists.</p>
    <asp:HyperLink ID="createNewEmpty" runat="server" Text="Create your first list" />
  </asp:PlaceHolder>
</div>
