<%@ Control Language="C#" %>
<%-- The Lists dashboard box: the recent lists, newest first; column 1 (Provider) shows only with several providers. --%>
<asp:GridView ID="items" runat="server" AutoGenerateColumns="false" CssClass="grid">
  <Columns>
    <asp:HyperLinkField DataTextField="Name" HeaderText="Name" DataNavigateUrlFields="ID,Provider" DataNavigateUrlFormatString="~/Sitefinity/Admin/Modules.aspx?module=Lists&amp;Id={0}&amp;provider={1}" />
    <asp:BoundField DataField="Provider" HeaderText="Provider" />
    <asp:BoundField DataField="Owner" HeaderText="Owner" />
    <asp:BoundField DataField="Created" HeaderText="Created" />
  </Columns>
  <EmptyDataTemplate>There are no lists.</EmptyDataTemplate>
</asp:GridView>
