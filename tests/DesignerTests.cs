/*
 * Exercises the ListDisplay designer on the design page: the list picker, the provider choice,
 * paging, the grid of chosen lists and the mode drop-downs. The saved display lives in
 * App_Data/ListDisplay.txt under the site folder as one Name=Value line per property. Open writes
 * or deletes that file before loading the page, and Saved reads a property back after the designer
 * has written it. Click finds a __doPostBack link by the text of its grid row and its command and
 * replays it, failing the test if no such link exists.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Telerik.Lists.Tests
{
    /// <summary>The page designer of ListDisplay on the example site's design page.</summary>
    [Collection("Site")]
    public class DesignerTests
    {
        private const string DesignPage = "Sitefinity/Admin/Design.aspx";
        private readonly SiteFixture site;
        private readonly SiteClient browser;

        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own signed-in admin
        /// client.
        /// </summary>
        public DesignerTests(SiteFixture site)
        {
            this.site = site;
            this.browser = site.SignIn("admin");
        }

        [Fact]
        public void ThePickerOpensOnANewDisplayWithNoLists()
        {
            OpenPicker();

            // The OK button's field name ends in $ok.
            Assert.Contains("$ok\"", this.browser.Html);
            Assert.Contains("providersList", this.browser.Html);
        }

        [Fact]
        public void ChoosingAProviderShowsItsListsAndTheDisplayTakesIt()
        {
            string name = "Prov-" + Guid.NewGuid().ToString("N");
            // This CreateList returns the new list's id, which is compared below with the saved
            // ListsIds.
            string id = this.browser.CreateList("Lists2", name);
            OpenPicker();
            string providers = this.browser.Field("providersList");

            this.browser.PostBack(providers, null, providers, "Lists2");
            Click(name, "select");
            Ok();

            Assert.Equal("Lists2", Saved("ProviderName"));
            // Each chosen id is followed by ;, the last one included.
            Assert.Equal(id + ";", Saved("ListsIds"));
        }

        [Fact]
        public void PagingThroughTheListsReachesTheLastOne()
        {
            string prefix = "Page-" + Guid.NewGuid().ToString("N") + "-";
            // After the loop, id holds the id of the eleventh list, prefix10.
            string id = null;
            for (int i = 0; i < 11; i++)
                id = this.browser.CreateList("Lists", prefix + i);
            OpenPicker();

            // Starting at page 2, each pass clicks the next Page$n link until prefix10 appears as
            // a cell. Click fails the test when that link is missing, so the loop can't run past
            // the last page.
            for (int page = 2; !this.browser.Html.Contains(">" + prefix + "10</td>"); page++)
                Click(null, "Page$" + page);
            Click(prefix + "10", "select");
            Ok();

            Assert.Equal(id + ";", Saved("ListsIds"));
        }

        [Fact]
        public void ChosenListsAreAddedRemovedReorderedAndApplied()
        {
            string prefix = "Pick-" + Guid.NewGuid().ToString("N") + "-";
            string[] ids = new[] { "a", "b", "c" }.Select(n => this.browser.CreateList("Lists", prefix + n)).ToArray();
            OpenPicker();

            Click(prefix + "a", "select");
            Click(prefix + "b", "select");
            Click(prefix + "c", "select");
            // Trace: a, b, c; moving c up gives a, c, b; removing a gives c, b; moving c down
            // gives b, c.
            Click(prefix + "c", "moveUp");
            Click(prefix + "a", "remove");
            Click(prefix + "c", "moveDown");
            Ok();

            Assert.Equal(ids[1] + ";" + ids[2] + ";", Saved("ListsIds"));
            Assert.True(this.browser.Html.IndexOf(prefix + "b") < this.browser.Html.IndexOf(prefix + "c"));
        }

        [Fact]
        public void TheDesignerShowsTheListsRemovesOneAndChangesTheMode()
        {
            string prefix = "Shown-" + Guid.NewGuid().ToString("N") + "-";
            string a = this.browser.CreateList("Lists", prefix + "a"), b = this.browser.CreateList("Lists", prefix + "b");
            // The first id is that of a list since deleted: the grid shows no row for it.
            string deleted = Guid.NewGuid().ToString();
            // Properties go one per line, and the first id in ListsIds is a random GUID that
            // matches no list.
            Open("ProviderName=Lists\nMode=SimpleList\nListsIds=" + deleted + ";" + a + ";" + b + ";");
            Assert.True(this.browser.Html.IndexOf(prefix + "a") < this.browser.Html.IndexOf(prefix + "b"));

            // Remove, with a capital R, is the designer grid's command and remove is the picker's.
            // It drops a but keeps the unshown deleted id, as Saved then shows.
            Click(prefix + "a", "Remove");
            Assert.DoesNotContain(prefix + "a", this.browser.Html);
            Assert.Equal(deleted + ";" + b + ";", Saved("ListsIds"));
            this.browser.Post(this.browser.Field("picker"), "Choose lists");
            Click(prefix + "b", "remove");
            Ok();
            Assert.Equal(deleted + ";", Saved("ListsIds"));

            this.browser.PostBack(this.browser.Field("Mode"), null, this.browser.Field("Mode"), "PageList");
            Assert.Equal("PageList", Saved("Mode"));
            // The AllModes option with the value "2" is saved as ExpandableLists.
            this.browser.PostBack(this.browser.Field("AllModes"), null, this.browser.Field("AllModes"), "2");
            Assert.Equal("ExpandableLists", Saved("Mode"));
        }

        [Fact]
        public void TheViewAndEditLinksOpenTheControlPanel()
        {
            string name = "View-" + Guid.NewGuid().ToString("N");
            Open("ListsIds=" + this.browser.CreateList("Lists", name) + ";");

            Click(name, "View");
            // The View postback answers with script that sets parent.location, and the test
            // follows that URL resolved against the current one.
            Match redirect = Regex.Match(this.browser.Html, "parent.location='([^']+)'");
            this.browser.Get(new Uri(this.browser.Url, redirect.Groups[1].Value).ToString());
            Assert.Null(this.browser.Error);
            Assert.Contains("ListItemsAll", this.browser.Url.Query);
            Assert.Contains(name, this.browser.Html);

            this.browser.Get(DesignPage);
            this.browser.Get(new Uri(this.browser.Url, this.browser.Link("edit")).ToString());
            Assert.Null(this.browser.Error);
            Assert.Contains("<h2>All lists</h2>", this.browser.Html);
        }

        /// <summary>Opens the design page on the saved properties given (none: a new display).</summary>
        private void Open(string properties)
        {
            string file = Path.Combine(this.site.Folder, "App_Data", "ListDisplay.txt");
            // A null argument deletes the file, so the page opens on a display with nothing saved.
            if (properties == null)
                File.Delete(file);
            else
                File.WriteAllText(file, properties);
            this.browser.Get(DesignPage);
            Assert.Null(this.browser.Error);
        }

        private void OpenPicker()
        {
            Open(null);
            this.browser.Post(this.browser.Field("picker"), "Choose lists");
            Assert.Null(this.browser.Error);
        }

        private void Ok()
        {
            this.browser.Post(this.browser.Field("ok"), "OK");
            Assert.Null(this.browser.Error);
        }

        /// <summary>Clicks the link of the command in the grid row showing name (any row for null).</summary>
        private void Click(string name, string command)
        {
            // Matches the escaped name's cell, then scans lazily up to the link without passing
            // </tr>. A null name matches the link in any row.
            string row = name == null ? string.Empty : ">" + Regex.Escape(name) + "</td>((?!</tr>).)*?";
            // The argument is the escaped command, optionally followed by $ and digits, e.g.
            // select$2; a command such as Page$3 matches as it stands.
            Match link = Regex.Match(this.browser.Html, row + "__doPostBack\\(&#39;(?<target>[^&]+)&#39;,&#39;(?<argument>" + Regex.Escape(command) + "(\\$\\d+)?)&#39;", RegexOptions.Singleline);
            Assert.True(link.Success, command + " " + name);
            this.browser.PostBack(link.Groups["target"].Value, link.Groups["argument"].Value);
            Assert.Null(this.browser.Error);
        }

        private string Saved(string property)
        {
            // Single throws unless exactly one line starts with the property name followed by =.
            string line = File.ReadAllLines(Path.Combine(this.site.Folder, "App_Data", "ListDisplay.txt")).Single(l => l.StartsWith(property + "="));
            return line.Substring(property.Length + 1);
        }
    }
}
