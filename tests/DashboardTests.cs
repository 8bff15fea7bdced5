/*
 * Checks the admin dashboard's Lists boxes and settings: recent lists from all providers, rows per
 * page, the user's own recent items, the default provider setting, closing and restoring a box,
 * and what a user without view rights sees. Tests create lists with random names through
 * CreateList, act through an admin or editor SiteClient, and read the returned HTML with regexes.
 * SetEditorRights rewrites the Editors role's allow and deny boxes on one provider's permissions
 * view, so rights set in one test stay on the shared site until a later test sets them again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Telerik.Lists.Tests
{
    [Collection("Site")]
    public class DashboardTests
    {
        private const string Dashboard = "Sitefinity/Admin/Dashboard.aspx";
        /// <summary>
        /// Needs a provider name appended; SetEditorRights also appends a route to it.
        /// </summary>
        private const string Module = "Sitefinity/Admin/Modules.aspx?module=Lists&provider=";
        private readonly SiteFixture site;

        public DashboardTests(SiteFixture site)
        {
            this.site = site;
        }

        [Fact]
        public void RecentListsComeNewestFirstFromEveryProviderWithTheProvider()
        {
            SiteClient admin = this.site.SignIn("admin");
            // The older list is created first, so on the dashboard the newer one must come first.
            string older = CreateList(admin, "Lists"), newer = CreateList(admin, "Lists2");

            admin.Get(Dashboard);
            // (?s) lets .* span lines, and each name must be followed by the cell naming its
            // provider, newer before older.
            Assert.Matches("(?s)" + newer + "</a></td><td>Lists2</td>.*" + older + "</a></td><td>Lists</td>", admin.Html);
        }

        [Fact]
        public void RowsPerPageAreKeptAfterAReload()
        {
            SiteClient admin = this.site.SignIn("admin");
            string[] names = Enumerable.Range(0, 6).Select(i => CreateList(admin, "Lists")).ToArray();
            admin.Get(Dashboard);
            // Saves a page size of 10; the second GET below shows whether the setting outlived the
            // request.
            admin.Post(admin.Field("rowsPerPage"), "10", admin.Field("saveRows"), "Save");

            admin.Get(Dashboard);
            // Takes everything from the box's _items" attribute to the end of its table, so names
            // elsewhere on the page don't count.
            string box = Regex.Match(admin.Html, "_items\"(.*?)</table>", RegexOptions.Singleline).Groups[1].Value;
            Assert.All(names, name => Assert.Contains(name, box));
        }

        [Fact]
        public void RecentItemsHoldOnlyTheUsersOwnListsAndOpenThem()
        {
            SiteClient admin = this.site.SignIn("admin"), editor = this.site.SignIn("editor");
            // The editor needs view and create rights on Lists to make a list of its own.
            SetEditorRights(admin, "Lists", "allowView", "allowCreate");
            string own = CreateList(editor, "Lists"), other = CreateList(admin, "Lists");

            editor.Get(Dashboard);
            string recent = Regex.Match(editor.Html, "id=\"recentItems\">(.*?)</ul>", RegexOptions.Singleline).Groups[1].Value;
            Assert.Contains(own, recent);
            Assert.DoesNotContain(other, recent);

            // Resolves the item's relative href against the editor's current URL, with &amp;
            // turned back into &.
            editor.Get(new Uri(editor.Url, Regex.Match(recent, "href=\"([^\"]*)\">" + own).Groups[1].Value.Replace("&amp;", "&")).ToString());
            Assert.Contains("ListItemsAll", editor.Url.Query);
            Assert.Contains(own, editor.Html);
        }

        [Fact]
        public void ADefaultProviderChosenInTheSettingPanelIsTheModulesProvider()
        {
            SiteClient admin = this.site.SignIn("admin");
            string inLists2 = CreateList(admin, "Lists2"), inLists = CreateList(admin, "Lists");
            // The finally block puts Lists back as the default provider, so later tests on the
            // shared site open on it.
            try
            {
                ChooseProvider(admin, "Lists2");
                Assert.Contains("The list settings have been saved", admin.Html);

                // The export page preselects the provider of new ListManager().
                admin.Get("Sitefinity/Admin/ExportImport.aspx");
                Assert.Matches("<option selected=\"selected\" value=\"Lists2\">", admin.Html);

                // The module page without a provider opens on it, newest lists first.
                admin.Get("Sitefinity/Admin/Modules.aspx?module=Lists");
                Assert.Matches("<option selected=\"selected\" value=\"Lists2\">", admin.Html);
                // Two Sort$Created postbacks show the newest lists first, so the Lists2 list just
                // made is on the first page, while the Lists one must be absent.
                admin.PostBack(admin.Field("allLists"), "Sort$Created");
                admin.PostBack(admin.Field("allLists"), "Sort$Created");
                Assert.Contains(inLists2, admin.Html);
                Assert.DoesNotContain(inLists, admin.Html);
            }
            finally
            {
                ChooseProvider(admin, "Lists");
            }
        }

        [Fact]
        public void AClosedBoxComesBackThroughTheDashboardSettings()
        {
            SiteClient admin = this.site.SignIn("admin");
            admin.Get(Dashboard);
            // At the start the box's setting is ticked: its checkbox carries checked right before
            // the label.
            Assert.Matches("checked=\"checked\"[^>]*/><label for=\"dashboardSettings_0\">Show last modified lists</label>", admin.Html);
            admin.PostBack(admin.Field("close"), "");
            admin.Get(Dashboard);
            Assert.DoesNotContain("_items\"", admin.Html);
            // The page contains no "checked" at all once the box is closed, so the setting
            // checkbox is unticked.
            Assert.DoesNotContain("checked", admin.Html);

            // Posts the raw field names to tick the setting again, which must bring the box back
            // in the response.
            admin.Post("dashboardSettings$0", "showLastModifiedLists", "saveDashboardSettings", "Save");
            Assert.Contains("_items\"", admin.Html);
        }

        [Fact]
        public void AUserWithoutViewRightsGetsNoneOfIt()
        {
            SiteClient admin = this.site.SignIn("admin"), editor = this.site.SignIn("editor");
            SetEditorRights(admin, "Lists", "allowView", "allowCreate");
            string own = CreateList(editor, "Lists");
            // With no boxes given, every allow and deny box is posted without "on", leaving
            // Editors with no rights on Lists and then on Lists2.
            SetEditorRights(admin, "Lists");
            SetEditorRights(admin, "Lists2");

            editor.Get(Dashboard);
            Assert.Null(editor.Error);
            Assert.DoesNotContain(own, editor.Html);
            Assert.DoesNotContain("rowsPerPage", editor.Html);
            Assert.DoesNotContain("ProviderDropDownList", editor.Html);
            Assert.DoesNotContain("dashboardSettings", editor.Html);
        }

        private static string CreateList(SiteClient browser, string provider)
        {
            // "Recent" followed by ten hex digits of a new GUID.
            string name = "Recent" + Guid.NewGuid().ToString("N").Substring(0, 10);
            browser.CreateList(provider, name);
            return name;
        }

        private static void ChooseProvider(SiteClient browser, string provider)
        {
            browser.Get(Dashboard);
            browser.Post(browser.Field("ProviderDropDownList"), provider, browser.Field("SaveListButton"), "Save");
        }

        /// <summary>Sets the Editors' rights on the provider to exactly the given boxes (e.g. "allowView").</summary>
        private static void SetEditorRights(SiteClient admin, string provider, params string[] boxes)
        {
            // %60 is the URL-encoded backtick in the permissions view's route.
            admin.Get(Module + provider + "&route=ListsControlPanel.PermissionsView%601");
            string roles = admin.Field("roles");
            // Selecting Editors posts back, so the page then shows that role's boxes.
            admin.PostBack(roles, null, roles, "Editors");
            List<string> fields = new List<string> { admin.Field("save"), "Save" };
            // Group 1 is a box's full field name, ending in $ and an allow or deny word; group 2
            // is that last part, e.g. allowView. Each box gets "on" when it is among boxes, and
            // null otherwise.
            foreach (Match box in Regex.Matches(admin.Html, "name=\"([^\"]*\\$((allow|deny)\\w+))\""))
                fields.AddRange(new[] { box.Groups[1].Value, boxes.Contains(box.Groups[2].Value) ? "on" : null });
            admin.Post(fields.ToArray());
        }
    }
}
