/*
 * Exercises ListManager with the providers TestData sets up: list create, rename and delete, item
 * ordinals and moves, paging and sorting, lookup by IDs, export and import, and reading back
 * through a second provider instance. NewList saves the list before adding one item per headline,
 * each with content "<p>headline</p>". Headlines reads item headlines back in the order
 * GetListItems returns them. The "Paging" and "Import" providers keep their data apart from
 * "Lists".
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using Telerik.Lists.Data;
using Xunit;

namespace Telerik.Lists.Tests
{
    public class ProviderTests
    {
        private readonly ListManager manager = TestData.Manager("Lists");

        private INamedList NewList(string name, params string[] headlines)
        {
            INamedList list = this.manager.CreateList(name);
            // The list is saved before its items are created, and each item is made from list.ID.
            this.manager.SaveList(list);
            foreach (string headline in headlines)
            {
                IListItem item = this.manager.CreateListItem(list.ID);
                item.Headline = headline;
                item.Content = "<p>" + headline + "</p>";
                this.manager.SaveListItem(item);
            }
            return list;
        }

        private string[] Headlines(Guid listId)
        {
            return this.manager.GetListItems(listId).Cast<IListItem>().Select(i => i.Headline).ToArray();
        }

        [Fact]
        public void AListIsCreatedRenamedAndDeletedWithItsItems()
        {
            INamedList list = NewList("News", "a");
            // Created is read back from the stored list, so saving must set it.
            Assert.NotEqual(DateTime.MinValue, this.manager.GetList(list.ID).Created);

            INamedList stored = this.manager.GetList(list.ID);
            stored.Name = "Offers";
            this.manager.SaveList(stored);
            Assert.Equal("Offers", this.manager.GetList(list.ID).Name);

            // The item ID is taken before the delete, so 349 can show that deleting a list also
            // removes its items.
            Guid itemId = ((IListItem)this.manager.GetListItems(list.ID)[0]).ID;
            this.manager.DeleteList(list.ID);
            Assert.Null(this.manager.GetList(list.ID));
            Assert.Null(this.manager.GetListItem(itemId));
        }

        [Fact]
        public void ItemsAreAddedEditedDeletedAndMovedInOrdinalOrder()
        {
            INamedList list = NewList("Steps", "one", "two", "three");
            IListItem[] items = this.manager.GetList(list.ID).Items.Cast<IListItem>().ToArray();
            // Items get ordinals 0, 1, 2 in the order they were saved.
            Assert.Equal(new[] { 0, 1, 2 }, items.Select(i => i.Ordinal));
            Assert.All(items, i => Assert.Equal(list.ID, i.Parent.ID));

            IListItem two = this.manager.GetListItem(items[1].ID);
            two.Headline = "TWO";
            this.manager.SaveListItem(two);
            this.manager.MoveItemUp(two.ID);
            Assert.Equal(new[] { "TWO", "one", "three" }, Headlines(list.ID));
            // TWO is already first and "three" already last, so these two moves leave the order
            // unchanged.
            this.manager.MoveItemUp(two.ID);
            this.manager.MoveItemDown(items[2].ID);
            Assert.Equal(new[] { "TWO", "one", "three" }, Headlines(list.ID));
            this.manager.MoveItemDown(two.ID);
            Assert.Equal(new[] { "one", "TWO", "three" }, Headlines(list.ID));

            this.manager.DeleteListItem(items[0].ID);
            Assert.Equal(new[] { "TWO", "three" }, Headlines(list.ID));
            // Two items remain, yet the next new item gets ordinal 3, so it is not taken from the
            // item count.
            Assert.Equal(3, this.manager.CreateListItem(list.ID).Ordinal);
        }

        [Fact]
        public void ListsArePagedAndSortedWithTheirTotal()
        {
            ListManager paging = TestData.Manager("Paging");
            foreach (string name in new[] { "b", "c", "a" })
                paging.SaveList(paging.CreateList(name));

            // Sorted by name descending the lists are c, b, a; start index 1 with size 2 gives b,
            // a. Size -1 at 386 returns all 3.
            IList page = paging.GetLists(1, 2, "Name DESC");
            Assert.Equal(new[] { "b", "a" }, page.Cast<INamedList>().Select(l => l.Name));
            Assert.Equal(3, paging.SelectCount());
            Assert.Equal(3, paging.GetLists(0, -1, "Name").Count);
        }

        [Fact]
        public void ListsByIdsComeInTheOrderGivenWithoutUnknownIds()
        {
            INamedList first = NewList("first"), second = NewList("second");

            // The unknown Guid is skipped, and the rest keep the order of the arguments.
            IList lists = this.manager.GetListsByIds(second.ID, Guid.NewGuid(), first.ID);

            Assert.Equal(new[] { second.ID, first.ID }, lists.Cast<INamedList>().Select(l => l.ID));
        }

        [Fact]
        public void ExportThenImportIntoAnEmptyProviderKeepsIdsAndItemOrder()
        {
            INamedList list = NewList("Exported", "x", "y", "z");
            // Moving x down gives the order y, x, z.
            this.manager.MoveItemDown(((IListItem)this.manager.GetListItems(list.ID)[0]).ID);
            DataSet exported = new ListModule().Export();
            DataTable items = exported.Tables["ListItems"];
            // The ListItems rows are reversed, so the import has to restore item order from
            // Ordinal, not from row order.
            object[][] rows = items.Rows.Cast<DataRow>().Select(r => r.ItemArray).Reverse().ToArray();
            items.Clear();
            foreach (object[] row in rows)
                items.Rows.Add(row);

            ListManager target = TestData.Manager("Import");
            target.Provider.Import(exported);

            Assert.Equal("Exported", target.GetList(list.ID).Name);
            // The target must give the source's order y, x, z.
            Assert.Equal(Headlines(list.ID), target.GetListItems(list.ID).Cast<IListItem>().Select(i => i.Headline));
        }

        [Fact]
        public void ASecondProviderInstanceReadsBackWhatTheFirstWrote()
        {
            INamedList list = NewList("Persisted", "kept");
            this.manager.Provider.SetVariable("Test", "value");

            // A separate instance named "Lists" on the given data file must see the list, its item
            // and the variable, so the first instance's writes reach that file.
            XmlListProvider second = new XmlListProvider();
            second.Initialize("Lists", new NameValueCollection { { "dataFile", "~/App_Data/Lists.xml" } });

            Assert.Equal("Persisted", second.GetList(list.ID).Name);
            Assert.Equal("kept", ((IListItem)second.GetListItems(list.ID)[0]).Headline);
            Assert.Equal("value", second.GetVariable("Test"));
        }
    }
}
