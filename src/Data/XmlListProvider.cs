/*
 * Keeps named lists, their items and name/value variables in three tables of one DataSet, which
 * Initialize loads from an XML file and Save writes back whole, with its schema, after each
 * change. Each method that reads or changes the tables locks on that DataSet, so concurrent
 * requests on one provider take turns. Reads build new NamedList and ListItem objects from rows,
 * so edits to those objects reach the file only when SaveList or SaveListItem copies them back.
 * Items point to their list by ParentID and keep their place in Ordinal, which CreateListItem,
 * MoveItemUp and MoveItemDown maintain.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.IO;
using System.Web.Hosting;
using Telerik.Cms.Web;
using Telerik.Security;

namespace Telerik.Lists.Data
{
    /// <summary>
    /// A list provider that keeps its lists, items and variables in a DataSet stored as an XML
    /// file. The file's path is the "dataFile" setting of the provider's configuration; an
    /// app-relative path ("~/App_Data/Lists.xml") maps under the site. The file is read once and
    /// written after each change.
    /// </summary>
    public class XmlListProvider : ListProvider
    {
        /// <summary>
        /// Absolute path of the XML file, mapped once in Initialize and reused by every Save.
        /// </summary>
        private string dataFile;
        /// <summary>
        /// The one in-memory copy of all data and the lock object of this class; it is null until
        /// Initialize runs, so Initialize must come before any member that touches the tables.
        /// </summary>
        private DataSet data;

        public override void Initialize(string name, NameValueCollection config)
        {
            base.Initialize(name, config);
            // With no dataFile setting, a provider named Xml uses ~/App_Data/Xml.xml.
            this.dataFile = MapPath(config["dataFile"] ?? "~/App_Data/" + name + ".xml");
            // The tables are built before reading, so they have column types and primary keys even
            // when no file exists yet; a missing file leaves them empty and nothing is written
            // until the first Save.
            this.data = CreateDataSet();
            if (File.Exists(this.dataFile))
                this.data.ReadXml(this.dataFile);
        }

        private static string MapPath(string path)
        {
            // Only paths starting with "~/" are mapped; any other path is used as given.
            if (!path.StartsWith("~/"))
                return path;
            // Outside ASP.NET hosting, "~/App_Data/Lists.xml" becomes App_Data/Lists.xml under the
            // AppDomain's base directory.
            return HostingEnvironment.IsHosted ? HostingEnvironment.MapPath(path) : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path.Substring(2));
        }

        private static DataSet CreateDataSet()
        {
            DataSet set = new DataSet("Lists");
            DataTable lists = set.Tables.Add("NamedLists");
            lists.Columns.Add("ID", typeof(Guid));
            lists.Columns.Add("Name", typeof(string));
            lists.Columns.Add("Created", typeof(DateTime));
            lists.Columns.Add("Owner", typeof(string));
            // The primary key is what lets Rows.Find look a list up by its Guid.
            lists.PrimaryKey = new DataColumn[] { lists.Columns["ID"] };
            DataTable items = set.Tables.Add("ListItems");
            items.Columns.Add("ID", typeof(Guid));
            items.Columns.Add("ParentID", typeof(Guid));
            items.Columns.Add("Headline", typeof(string));
            items.Columns.Add("Content", typeof(string));
            items.Columns.Add("Ordinal", typeof(int));
            items.PrimaryKey = new DataColumn[] { items.Columns["ID"] };
            // This table has no primary key; FindVariable scans it for the Application and Name
            // pair.
            DataTable variables = set.Tables.Add("Variables");
            variables.Columns.Add("Application", typeof(string));
            variables.Columns.Add("Name", typeof(string));
            variables.Columns.Add("Value", typeof(string));
            return set;
        }

        private DataTable Lists
        {
            get { return this.data.Tables["NamedLists"]; }
        }

        private DataTable Items
        {
            get { return this.data.Tables["ListItems"]; }
        }

        private void Save()
        {
            // Needed so the first save into a missing folder works; an existing folder is left as
            // is.
            Directory.CreateDirectory(Path.GetDirectoryName(this.dataFile));
            this.data.WriteXml(this.dataFile, XmlWriteMode.WriteSchema);
        }

        #region Variables

        public override string Application
        {
            // Non-global variables are stored under this value; it is "/" when the code is not
            // hosted.
            get { return HostingEnvironment.ApplicationVirtualPath ?? "/"; }
        }

        public override string GetVariable(string name)
        {
            return GetVariable(name, false);
        }

        public override string GetVariable(string name, bool global)
        {
            lock (this.data)
            {
                DataRow row = FindVariable(name, global);
                // Gives null when the name has no row in the chosen scope.
                return row == null ? null : (string)row["Value"];
            }
        }

        public override void SetVariable(string name, string value)
        {
            SetVariable(name, value, false);
        }

        public override void SetVariable(string name, string value, bool global)
        {
            lock (this.data)
            {
                DataRow row = FindVariable(name, global);
                // A new row gets Application and Name from Rows.Add; global variables get an empty
                // Application, so every application using the file shares them.
                if (row == null)
                    row = this.data.Tables["Variables"].Rows.Add(global ? string.Empty : this.Application, name);
                row["Value"] = value;
                Save();
            }
        }

        private DataRow FindVariable(string name, bool global)
        {
            // A global and a non-global variable with the same name are two separate rows, for
            // example ("", "Theme") and ("/", "Theme").
            string application = global ? string.Empty : this.Application;
            foreach (DataRow row in this.data.Tables["Variables"].Rows)
            {
                // String == compares ordinally, so names are case-sensitive.
                if ((string)row["Application"] == application && (string)row["Name"] == name)
                    return row;
            }
            return null;
        }

        #endregion

        #region Lists

        public override INamedList CreateList()
        {
            return CreateList(string.Empty);
        }

        public override INamedList CreateList(string name)
        {
            // The list is not stored here; it reaches the table and file only through SaveList.
            NamedList list = new NamedList(this);
            list.ID = Guid.NewGuid();
            list.Name = name;
            list.Created = DateTime.Now;
            list.Owner = SecurityManager.GetCurrentUserName();
            return list;
        }

        public override void SaveList(INamedList list)
        {
            lock (this.data)
            {
                // Insert or update: Find gives null for a new id, and Rows.Add then creates a row
                // holding only the ID, which the next lines fill.
                DataRow row = this.Lists.Rows.Find(list.ID) ?? this.Lists.Rows.Add(list.ID);
                row["Name"] = list.Name;
                row["Created"] = list.Created;
                row["Owner"] = list.Owner;
                Save();
            }
        }

        public override void DeleteList(INamedList list)
        {
            DeleteList(list.ID);
        }

        public override void DeleteList(Guid id)
        {
            lock (this.data)
            {
                // Select returns an array, so deleting rows while looping over it does not change
                // what is looped over; the items go together with their list.
                foreach (DataRow item in this.Items.Select(ParentFilter(id)))
                    item.Delete();
                DataRow row = this.Lists.Rows.Find(id);
                if (row != null)
                    row.Delete();
                // AcceptChanges removes the rows marked by Delete from Rows; left there, they
                // would still be counted, and reading a field of a deleted row throws.
                this.data.AcceptChanges();
                Save();
            }
        }

        public override INamedList GetList(Guid id)
        {
            lock (this.data)
            {
                DataRow row = this.Lists.Rows.Find(id);
                return row == null ? null : ToList(row);
            }
        }

        public override IList GetLists()
        {
            return GetLists(string.Empty);
        }

        public override IList GetLists(string sortExp)
        {
            int total = 0;
            // A max of -1 means all lists; the total is not returned.
            return GetLists(0, -1, ref total, sortExp);
        }

        public override IList GetLists(int from, int max, ref int total)
        {
            return GetLists(from, max, ref total, string.Empty);
        }

        /// <summary>
        /// Gets the lists sorted by a grid's sort expression ("Name", "Created DESC", ...), from
        /// the row at from, at most max of them (-1 for all); total is the count of all lists.
        /// </summary>
        public override IList GetLists(int from, int max, ref int total, string sortExp)
        {
            lock (this.data)
            {
                // The sort expression uses DataView.Sort syntax; CurrentRows leaves out rows
                // marked deleted.
                DataView view = new DataView(this.Lists, null, sortExp, DataViewRowState.CurrentRows);
                total = view.Count;
                List<INamedList> result = new List<INamedList>();
                // Example: with 25 lists, from 20 and max 10, i runs 20 to 24, so 5 lists come
                // back and total is 25; a from past the end or a max of 0 gives an empty list.
                for (int i = from; i < view.Count && (max < 0 || i < from + max); i++)
                    result.Add(ToList(view[i].Row));
                return result;
            }
        }

        /// <summary>Gets the lists in the order of the ids given; unknown ids are skipped.</summary>
        public override IList GetListsByIds(params Guid[] ids)
        {
            List<INamedList> result = new List<INamedList>();
            foreach (Guid id in ids)
            {
                // Each id takes the lock on its own; a repeated id gives its list twice.
                INamedList list = GetList(id);
                if (list != null)
                    result.Add(list);
            }
            return result;
        }

        private NamedList ToList(DataRow row)
        {
            NamedList list = new NamedList(this);
            list.ID = (Guid)row["ID"];
            list.Name = row["Name"] as string;
            // A row read from a file without a Created value gets DateTime.MinValue, and a missing
            // Name or Owner becomes null.
            list.Created = row["Created"] is DateTime ? (DateTime)row["Created"] : DateTime.MinValue;
            list.Owner = row["Owner"] as string;
            return list;
        }

        #endregion

        #region List items

        public override IListItem CreateListItem()
        {
            ListItem item = new ListItem();
            // The item has no Parent and Ordinal 0; SaveListItem reads Parent.ID, so Parent must
            // be set before saving.
            item.ID = Guid.NewGuid();
            return item;
        }

        public override IListItem CreateListItem(Guid parentId)
        {
            return CreateListItem(GetList(parentId));
        }

        /// <summary>Creates an item placed after the last item of the parent list.</summary>
        public override IListItem CreateListItem(INamedList parent)
        {
            IListItem item = CreateListItem();
            item.Parent = parent;
            lock (this.data)
            {
                // MAX over no matching rows gives DBNull, so a list's first item gets 0; ordinals
                // 0, 1 and 4 give 5, and gaps are kept.
                object last = this.Items.Compute("MAX(Ordinal)", ParentFilter(parent.ID));
                item.Ordinal = last is int ? (int)last + 1 : 0;
            }
            return item;
        }

        public override void SaveListItem(IListItem item)
        {
            lock (this.data)
            {
                // Insert or update, as in SaveList.
                DataRow row = this.Items.Rows.Find(item.ID) ?? this.Items.Rows.Add(item.ID);
                row["ParentID"] = item.Parent.ID;
                row["Headline"] = item.Headline;
                row["Content"] = item.Content;
                row["Ordinal"] = item.Ordinal;
                Save();
            }
        }

        public override void DeleteListItem(IListItem item)
        {
            DeleteListItem(item.ID);
        }

        public override void DeleteListItem(Guid id)
        {
            lock (this.data)
            {
                DataRow row = this.Items.Rows.Find(id);
                if (row != null)
                {
                    // An unknown id changes nothing and writes no file.
                    row.Delete();
                    this.data.AcceptChanges();
                    Save();
                }
            }
        }

        public override void MoveItemUp(Guid id)
        {
            // Items with a smaller Ordinal, largest first, so the first one found is the nearest
            // above.
            Swap(id, "<", "DESC");
        }

        public override void MoveItemDown(Guid id)
        {
            // Items with a larger Ordinal, smallest first, so the first one found is the nearest
            // below.
            Swap(id, ">", "ASC");
        }

        /// <summary>Swaps the Ordinal of the item with its nearest neighbour in the same list.</summary>
        private void Swap(Guid id, string comparison, string order)
        {
            lock (this.data)
            {
                DataRow row = this.Items.Rows.Find(id);
                if (row == null)
                    return;
                // Example: ordinals 0, 3 and 7 in one list; moving the 7 up selects 3 and then 0
                // in DESC order, so it swaps with the 3. Because the comparison is strict, an item
                // with an equal Ordinal is never picked.
                DataRow[] neighbours = this.Items.Select(ParentFilter((Guid)row["ParentID"]) + " AND Ordinal " + comparison + " " + (int)row["Ordinal"], "Ordinal " + order);
                // The first item moved up, or the last moved down, has no neighbour: nothing
                // changes and nothing is saved.
                if (neighbours.Length == 0)
                    return;
                object ordinal = row["Ordinal"];
                row["Ordinal"] = neighbours[0]["Ordinal"];
                neighbours[0]["Ordinal"] = ordinal;
                Save();
            }
        }

        public override IListItem GetListItem(Guid id)
        {
            lock (this.data)
            {
                DataRow row = this.Items.Rows.Find(id);
                // GetList locks the same object again; Monitor locks are re-entrant on one thread,
                // so this does not block.
                return row == null ? null : ToItem(row, GetList((Guid)row["ParentID"]));
            }
        }

        public override IList GetListItems(Guid parentId)
        {
            // An unknown parent id makes GetList return null, which gives an empty list.
            return GetListItems(GetList(parentId));
        }

        /// <summary>Gets the items of the list in Ordinal order, each with Parent set.</summary>
        public override IList GetListItems(INamedList parent)
        {
            List<IListItem> result = new List<IListItem>();
            if (parent == null)
                return result;
            lock (this.data)
            {
                foreach (DataRow row in this.Items.Select(ParentFilter(parent.ID), "Ordinal ASC"))
                    result.Add(ToItem(row, parent));
            }
            return result;
        }

        private static ListItem ToItem(DataRow row, INamedList parent)
        {
            ListItem item = new ListItem();
            item.ID = (Guid)row["ID"];
            item.Headline = row["Headline"] as string;
            item.Content = row["Content"] as string;
            item.Ordinal = (int)row["Ordinal"];
            item.Parent = parent;
            return item;
        }

        private static string ParentFilter(Guid parentId)
        {
            // Guid's default format gives a filter such as ParentID = '<guid>', which the
            // DataColumn expression compares against the Guid column.
            return "ParentID = '" + parentId + "'";
        }

        #endregion

        #region NamedList class

        /// <summary>A list of this provider; its items are read from the provider.</summary>
        private class NamedList : INamedList, IOwnership
        {
            private readonly XmlListProvider provider;

            public NamedList(XmlListProvider provider)
            {
                this.provider = provider;
            }

            public Guid ID { get; set; }
            public string Name { get; set; }
            public DateTime Created { get; set; }
            public string Owner { get; set; }

            public IList Items
            {
                // Re-read from the provider on each get, so it shows the items as saved, as new
                // objects each time.
                get { return this.provider.GetListItems(this); }
            }
        }

        #endregion

        #region ListItem class

        private class ListItem : IListItem
        {
            public Guid ID { get; set; }
            public string Headline { get; set; }
            public string Content { get; set; }
            public int Ordinal { get; set; }
            public INamedList Parent { get; set; }

            /// <summary>Whether the stored content holds links that are resolved when it is shown.</summary>
            public bool HasDynamicLinks
            {
                // Worked out from Content on each read; it is not stored in the file.
                get { return LinkParser.HasDynamicLinks(this.Content); }
            }
        }

        #endregion
    }
}
