<%@ Control Language="C#" %>
<telerik:RadRotator ID="listsRotator" runat="server" Height="300px" Width="400px">
  <ItemTemplate>
    <div class="rotatingList">
      <h2><asp:Literal ID="listTitle" runat="server" /></h2>
      <asp:Repeater ID="listItems" runat="server">
        <ItemTemplate>
          <h3><asp:Literal ID="headline" runat="server" /></h3>
        </ItemTemplate>
      </asp:Repeater>
    </div>
  </ItemTemplate>
</telerik:RadRotator>
