<%@ Control Language="C#" %>
<asp:Repeater ID="lists" runat="server">
  <ItemTemplate>
    <div class="expandedList">
      <h2><asp:Literal ID="listTitle" runat="server" /></h2>
      <asp:Repeater ID="listItems" runat="server">
        <ItemTemplate>
          <h3><asp:Literal ID="headline" runat="server" /></h3>
          <div class="listContent"><asp:Literal ID="content" runat="server" /></div>
        </ItemTemplate>
      </asp:Repeater>
    </div>
  </ItemTemplate>
</asp:Repeater>
