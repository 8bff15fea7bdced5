<%@ Control Language="C#" %>
<asp:Repeater ID="lists" runat="server">
  <ItemTemplate>
    <div class="pageList">
      <h2><asp:Literal ID="listTitle" runat="server" /></h2>
      <asp:Repeater ID="listItems" runat="server">
        <HeaderTemplate><ul></HeaderTemplate>
        <ItemTemplate><li><asp:LinkButton ID="headline" runat="server" /></li></ItemTemplate>
        <FooterTemplate></ul></FooterTemplate>
      </asp:Repeater>
    </div>
  </ItemTemplate>
</asp:Repeater>
<div class="pageItem">
  <h2><asp:Literal ID="headline" runat="server" Visible="false" /></h2>
  <asp:Literal ID="content" runat="server" Visible="false" />
  <p><asp:LinkButton ID="backToAllItemsButton" runat="server" Text="Back" /></p>
</div>
