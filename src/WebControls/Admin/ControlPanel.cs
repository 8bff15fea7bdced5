/*
 * An ASP.NET server control for administering named lists: a paged grid of all lists, a single
 * list with its items and editors, and a permissions page. CreateChildControls picks a builder
 * from the current DisplayMode, and each builder fills a typed container from a template: a file
 * at a path the provider supplies if that file exists, otherwise a built-in default. Button, grid,
 * repeater and editor handlers change Mode, which marks the child controls for rebuilding so the
 * next build shows the new view. Provider name, list id, mode, selected item and the saved
 * previous mode travel between postbacks in control state. One ListManager is created per provider
 * and is handed to every ObjectDataSource through ObjectCreating.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.ComponentModel;
using Telerik.Web;
using Telerik.Lists.Security;
using Telerik.Security;
using Telerik.Security.Permissions;
using Telerik.Security.WebControls;
using Telerik.Cms.Web.UI;
using Telerik.Personalization;
using Telerik.Cms.Engine;

namespace Telerik.Lists.WebControls.Admin
{
	/// <summary>
	/// Admin panel whose whole tree is rebuilt from scratch whenever Mode or ProviderName changes,
	/// so child controls and their event wiring never outlive one view.
	/// </summary>
	[ToolboxItem(false)]
	[Obsolete("This class is obsolete. Use ListsControlPanel class instead.")]
	public class ControlPanel : ControlPanelBase
	{
		/// <summary>
		/// Selects which view CreateChildControls builds; AllLists is the zero value, so a fresh
		/// control with no saved state shows the list grid.
		/// </summary>
		public enum DisplayMode : int {AllLists, ViewList, NewList, EditList, NewItem, EditItem, Permissions}

		/// <summary>
		/// Occurs when a list is saved or deleted.
		/// </summary>
		[Category("Action")]
		public event EventHandler<EventArgs> ListChanged
		{
			// Handlers are kept in the control's Events list under a static key, and OnListChanged
			// looks them up by the same key.
			add { Events.AddHandler(EventListsChangedKey, value); }
			remove { Events.RemoveHandler(EventListsChangedKey, value); }
		}
		/// <summary>
		/// Only the object's identity matters; it is static so every instance stores and finds its
		/// handlers under one key.
		/// </summary>
		private static Object EventListsChangedKey = new Object();

		#region Fields

		DisplayMode mode;
		Guid listId;
		Guid selectedItemId;
		string providerName;
		/// <summary>
		/// Built in CreateChildControls and reused across rebuilds while its provider name still
		/// matches; the data sources use this instance rather than constructing their own.
		/// </summary>
		ListManager manager;

		AllListsContainer cntAll;
		ListContainer cntLst;

		/// <summary>
		/// Cached templates; Clear drops the all-lists and list templates, while the permissions
		/// template stays cached.
		/// </summary>
		ITemplate tmpAll;
		ITemplate tmpLst;
		ITemplate tmpPermissions;
		PermissionsContainer cntPermissions;

		/// <summary>
		/// Holds the list returned by the list editor after a save.
		/// </summary>
		INamedList list;
		string listName;
		string itemHeadline;
		string message;
		/// <summary>
		/// Mode recorded when "Add new item" is pressed, so ItemEditor_Saved can return to the list
		/// view; both fields are saved in control state.
		/// </summary>
		DisplayMode prevMode;
		bool prevModeInit = false;

		MessageMode msgMode;

		#endregion
		
		#region Properties

		public string ProviderName
		{
			get
			{
				return providerName;
			}
			set
			{
				// Switching provider clears the mode, ids and cached templates, because those
				// belong to the old provider's data; assigning the same name keeps the current
				// view.
				if (providerName != value)
				{
					Clear();
					providerName = value;
				}
			}
		}

		public DisplayMode Mode
		{
			get
			{
				return mode;
			}
			set
			{
				// Also recomputes the title and marks child controls as not created, so the next
				// child-control build shows the new mode. Code that assigns the field directly
				// skips both steps.
				mode = value;
				SetTitle();
				ChildControlsCreated = false;
			}
		}

		public override string Title
		{
			get
			{
				// Falls back to the module title when no title text has been set yet.
				if (string.IsNullOrEmpty(tlt))
				{
					tlt = Resources.Messages.ModuleTitle;
				}
				return tlt;
			}
		}

		/// <summary>
		/// Builds a breadcrumb title such as "ModuleTitle &gt; NewList". With a selected item that
		/// the manager can find, only EditItem and EditList set a title and other modes keep the
		/// previous one. It uses manager, so a non-empty selectedItemId needs the manager already
		/// built.
		/// </summary>
		void SetTitle()
		{
			IListItem item = null;
			if (selectedItemId != Guid.Empty)
			{
				item = manager.GetListItem(selectedItemId);
			}
			if (item != null)
			{
				switch (mode)
				{
					case DisplayMode.EditItem:
						tlt = Resources.Messages.ModuleTitle + " > " + string.Format(Resources.Messages.EditItem, item.Headline);
						break;
					case DisplayMode.EditList:
						tlt = Resources.Messages.ModuleTitle + " > " + string.Format(Resources.Messages.EditListItem, item.Headline);
						break;
				}
			}
			else
			{
				switch (mode)
				{
					case DisplayMode.AllLists:
						tlt = Resources.Messages.ModuleTitle;
						break;
					case DisplayMode.NewItem:
						tlt = Resources.Messages.ModuleTitle + " > " + Resources.Messages.NewItem;
						break;
					case DisplayMode.NewList:
						tlt = Resources.Messages.ModuleTitle + " > " + Resources.Messages.NewList;
						break;
					case DisplayMode.Permissions:
						tlt = Resources.Messages.ModuleTitle + " > " + Resources.Messages.Permissions;
						break;
					case DisplayMode.ViewList:
						tlt = Resources.Messages.ModuleTitle + " > " + Resources.Messages.ViewList;
						break;
				}
			}
		}

		public Guid ListId
		{
			get { return listId; }
			set { listId = value; }
		}

		protected override HtmlTextWriterTag TagKey
		{
			get { return HtmlTextWriterTag.Div; }
		}

		/// <summary>
		/// Left empty so no outer tag is written around the children; RenderEndTag matches.
		/// </summary>
		public override void RenderBeginTag(HtmlTextWriter writer)
		{
		}
		
		public override void RenderEndTag(HtmlTextWriter writer)
		{
		}

		protected override void AddAttributesToRender(System.Web.UI.HtmlTextWriter writer)
		{
			base.AddAttributesToRender(writer);
			if (!String.IsNullOrEmpty(this.CssClass))
			{
				writer.AddAttribute(HtmlTextWriterAttribute.Class, this.CssClass);
			}
		}

		#endregion

		#region Constructors

		public ControlPanel()
			: base()
		{
			listName = String.Empty;
			itemHeadline = String.Empty;
			// A single command panel bound to this control.
			commandPnls = new ICommandPanel[] { new CommandPanel(this) };
		}
		#endregion
		
		#region Overrides

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			if (Page != null)
			{
				// Registers for control state so SaveControlState and LoadControlState run even
				// when view state is turned off.
				Page.RegisterRequiresControlState(this);
			}
		}

		protected override object SaveControlState()
		{
			// The array order is a contract with LoadControlState, which reads by index 0 to 5;
			// add or reorder entries in both places together.
			return new object[] 
			{ 
				providerName,
				listId, 
				mode, 
				selectedItemId, 
				prevMode,
				prevModeInit
			};
		}

		protected override void LoadControlState(object savedState)
		{
			// On a first request there is no saved state and the fields keep their defaults
			// (AllLists, empty Guids).
			if (savedState != null)
			{
				object[] objs = (object[])savedState;
				providerName = (string)objs[0];
				listId = (Guid)objs[1];
				mode = (DisplayMode)objs[2];
				selectedItemId = (Guid)objs[3];
				prevMode = (DisplayMode)objs[4];
				prevModeInit = (bool)objs[5];
			}
		}

		protected override void CreateChildControls()
		{
			// Removes the previous view, since this method runs again each time Mode or
			// ProviderName resets ChildControlsCreated.
			Controls.Clear();
			
			// The provider query value is read only on the first GET; on postbacks the
			// control-state value wins, so the query string cannot switch providers mid-session.
			if (!Page.IsPostBack)
			{
				if (!String.IsNullOrEmpty(Page.Request.QueryString["provider"]))
				{
					providerName = Page.Request.QueryString["provider"];
				}
			}
			
			if (String.IsNullOrEmpty(providerName))
			{
				providerName = ListManager.DefaultProviderName;
			}
			// Builds a new manager only when none exists or its provider differs, for example
			// after ProviderName changed on a postback.
			if (manager == null || manager.Provider.Name != providerName)
			{
				manager = new ListManager(providerName);
			}

			// The whole panel requires the global View right; later checks use CheckDemand, which
			// yields a boolean to hide or disable individual controls.
			GlobalPermission globalPermission = manager.GetPermission(CrudRights.View);
			globalPermission.Demand();

			if (Page != null && !Page.IsPostBack)
			{
				// "mode=insert" on a first request opens the new-list editor directly and skips
				// the switch below. Without Create rights it only stores the no-permission message
				// and falls through to the normal view.
				if (!String.IsNullOrEmpty(Page.Request.QueryString["mode"]) && Page.Request.QueryString["mode"] == "insert")
				{
					if (manager.GetPermission(CrudRights.Create).CheckDemand())
					{
						mode = DisplayMode.NewList;
						CreateListView();
						return;
					}
					message = Resources.Messages.NoCreatePermissions;
					msgMode = MessageMode.Success;
				}
				
				// An "Id" query value opens that list; new Guid throws FormatException if the text
				// is not a valid Guid.
				if (!String.IsNullOrEmpty(Page.Request.QueryString["Id"]))
				{

					mode = DisplayMode.ViewList;
					listId = new Guid(Page.Request.QueryString["Id"]);
				}
			}
				
			switch (mode)
			{
				case DisplayMode.AllLists:
					CreateAllLists();
					break;
				case DisplayMode.ViewList:
				case DisplayMode.NewList:
				case DisplayMode.EditList:
				case DisplayMode.NewItem:
				case DisplayMode.EditItem:
					CreateListView();
					break;
				case DisplayMode.Permissions:
					// The permissions page is built for everyone who got this far, but is editable
					// only with the global ChangePermissions right.
					CreatePermissionsView(globalPermission.CheckDemand(CrudRights.ChangePermissions));
					break;
			}

		}
	
		/// <summary>
		/// Reads the global "showFaq" personalization value (default true) and hides the FAQ
		/// section when it is false. In that case "noInfoColumn" is appended to the work area's
		/// class once; for example "workArea" becomes "workArea noInfoColumn", and a missing class
		/// becomes " noInfoColumn". The Contains check keeps repeated rebuilds from adding it
		/// twice.
		/// </summary>
		private void SetFaqVisibility(FaqContainer faqContiner)
		{
			if (faqContiner.FaqSection != null)
			{
				bool showFaq = PersonalizationManager.DefaultInstance.GetGlobalValue("showFaq", true);
				faqContiner.FaqSection.Visible = showFaq;
				if (!showFaq && faqContiner.WorkAreaSection != null)
				{
					string workAreaClass = faqContiner.WorkAreaSection.Attributes["class"];
					if (String.IsNullOrEmpty(workAreaClass))
					{
						workAreaClass = string.Empty;
					}
					if (!workAreaClass.Contains("noInfoColumn"))
					{
						workAreaClass += " noInfoColumn";
					}
					faqContiner.WorkAreaSection.Attributes["class"] = workAreaClass;
				}
			}
		}

		/// <summary>
		/// Raises the <see cref="E:System.Web.UI.Control.PreRender"></see> event.
		/// </summary>
		/// <param name="e">An <see cref="T:System.EventArgs"></see> object that contains the event data.</param>
		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			// Whenever the list view was built, a startup script shows the element with id
			// "showOnLoad"; the "setVisible" key keeps it registered only once per page.
			if (cntLst != null)
			{
				Page.ClientScript.RegisterStartupScript(typeof(Page),
					"setVisible",
					"document.getElementById('showOnLoad').style.display = 'block';",
					true);
			}
			// Runs at PreRender, after postback events such as a delete have run, so the
			// empty-state placeholder reflects the current count of lists.
			if (cntAll != null && cntAll.EmptyWindow != null && mode == DisplayMode.AllLists)
			{
				cntAll.EmptyWindow.Visible = manager.GetLists().Count == 0;
			}
		}

		#endregion
		
		#region All lists

		/// <summary>
		/// Builds the all-lists view: instantiates the template, applies Create rights to the
		/// new-list buttons and binds the grid to a paging data source over the manager.
		/// </summary>
		void CreateAllLists()
		{
			cntAll = new AllListsContainer(this);

			// Uses the provider's template file only if it exists on disk, otherwise the built-in
			// default; the result is cached until Clear.
			if (tmpAll == null)
			{
				if (Page != null)
				{
					string tmpPath = manager.Provider.CtrlPnlAllListsTemplate;
					if (System.IO.File.Exists(Page.MapPath(tmpPath)))
					{
						tmpAll = Page.LoadTemplate(tmpPath);
					}					
				}
				if (tmpAll == null)
				{
					tmpAll = new DefaultAllListsTemplate();
				}
			}
			tmpAll.InstantiateIn(cntAll);

			// With Create rights the new-list button is shown and raises the "NewList" command;
			// without them it is hidden and the empty-state button is disabled and relabelled with
			// the no-permission text.
			if (manager.GetPermission(CrudRights.Create).CheckDemand())
			{
				((Control)cntAll.NewListButton).Visible = true;
				cntAll.NewListButton.CommandName = "NewList";
				cntAll.NewListButton.Command += new CommandEventHandler(Button_Command);
			}
			else
			{
				((Control)cntAll.NewListButton).Visible = false;

				if (cntAll.CreateNewEmpty != null)
				{
					((WebControl)cntAll.CreateNewEmpty).Enabled = false;
					cntAll.CreateNewEmpty.Text = Resources.Messages.NoCreatePermissions;
				}
				
			}

			// The data source calls GetLists with "max", "from" and "sortExp" and uses SelectCount
			// for paging; these parameter names must match the ListManager method signatures. The
			// instance comes from dataSource_ObjectCreating.
			ObjectDataSource dataSource = new ObjectDataSource();
			
			dataSource.ID = "ContentDataSource";
			dataSource.TypeName = "Telerik.Lists.ListManager";
			dataSource.SelectMethod = "GetLists";       
			dataSource.MaximumRowsParameterName = "max";
			dataSource.StartRowIndexParameterName = "from";
			dataSource.SortParameterName = "sortExp";
			dataSource.SelectCountMethod = "SelectCount";
			dataSource.EnablePaging = true;
			dataSource.DeleteMethod = "DeleteList";
			dataSource.DeleteParameters.Add("id", Guid.Empty.ToString());
			dataSource.ObjectCreating += new ObjectDataSourceObjectEventHandler(dataSource_ObjectCreating);
			// After DeleteList runs, dataSource_Deleted shows a message and raises ListChanged.
			dataSource.Deleted += new ObjectDataSourceStatusEventHandler(dataSource_Deleted);
			cntAll.Controls.Add(dataSource);

			// Keying rows by "ID" makes the grid's SelectedValue the list's Guid, which
			// Grid_SelectedIndexChanged reads.
			cntAll.Grid.DataKeyNames = new string[] { "ID" };
			cntAll.Grid.DataSourceID = dataSource.ID;
			cntAll.Grid.SelectedIndexChanged += new EventHandler(Grid_SelectedIndexChanged);
			cntAll.Grid.RowDataBound += new GridViewRowEventHandler(Grid_RowDataBound);


			if (String.IsNullOrEmpty(message) == false && cntAll.Message != null)
			{
				cntAll.Message.Message = message;
			}
			// The empty-state button raises the same "NewList" command as the main button.
			if (cntAll.CreateNewEmpty != null)
			{
				cntAll.CreateNewEmpty.CommandName = "NewList";
				cntAll.CreateNewEmpty.Command += new CommandEventHandler(Button_Command);
			}
			Controls.Add(cntAll);
		}

		/// <summary>
		/// Rows with at least four cells get a confirm prompt on every button in the first cell,
		/// which in the default template is the delete column inserted at index 0. For data rows,
		/// that cell is enabled only when the user may delete that particular list.
		/// </summary>
		void Grid_RowDataBound(object sender, GridViewRowEventArgs e)
		{
			if (e.Row.Cells.Count >= 4 && e.Row.Cells[0].Controls.Count > 0)
			{
				foreach (Control c in e.Row.Cells[0].Controls)
				{
					if (c is IButtonControl && c is WebControl)
					{
						(c as WebControl).Attributes["onclick"] = "return confirm('" + Resources.Messages.AreYouSure + "');";
					}
				}
			}
			if (e.Row.RowType == DataControlRowType.DataRow)
				e.Row.Cells[0].Enabled = manager.GetPermission(((INamedList)e.Row.DataItem).ID, CrudRights.Delete).CheckDemand();
		}

		#endregion

		#region List and list items view

		/// <summary>
		/// Builds the list view from one template for five modes, using visibility flags: ViewList
		/// shows items only, NewList the list editor only, EditList the items and list editor, and
		/// NewItem and EditItem the items and item editor.
		/// </summary>
		void CreateListView()
		{
			cntLst = new ListContainer(this);
			
			if (tmpLst == null)
			{
				if (Page != null)
				{
					string tmpPath = manager.Provider.CtrlPnlListItemsTemplate;
					if (System.IO.File.Exists(Page.MapPath(tmpPath)))
					{
						tmpLst = Page.LoadTemplate(tmpPath);
					}
				}
				if (tmpLst == null)
				{
					tmpLst = new DefaultListItemsTemplate();
				}
			}
			tmpLst.InstantiateIn(cntLst);

			cntLst.ListItems.Visible = (mode == DisplayMode.ViewList || mode == DisplayMode.EditList || mode == DisplayMode.NewItem || mode == DisplayMode.EditItem);
			cntLst.ItemEditor.Visible = (mode == DisplayMode.NewItem || mode == DisplayMode.EditItem);
			cntLst.ListEditor.Visible = (mode == DisplayMode.EditList || mode == DisplayMode.NewList);

			if (cntLst.ListEditor.Visible)
			{
				cntLst.ListEditor.Saved += new EventHandler<DataItemEventArgs>(ListEditor_Saved);
				cntLst.ListEditor.Canceled += new EventHandler<EventArgs>(ListEditor_Canceled);
				// Both editors receive the list id and provider name so they load and save through
				// the same provider as this panel.
				cntLst.ListEditor.ListId = listId;
				cntLst.ListEditor.ProviderName = providerName;
				if (mode == DisplayMode.NewList)
				{
					if (cntLst.ListName != null)
					{
						cntLst.ListName.Text = Resources.Messages.NewList;
					}
				}
			}
			if (cntLst.ItemEditor.Visible)
			{
				cntLst.ItemEditor.Saved += new EventHandler<EventArgs>(ItemEditor_Saved);
				cntLst.ItemEditor.Canceled += new EventHandler<EventArgs>(ItemEditor_Canceled);
				cntLst.ItemEditor.ParentId = listId;
				cntLst.ItemEditor.ItemId = selectedItemId;
				cntLst.ItemEditor.ProviderName = providerName;
				
				if (cntLst.ListName != null)
				{
					// Reads the list name through the manager, so listId must refer to an existing
					// list in item-editing modes.
					cntLst.ListName.Text = manager.GetList(listId).Name;
				}
								
				if (cntLst.ItemHeadline != null && selectedItemId != Guid.Empty)
				{
					// The default template's header already reads "ModuleTitle > listName", so a "
					// > " separator is added before the headline; custom templates get the bare
					// headline. Headlines are HTML-encoded before being placed in the text
					// control.
					if(this.tmpLst is DefaultListItemsTemplate)
					{
						cntLst.ItemHeadline.Text = " > "+ HttpUtility.HtmlEncode(manager.GetListItem(selectedItemId).Headline);
					}
					else
					{
						cntLst.ItemHeadline.Text = HttpUtility.HtmlEncode(manager.GetListItem(selectedItemId).Headline);
					}
				}
				
			}
			if (cntLst.ListItems.Visible)
			{
				ObjectDataSource dataSource = new ObjectDataSource();

				dataSource.ID = "ListItemsDataSource";
				dataSource.TypeName = "Telerik.Lists.ListManager";
				dataSource.SelectMethod = "GetListItems";
				// Items are read with GetListItems(parentId) for the current list, through the
				// shared manager.
				dataSource.SelectParameters.Add("parentId", listId.ToString());
				dataSource.ObjectCreating += new ObjectDataSourceObjectEventHandler(dataSource_ObjectCreating);
				cntLst.Controls.Add(dataSource);
				
				cntLst.BackButton1.CommandName = "Back";
				cntLst.BackButton1.Command += new CommandEventHandler(Button_Command);
				
				if (cntLst.BackButton2 != null)
				{
					cntLst.BackButton2.CommandName = "Back";
					cntLst.BackButton2.Command += new CommandEventHandler(Button_Command);
				}
				
				if (cntLst.ListName != null)
				{
					cntLst.ListName.Text = manager.GetList(listId).Name;
				}
				cntLst.ListItems.DataSourceID = dataSource.ID;

				cntLst.ListItems.ItemCommand += new RepeaterCommandEventHandler(ListItems_ItemCommand);
				cntLst.ListItems.ItemDataBound += new RepeaterItemEventHandler(ListItems_ItemDataBound);
			}
			else
			{
				// In NewList mode there is no list yet, so the optional toolbar and
				// back-to-all-lists panels are hidden.
				if (cntLst.ToolsAllPanel != null)
				{
					cntLst.ToolsAllPanel.Visible = false;
				}

				if (cntLst.BackToAllListsPanel != null)
				{
					cntLst.BackToAllListsPanel.Visible = false;
				}
			}
			if (String.IsNullOrEmpty(message) == false && cntLst.Message != null)
			{
				cntLst.Message.Message = message;
			}
			SetFaqVisibility(cntLst);

			Controls.Add(cntLst);
		}

		#endregion

		#region Permissions

		/// <summary>
		/// Builds the permissions page: binds the manager's Permissions to the PermissionSet,
		/// enables it only when allowUpdate is true and shows any pending message.
		/// </summary>
		void CreatePermissionsView(bool allowUpdate)
		{
			Controls.Clear();

			if (tmpPermissions == null)
			{
				if (Page != null)
				{
					string tmpPath = manager.Provider.CtrlPnlPermissionsTemplate;
					if (System.IO.File.Exists(Page.MapPath(tmpPath)))
					{
						tmpPermissions = Page.LoadTemplate(tmpPath);
					}
				}

				if (tmpPermissions == null)
				{
					tmpPermissions = new DefaultPermissionsTemplate();
				}

			}

			cntPermissions = new PermissionsContainer(this);
			tmpPermissions.InstantiateIn(cntPermissions);
			
			cntPermissions.PermissionSet.Updating += new CancelEventHandler(PermissionSet_Updating);

			Controls.Add(cntPermissions);
			cntPermissions.PermissionSet.Item = manager.Permissions;
			
			cntPermissions.PermissionSet.Enabled = allowUpdate;

			if ((string.IsNullOrEmpty(message) == false) && (cntPermissions.Message != null))
			{
				cntPermissions.Message.Message = message;
			}
			SetFaqVisibility(cntPermissions);
		}

		/// <summary>
		/// Shows the permissions-changed message as soon as an update begins; this container's
		/// Message is a required control, so it exists here.
		/// </summary>
		void PermissionSet_Updating(object sender, CancelEventArgs e)
		{
			message = Resources.Messages.PermissionsChanged_Message;
			cntPermissions.Message.Message = message;
		}

		#endregion

		#region Helpers

		/// <summary>
		/// Resets everything tied to one list back to the all-lists state and forces a rebuild.
		/// Provider, manager, message, prevMode and the permissions template are kept. Callers set
		/// Mode afterwards.
		/// </summary>
		void Clear()
		{
			mode = DisplayMode.AllLists;
			tmpAll = null;
			tmpLst = null;
			cntAll = null;
			cntLst = null;
			list = null;
			listId = Guid.Empty;
			selectedItemId = Guid.Empty;
			ChildControlsCreated = false;
		}

		#endregion

		#region Event handlers

		/// <summary>
		/// Called after the grid's delete goes through DeleteList; it shows a confirmation and
		/// notifies ListChanged subscribers.
		/// </summary>
		void dataSource_Deleted(object sender, ObjectDataSourceStatusEventArgs e)
		{
			if (cntAll.Message != null)
				cntAll.Message.Message = Resources.Messages.ListDeleted_Message;
			OnListChanged(EventArgs.Empty);
		}

		/// <summary>
		/// Supplies the existing manager so the data source does not construct its own ListManager
		/// and uses the selected provider.
		/// </summary>
		void dataSource_ObjectCreating(object sender, ObjectDataSourceEventArgs e)
		{
			e.ObjectInstance = manager;
		}

		/// <summary>
		/// Clear must run before listId is read, because Clear resets listId to empty.
		/// </summary>
		void Grid_SelectedIndexChanged(object sender, EventArgs e)
		{
			Clear();
			listId = (Guid)((GridView)sender).SelectedValue;
			Mode = DisplayMode.ViewList;
		}

		/// <summary>
		/// "NewList" opens an empty list editor and "Back" returns to the grid; other command names
		/// are ignored.
		/// </summary>
		void Button_Command(object sender, CommandEventArgs e)
		{
			switch (e.CommandName)
			{
				case "NewList":
					Clear();
					Mode = DisplayMode.NewList;
					break;
				case "Back":
					Clear();
					Mode = DisplayMode.AllLists;
					break;
			}
		}

		/// <summary>
		/// A newly created list moves straight to NewItem so a first item can be added, while an
		/// edited list returns to ViewList. listId is taken from the saved list after Clear, which
		/// would otherwise have emptied it.
		/// </summary>
		void ListEditor_Saved(object sender, DataItemEventArgs e)
		{
			if (Mode == DisplayMode.NewList)
			{
				Clear();
				Mode = DisplayMode.NewItem;
			}
			else
			{
				Mode = DisplayMode.ViewList;
			}
			list = (INamedList)e.DataItem;
			listId = list.ID;
			message = string.Format(Resources.Messages.NewListSuccessfullySaved_Message, list.Name);
			OnListChanged(EventArgs.Empty);
		}

		/// <summary>
		/// Cancelling a new list returns to the grid; cancelling a rename returns to the list.
		/// </summary>
		void ListEditor_Canceled(object sender, EventArgs e)
		{
			if (Mode == DisplayMode.NewList)
			{
				Clear();
				Mode = DisplayMode.AllLists;
			}
			else
			{
				Mode = DisplayMode.ViewList;
			}
		}

		/// <summary>
		/// With &amp;&amp; binding tighter than ||, the first branch runs for every EditItem save,
		/// and for a NewItem save reached through "Add new item" from ViewList. Both show the saved
		/// message and return to the list. Other NewItem saves, such as right after a new list was
		/// created, reassign NewItem to rebuild a blank editor, since selectedItemId is now empty.
		/// </summary>
		void ItemEditor_Saved(object sender, EventArgs e)
		{
			selectedItemId = Guid.Empty;
			//from "Add new item" to "I'm Done"
			if (prevModeInit && 
				prevMode == DisplayMode.ViewList &&
				Mode == DisplayMode.NewItem || Mode == DisplayMode.EditItem)
			{
				message = Resources.Messages.ItemSaved_Message;

				Mode = DisplayMode.ViewList;
				prevModeInit = false;
			}
			else if (Mode == DisplayMode.NewItem)
			{
				Mode = DisplayMode.NewItem;
			}
			else
			{
				Mode = DisplayMode.ViewList;
			}
		}

		/// <summary>
		/// Drops the selection and returns to the list.
		/// </summary>
		void ItemEditor_Canceled(object sender, EventArgs e)
		{
			selectedItemId = Guid.Empty;
			Mode = DisplayMode.ViewList;
		}

		/// <summary>
		/// Dispatches item-row and header commands. CommandArgument holds the item's Guid as text,
		/// set during data binding, and each mutating command first demands Modify on the current
		/// list.
		/// </summary>
		void ListItems_ItemCommand(object sender, RepeaterCommandEventArgs e)
		{
			Repeater r = (Repeater)sender;
			switch (e.CommandName)
			{
				case "delete":
					manager.GetPermission(listId, CrudRights.Modify).Demand();
					// The item is fetched before deletion so its headline is still available for
					// the confirmation message.
					IListItem li = manager.GetListItem(new Guid(e.CommandArgument.ToString()));
					manager.DeleteListItem(new Guid(e.CommandArgument.ToString()));
					r.DataBind();
					if (cntLst.Message != null)
						cntLst.Message.Message = string.Format(Resources.Messages.ItemDeleted_Message, li.Headline);
					break;
				case "edit":
					manager.GetPermission(listId, CrudRights.Modify).Demand();
					selectedItemId = new Guid(e.CommandArgument.ToString());
					Mode = DisplayMode.EditItem;
					break;
				case "moveUp":
					manager.GetPermission(listId, CrudRights.Modify).Demand();
					// After moving, the repeater is rebound to show the new order, and the
					// headline is then looked up again by id for the message.
					manager.MoveItemUp(new Guid(e.CommandArgument.ToString()));
					r.DataBind();
					if (cntLst.Message != null)
						cntLst.Message.Message = string.Format(Resources.Messages.ItemMoveUp_Message, manager.GetListItem(new Guid(e.CommandArgument.ToString())).Headline);
					break;
				case "moveDown":
					manager.GetPermission(listId, CrudRights.Modify).Demand();
					manager.MoveItemDown(new Guid(e.CommandArgument.ToString()));
					r.DataBind();
					if (cntLst.Message != null)
						cntLst.Message.Message = string.Format(Resources.Messages.ItemMoveDown_Message, manager.GetListItem(new Guid(e.CommandArgument.ToString())).Headline);
					break;
				case "AddNewListItem":
					// When the user has neither Modify nor Create, a Create demand is made before
					// the view changes.
					if (!manager.GetPermission(listId, CrudRights.Modify).CheckDemand() && !manager.GetPermission(listId, CrudRights.Create).CheckDemand())
						//if the user doesn't have permission to Create or to Modify he won't be able to press Ok and thus will be confused
						manager.GetPermission(listId, CrudRights.Create).Demand();

					ChildControlsCreated = false; // The CreateChildControls must be called after ListItemEditor_Saved
					//we should store DisplayMode to turn back to it later after ItemEditor_Saved handle
					//in order to see the message "all changes saved"
					prevMode = Mode;
					prevModeInit = true;
					Mode = DisplayMode.NewItem;
					break;
				case "Rename":
					manager.GetPermission(listId, CrudRights.Modify).Demand();
					Mode = DisplayMode.EditList;
					break;
			}
		}

		/// <summary>
		/// Wires each repeater row: confirm prompt on delete, item ids as command arguments, and
		/// move buttons limited to valid directions. Header and footer get the add, rename and
		/// title controls, shown according to the user's rights on this list.
		/// </summary>
		void ListItems_ItemDataBound(object sender, RepeaterItemEventArgs e)
		{
			Repeater repeater = (Repeater)sender;
			if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
			{
				WebControl up = (WebControl)e.Item.FindControl("up");
				WebControl down = (WebControl)e.Item.FindControl("down");
				IButtonControl del = ((IButtonControl)e.Item.FindControl("delete"));
				
				if (del is WebControl)
				{
					(del as WebControl).Attributes["onclick"] = "return confirm('" + Resources.Messages.AreYouSure + "');";
				}

				IButtonControl edit = ((IButtonControl)e.Item.FindControl("edit"));

				((IButtonControl)up).CommandArgument = ((IListItem)e.Item.DataItem).ID.ToString();
				((IButtonControl)down).CommandArgument = ((IListItem)e.Item.DataItem).ID.ToString();
				del.CommandArgument = ((IListItem)e.Item.DataItem).ID.ToString();
				edit.CommandArgument = ((IListItem)e.Item.DataItem).ID.ToString();

				// Only the first row disables "up". Every row disables "down", then re-enables the
				// previous row's "down" when bound. With three items, row 0 is re-enabled by row 1
				// and row 1 by row 2, so only the last row keeps "down" disabled.
				if (e.Item.ItemIndex == 0)
				{
					up.Enabled = false;
				}
				down.Enabled = false;
				if (e.Item.ItemIndex > 0)
				{
					// Items already holds the previously bound rows at this point, so the previous
					// index is valid whenever ItemIndex > 0.
					WebControl prv = (WebControl)repeater.Items[e.Item.ItemIndex - 1].FindControl("down");
					prv.Enabled = true;
				}
				// Edit, delete and move buttons sit in "buttons", which is required and shown only
				// with Modify rights.
				Control buttons = e.Item.FindControl("buttons");
				if (buttons == null)
				{
					throw new Exception("Can't find required control 'buttons'");
				}

				if (manager.GetPermission(listId, CrudRights.Modify).CheckDemand())
				{
					buttons.Visible = true;
				}
				else
				{
					buttons.Visible = false;
				}
			}
			else if (e.Item.ItemType == ListItemType.Header)
			{
				// The header add button is required; it is shown with Modify or Create rights, and
				// hidden below while the item editor is open.
				IButtonControl btnAddNewListItem = (IButtonControl)e.Item.FindControl("addNewListItemButton");
				if (btnAddNewListItem == null)
				{
					throw new Exception("Can't find in repeater header template required IButtonControl 'addNewListItemButton'!");
				}
				btnAddNewListItem.CommandName = "AddNewListItem";

				if (manager.GetPermission(listId, CrudRights.Modify).CheckDemand() ||
					manager.GetPermission(listId, CrudRights.Create).CheckDemand())
				{
					((Control)btnAddNewListItem).Visible = true;
				}
				else
				{
					((Control)btnAddNewListItem).Visible = false;
				}

				//If our parent container is Editor than we shouldn't display this button
				if (cntLst.ItemEditor != null && cntLst.ItemEditor.Visible)
				{
					((Control)btnAddNewListItem).Visible = false;
				}

				// Outside EditList the header shows the list name and, with Modify rights, the
				// optional rename button. In EditList the optional header panel is hidden because
				// the list editor is displayed.
				if (mode != DisplayMode.EditList)
				{
					IButtonControl renameButton = (IButtonControl)e.Item.FindControl("renameButton");

					ITextControl lt = (ITextControl)e.Item.FindControl("listTitle");
					if (lt != null)
					{
						lt.Text = manager.GetList(listId).Name;
					}
					else
					{
						throw new Exception("Can't find ITextControl 'listTitle'!");
					}
					if (renameButton != null)
					{
						renameButton.CommandName = "Rename";

						if (manager.GetPermission(listId, CrudRights.Modify).CheckDemand())
						{
							((Control)renameButton).Visible = true;
						}
						else
						{
							((Control)renameButton).Visible = false;
						}
					}

				}
				else
				{
					HtmlGenericControl pnlHeader = (HtmlGenericControl)e.Item.FindControl("pnlHeader");
					if (pnlHeader != null)
						pnlHeader.Visible = false;
				}
			}
			else if (e.Item.ItemType == ListItemType.Footer)
			{
				// While an item is being edited the whole footer is hidden. Otherwise the optional
				// second add button appears only when the repeater already has rows, so an empty
				// list shows just the header button.
				if (cntLst.ItemEditor != null && cntLst.ItemEditor.Visible)
				{
					e.Item.Visible = false;
				}
				else
				{
					IButtonControl btnAddNewListItem = (IButtonControl)e.Item.FindControl("addNewListItemButton2");
					if (btnAddNewListItem != null)
					{
						btnAddNewListItem.CommandName = "AddNewListItem";

						((Control)btnAddNewListItem).Visible = ((Repeater)e.Item.NamingContainer).Items.Count > 0;

						if (!manager.GetPermission(listId, CrudRights.Modify).CheckDemand() && !manager.GetPermission(listId, CrudRights.Create).CheckDemand())
						{
							((Control)btnAddNewListItem).Visible = false;
						}
					}
				}
			}
		}

		void PermissionSet_Updating(object s, EventArgs e)
		{
			mode = DisplayMode.AllLists;
		}
		#endregion

		#region Events
		
		/// <summary>
		/// Looks the delegate up by the shared key and invokes it only when at least one handler is
		/// attached.
		/// </summary>
		protected void OnListChanged(EventArgs e)
		{
			EventHandler<EventArgs> handler = (EventHandler<EventArgs>)Events[EventListsChangedKey];
			if (handler != null) handler(this, e);
		}

		#endregion


		/// <summary>
		/// Built-in all-lists layout. Its control IDs "newListButton" and "allLists" are the names
		/// AllListsContainer looks up. The delete column is inserted at position 0 so it becomes
		/// the first cell that Grid_RowDataBound targets. The grid pages 20 rows and formats
		/// Created as a long date.
		/// </summary>
		private class DefaultAllListsTemplate : ITemplate
		{
			public void InstantiateIn(Control container)
			{
				HtmlGenericControl ul = new HtmlGenericControl("ul");
				HtmlGenericControl li = new HtmlGenericControl("li");
				ul.Controls.Add(li);
				HtmlGenericControl header = new HtmlGenericControl("h1");
				header.InnerText = Resources.Messages.ModuleTitle + " > " + Resources.Messages.AllLists;
				li.Controls.Add(header);
				LinkButton btn = new LinkButton();
				btn.ID = "newListButton";
				btn.Text = Resources.Messages.NewList;
				li.Controls.Add(btn);

				li = new HtmlGenericControl("li");
				ul.Controls.Add(li);
				GridView grid = new GridView();
				grid.ID = "allLists";
				grid.AllowSorting = true;
				grid.AllowPaging = true;
				grid.PageSize = 20;
				grid.AutoGenerateColumns = false;
				ButtonField col1 = new ButtonField();
				col1.ItemStyle.CssClass = "gridTitle";
				col1.ButtonType = ButtonType.Link;
				col1.CommandName = "select";
				col1.DataTextField = "Name";
				col1.HeaderText = Resources.Messages.ListNameColumnHeader;
				col1.SortExpression = "Name";
				grid.Columns.Add(col1);
				BoundField col2 = new BoundField();
				col2.DataField = "Created";
				col2.DataFormatString = "{0:D}";
				col2.HtmlEncode = false;
				col2.HeaderText = Resources.Messages.ListCreatedColumnHeader;
				col2.SortExpression = "Created";
				grid.Columns.Add(col2);
				BoundField col3 = new BoundField();
				col3.DataField = "Owner";
				col3.HeaderText = Resources.Messages.ListOwnerColumnHeader;
				col3.SortExpression = "Owner";
				grid.Columns.Add(col3);
				CommandField col4 = new CommandField();
				col4.ButtonType = ButtonType.Link;
				col4.DeleteText = Resources.Messages.Delete;
				col4.ShowDeleteButton = true;
				grid.Columns.Insert(0, col4);

				li.Controls.Add(grid);
				container.Controls.Add(ul);
			}
		}

		/// <summary>
		/// Built-in list layout whose IDs ("listName", "itemHeadline", "backButton",
		/// "namedListEditor", "listItems", "listItemEditor", "backButton2") are the names
		/// ListContainer looks up; it creates no message, toolbar or FAQ sections.
		/// </summary>
		private class DefaultListItemsTemplate : ITemplate
		{
			public void InstantiateIn(Control container)
			{
				HtmlGenericControl ul = new HtmlGenericControl("ul");
				HtmlGenericControl li = new HtmlGenericControl("li");
				ul.Controls.Add(li);
				HtmlGenericControl header = new HtmlGenericControl("h1");
				header.InnerText = Resources.Messages.ModuleTitle + " > ";

				Label listName = new Label();
				listName.ID = "listName";
				header.Controls.Add(listName);

				Label itemHeadline = new Label();
				itemHeadline.ID = "itemHeadline";
				header.Controls.Add(itemHeadline);

				li.Controls.Add(header);
				Button backBtn = new Button();
				backBtn.ID = "backButton";
				backBtn.Text = Resources.Messages.BackToAllLists;
				li.Controls.Add(backBtn);

				li = new HtmlGenericControl("li");
				ul.Controls.Add(li);
				NamedListEditor listEditor = new NamedListEditor();
				listEditor.ID = "namedListEditor";
				li.Controls.Add(listEditor);

				li = new HtmlGenericControl("li");
				ul.Controls.Add(li);
				Repeater repeater = new Repeater();
				repeater.ID = "listItems";
				repeater.HeaderTemplate = new HeaderTemplate();
				repeater.ItemTemplate = new ItemTemplate();
				repeater.FooterTemplate = new FooterTemplate();
				li.Controls.Add(repeater);

				li = new HtmlGenericControl("li");
				ul.Controls.Add(li);
				ListItemEditor itemEditor = new ListItemEditor();
				itemEditor.ID = "listItemEditor";
				li.Controls.Add(itemEditor);

				li = new HtmlGenericControl("li");
				ul.Controls.Add(li);
				backBtn = new Button();
				backBtn.ID = "backButton2";
				backBtn.Text = Resources.Messages.ImDone;
				li.Controls.Add(backBtn);

				container.Controls.Add(ul);
			}
			
			/// <summary>
			/// Provides "listTitle", "renameButton" and "addNewListItemButton", the IDs the header
			/// branch of ListItems_ItemDataBound looks for.
			/// </summary>
			class HeaderTemplate : ITemplate
			{
				public void InstantiateIn(Control container)
				{
					HtmlGenericControl listTitleContainer = new HtmlGenericControl("h2");
					Label listTitle = new Label();
					listTitle.ID = "listTitle";
					listTitleContainer.Controls.Add(listTitle);
					container.Controls.Add(listTitleContainer);

					LinkButton renameButton = new LinkButton();
					renameButton.Text = Resources.Messages.Rename;
					renameButton.ID = "renameButton";
					renameButton.CommandName = "Rename";
					container.Controls.Add(renameButton);

					Button addListButton = new Button();
					addListButton.ID = "addNewListItemButton";
					addListButton.CommandName = "AddNewListItem";
					addListButton.Text = Resources.Messages.AddNewListItem;
					container.Controls.Add(addListButton);
				}
			}

			/// <summary>
			/// Renders each item as a definition list with "Headline" and "Content" labels and a
			/// "buttons" placeholder holding edit, delete, up and down links; the IDs match what
			/// ListItems_ItemDataBound finds.
			/// </summary>
			class ItemTemplate : ITemplate
			{
				public void InstantiateIn(Control container)
				{
					HtmlGenericControl list = new HtmlGenericControl("dl");
					container.Controls.Add(list);
					HtmlGenericControl defTitle = new HtmlGenericControl("dt");
					Label headline = new Label();
					headline.ID = "Headline";
					headline.DataBinding += new EventHandler(ItemTemplate_DataBinding);
					defTitle.Controls.Add(headline);
					container.Controls.Add(defTitle);

					HtmlGenericControl defText = new HtmlGenericControl("dd");
					Label content = new Label();
					content.ID = "Content";
					content.DataBinding += new EventHandler(ItemTemplate_DataBinding);
					defText.Controls.Add(content);
					container.Controls.Add(defText);

					HtmlGenericControl defActions = new HtmlGenericControl("dd");
					PlaceHolder buttonsContainer = new PlaceHolder();
					buttonsContainer.ID = "buttons";

					LinkButton edit = new LinkButton();
					edit.ID = "edit";
					edit.Text = Resources.Messages.Edit;
					edit.CommandName = "edit";
					edit.DataBinding += new EventHandler(ItemTemplate_DataBinding);
					buttonsContainer.Controls.Add(edit);

					Literal spacer = new Literal();
					spacer.Text = " | ";
					buttonsContainer.Controls.Add(spacer);
					
					LinkButton delete = new LinkButton();
					delete.ID = "delete";
					delete.Text = Resources.Messages.Delete;
					delete.CommandName = "delete";
					delete.DataBinding += new EventHandler(ItemTemplate_DataBinding);
					buttonsContainer.Controls.Add(delete);

					spacer = new Literal();
					spacer.Text = " | ";
					buttonsContainer.Controls.Add(spacer);

					Literal moveText = new Literal();
					moveText.Text = Resources.Messages.Move + " ";
					buttonsContainer.Controls.Add(moveText);

					LinkButton up = new LinkButton();
					up.ID = "up";
					up.Text = Resources.Messages.Up;
					up.CommandName = "moveUp";
					up.DataBinding += new EventHandler(ItemTemplate_DataBinding);
					buttonsContainer.Controls.Add(up);

					spacer = new Literal();
					spacer.Text = " | ";
					buttonsContainer.Controls.Add(spacer);
					LinkButton down = new LinkButton();
					down.ID = "down";
					down.Text = Resources.Messages.Down;
					down.CommandName = "moveDown";
					down.DataBinding += new EventHandler(ItemTemplate_DataBinding);
					buttonsContainer.Controls.Add(down);

					defActions.Controls.Add(buttonsContainer);
					container.Controls.Add(defActions);
				}
					
				/// <summary>
				/// Text controls take the data item's property named after their own ID, so
				/// "Headline" reads Headline and "Content" reads Content. Headline is HTML-encoded
				/// and Content is appended as is. Buttons receive the item's ID as their command
				/// argument.
				/// </summary>
				void ItemTemplate_DataBinding(object sender, EventArgs e)
				{
					Control control = (Control)sender;
					RepeaterItem container = (RepeaterItem)control.NamingContainer;
					if (sender is ITextControl)
					{
						ITextControl lit = (ITextControl)sender;
						object value = DataBinder.Eval(container.DataItem, control.ID);
						if (control.ID == "Headline")
						{
							lit.Text += HttpUtility.HtmlEncode(Convert.ToString(value));
						}
						else
						{
							lit.Text += value;
						}
					}
					else if (sender is IButtonControl)
					{
						IButtonControl btn = (IButtonControl)sender;
						btn.CommandArgument = DataBinder.Eval(container.DataItem, "ID").ToString();
					}
				}

			}
			
			/// <summary>
			/// Provides "addNewListItemButton2", which the footer branch of ListItems_ItemDataBound
			/// shows only when items exist.
			/// </summary>
			class FooterTemplate : ITemplate
			{
				public void InstantiateIn(Control container)
				{
					Button addListButton = new Button();
					addListButton.CommandName = "AddNewListItem";
					addListButton.ID = "addNewListItemButton2";
					addListButton.Text = Resources.Messages.AddNewListItem;
					container.Controls.Add(addListButton);
				}
			}
		}

		/// <summary>
		/// Provides "PermissionSet1" and "message", both required by PermissionsContainer.
		/// </summary>
		private class DefaultPermissionsTemplate : ITemplate
		{
			public void InstantiateIn(Control container)
			{
				PermissionSet ps = new PermissionSet();
				ps.ID = "PermissionSet1";
				container.Controls.Add(ps);
				MessageControl message = new MessageControl();
				message.ID = "message";
				container.Controls.Add(message);
			}
		}

		/// <summary>
		/// Gives typed access to the all-lists template's controls, looking each up on first use
		/// and caching it. Grid and new-list button are required, the rest optional.
		/// </summary>
		class AllListsContainer : GenericContainer<ControlPanel>
		{
			private MessageControl msgCtrl;
			GridView grid;
			IButtonControl newListButton;
			PlaceHolder emptyWindow;
			IButtonControl createNewEmpty;
			/// <summary>
			/// Lets the message lookup run once even when the template has no such control, instead
			/// of searching again on each access.
			/// </summary>
			bool optionalControls = true;

			public AllListsContainer(ControlPanel owner)
				: base(owner)
			{
			}
			
			public GridView Grid
			{
				get 
				{ 
					if(grid == null)
					{	
						grid = FindRequiredControl<GridView>("allLists");
					}
					return grid; 
				}
			}

			public IButtonControl NewListButton
			{
				get 
				{
					if (newListButton == null)
					{
						newListButton = (IButtonControl)FindRequiredControl<Control>("newListButton");
					}
					return newListButton; 
				}
			}

			public MessageControl Message
			{
				get 
				{
					LoadOptionalControls();
					return msgCtrl; 
				}
			}

			public PlaceHolder EmptyWindow
			{
				get 
				{
					if(emptyWindow ==null)
					{
						emptyWindow = (PlaceHolder)FindOptionalControl<Control>("emptyWindow");
					}
					return emptyWindow; 
				}
			}
				
			public IButtonControl CreateNewEmpty
			{
				get
				{
					if (createNewEmpty == null)
					{
						createNewEmpty = (IButtonControl)FindOptionalControl<Control>("createNewEmpty");
					}
					return createNewEmpty;
				}
			}



			private void LoadOptionalControls()
			{
				if (optionalControls)
				{
					msgCtrl = FindOptionalControl<MessageControl>("messageControl");
					optionalControls = false;
				}
			}
		}

		/// <summary>
		/// Base for the list and permissions containers; exposes the optional "divFaq" and
		/// "divWorkArea" sections that SetFaqVisibility toggles.
		/// </summary>
		class FaqContainer : GenericContainer<ControlPanel>
		{
			private HtmlGenericControl faqSection;
			private HtmlGenericControl workAreaSection;

			public FaqContainer(ControlPanel owner) : base(owner)
			{
			}

			public HtmlGenericControl FaqSection
			{
				get
				{
					if (faqSection == null)
					{
						faqSection = FindOptionalControl<HtmlGenericControl>("divFaq");
					}
					return faqSection;
				}
			}

			public HtmlGenericControl WorkAreaSection
			{
				get
				{
					if (workAreaSection == null)
					{
						workAreaSection = FindOptionalControl<HtmlGenericControl>("divWorkArea");
					}
					return workAreaSection;
				}
			}
		
		}

		/// <summary>
		/// Typed access to the list template's controls. Repeater, both editors and the first back
		/// button are required; the rest are optional and may be null.
		/// </summary>
		class ListContainer : FaqContainer
		{
			HtmlGenericControl toolsAllPanel;
			bool optionalLoaded = false;
			Repeater listItems;
			NamedListEditor listEditor;
			ListItemEditor itemEditor;
			IButtonControl backButton1;
			IButtonControl backButton2;
			ITextControl listName;
			ITextControl itemHeadline;

			MessageControl msgCtrl;

			HtmlGenericControl backToAllListsPanel;

			public ListContainer(ControlPanel owner)
				: base(owner)
			{
			}

			public HtmlGenericControl ToolsAllPanel
			{
				get { 
					if(toolsAllPanel == null)
					{	
						toolsAllPanel = FindOptionalControl<HtmlGenericControl>("pnlToolsAll");
					}
					return toolsAllPanel; 
				}
			}

			public Repeater ListItems
			{
				get { 
					if(listItems == null)
					{	
						listItems = FindRequiredControl<Repeater>("listItems");
					}
					return listItems; 
				}
			}

			public NamedListEditor ListEditor
			{
				get { if(listEditor == null)
					{	
						listEditor = FindRequiredControl<NamedListEditor>("namedListEditor");
					}
					return listEditor; 
				}
			}

			public ListItemEditor ItemEditor
			{
				get { 
					if(itemEditor == null)
					{	
						itemEditor = FindRequiredControl<ListItemEditor>("listItemEditor");
					}
					return itemEditor; 
				}
			}

			public IButtonControl BackButton1
			{
				get { 
					if(backButton1 == null)
					{	
						backButton1 = (IButtonControl)FindRequiredControl<Control>("backButton");
					}
					return backButton1; 
				}
			}

			public IButtonControl BackButton2
			{
				get 
				{ 
					FindOptionalControls();
					return backButton2; 
				}
			}

			public ITextControl ListName
			{
				get 
				{
					FindOptionalControls();
					return listName; 
				}
			}

			public ITextControl ItemHeadline
			{
				get 
				{ 
					FindOptionalControls();
					return itemHeadline; 
				}
			}

			public MessageControl Message
			{
				get 
				{ 
					FindOptionalControls();
					return msgCtrl; 
				}
			}

			public HtmlGenericControl BackToAllListsPanel
			{
				get 
				{ 
					if(backToAllListsPanel == null)
					{	
						backToAllListsPanel = FindOptionalControl<HtmlGenericControl>("pnlBackToAllLists");
					}
					return backToAllListsPanel; 
				}
			}

			/// <summary>
			/// Looks up all four optional controls together on the first access to any of them; the
			/// flag keeps missing ones from being searched for again.
			/// </summary>
			private void FindOptionalControls()
			{
				if (!optionalLoaded)
				{
					backButton2 = (IButtonControl)FindOptionalControl<Control>("backButton2");
					listName = (ITextControl)FindOptionalControl<Control>("listName");
					itemHeadline = (ITextControl)FindOptionalControl<Control>("itemHeadline");
					msgCtrl = FindOptionalControl<MessageControl>("messageControl");
					optionalLoaded = true;
				}
			}
		}

		/// <summary>
		/// Unlike the other containers, the message control here is required, so every permissions
		/// template must contain "message".
		/// </summary>
		class PermissionsContainer : FaqContainer
		{
			MessageControl msgCtrl;
			PermissionSet permissionSet;

			public PermissionsContainer(ControlPanel owner) : base(owner)
			{}

			public PermissionSet PermissionSet
			{
				get
				{
					if (permissionSet == null)
					{
						permissionSet = FindRequiredControl<PermissionSet>("PermissionSet1");
					}
					return permissionSet;
				}
			}

			public MessageControl Message
			{
				get
				{
					if (msgCtrl == null)
					{
						msgCtrl = FindRequiredControl<MessageControl>("message");
					}
					return msgCtrl;
				}
			}
		}
	}
}
