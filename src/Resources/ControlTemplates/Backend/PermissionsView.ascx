<%@ Control Language="C#" %>
<div id="divWorkArea" runat="server" class="workArea">
  <h2>Permissions</h2>
  <telerik:MessageControl ID="message" runat="server" />
  <telerik:PermissionSet ID="PermissionSet1" runat="server" />
</div>
<div id="divFaq" runat="server" class="faq"><p>Lists are collections of headlines with content, shown on pages by the list control.</p></div>
