/*
 * Drives the Lists module's admin page through a signed-in SiteClient as a browser would: it GETs
 * pages, follows links found by their ids, and replays ASP.NET postbacks, then checks the returned
 * HTML with string and regex assertions. Each test signs in, creates lists with unique names so
 * that tests on the shared site don't collide, and works through small helpers. Check asserts that
 * a response succeeded, Show is a GET followed by Check, and ListNames, Headlines and Item scrape
 * the current page. The tests share one SiteFixture through the "Site" xUnit collection, so data
 * such as the Lists2 provider's lists persists from test to test.
 */
using System;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Web;
using Xunit;

namespace Telerik.Lists.Tests
{
    /// <summary>The module's control panel on the example site's module page, used as in a browser.</summary>
    [Collection("Site")]
    public class ControlPanelTests
    {
        /// <summary>
        /// A path relative to the site, which Show passes to Get.
        /// </summary>
        private const string ModulePage = "Sitefinity/Admin/Modules.aspx?module=Lists";
        /// <summary>
        /// The postback name of the provider drop-down, used both as the event target and as the
        /// field that carries the chosen provider.
        /// </summary>
        private const string Providers = "command0$ctnView$ctl00$providersList";
        private readonly SiteFixture site;

        /// <summary>
        /// xUnit supplies the collection's shared fixture, so every test here signs in against the
        /// same running site.
        /// </summary>
        public ControlPanelTests(SiteFixture site)
        {
            this.site = site;
        }

        [Fact]
        public void ChoosingAProviderShowsItsLists()
        {
            SiteClient admin = this.site.SignIn("admin");
            string inLists = CreateList(admin, "Lists", "In Lists " + Unique());

            Show(admin, ModulePage);
            // Choosing Lists2 posts back with the drop-down as the event target, and the page
            // answers with a URL that names the provider.
            admin.PostBack(Providers, "", Providers, "Lists2");
            Check(admin);
            Assert.Contains("provider=Lists2", admin.Url.Query);
            // Other tests write to Lists2 too: its lists are deleted to show the empty state.
            while (ListNames(admin).Length > 0)
            {
                // Delete$0 deletes the first row, and ListNames is read again after each delete,
                // so the loop ends once the grid shows no list name; Check stops it at a failed
                // delete.
                admin.PostBack(admin.Field("allLists"), "Delete$0");
                Check(admin);
            }
            Assert.Contains("You don't have any lists.", admin.Html);
            Assert.DoesNotContain(inLists, admin.Html);
            Show(admin, admin.Link("createNewEmpty"));
            // A fixed name works here because Lists2 was just emptied, so ListNames must then
            // return exactly this one name.
            admin.Post(admin.Field("listName"), "In Lists2", admin.Field("createButton"), "Create this list");
            Check(admin);

            Show(admin, admin.Link("allListsButton"));
            Assert.Equal(new[] { "In Lists2" }, ListNames(admin));
            // Switching back to Lists must hide the Lists2 list; NewestListsFirst then brings the
            // list created at the start onto the first page.
            admin.PostBack(Providers, "", Providers, "Lists");
            Check(admin);
            Assert.DoesNotContain("In Lists2", admin.Html);
            NewestListsFirst(admin);
            Assert.Contains(inLists, admin.Html);
        }

        [Fact]
        public void AllListsArePagedAndSortedByName()
        {
            SiteClient admin = this.site.SignIn("admin");
            // No other list name may sort above these zzz names, since the first page of the
            // descending sort must hold ten of them.
            string prefix = "zzz" + Unique();
            // i runs from 0 to 10, giving eleven lists named prefix00 to prefix10.
            for (int i = 0; i <= 10; i++)
                CreateList(admin, "Lists", prefix + i.ToString("00"));

            Show(admin, ModulePage);
            string grid = admin.Field("allLists");
            admin.PostBack(grid, "Sort$Name");
            // The second click on the same sort expression gives the descending order asserted
            // below: prefix10 down to prefix01 fill the first page of ten, and prefix00 is left
            // for page 2.
            admin.PostBack(grid, "Sort$Name");
            Check(admin);
            Assert.Equal(Enumerable.Range(1, 10).Reverse().Select(i => prefix + i.ToString("00")), ListNames(admin));
            admin.PostBack(grid, "Page$2");
            Check(admin);
            Assert.Equal(prefix + "00", ListNames(admin).First());
        }

        [Fact]
        public void AListIsCreatedOpenedRenamedAndDeleted()
        {
            SiteClient admin = this.site.SignIn("admin");
            string name = CreateList(admin, "Lists", "List " + Unique());
            Assert.Contains("<h2>" + name + "</h2>", admin.Html);

            NewestListsFirst(admin);
            // Finds the href of the link whose text is the name; HtmlDecode turns the page's &amp;
            // back into & before the GET.
            Show(admin, HttpUtility.HtmlDecode(Regex.Match(admin.Html, "href=\"([^\"]*)\">" + name + "</a>").Groups[1].Value));
            Assert.Contains("ListItemsAll", admin.Url.Query);
            Show(admin, admin.Link("renameButton"));
            admin.Post(admin.Field("titleText"), name + " renamed", admin.Field("saveButton"), "Save changes");
            Check(admin);
            Assert.Contains("<h2>" + name + " renamed</h2>", admin.Html);

            NewestListsFirst(admin);
            // Each Delete link carries its row index in the postback argument, with the quotes
            // encoded as &#39;. The pattern takes that index from the row whose name cell follows,
            // e.g. 3 from Delete$3.
            string row = Regex.Match(admin.Html, @"Delete\$(\d+)&#39;\)"">Delete</a></td><td><a [^>]*>" + name + " renamed</a>").Groups[1].Value;
            admin.PostBack(admin.Field("allLists"), "Delete$" + row);
            Check(admin);
            Assert.DoesNotContain(name, admin.Html);
        }

        [Fact]
        public void ItemsAreAddedEditedMovedAndDeleted()
        {
            SiteClient admin = this.site.SignIn("admin");
            CreateList(admin, "Lists", "Items " + Unique());
            foreach (string headline in new[] { "First", "Second", "Third" })
            {
                // After each save the page still holds the saveButton, headline and content
                // fields, so the loop adds First, Second and Third in that order.
                admin.PostBack(admin.Field("saveButton"), "", admin.Field("headline"), headline, admin.Field("content"), "<p>About " + headline + "</p>");
                Check(admin);
            }
            // Leaves the editing form for the item listing, where Headlines reads the headlines in
            // page order.
            Show(admin, admin.Link("cancelButton"));
            Assert.Equal(new[] { "First", "Second", "Third" }, Headlines(admin));
            Assert.Contains("<p>About Second</p>", admin.Html);

            // Trace: moving First down gives Second, First, Third, and moving Third up then gives
            // Second, Third, First.
            ItemCommand(admin, "First", "down");
            ItemCommand(admin, "Third", "up");
            Assert.Equal(new[] { "Second", "Third", "First" }, Headlines(admin));

            // The edit link is the one whose id ends in _edit inside Third's item; its href is
            // HTML-decoded before the GET.
            Show(admin, HttpUtility.HtmlDecode(Item(admin, "Third", "_edit[^\"]*\" href=\"([^\"]*)\"")));
            // The edit form's textarea shows the stored HTML in encoded form.
            Assert.Contains("&lt;p&gt;About Third&lt;/p&gt;</textarea>", admin.Html);
            admin.PostBack(admin.Field("saveButton"), "", admin.Field("headline"), "Third edited", admin.Field("content"), "<p>Changed</p>");
            Check(admin);
            Assert.Equal(new[] { "Second", "Third edited", "First" }, Headlines(admin));
            Assert.Contains("<p>Changed</p>", admin.Html);

            ItemCommand(admin, "Second", "delete");
            Assert.Equal(new[] { "Third edited", "First" }, Headlines(admin));
        }

        [Fact]
        public void AnEditorIsRefusedUnlessHisRoleMayViewOnThePermissionsScreen()
        {
            SiteClient editor = this.site.SignIn("editor");
            Show(editor, ModulePage);
            Assert.Contains("You have no permission to see this module.", editor.Html);
            Assert.DoesNotContain(Providers, editor.Html);

            SiteClient admin = this.site.SignIn("admin");
            // Only the admin client changes the rights, yet the editor's next GET must already
            // reflect them.
            SetEditorsRight(admin, "allowView");
            Assert.Contains("The permissions have been updated.", admin.Html);
            Show(editor, ModulePage);
            Assert.DoesNotContain("You have no permission", editor.Html);
            // A view right alone must not offer creating lists or editing permissions.
            Assert.DoesNotContain("newListButton", editor.Html);
            Assert.DoesNotContain("permissionsButton", editor.Html);

            // Rights are per provider: Lists2 is offered but not shown to the editor.
            editor.PostBack(Providers, "", Providers, "Lists2");
            Check(editor);
            // Appending & makes provider=Lists match only as a whole value: a query ending in
            // provider=Lists2 becomes provider=Lists2&, which doesn't contain provider=Lists&.
            Assert.Contains("provider=Lists&", editor.Url.Query + "&");
            Assert.Contains("selected=\"selected\" value=\"Lists\"", editor.Html);

            // Ticking denyView must take the view right away again.
            SetEditorsRight(admin, "denyView");
            Show(editor, ModulePage);
            Assert.Contains("You have no permission to see this module.", editor.Html);
        }

        private static void Check(SiteClient browser)
        {
            // The message shows both the status and the error, so a failed step reports what the
            // server returned.
            Assert.True(browser.Status == HttpStatusCode.OK && browser.Error == null, browser.Status + ": " + browser.Error);
        }

        private static void Show(SiteClient browser, string path)
        {
            browser.Get(path);
            Check(browser);
        }

        /// <summary>Creates a list from the provider's "Create a list" link; the browser is then on its add-item view.</summary>
        private static string CreateList(SiteClient browser, string provider, string name)
        {
            browser.CreateList(provider, name);
            return name;
        }

        private static void NewestListsFirst(SiteClient browser)
        {
            // Two Sort$Created postbacks give the descending order, so the newest list is on the
            // first page; only the second response is checked.
            Show(browser, browser.Link("allListsButton"));
            browser.PostBack(browser.Field("allLists"), "Sort$Created");
            browser.PostBack(browser.Field("allLists"), "Sort$Created");
            Check(browser);
        }

        private static void SetEditorsRight(SiteClient admin, string box)
        {
            Show(admin, ModulePage);
            Show(admin, admin.Link("permissionsButton"));
            // Choosing Editors in the roles drop-down posts back first, so the form reloads with
            // that role's boxes before the box is sent and saved.
            admin.PostBack(admin.Field("roles"), "", admin.Field("roles"), "Editors");
            admin.Post(admin.Field(box), "on", admin.Field("save"), "Save");
            Check(admin);
        }

        private static void ItemCommand(SiteClient browser, string headline, string command)
        {
            // Takes from the item the __doPostBack target whose last $-segment is the command,
            // e.g. one ending in $down, and posts it back with an empty argument.
            browser.PostBack(Item(browser, headline, @"__doPostBack\(&#39;([^&]+\$" + command + ")&#39;"), "");
            Check(browser);
        }

        /// <summary>The first group of pattern within the list item with the headline.</summary>
        private static string Item(SiteClient browser, string headline, string pattern)
        {
            // Singleline lets . cross line breaks, and the (?!</li>) lookahead keeps the lazy scan
            // inside that headline's item; a failed match yields an empty string. The headline
            // goes into the pattern unescaped, so it must contain no regex metacharacters.
            return Regex.Match(browser.Html, "<strong>" + headline + "</strong>(?:(?!</li>).)*?" + pattern, RegexOptions.Singleline).Groups[1].Value;
        }

        private static string[] ListNames(SiteClient browser)
        {
            // Link ids end in _listName, optionally followed by _N, and group 1 is the link text,
            // so names come back in page order.
            return Regex.Matches(browser.Html, "_listName(?:_\\d+)?\" href=\"[^\"]*\">(.*?)</a>").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
        }

        private static string[] Headlines(SiteClient browser)
        {
            // Takes the text of every <strong> on the page in document order, so any other bold
            // text on the page would be counted too.
            return Regex.Matches(browser.Html, "<strong>(.*?)</strong>").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
        }

        private static string Unique()
        {
            // Eight hex digits of a new GUID, since the "N" format has no hyphens, keep names
            // distinct across tests and runs.
            return Guid.NewGuid().ToString("N").Substring(0, 8);
        }
    }
}
