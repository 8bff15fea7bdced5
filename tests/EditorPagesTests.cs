/*
 * Drives the admin editor pages through SiteClient as a signed-in admin: creating and renaming a
 * named list, adding and editing its items, and exporting one provider's data and importing it
 * into another. Created and SaveItem post a form and assert status 200. Export returns the XML
 * response and then reloads the export page, so the browser still has a form for the next Post.
 * Dump turns export XML into text that can be compared, with lists sorted by ID and items by
 * Ordinal. Names carry a new Guid, so lists left by other tests in the shared "Site" fixture never
 * match.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace Telerik.Lists.Tests
{
    /// <summary>The page with a NamedListEditor and a ListItemEditor, and the export and import page.</summary>
    [Collection("Site")]
    public class EditorPagesTests
    {
        /// <summary>
        /// Form field names of the list title box and of the item editor's headline and content
        /// fields, as the pages render them.
        /// </summary>
        private const string Title = "listEditor$ctl00$titleText", Headline = "itemEditor$ctl00$headline", Content = "itemEditor$ctl00$content";
        private readonly SiteFixture site;

        public EditorPagesTests(SiteFixture site)
        {
            this.site = site;
        }

        private static void Created(SiteClient browser, string name)
        {
            // Reloads the editor page on every call, so Post submits a blank create form; only
            // status 200 is asserted, so a refused empty title still passes here and the caller
            // checks the outcome.
            browser.Get("Sitefinity/Admin/Editors.aspx");
            browser.Post(Title, name, "listEditor$ctl00$createButton", "Create this list");
            Assert.True(browser.Status == HttpStatusCode.OK, browser.Error);
        }

        private static void SaveItem(SiteClient browser, string headline, string content)
        {
            // Posts back on whatever page the browser holds, so it must already be on a list's
            // page that contains the item editor.
            browser.PostBack("itemEditor$ctl00$saveButton", "", Headline, headline, Content, content);
            Assert.True(browser.Status == HttpStatusCode.OK, browser.Error);
        }

        [Fact]
        public void NamedListEditorCreatesAndRenamesAListButRefusesAnEmptyTitle()
        {
            SiteClient browser = this.site.SignIn("admin");
            Created(browser, "");
            // A refused create stays on the page without a ListId in the query and shows the
            // required-field message.
            Assert.Equal("", browser.Url.Query);
            Assert.Contains("Required field", browser.Html);

            string name = "Created " + Guid.NewGuid();
            Created(browser, name);
            // A created list is opened at an address whose query starts with ListId, and the title
            // box holds the name.
            Assert.StartsWith("?ListId=", browser.Url.Query);
            Assert.Contains("value=\"" + name + "\"", browser.Html);

            browser.Post(Title, "Renamed " + name, "listEditor$ctl00$saveButton", "Save changes");
            Assert.Contains("value=\"Renamed " + name + "\"", browser.Html);
        }

        [Fact]
        public void ListItemEditorAddsAndEditsAnItem()
        {
            SiteClient browser = this.site.SignIn("admin");
            Created(browser, "Items " + Guid.NewGuid());
            SaveItem(browser, "First", "<b>the shirts</b>");
            // The edit link's href is HTML-encoded in the page, so it is decoded before being
            // requested relative to Sitefinity/Admin/.
            Match link = Regex.Match(browser.Html, "href=\"(Editors.aspx[^\"]*ItemId=[^\"]*)\">First<");
            Assert.True(link.Success, browser.Html);

            browser.Get("Sitefinity/Admin/" + WebUtility.HtmlDecode(link.Groups[1].Value));
            // Markup saved as content comes back encoded inside the textarea; SiteClient decodes
            // textarea text when it posts, so the next save sends the raw markup again.
            Assert.Contains(">&lt;b&gt;the shirts&lt;/b&gt;</textarea>", browser.Html);
            // Saving from the edit view replaces the item rather than adding one: "First"
            // disappears, and the same link then shows the new content.
            SaveItem(browser, "Second", "two");
            Assert.Contains(">Second</a>", browser.Html);
            Assert.DoesNotContain(">First<", browser.Html);
            browser.Get("Sitefinity/Admin/" + WebUtility.HtmlDecode(link.Groups[1].Value));
            Assert.Contains(">two</textarea>", browser.Html);
        }

        [Fact]
        public void ExportThenImportIntoTheOtherProviderGivesTheSameListsAndItems()
        {
            SiteClient browser = this.site.SignIn("admin");
            string name = "Exported " + Guid.NewGuid();
            Created(browser, name);
            // Saved as b then a; the pattern at 88 expects b before a, so items follow save order,
            // not alphabetical order.
            SaveItem(browser, "b", "2");
            SaveItem(browser, "a", "1");

            string exported = Export(browser, "Lists");
            // "file" is the file input of the multipart form, so the exported XML is sent as the
            // uploaded file's content.
            browser.Post("provider", "Lists2", "file", exported, "import", "Import");
            Assert.Contains("Imported into Lists2.", browser.Html);
            string imported = Export(browser, "Lists2");
            // Exports Lists once more only for the status assertion inside Export, after the
            // import; the result is not used.
            Export(browser, "Lists");

            // Both dumps take their list IDs from the first export, so a list missing from the
            // import shows up as an ID with no name, and other lists in Lists2 are ignored.
            // Example line: "<id> Exported <guid>: b 2 <itemId> a 1 <itemId>".
            string lists = Dump(exported, exported);
            Assert.Matches("(?m)" + Regex.Escape(name) + ": b 2 \\S+ a 1 \\S+$", lists);
            Assert.Equal(lists, Dump(imported, exported));
        }

        /// <summary>Exports the provider's data as XML and goes back to the export page.</summary>
        private static string Export(SiteClient browser, string provider)
        {
            browser.Get("Sitefinity/Admin/ExportImport.aspx");
            browser.Post("provider", provider, "export", "Export");
            Assert.True(browser.Status == HttpStatusCode.OK, browser.Error);
            string xml = browser.Html;
            // Goes back to the export page, because the response to Export is XML and has no form
            // for a later Post.
            browser.Get("Sitefinity/Admin/ExportImport.aspx");
            return xml;
        }

        /// <summary>The lists of export <paramref name="of"/> as found in export xml, each with its items in order.</summary>
        private static string Dump(string xml, string of)
        {
            // Each output line is a list ID, the names of rows with that ID, a colon, then the
            // items whose ParentID equals it, each as headline, content and ID, sorted by Ordinal.
            DataSet data = new DataSet(), ids = new DataSet();
            data.ReadXml(new StringReader(xml));
            ids.ReadXml(new StringReader(of));
            DataRow[] lists = data.Tables["NamedLists"].Rows.Cast<DataRow>().ToArray(), items = data.Tables["ListItems"].Rows.Cast<DataRow>().ToArray();
            // Sorting by ID makes the text independent of the row order in either export.
            return string.Join("\n", ids.Tables["NamedLists"].Rows.Cast<DataRow>().Select(r => r["ID"]).OrderBy(id => id).Select(id =>
                id + string.Concat(lists.Where(r => id.Equals(r["ID"])).Select(r => " " + r["Name"])) + ":" + string.Concat(items
                    .Where(i => id.Equals(i["ParentID"])).OrderBy(i => i["Ordinal"]).Select(i => " " + i["Headline"] + " " + i["Content"] + " " + i["ID"]))));
        }
    }
}
