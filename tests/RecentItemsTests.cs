/*
 * Checks ListModule.GetRecentItems under a fake HttpContext user; Dispose clears
 * HttpContext.Current so later tests don't inherit that user.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Web;
using Telerik.Personalization;
using Xunit;

namespace Telerik.Lists.Tests
{
    public class RecentItemsTests : IDisposable
    {
        public void Dispose()
        {
            HttpContext.Current = null;
        }

        [Fact]
        public void RecentItemsSkipHiddenProvidersMatchTheOwnerInAnyCaseAndStopAtTheCount()
        {
            Assert.False(ListManager.Providers["Import"].Visible);
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(TextWriter.Null));
            HttpContext.Current.User = new GenericPrincipal(new GenericIdentity("RecentOwner"), new[] { "Administrators" });
            // Two lists go to Lists and one to the hidden Import provider; each title starts with
            // its provider name, so Substring(0, 5) tells "Lists" from "Impor".
            foreach (string provider in new[] { "Lists", "Lists", "Import" })
            {
                ListManager manager = TestData.Manager(provider);
                manager.SaveList(manager.CreateList(provider + DateTime.Now.Ticks));
            }

            ListModule module = new ListModule();
            // The owner is passed in lower case yet matches "RecentOwner"; count 0 returns both
            // Lists entries and not the Import one.
            Assert.Equal(new[] { "Lists", "Lists" }, module.GetRecentItems("recentowner", 0).Select(i => i.Title.Substring(0, 5)));
            Assert.Single(module.GetRecentItems("recentowner", 1));
        }
    }
}
