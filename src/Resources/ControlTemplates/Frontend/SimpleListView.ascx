<%@ Control Language="C#" %>
<asp:Repeater ID="lists" runat="server">
  <ItemTemplate>
    <div class="simpleList">
      <h2><asp:Literal ID="listTitle" runat="server" /></h2>
      <asp:Repeater ID="listItems" runat="server">
        <HeaderTemplate><ul></HeaderTemplate>
        <ItemTemplate><li><asp:Literal ID="headline" runat="server" /></li></ItemTemplate>
        <FooterTemplate></ul></FooterTemplate>
      </asp:Repeater>
    </div>
  </ItemTemplate>
</asp:Repeater>
