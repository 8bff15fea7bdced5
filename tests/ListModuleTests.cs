/*
 * Checks that ListModule reports the name, title and description the CMS reads, and exactly one
 * toolbox item: ListDisplay, shown as "Content List".
 */
using System.Linq;
using Telerik.Lists;
using Telerik.Lists.WebControls;
using Xunit;

namespace Telerik.Lists.Tests
{
    public class ListModuleTests
    {
        [Fact]
        public void TheCmsReadsTheModuleAndItsToolboxItem()
        {
            ListModule module = new ListModule();

            Assert.Equal("Lists", module.Name);
            Assert.Equal("Lists", module.Title);
            Assert.False(string.IsNullOrEmpty(module.Description));
            Telerik.Web.IToolboxItem item = module.Controls.Single();
            Assert.Equal(typeof(ListDisplay), item.ControlType);
            Assert.Equal("Content List", item.DisplayName);
        }
    }
}
