/*
 * Renders the public page Lists.aspx with ListDisplay in each mode. Before each request, Show
 * rewrites App_Data/ListDisplay.txt with the mode, the list IDs joined by ";" and any extra lines,
 * then loads the page with a new, signed-out client. Two lists, First (One, Two) and Second
 * (Three, Four), are created once through the admin control panel and shared by every test. Each
 * item's content is "Text of " plus its headline, so the presence or absence of "Text of" tells
 * whether a mode shows content. AssertInOrder checks that texts appear in the order given.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Web;
using Xunit;

namespace Telerik.Lists.Tests
{
    /// <summary>
    /// ListDisplay on the example site's public page Lists.aspx, set up as the page designer saves
    /// it (App_Data/ListDisplay.txt), with lists made by the admin in the control panel.
    /// </summary>
    [Collection("Site")]
    public class ListDisplayTests
    {
        /// <summary>
        /// Static because xUnit builds a new instance for each test; the null check in the
        /// constructor creates the lists only once.
        /// </summary>
        private static string first, second;
        private readonly SiteFixture site;

        public ListDisplayTests(SiteFixture site)
        {
            this.site = site;
            if (first == null)
            {
                first = CreateList("Lists", "First", "One", "Two");
                second = CreateList("Lists", "Second", "Three", "Four");
            }
        }

        [Fact]
        public void SimpleListShowsTheChosenListsInTheirOrderWithTheirItems()
        {
            // IDs are given Second first, so the page follows the ListsIds order and not the order
            // in which the lists were created.
            SiteClient page = Show("SimpleList", second + ";" + first);
            AssertInOrder(page.Html, "Second", "Three", "Four", "First", "One", "Two");
            Assert.DoesNotContain("Text of", page.Html);
        }

        [Fact]
        public void ExpandedListsShowTheItemsWithTheirContent()
        {
            SiteClient page = Show("ExpandedLists", second + ";" + first);
            AssertInOrder(page.Html, "Second", "Three", "Text of Three", "Four", "Text of Four", "First", "One", "Text of One", "Two", "Text of Two");
        }

        [Fact]
        public void ExpandableListsStartCollapsedAndTheirLinksToggleElementsOfThePage()
        {
            SiteClient page = Show("ExpandableLists", second + ";" + first);
            AssertInOrder(page.Html, "function toggleDisplay(", "function toggleAll(", "Second", "Three", "Four", "First", "One", "Two");
            // Captures the function name and two or four quoted arguments from the decoded HTML;
            // groups 2 to 4 are element IDs, and the last argument is True or False.
            MatchCollection calls = Regex.Matches(HttpUtility.HtmlDecode(page.Html), "href=\"javascript:(toggleAll|toggleDisplay)\\('([^']*)','([^']*)'(?:,'([^']*)','(True|False)')?\\)");
            // Exact number of toggle links expected for two lists of two items each.
            Assert.Equal(8, calls.Count);
            foreach (Match call in calls)
            {
                // Every ID passed to a toggle call must exist as an element on the page; an
                // unmatched group, in a two-argument call, is skipped.
                for (int i = 2; i <= 4; i++)
                    Assert.True(!call.Groups[i].Success || page.Html.Contains("id=\"" + call.Groups[i].Value + "\""), call.Value);
                // An element toggled by toggleDisplay must start hidden with display:none.
                if (call.Groups[1].Value == "toggleDisplay")
                    Assert.Matches("id=\"" + call.Groups[2].Value + "\"[^>]*style=\"display:none\"", page.Html);
            }
        }

        [Fact]
        public void AnchorListLinksPointAtTheAnchorsOfListsAndItems()
        {
            SiteClient page = Show("AnchorList", second + ";" + first);
            // The link index of lists and items comes first, then the anchored sections;
            // AssertInOrder skips any text in between, so naming only some contents is enough.
            AssertInOrder(page.Html, "Second", "Three", "Four", "First", "One", "Two", "Second", "Three", "Text of Three", "Four", "First", "One", "Two", "Text of Two");
            Assert.Contains("href=\"/Lists.aspx#" + second + "\">Second</a>", page.Html);
            MatchCollection links = Regex.Matches(page.Html, "href=\"/Lists.aspx#([^\"]+)\"");
            // Six links, two lists plus four items, and each must have a matching name anchor.
            Assert.Equal(6, links.Count);
            foreach (Match link in links)
                Assert.Contains("name=\"" + link.Groups[1].Value + "\"", page.Html);
        }

        [Fact]
        public void PageListOpensAnItemByItsHeadlineAndGoesBackToTheLists()
        {
            SiteClient page = Show("PageList", first + ";" + second);
            AssertInOrder(page.Html, "First", "One", "Two", "Second", "Three", "Four");
            Assert.DoesNotContain("Text of", page.Html);

            // Target finds the postback target of the link whose text is Four; a null argument
            // posts an empty __EVENTARGUMENT.
            page.PostBack(Target(page, "\">Four<"), null);
            Assert.True(page.Status == HttpStatusCode.OK, page.Error);
            AssertInOrder(page.Html, "<h2>Four</h2>", "Text of Four");
            // The detail view shows only the chosen item, so no other headline appears.
            Assert.DoesNotContain("Three", page.Html);

            page.PostBack(Target(page, "\">Back<"), null);
            AssertInOrder(page.Html, "First", "One", "Two", "Second", "Three", "Four");
            Assert.DoesNotContain("Text of", page.Html);
        }

        [Fact]
        public void RotatingListsSimpleShowsEachListAsARotatorItem()
        {
            SiteClient page = Show("RotatingListsSimple", second + ";" + first);
            AssertInOrder(page.Html, "rotatorItem", "Second", "Three", "Four", "rotatorItem", "First", "One", "Two");
            Assert.DoesNotContain("Text of", page.Html);
        }

        [Fact]
        public void RotatingListsExpandedShowsEachListAsARotatorItemWithContent()
        {
            SiteClient page = Show("RotatingListsExpanded", second + ";" + first);
            AssertInOrder(page.Html, "rotatorItem", "Second", "Three", "Text of Three", "Four", "Text of Four", "rotatorItem", "First", "One", "Text of One", "Two", "Text of Two");
        }

        [Fact]
        public void DisabledOtherProviderAndEmptyDisplays()
        {
            // The extra line Enabled=False replaces the toggle links with the RemoveNavigation and
            // getElementById('display') scripts.
            SiteClient page = Show("ExpandableLists", first, "Enabled=False");
            Assert.Contains("RemoveNavigation", page.Html);
            Assert.Contains("getElementById('display')", page.Html);
            Assert.DoesNotContain("javascript:toggle", page.Html);

            // A list in provider Lists2 is shown from its ID alone, with no provider line in the
            // display settings.
            string other = CreateList("Lists2", "Elsewhere", "Five");
            AssertInOrder(Show("SimpleList", other).Html, "Elsewhere", "Five");

            // Empty ListsIds renders the placeholder paragraph and no list headings.
            page = Show("SimpleList", "");
            Assert.Contains("<p class=\"emptyControl\">Select list</p>", page.Html);
            Assert.DoesNotContain("<h2>", page.Html);
        }

        private string CreateList(string provider, string name, params string[] headlines)
        {
            SiteClient admin = this.site.SignIn("admin");
            // CreateList leaves the browser on the list's add-item view; that address is kept so
            // each headline starts from a fresh GET of it.
            string id = admin.CreateList(provider, name);
            Uri itemInsert = admin.Url;
            foreach (string headline in headlines)
            {
                Assert.True(admin.Get(itemInsert.AbsoluteUri) == HttpStatusCode.OK, admin.Error);
                // Field finds the generated form names from control IDs, because the control
                // panel's naming prefix isn't fixed here.
                admin.PostBack(admin.Field("saveButton"), null, admin.Field("headline"), headline, admin.Field("content"), "Text of " + headline);
            }
            return id;
        }

        private SiteClient Show(string mode, string ids, params string[] lines)
        {
            // WriteAllLines overwrites the file, so each call replaces the previous settings.
            Directory.CreateDirectory(Path.Combine(this.site.Folder, "App_Data"));
            File.WriteAllLines(Path.Combine(this.site.Folder, "App_Data", "ListDisplay.txt"),
                new[] { "Mode=" + mode, "ListsIds=" + ids }.Concat(lines));
            SiteClient page = this.site.NewClient();
            // The failure message falls back to the whole page when it has no ASP.NET error
            // heading.
            Assert.True(page.Get("Lists.aspx") == HttpStatusCode.OK, page.Error ?? page.Html);
            return page;
        }

        private static string Target(SiteClient page, string after)
        {
            // Matches the encoded __doPostBack(&#39;target&#39;,&#39;&#39;) followed directly by
            // the given text, e.g. ">Four<"; with no match it returns an empty string.
            return Regex.Match(page.Html, "__doPostBack\\(&#39;([^&]*)&#39;,&#39;&#39;\\)" + after).Groups[1].Value;
        }

        private static void AssertInOrder(string html, params string[] texts)
        {
            int at = 0;
            foreach (string text in texts)
            {
                // Each search starts where the previous text was found, so a text missing from
                // that point on fails with the whole page in the message.
                at = html.IndexOf(text, at, StringComparison.Ordinal);
                Assert.True(at >= 0, text + " missing or out of order in " + html);
            }
        }
    }
}
