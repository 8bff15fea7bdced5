using System;
using System.Collections;
using System.Configuration.Provider;
using System.Collections.Specialized;
using System.Data;
using Telerik.Lists.Resources;

namespace Telerik.Lists
{

	/// <summary>
	/// Describes the data access layer for the Lists module. NOTE: This class extends ProviderBase. 
	/// </summary>
	public abstract class ListProvider : ProviderBase
	{
		private string ctrlPnlAllListsTemplate;
		private string ctrlPnlListItemsTemplate;
		private string commandPanelTemplate;
		private string ctrlPnlListEditorTemplate;
		private string ctrlPnlListItemEditorTemplate;
		private string ctrlPnlListSelectorDialogTemplate;
		private string ctrlPnlPermissionsTemplate;

		private string simpleListTemplate;
		private string anchorListTemplate;
		private string expandableListTemplate;
		private string expandedListTemplate;
		private string pageListTemplate;
		
		private string rotatingListsSimpleTemplate;
		private string rotatingListsExpandedTemplate;

		private string securityProviderName;

		private bool visible;

		#region Abstract methods
		//Variables methods
		public abstract string GetVariable(string name);
		public abstract string GetVariable(string name, bool global);
		public abstract void SetVariable(string name, string value);
		public abstract void SetVariable(string name, string value, bool global);

		public abstract string Application { get; }

		//List methods
		public abstract INamedList CreateList();
		public abstract INamedList CreateList(string name);

		public abstract void SaveList(INamedList list);

		public abstract void DeleteList(INamedList list);
		public abstract void DeleteList(Guid id);

		public abstract INamedList GetList(Guid id);
		
		public abstract IList GetLists();
		public abstract IList GetLists(string sortExp);
		public abstract IList GetLists(int from, int max, ref int total);
		public abstract IList GetLists(int from, int max, ref int total, string sortExp);
		public abstract IList GetListsByIds(params Guid[] ids);

		
		//ListItem methods
		public abstract IListItem CreateListItem();
		public abstract IListItem CreateListItem(Guid parentId);
		public abstract IListItem CreateListItem(INamedList parent);

		public abstract void SaveListItem(IListItem item);

		public abstract void DeleteListItem(IListItem item);
		public abstract void DeleteListItem(Guid id);

		public abstract void MoveItemUp(Guid id);
		public abstract void MoveItemDown(Guid id);
		
		public abstract IListItem GetListItem(Guid id);

		public abstract IList GetListItems(Guid parentId);
		public abstract IList GetListItems(INamedList parent);
		#endregion


		#region Properties
		public virtual string CtrlPnlAllListsTemplate { get {return this.ctrlPnlAllListsTemplate;} }
		public virtual string CtrlPnlListItemsTemplate { get {return this.ctrlPnlListItemsTemplate;} }
		public virtual string CtrlPnlListEditorTemplate { get {return this.ctrlPnlListEditorTemplate;} }
		public virtual string CommandPanelTemplate { get { return this.commandPanelTemplate; } }
		public virtual string CtrlPnlListItemEditorTemplate { get { return this.ctrlPnlListItemEditorTemplate; } }
		public virtual string CtrlPnlListSelectorDialogTemplate { get { return this.ctrlPnlListSelectorDialogTemplate; } }
		public virtual string CtrlPnlPermissionsTemplate { get { return this.ctrlPnlPermissionsTemplate; } }

		public virtual string SimpleListTemplate { get {return this.simpleListTemplate;} }
		public virtual string AnchorListTemplate { get { return this.anchorListTemplate; } }
		public virtual string ExpandableListTemplate { get { return this.expandableListTemplate; } }
		public virtual string ExpandedListTemplate { get { return this.expandedListTemplate; } }
		public virtual string PageListTemplate { get { return this.pageListTemplate; } }
		
		/// <summary>
		/// These two template paths can also be set after initialization, unlike the other
		/// templates, which are read-only once loaded.
		/// </summary>
		public virtual string RotatingListsSimpleTemplate { get { return this.rotatingListsSimpleTemplate; } set { this.rotatingListsSimpleTemplate = value; } }
		public virtual string RotatingListsExpandedTemplate { get { return this.rotatingListsExpandedTemplate; } set { this.rotatingListsExpandedTemplate = value; } }

		public virtual string SecurityProviderName { get { return this.securityProviderName; } }

		public virtual bool Visible {get {return this.visible;} }
		#endregion


		#region Public methods
		
		/// <summary>
		/// Exports all lists and list items into a DataSet
		/// </summary>
		/// <returns>A DataSet containing all lists and list items.</returns>
		public virtual DataSet Export()
		{
			// The DataSet is named after the provider, and its table and column names are the
			// layout that Import reads back.
			DataSet res = new DataSet(this.Name);
			DataTable lists = new DataTable("NamedLists");
			res.Tables.Add(lists);
			lists.Columns.Add("ID", typeof(Guid));
			lists.Columns.Add("Name", typeof(string));
			DataTable items = new DataTable("ListItems");
			res.Tables.Add(items);
			items.Columns.Add("ID", typeof(Guid));
			items.Columns.Add("ParentID", typeof(Guid));
			items.Columns.Add("Content", typeof(string));
			items.Columns.Add("Headline", typeof(string));
			items.Columns.Add("Ordinal", typeof(int));


			IList allLists = this.GetLists();

			foreach (INamedList list in allLists)
			{
				DataRow row = lists.NewRow();
				row["ID"] = list.ID;
				row["Name"] = list.Name;
				lists.Rows.Add(row);

				foreach (IListItem item in list.Items)
				{
					DataRow itrow = items.NewRow();
					itrow["ID"] = item.ID;
					// Each item needs a non-null Parent, because its ID becomes the ParentID that
					// Import uses to reattach the item to its list.
					itrow["ParentID"] = item.Parent.ID;
					itrow["Content"] = item.Content;
					itrow["Headline"] = item.Headline;
					itrow["Ordinal"] = item.Ordinal;
					items.Rows.Add(itrow);
				}
			}

			return res;
		}

		/// <summary>
		/// Imports all lists and list items from a DataSet
		/// </summary>
		/// <param name="dataSet">A DataSet containing the lists to import.</param>
		public virtual void Import(DataSet dataSet)
		{
			DataTable lists = dataSet.Tables["NamedLists"];
			DataTable items = dataSet.Tables["ListItems"];
			//Sort the itemos by Ordinal
			items.DefaultView.Sort = "ParentID, Ordinal ASC";
			// The relation is added without constraints, so the import does not require every item
			// row to have a matching list row or the ID column to be unique. Adding it a second
			// time to the same DataSet throws, because the relation name would be duplicated.
			dataSet.Relations.Add(new DataRelation("NamedListItems", lists.Columns["ID"], items.Columns["ParentID"], false));
			
			foreach (DataRow listRow in lists.Rows)
			{
				INamedList list = this.CreateList((string)listRow["Name"]);
				// The ID from the table overrides the one made by CreateList before the first
				// save, so the imported list keeps its identity and its items can be matched to it
				// by ParentID.
				list.ID = (System.Guid)listRow["ID"];
				this.SaveList(list);
                int index = 0;
				// Only item rows whose ParentID matches this list's ID are returned here, so items
				// pointing at a list absent from the NamedLists table are never imported.
				// GetChildRows ignores the DefaultView sort, so the rows are put in Ordinal order here.
				DataRow[] itemRows = listRow.GetChildRows("NamedListItems");
				Array.Sort(itemRows, delegate(DataRow a, DataRow b) { return Convert.ToInt32(a["Ordinal"]).CompareTo(Convert.ToInt32(b["Ordinal"])); });
				foreach (DataRow itemRow in itemRows)
				{
					IListItem item = this.CreateListItem(list.ID);
					item.ID = (System.Guid)itemRow["ID"];
					// A DBNull cell in Content, Headline or Name throws InvalidCastException on
					// this cast, which stops the import partway through and leaves earlier lists
					// already saved.
					item.Content = (string)itemRow["Content"];
					item.Headline = (string)itemRow["Headline"];
					// Ordinals are renumbered from zero within each list in the order the child
					// rows are sorted, so gaps or duplicates in the imported Ordinal column do not
					// carry over. For example, imported ordinals 3, 7 and 7 become 0, 1 and 2.
					item.Ordinal = index++;
					this.SaveListItem(item);
				}
			}
		}
		#endregion


		#region ProviderBase Members
		/// <summary>
		/// Initializes the provider.
		/// </summary>
		/// <param name="name">The friendly name of the provider.</param>
		/// <param name="config">A collection of the name/value pairs representing the provider-specific attributes specified in the configuration for this provider.</param>
		/// <exception cref="ArgumentNullException">The name of the provider is null.</exception>
		/// <exception cref="ArgumentException">The name of the provider has a length of zero.</exception>
		/// <exception cref="InvalidOperationException">An attempt is made to call <see cref="M:System.Configuration.Provider.ProviderBase.Initialize(System.String,System.Collections.Specialized.NameValueCollection)"></see> on a provider after the provider has already been initialized.</exception>
		public override void Initialize(String name, NameValueCollection config)
		{
			// Initialize values from web.config.
            base.Initialize(name, config);
			// When visible is absent or empty, Visible keeps its default of false. Any other value
			// goes to bool.Parse, which accepts only "true" or "false", ignoring case and
			// surrounding whitespace, and throws FormatException otherwise.
			String visible = config["visible"];
			this.securityProviderName = config["securityProviderName"];
			if (!String.IsNullOrEmpty(visible))
				this.visible = bool.Parse(visible);
            // This runs after base.Initialize, so an initialization error stops the call before
            // any template paths are set.
            LoadTemplates(config);
		}
		#endregion

		/// <summary>
		/// Admin views default to paths under the admin folder and display views to the common
		/// folder. Overrides can change either set by replacing this method.
		/// </summary>
		protected virtual void LoadTemplates(NameValueCollection config)
		{
			string listPath = "~/Sitefinity/Admin/ControlTemplates/Lists/";
            string commonListPath = "~/Sitefinity/ControlTemplates/Lists/";
			
			this.ctrlPnlAllListsTemplate = this.GetStringValue(config, "ctrlPnlAllListsTemplate", listPath +"AllListsTemplate.ascx");
			this.ctrlPnlListEditorTemplate = this.GetStringValue(config, "ctrlPnlListEditorTemplate", listPath + "ListEditorTemplate.ascx");
			this.ctrlPnlListItemsTemplate = this.GetStringValue(config, "ctrlPnlListItemsTemplate", listPath + "ListItemsTemplate.ascx");
			this.commandPanelTemplate = this.GetStringValue(config, "commandPanelTemplate", listPath + "CommandPanelTemplate.ascx");
			this.ctrlPnlListItemEditorTemplate = this.GetStringValue(config, "ctrlPnlListItemEditorTemplate", listPath + "ListItemEditorTemplate.ascx");
			this.ctrlPnlListSelectorDialogTemplate = this.GetStringValue(config, "ctrlPnlListSelectorDialogTemplate", listPath + "ListSelectorTemplate.ascx");
			this.ctrlPnlPermissionsTemplate = this.GetStringValue(config, "ctrlPnlPermissionsTemplate", listPath + "ControlPanelPermissionsTemplate.ascx");

			this.anchorListTemplate = this.GetStringValue(config, "anchorListTemplate", commonListPath + "AnchorListTemplate.ascx");
			this.expandableListTemplate = this.GetStringValue(config, "expandableListTemplate", commonListPath + "ExpandableListTemplate.ascx");
			this.expandedListTemplate = this.GetStringValue(config, "expandedListTemplate", commonListPath + "ExpandedListTemplate.ascx");
            this.pageListTemplate = this.GetStringValue(config, "pageListTemplate", commonListPath + "PageListTemplate.ascx");
			this.simpleListTemplate = this.GetStringValue(config, "simpleListTemplate", commonListPath + "SimpleListTemplate.ascx");
            this.rotatingListsSimpleTemplate = this.GetStringValue(config, "rotatingListsSimpleTemplate", commonListPath + "RotatingListsSimpleTemplate.ascx");
            this.rotatingListsExpandedTemplate = this.GetStringValue(config, "rotatingListsExpandedTemplate", commonListPath + "RotatingListsExpandedTemplate.ascx");

		}

		protected string GetStringValue(NameValueCollection config, string valueName, string defaultValue)
		{
			// A key that is present but empty returns the empty string; only a key missing from
			// the configuration falls back to the default path.
			string result = config[valueName];
			if (result == null)
				return defaultValue;
			return result;
		}
	}
}
