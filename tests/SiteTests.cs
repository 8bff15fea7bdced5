/*
 * Checks the running example site through the shared fixture: a signed-in admin can open the Lists
 * module page, and an anonymous visitor asking for an admin page ends on the login page.
 */
using System.Net;
using Xunit;

namespace Telerik.Lists.Tests
{
    [Collection("Site")]
    public class SiteTests
    {
        private readonly SiteFixture site;

        public SiteTests(SiteFixture site)
        {
            this.site = site;
        }

        [Fact]
        public void TheAdminSignsInAndOpensTheModulePage()
        {
            SiteClient browser = this.site.SignIn("admin");

            HttpStatusCode status = browser.Get("Sitefinity/Admin/Modules.aspx?module=Lists");
            Assert.True(status == HttpStatusCode.OK, status + ": " + browser.Error);
        }

        [Fact]
        public void AnAnonymousVisitorIsSentToTheLoginPage()
        {
            SiteClient browser = this.site.NewClient();

            Assert.Equal(HttpStatusCode.OK, browser.Get("Sitefinity/Admin/Modules.aspx"));
            // The status alone can't tell the login page from the admin page, so the final path is
            // checked too.
            Assert.Equal("/Login.aspx", browser.Url.AbsolutePath);
        }
    }
}
