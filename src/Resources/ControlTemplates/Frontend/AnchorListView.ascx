<%@ Control Language="C#" %>
<asp:Repeater ID="listsLinks" runat="server">
  <HeaderTemplate><ul class="anchorLinks"></HeaderTemplate>
  <ItemTemplate>
    <li><a id="listTitle" runat="server"></a>
      <asp:Repeater ID="listItemsLinks" runat="server">
        <HeaderTemplate><ul></HeaderTemplate>
        <ItemTemplate><li><a id="itemLink" runat="server"></a></li></ItemTemplate>
        <FooterTemplate></ul></FooterTemplate>
      </asp:Repeater>
    </li>
  </ItemTemplate>
  <FooterTemplate></ul></FooterTemplate>
</asp:Repeater>
<asp:Repeater ID="lists" runat="server">
  <ItemTemplate>
    <div class="anchorList">
      <h2><a id="listTarget" runat="server" name=""></a><asp:Literal ID="listTitle" runat="server" /></h2>
      <asp:Repeater ID="listItems" runat="server">
        <ItemTemplate>
          <h3><a id="itemTarget" runat="server" name=""></a><asp:Literal ID="headline" runat="server" /></h3>
          <div class="listContent"><asp:Literal ID="content" runat="server" /></div>
          <p><a id="backToTop" runat="server">Back to top</a></p>
        </ItemTemplate>
      </asp:Repeater>
    </div>
  </ItemTemplate>
</asp:Repeater>
