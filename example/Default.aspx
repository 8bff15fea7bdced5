<%@ Page Language="C#" %>
<!DOCTYPE html>
<html>
<head><title>Lists example site</title></head>
<body>
  <h1>Lists example site</h1>
  <p><% if (User.Identity.IsAuthenticated) { %>Signed in as <%= Server.HtmlEncode(User.Identity.Name) %>.
    <a href="Login.aspx?signout=1">Sign out</a><% } else { %><a href="Login.aspx">Sign in</a><% } %></p>
  <ul>
    <li><a href="Sitefinity/Admin/Modules.aspx?module=Lists">Lists module (admin)</a></li>
    <li><a href="Sitefinity/Admin/Editors.aspx">List editors on a page</a></li>
    <li><a href="Sitefinity/Admin/ExportImport.aspx">Export and import lists (admin)</a></li>
    <li><a href="Lists.aspx">Lists on a public page</a></li>
    <li><a href="Sitefinity/Admin/Design.aspx">Design the list display (page editor)</a></li>
    <li><a href="Sitefinity/Admin/Dashboard.aspx">Dashboard</a></li>
  </ul>
</body>
</html>
