<%@ Control Language="C#" %>
<script type="text/javascript">
function toggleDisplay(contentId, headlineContainerId) {
  var content = document.getElementById(contentId);
  var open = content.style.display == 'none';
  content.style.display = open ? 'block' : 'none';
  document.getElementById(headlineContainerId).className = open ? 'headline expanded' : 'headline';
}
function toggleAll(containerId, idToShow, idToHide, expand) {
  var open = expand == 'True';
  var elements = document.getElementById(containerId).getElementsByTagName('div');
  for (var i = 0; i < elements.length; i++) {
    if (elements[i].className == 'listContent') elements[i].style.display = open ? 'block' : 'none';
    if (elements[i].className.indexOf('headline') == 0) elements[i].className = open ? 'headline expanded' : 'headline';
  }
  document.getElementById(idToShow).style.display = '';
  document.getElementById(idToHide).style.display = 'none';
}
</script>
<asp:Repeater ID="lists" runat="server">
  <ItemTemplate>
    <div class="expandableList">
      <h2><asp:Literal ID="listTitle" runat="server" /></h2>
      <p><a id="expandAll" runat="server">Expand all</a> <a id="collapseAll" runat="server" style="display:none">Collapse all</a></p>
      <div id="expandableList" runat="server">
        <asp:Repeater ID="listItems" runat="server">
          <ItemTemplate>
            <div id="headlineContainer" runat="server" class="headline"><a id="headline" runat="server"></a></div>
            <div id="contentContainer" runat="server" class="listContent" style="display:none"><asp:Literal ID="content" runat="server" /></div>
          </ItemTemplate>
        </asp:Repeater>
      </div>
    </div>
  </ItemTemplate>
</asp:Repeater>
