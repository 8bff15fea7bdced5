/*
 * Shows the items of one list, picked by DataItemId, in the control panel, with links and buttons
 * to add, edit, delete and reorder them. InitializeControls copies DataItemId into listId, then
 * builds an ObjectDataSource that runs GetListItems on the host's manager with listId as parentId,
 * binds the repeater to it and sets up the back, rename and FAQ areas. When the repeater binds,
 * ListItems_ItemDataBound sets up each row, the header and the footer according to the user's
 * rights, and puts each item's ID into its command buttons. On postback ListItems_ItemCommand
 * reads that ID back, deletes or moves the item, rebinds the repeater and sets a message. listId
 * must be set in InitializeControls before binding or commands run, because every handler and
 * permission check reads it.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.ComponentModel;
using System.Web.UI.HtmlControls;
using Telerik.Cms.Engine;
using Telerik.Cms.Web;
using Telerik.Cms.Web.UI;
using Telerik.Lists.Security;
using Telerik.Personalization;
using Telerik.Security.Permissions;

namespace Telerik.Lists.WebControls.Admin
{
    /// <summary>
    /// ListItemsAll template displays 'All List Items' for <see cref="INamedList"/> with property 'ID' equal to DataItemId
    /// in the control panel
    /// </summary>
    public class ListItemsAll<THost> : ViewModeControl<THost> where THost : AllListsView
    {
        #region Constants

        /// <summary>
        /// Embedded template resource name, used both as LayoutTemplateName and in the
        /// WebSysTemplate attribute on LayoutTemplatePath.
        /// </summary>
        public const string ListItemsAllTemplateName = "Telerik.Lists.Resources.ControlTemplates.Backend.ListItemsAll.ascx";

        #endregion

        #region Fields

        /// <summary>
        /// Backing field for LayoutTemplatePath; this class only stores it.
        /// </summary>
        private string layoutTemplatePath;
        /// <summary>
        /// Pending text that OnPreRender copies into Message1 when it is not empty, together with
        /// messageMode.
        /// </summary>
        private string message = string.Empty;
        /// <summary>
        /// Copy of DataItemId taken in InitializeControls; the data source's Selecting delegate,
        /// the permission checks and the add, edit and rename links all read it.
        /// </summary>
        private Guid listId;
        private MessageMode messageMode;
        /// <summary>
        /// Overwritten by every row bound in ListItems_ItemDataBound, so after binding it holds the
        /// ID of the last row that got an edit link.
        /// </summary>
        private Guid selectedItemId;
        /// <summary>
        /// Cache for the List property; InitializeControls also assigns it directly.
        /// </summary>
        private INamedList list;

        #endregion
        #region Properties

        /// <value>The name of the layout template.</value>
        protected override string LayoutTemplateName
        {
            get { return ListItemsAllTemplateName; }
        }

        /// <summary>
        /// Gets or sets the layout template path.
        /// </summary>
        /// <value>The layout template path.</value>
        [WebSysTemplate(ListItemsAllTemplateName, "ListItemsAll_Template_Desc", "/Lists/", false, "2009-01-16")]
        public override string LayoutTemplatePath
        {
            get { return layoutTemplatePath; }
            set { layoutTemplatePath = value; }
        }

        /// <summary>
        /// Loads the list on first access and caches it. When DataItemId is Guid.Empty it returns
        /// null without calling the manager, and when GetList returns null the cache stays empty,
        /// so the next access queries again.
        /// </summary>
        private INamedList List
        {
            get
            {
                if(list == null && DataItemId != Guid.Empty)
                {
                    list = Host.Manager.GetList(DataItemId);
                }
                return list;
            }
        }

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        /// <value>The title.</value>
        public override string Title
        {
            // Shows the list name whenever a list loads. The setter only writes base.Title, so a
            // set title appears only when no list is found.
            get { return List != null ? List.Name : base.Title; }
            set
            {
                base.Title = value;
            }
        }

        /// <summary>
        /// Gets the list items.
        /// </summary>
        /// <value>The list items.</value>
        public Repeater ListItems
        {
            get
            {
                // Looked up through the container on every access rather than cached; the other
                // control properties below work the same way.
                return Container.GetControl<Repeater>("listItems", true);
            }
        }

        /// <summary>
        /// Gets the tools all panel.
        /// </summary>
        /// <value>The tools all panel.</value>
        public HtmlGenericControl ToolsAllPanel
        {
            get
            {
                return Container.GetControl<HtmlGenericControl>("pnlToolsAll", true);
            }
        }

        public HyperLink BackButton1
        {
            get
            {
                // Fetched as a plain Control and then cast, so a control named backButton that is
                // not a HyperLink throws InvalidCastException here.
                return (HyperLink)Container.GetControl<Control>("backButton", false);
            }
        }

        public HyperLink BackButton2
        {
            get
            {
                return Container.GetControl<HyperLink>("backButton2", false);
            }
        }

        public HyperLink RenameButton
        {
            get
            {
                return Container.GetControl<HyperLink>("renameButton", true);
            }
        }

        public ITextControl ListName
        {
            get
            {
                return Container.GetControl<ITextControl>("listTitle", false);
            }
        }

        /// <summary>
        /// Gets the message1.
        /// </summary>
        /// <value>The message1.</value>
        public MessageControl Message1
        {
            get
            {
                return Container.GetControl<MessageControl>("messageControl", false);
            }
        }

        /// <summary>
        /// Gets the back to all lists panel.
        /// </summary>
        /// <value>The back to all lists panel.</value>
        public HtmlGenericControl BackToAllListsPanel
        {
            get
            {
                return Container.GetControl<HtmlGenericControl>("pnlBackToAllLists", true);
            }
        }

        /// <summary>
        /// Gets an <see cref="HtmlGenericControl"/> representing the VF "Faq Information" section
        /// </summary>
        /// <value>The Faq Information HtmlGenericControl.</value>
        public HtmlGenericControl FaqSection
        {
            get
            {
                return Container.GetControl<HtmlGenericControl>("divFaq", false);
            }
        }

        /// <summary>
        /// Gets an <see cref="HtmlGenericControl"/> representing the VF "Work Area" section
        /// </summary>
        /// <value>The Work Area HtmlGenericControl.</value>
        protected HtmlGenericControl WorkAreaSection
        {
            get
            {
                return Container.GetControl<HtmlGenericControl>("divWorkArea", false);
            }
        }

        /// <summary>
        /// Gets the header panel.
        /// </summary>
        /// <value>The header panel.</value>
        public HtmlGenericControl HeaderPanel
        {
            get
            {
                return Container.GetControl<HtmlGenericControl>("pnlHeader", true);
            }
        }
        #endregion Properties

        protected override string AdditionalTemplateKey
        {
            // Template key is the name of the provider behind the host's manager.
            get { return Host.Manager.Provider.Name; }
        }
        #region Methods
        /// <summary>
        /// Initializes the controls.
        /// </summary>
        /// <param name="viewContainer">The view container.</param>
        protected override void InitializeControls(Control viewContainer)
        {
            // The base call runs first so that Container exists before any of the control
            // properties below look through it.
            base.InitializeControls(viewContainer);
            listId = DataItemId;
            list = Host.Manager.GetList(listId);
            // With an empty list ID nothing is wired: no data source, no repeater handlers and no
            // links are set.
            if(listId != Guid.Empty)
            {
                ObjectDataSource listItemsDataSource = new ObjectDataSource();
                listItemsDataSource.ID = "ListItemsDataSource";
                listItemsDataSource.TypeName = "Telerik.Lists.ListManager";
                listItemsDataSource.SelectMethod = "GetListItems";
                // Runs on every select and adds parentId from the captured listId; the key has to
                // match the parameter name of ListManager.GetListItems.
                listItemsDataSource.Selecting += delegate(object s, ObjectDataSourceSelectingEventArgs e) { e.InputParameters["parentId"] = listId; };
                // Hands the data source the host's existing manager, so it queries the current
                // provider instead of building its own ListManager from TypeName.
                listItemsDataSource.ObjectCreating += dataSource_ObjectCreating;
                // Added to this control's children so that the repeater's DataSourceID below can
                // find it by ID.
                Controls.Add(listItemsDataSource);

                if(BackButton1 != null)
                {
                    BackButton1.NavigateUrl = CreateHostViewCommand<ListsAll<AllListsView>>();
                }
                if(BackButton2 != null)
                {
                    BackButton2.NavigateUrl = CreateHostViewCommand<ListsAll<AllListsView>>();
                }
                if (RenameButton != null)
                {
                    // Rename is offered to users with global Modify rights or Create rights on
                    // this list; everyone else has the link hidden.
                    if (Host.Manager.GetPermission(CrudRights.Modify).CheckDemand() || Host.Manager.GetPermission(listId, CrudRights.Create).CheckDemand())
                    {
                        RenameButton.NavigateUrl = CreateHostViewCommand<ListEdit<AllListsView>>(listId.ToString());
                    }
                    else
                    {
                        RenameButton.Visible = false;
                    }
                }
                if(ListName != null)
                {
                    // Fetches the list again by listId instead of using the cached list field.
                    ListName.Text = Host.Manager.GetList(listId).Name;
                }

                ListItems.DataSourceID = listItemsDataSource.ID;
                ListItems.ItemCommand += ListItems_ItemCommand;
                // Both handlers are attached before the repeater binds, so every row, header and
                // footer passes through ListItems_ItemDataBound.
                ListItems.ItemDataBound += ListItems_ItemDataBound;
                if (FaqSection != null)
                {
                    // With no stored global value the FAQ column is shown (default true).
                    bool showFaq = PersonalizationManager.DefaultInstance.GetGlobalValue<bool>("showFaq", true);
                    FaqSection.Visible = showFaq;
                    if (!showFaq && WorkAreaSection != null)
                    {
                        string cssClass = WorkAreaSection.Attributes["class"];
                        // Adds the class only once. For example "workArea" becomes "workArea
                        // noInfoColumn", and running this again leaves it unchanged.
                        if (!cssClass.Contains("noInfoColumn"))
                        {
                            cssClass += " noInfoColumn";
                        }
                        WorkAreaSection.Attributes["class"] = cssClass;
                    }
                }
            }
        }

        /// <summary>
        /// Shows the pending message, if any, before rendering.
        /// </summary>
        /// <param name="e">An <see cref="System.EventArgs"/> object that contains the event data.</param>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            // The message is copied only when the container has been built and the text is not
            // empty.
            if (!string.IsNullOrEmpty(message) && message.Length > 0 && Container != null)
            {
                Message1.Message = message;
                Message1.Mode = messageMode;
            }
        }

        /// <summary>
        /// Handles the ObjectCreating event of the dataSource control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Web.UI.WebControls.ObjectDataSourceEventArgs"/> instance containing the event data.</param>
        private void dataSource_ObjectCreating(object sender, ObjectDataSourceEventArgs e)
        {
            // Replacing ObjectInstance makes GetListItems run on Host.Manager, which is tied to
            // the selected provider.
            e.ObjectInstance = Host.Manager;
        }

        /// <summary>
        /// Handles the ItemCommand event of the ListItems control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Web.UI.WebControls.RepeaterCommandEventArgs"/> instance containing the event data.</param>
        private void ListItems_ItemCommand(object sender, RepeaterCommandEventArgs e)
        {
            // The sender is the repeater, which each case rebinds after changing data so the rows
            // show the new state.
            Repeater repeater = (Repeater)sender;

            // CommandArgument holds the item ID string written into the button in
            // ListItems_ItemDataBound; new Guid throws FormatException if it is anything else.
            switch (e.CommandName)
            {
                case "delete":
                    // The rights match those that enable the delete button: global Delete or
                    // Modify, or Create on this list.
                    if (Host.Manager.GetPermission(CrudRights.Delete).CheckDemand() ||
                    	Host.Manager.GetPermission(CrudRights.Modify).CheckDemand() ||
                    	Host.Manager.GetPermission(listId, CrudRights.Create).CheckDemand())
                    {
                        // The item is read before deletion because its Headline is still needed
                        // for the message after it is gone.
                        IListItem item = Host.Manager.GetListItem(new Guid(e.CommandArgument.ToString()));
                        Host.Manager.DeleteListItem(new Guid(e.CommandArgument.ToString()));
                        repeater.DataBind();
                        Message1.Message = string.Format(Resources.Messages.ItemDeleted_Message, item.Headline);
                    }
                    break;

                case "moveUp":
                    if (Host.Manager.GetPermission(CrudRights.Modify).CheckDemand() || Host.Manager.GetPermission(listId, CrudRights.Create).CheckDemand())
                    {
                        // The item is moved before rebinding, and its Headline is read after the
                        // move.
                        Host.Manager.MoveItemUp(new Guid(e.CommandArgument.ToString()));
                        repeater.DataBind();
                        Message1.Message = string.Format(Resources.Messages.ItemMoveUp_Message,
                            Host.Manager.GetListItem(new Guid(e.CommandArgument.ToString())).Headline);
                    }
                    break;

                case "moveDown":
                    if (Host.Manager.GetPermission(CrudRights.Modify).CheckDemand() || Host.Manager.GetPermission(listId, CrudRights.Create).CheckDemand())
                    {
                        Host.Manager.MoveItemDown(new Guid(e.CommandArgument.ToString()));
                        repeater.DataBind();
                        Message1.Message = string.Format(Resources.Messages.ItemMoveDown_Message,
                            Host.Manager.GetListItem(new Guid(e.CommandArgument.ToString())).Headline);
                    }
                    break;

                default:
                    // Any other command name is ignored.
                    break;
            }
        }

        /// <summary>
        /// Binds the repeater rows
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Web.UI.WebControls.RepeaterItemEventArgs"/> instance containing the event data.</param>
        private void ListItems_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            Repeater repeater = (Repeater)sender;

				// Item and alternating rows get full per-item setup; the header and footer have
				// their own branches, and other row types get nothing.
				if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
				{
					IButtonControl delete = (IButtonControl)e.Item.FindControl("delete");
					if(delete is WebControl)
						(delete as WebControl).Attributes["onclick"] = "return confirm('" + Resources.Messages.AreYouSure + "');";
					// Stores the item ID that ListItems_ItemCommand parses back for the delete
					// command.
					delete.CommandArgument = ((IListItem)e.Item.DataItem).ID.ToString();
                    // Same rights as the delete command: global Modify or Delete, or Create on
                    // this list.
                    if (Host.Manager.GetPermission(CrudRights.Modify).CheckDemand() || Host.Manager.GetPermission(CrudRights.Delete).CheckDemand() ||
                        Host.Manager.GetPermission(listId, CrudRights.Create).CheckDemand())
                    {
                        ((WebControl)delete).Enabled = true;
                    }
                    else
                    	((WebControl)delete).Enabled = false;


                    HyperLink edit = (HyperLink)e.Item.FindControl("edit");
                    if (Host.Manager.GetPermission(listId, CrudRights.Create).CheckDemand() || Host.Manager.GetPermission(CrudRights.Modify).CheckDemand())
                    {
                        // An item with an empty ID gets no edit link, and its Enabled state is
                        // left as the template set it.
                        if (((IListItem)e.Item.DataItem).ID != Guid.Empty)
                        {
                            edit.Enabled = true;
                            selectedItemId = new Guid(((IListItem)e.Item.DataItem).ID.ToString());
                            edit.NavigateUrl = CreateHostViewCommand<ListItemEdit<AllListsView>>(selectedItemId.ToString());
                        }
                    }
                    else
                    {
                        edit.Enabled = false;
                    }

					// The up and down buttons get the same item ID as delete, so moveUp and
					// moveDown know which item to move.
					WebControl up = (WebControl)e.Item.FindControl("up");
					WebControl down = (WebControl)e.Item.FindControl("down");
					((IButtonControl)up).CommandArgument = ((IListItem)e.Item.DataItem).ID.ToString();
					((IButtonControl)down).CommandArgument = ((IListItem)e.Item.DataItem).ID.ToString();

                    if (Host.Manager.GetPermission(CrudRights.Modify).CheckDemand() ||
                         Host.Manager.GetPermission(listId, CrudRights.Create).CheckDemand())
                    {
                        // Each row disables its own down button. When row n binds (n > 0) it
                        // re-enables the down button of row n−1, which is already in
                        // repeater.Items. With three rows, row 0 has up disabled; rows 0 and 1 end
                        // with down enabled; only row 2, the last, keeps down disabled.
                        if (e.Item.ItemIndex == 0)
                        {
                            up.Enabled = false;
                        }
                        down.Enabled = false;

                        if (e.Item.ItemIndex > 0)
                        {
                            WebControl downPrevious = (WebControl)repeater.Items[e.Item.ItemIndex - 1].FindControl("down");
                            downPrevious.Enabled = true;
                        }
                    }
                    else
                    {
                        // Without Modify or Create rights, reordering is turned off in every row.
                        up.Enabled = false;
                        down.Enabled = false;
                    }

					// set visibility on item edit/delete buttons
					Control buttons = e.Item.FindControl("buttons");
					// The template must contain a control named buttons, or binding fails with an
					// exception.
					if (buttons == null)
						throw new Exception("Can't find required control 'buttons'");
                    // Hides the whole buttons container under the same rights rule that enables
                    // delete.
                    if (Host.Manager.GetPermission(CrudRights.Modify).CheckDemand() || Host.Manager.GetPermission(CrudRights.Delete).CheckDemand() ||
                        Host.Manager.GetPermission(listId, CrudRights.Create).CheckDemand())
                    {
                        buttons.Visible = true;
                    }
                    else
                        buttons.Visible = false;

					// The Content control is required. Links in the item content are resolved
					// through ContentManager.ResolveItemUrl before display.
					ITextControl itemContent = (ITextControl)e.Item.FindControl("Content");
					if (itemContent == null)
						throw new Exception("Can't find required control 'Content'");
					itemContent.Text = LinkParser.ResolveLinks(((IListItem)e.Item.DataItem).Content,
						new GetItemUrl(ContentManager.ResolveItemUrl));
				}
				else if (e.Item.ItemType == ListItemType.Header)
				{
					// The header add link is required and always points to the insert view for
					// this list. Only its visibility depends on Modify or Create rights.
					HyperLink addNewListItemButton = (HyperLink)e.Item.FindControl("addNewListItemButton");

					if (addNewListItemButton == null)
						throw new Exception("Can't find in repeater header template required HyperLink 'addNewListItemButton'!");

					addNewListItemButton.NavigateUrl = CreateHostViewCommand<ListItemInsert<AllListsView>>(listId.ToString());
                    if (Host.Manager.GetPermission(CrudRights.Modify).CheckDemand() || Host.Manager.GetPermission(listId, CrudRights.Create).CheckDemand())
                    	addNewListItemButton.Visible = true;
                    else
                        addNewListItemButton.Visible = false;
				}
				else if (e.Item.ItemType == ListItemType.Footer)
				{
					// The footer add link is optional. The footer binds after every item row, so
					// the Items count below is the final number of rows.
					HyperLink addNewListItemButton = (HyperLink)e.Item.FindControl("addNewListItemButton2");

					if (addNewListItemButton != null)
					{
						addNewListItemButton.NavigateUrl = CreateHostViewCommand<ListItemInsert<AllListsView>>(listId.ToString());
                        // Even with rights, the footer link appears only when the list has at
                        // least one item, so an empty list shows just the header link.
                        if (Host.Manager.GetPermission(listId, CrudRights.Create).CheckDemand() || Host.Manager.GetPermission(CrudRights.Modify).CheckDemand())
                            addNewListItemButton.Visible = ((Repeater)e.Item.NamingContainer).Items.Count > 0;
                        else
                            addNewListItemButton.Visible = false;
					}
				}
        }

        #endregion Methods
    }
}
