/*
 * A back-office view for adding an item to one list, which also shows that list's current items in
 * a repeater with delete, move and edit controls. InitializeControls takes the list ID from
 * DataItemId, builds an ObjectDataSource that reads the list's items through the host's manager,
 * points the navigation links at the host's other list views, and wires the repeater and
 * save-button handlers. Item binding enables each row's buttons from the manager's permission
 * checks, and item commands change the list and then rebind the repeater. Saving fills a new item
 * from the headline and editor fields, saves it and navigates back to this same view for the same
 * list.
 */
using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Telerik.Cms.Web.UI;
using Telerik.Security.Permissions;
using Telerik.Lists.Extensibility;
using Telerik.Web;
using Telerik.Web.UI;
using Telerik.Personalization;
namespace Telerik.Lists.WebControls.Admin
{
    public class ListItemInsert<THost> : ViewModeControl<THost> where THost : AllListsView
    {
        /// <summary>
        /// Serves as the default layout template and as the key in the WebSysTemplate attribute on
        /// LayoutTemplatePath.
        /// </summary>
        public const string ListItemInsertTemplateName = "Telerik.Lists.Resources.ControlTemplates.Backend.ListItemInsert.ascx";
        private string message = string.Empty;
        private string layoutTemplatePath;
        private MessageMode messageMode;
        /// <summary>
        /// Copied from DataItemId in InitializeControls; the data source's Selecting handler, the
        /// navigation links and the per-list permission checks all read this field.
        /// </summary>
        private Guid listId = Guid.Empty;
        /// <summary>
        /// Written in ListItems_ItemDataBound for each row that gets an edit link, so after binding
        /// it holds the ID of the last such row.
        /// </summary>
        private Guid selectedItemId = Guid.Empty;
        /// <summary>
        /// Cached list; filled lazily by List and assigned again in InitializeControls.
        /// </summary>
        private INamedList list;
        /// <summary>
        /// Created on the first save and reused if CreateNewListItem runs again on the same
        /// instance, so a second save updates that item rather than creating another.
        /// </summary>
        private IListItem item;
        protected override string LayoutTemplateName
        {
            get
            {
                return ListItemInsertTemplateName;
            }
        }

        #region IConsoleControl Members

        [WebSysTemplate(ListItemInsert<AllListsView>.ListItemInsertTemplateName, "ListItemInsert_Template_Desc", "/Lists/", false, "2009-01-16")]
        public override string LayoutTemplatePath
        {
            get
            {
                return layoutTemplatePath;
            }
            set
            {
                layoutTemplatePath = value;
            }
        }

        #endregion IConsoleControl Members

        /// <summary>
        /// The getter returns the list's name while the setter writes to the base title, so a value
        /// set here is not what this getter returns.
        /// </summary>
        public override string Title
        {
            get
            {
                return List.Name;
            }
            set
            {
                base.Title = value;
            }
        }

        /// <summary>
        /// Loads the list on first access only when DataItemId is not empty; otherwise it returns
        /// null and keeps trying on later reads.
        /// </summary>
        private INamedList List
        {
            get
            {
                if (list == null)
                {
                    if (DataItemId != Guid.Empty)
                    {
                        list = Host.Manager.GetList(DataItemId);
                    }
                }
                return list;

            }
        }

        public IEditableTextControl Headline
        {
            get
            {
                return Container.GetControl<IEditableTextControl>("headline");
            }
        }

        public RadEditor Content
        {
            get
            {
                return Container.GetControl<RadEditor>("content", true);
            }
        }

        public IButtonControl SaveButton
        {
            get
            {
                return Container.GetControl<IButtonControl>("saveButton", true);
            }
        }

        public HyperLink CancelButton
        {
            get
            {
                return Container.GetControl<HyperLink>("cancelButton", true);
            }
        }

        public ITextControl ListTitle
        {
            get
            {
                return Container.GetControl<ITextControl>("title");
            }
        }

        public ITextControl SaveButtonLiteral
        {
            get
            {
                return Container.GetControl<ITextControl>("saveButtonLiteral", true);
            }
        }

        public Repeater ListItems
        {
            get
            {
                return Container.GetControl<Repeater>("listItems", true);
            }
        }

        public HyperLink BackButton1
        {
            get
            {
                // Looked up as a plain Control and then cast, so a template control with this ID
                // that is not a HyperLink raises an InvalidCastException.
                return (HyperLink)Container.GetControl<Control>("backButton", true);
            }
        }

        public HyperLink BackButton2
        {
            get
            {
                return Container.GetControl<HyperLink>("backButton2");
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
                return Container.GetControl<ITextControl>("listTitle");
            }
        }

        public ITextControl ItemHeadline
        {
            get
            {
                return Container.GetControl<ITextControl>("Headline");
            }
        }

        public MessageControl Message1
        {
            get
            {
                return Container.GetControl<MessageControl>("messageControl");
            }
        }

        public HtmlGenericControl BackToAllListsPanel
        {
            get
            {
                return Container.GetControl<HtmlGenericControl>("pnlBackToAllLists", true);
            }
        }

        public HtmlGenericControl FaqSection
        {
            get
            {
                return Container.GetControl<HtmlGenericControl>("divFaq" ,false);
            }
        }
        protected HtmlGenericControl WorkAreaSection
        {
            get
            {
                return Container.GetControl<HtmlGenericControl>("divWorkArea", false);
            }
        }

        public HtmlGenericControl HeaderPanel
        {
            get
            {
                return Container.GetControl<HtmlGenericControl>("pnlHeader", true);
            }
        }
        /// <summary>
        /// The manager's current provider name is returned as the additional template key.
        /// </summary>
        protected override string AdditionalTemplateKey
        {
            get
            {
                return Host.Manager.Provider.Name;
            }
        }
        protected override void InitializeControls(Control viewContainer)
        {
            base.InitializeControls(viewContainer);
            listId = DataItemId;
            // Loads the list once more by listId, replacing whatever the List property had cached.
            this.list = Host.Manager.GetList(listId);

            // The data source reads this list's items; TypeName names ListManager, but
            // dataSource_ObjectCreating supplies the host's existing manager as the instance on
            // which GetListItems is called.
            ObjectDataSource dataSource = new ObjectDataSource();
            dataSource.ID = "ListItemsDataSource";
            dataSource.TypeName = "Telerik.Lists.ListManager";
            dataSource.SelectMethod = "GetListItems";
            // The handler reads listId when the select runs and passes it as the "parentId"
            // argument.
            dataSource.Selecting += delegate(object s, ObjectDataSourceSelectingEventArgs e) { e.InputParameters["parentId"] = listId; };
            dataSource.ObjectCreating += new ObjectDataSourceObjectEventHandler(dataSource_ObjectCreating);
            // Added to the control tree so the repeater can find it through DataSourceID.
            this.Controls.Add(dataSource);

            if (BackButton1 != null)
            {
                // Both back links open the all-lists view, carrying the current list ID as the
                // command argument.
                BackButton1.NavigateUrl = this.CreateHostViewCommand<ListsAll<AllListsView>>(listId.ToString());
            }

            if (BackButton2 != null)
            {
                BackButton2.NavigateUrl = this.CreateHostViewCommand<ListsAll<AllListsView>>(listId.ToString());
            }

            if (RenameButton != null)
            {
                // The rename link opens the list edit view and the cancel link opens the list's
                // item view, each for this list.
                RenameButton.NavigateUrl = this.CreateHostViewCommand<ListEdit<AllListsView>>(listId.ToString());
            }

            if (CancelButton != null)
            {
                CancelButton.NavigateUrl = this.CreateHostViewCommand<ListItemsAll<AllListsView>>(listId.ToString());
            }
            if (ListName != null)
            {
                // Shown as the list's heading, read fresh from the manager by listId.
                ListName.Text = Host.Manager.GetList(listId).Name;
            }

            ListItems.DataSourceID = dataSource.ID;
            // Handlers are attached on each initialization so that commands and binding on the
            // rebuilt repeater reach this control.
            ListItems.ItemCommand += new RepeaterCommandEventHandler(ListItems_ItemCommand);
            ListItems.ItemDataBound += new RepeaterItemEventHandler(ListItems_ItemDataBound);

            if (this.ItemHeadline != null && selectedItemId != Guid.Empty)
            {
                this.ItemHeadline.Text = Host.Manager.GetListItem(selectedItemId).Headline;
            }

            // Both texts come from resources and replace whatever the template holds.
            SaveButtonLiteral.Text = Resources.Messages.AddListItem;
            if (this.ListTitle != null)
            {
                this.ListTitle.Text = Resources.Messages.AddNewListItem;
            }
				// This command name must match the "Save" case in Button_Command, which is the
				// only command that handler acts on.
				SaveButton.CommandName = "Save";
            SaveButton.Command += new CommandEventHandler(Button_Command);

            if (FaqSection != null)
            {
                
                // When the global "showFaq" value, true by default, turns the FAQ off, the work
                // area gets the "noInfoColumn" class; the Contains check keeps it from being
                // appended twice, e.g. "workArea" becomes "workArea noInfoColumn" and stays so on
                // later requests.
                bool showFaq = PersonalizationManager.DefaultInstance.GetGlobalValue<bool>("showFaq", true);
                FaqSection.Visible = showFaq;
                if (!showFaq && WorkAreaSection != null)
                {
                    string cssClass = WorkAreaSection.Attributes["class"];
                    if (!cssClass.Contains("noInfoColumn"))
                    {
                        cssClass += " noInfoColumn";
                    }
                    WorkAreaSection.Attributes["class"] = cssClass;
                }
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            // A pending message and its mode reach the message control only at PreRender, and only
            // when the message is non-empty and the container exists.
            if (!String.IsNullOrEmpty(message) && message.Length > 0 && Container != null)
            {
                Message1.Message = message;
                Message1.Mode = messageMode;
            }
        }

        private void dataSource_ObjectCreating(object sender, ObjectDataSourceEventArgs e)
        {
            // Gives the data source the host's manager instead of letting it construct a new
            // ListManager.
            e.ObjectInstance = Host.Manager;
        }

        /// <summary>
        /// Only "Save" is handled; any other command name is ignored.
        /// </summary>
        protected virtual void Button_Command(object sender, CommandEventArgs e)
        {
            switch (e.CommandName)
            {
                case "Save":
                    CreateNewListItem();
                    break;
            }
        }

        /// <summary>
        /// The command argument is the item ID that ListItems_ItemDataBound wrote into each button;
        /// without the required permission a command does nothing and shows no message.
        /// </summary>
        private void ListItems_ItemCommand(object sender, RepeaterCommandEventArgs e)
        {
            Repeater rep = (Repeater)sender;
            switch (e.CommandName)
            {
                case "delete":
                    // Deleting needs global delete, global modify, or create rights on this list.
                    if (Host.Manager.GetPermission(CrudRights.Delete).CheckDemand() ||
                        Host.Manager.GetPermission(CrudRights.Modify).CheckDemand() ||
                        Host.Manager.GetPermission(listId, CrudRights.Create).CheckDemand())
                    {
                        // The item is read before deletion so its headline is still available for
                        // the confirmation message.
                        IListItem listItem = Host.Manager.GetListItem(new Guid(e.CommandArgument.ToString()));
                        Host.Manager.DeleteListItem(new Guid(e.CommandArgument.ToString()));
                        // Rebinding after each change makes the repeater show the new contents and
                        // order.
                        rep.DataBind();
                        Message1.Message = string.Format(Resources.Messages.ItemDeleted_Message, listItem.Headline);
                    }
                    break;
                case "moveUp":
                    // Moving needs global modify or create rights on this list; the headline for
                    // the message is read after the move.
                    if (Host.Manager.GetPermission(CrudRights.Modify).CheckDemand() ||
                        Host.Manager.GetPermission(listId, CrudRights.Create).CheckDemand())
                    {
                        Host.Manager.MoveItemUp(new Guid(e.CommandArgument.ToString()));
                        rep.DataBind();
                        Message1.Message = string.Format(
                            Resources.Messages.ItemMoveUp_Message, Host.Manager.GetListItem(new Guid(e.CommandArgument.ToString())).Headline);
                    }
					break;
                case "moveDown":
                    if (Host.Manager.GetPermission(CrudRights.Modify).CheckDemand() ||
                        Host.Manager.GetPermission(listId, CrudRights.Create).CheckDemand())
                    {
                        Host.Manager.MoveItemDown(new Guid(e.CommandArgument.ToString()));
                        rep.DataBind();
                        Message1.Message = string.Format(Resources.Messages.ItemMoveDown_Message, Host.Manager.GetListItem(new Guid(e.CommandArgument.ToString())).Headline);
                    }
                    break;
            }
        }

        /// <summary>
        /// Sets up each data row's buttons; header, footer and separator rows are skipped.
        /// </summary>
        private void ListItems_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            Repeater rep = (Repeater)sender;
            if (e.Item.ItemType == ListItemType.Item
            || e.Item.ItemType == ListItemType.AlternatingItem
                )
            {
                IListItem datas = (IListItem)e.Item.DataItem;
                IButtonControl del = (IButtonControl)e.Item.FindControl("delete");
                // Only a button that is also a WebControl gets the browser confirm prompt, but
                // every delete button receives the item ID as its command argument.
                if (del as WebControl != null)
                {
                    (del as WebControl).Attributes["onclick"] = "return confirm('" + Resources.Messages.AreYouSure + "');";
                }
                del.CommandArgument = datas.ID.ToString();
                HyperLink edit = (HyperLink)e.Item.FindControl("edit");
                // The edit link is enabled for create rights on this list or global modify, and
                // points to the item edit view for this row's ID.
                if (Host.Manager.GetPermission(listId, CrudRights.Create).CheckDemand() ||
                    Host.Manager.GetPermission(CrudRights.Modify).CheckDemand())
                {
                    if (datas.ID != Guid.Empty)
                    {
                        edit.Enabled = true;
                        selectedItemId = new Guid(((IListItem)e.Item.DataItem).ID.ToString());
                        edit.NavigateUrl = this.CreateHostViewCommand<ListItemEdit<AllListsView>>(selectedItemId.ToString());
                    }
                }
                else
                {
                    edit.Enabled = false;
                }

                // The up and down buttons carry the item ID as their command argument.
                WebControl up = (WebControl)e.Item.FindControl("up");
                WebControl down = (WebControl)e.Item.FindControl("down");
                ((IButtonControl)up).CommandArgument = datas.ID.ToString();
                ((IButtonControl)down).CommandArgument = datas.ID.ToString();
                if (Host.Manager.GetPermission(CrudRights.Modify).CheckDemand() ||
                    Host.Manager.GetPermission(listId, CrudRights.Create).CheckDemand())
                {
                    // Within the permitted branch, the first row's up button is disabled, each
                    // row's down button starts disabled, and each row after the first re-enables
                    // the previous row's down button. With three items, row 0 gets up off, row 1
                    // turns on row 0's down, row 2 turns on row 1's down, and only row 2's down
                    // stays off.
                    if (e.Item.ItemIndex == 0)
                    {
                        up.Enabled = false;
                    }

                    down.Enabled = false;

                    if (e.Item.ItemIndex > 0)
                    {
						WebControl c = (WebControl)rep.Items[e.Item.ItemIndex - 1].FindControl("down");
                        c.Enabled = true;
                    }
                }
                else
                {
                    up.Enabled = false;
                    down.Enabled = false;
                }
                // The template must contain a "buttons" control in each item, otherwise binding
                // throws.
                Control buttonsPanel = e.Item.FindControl("buttons");
                if (buttonsPanel == null)
                {
                    throw new Exception("Can't find required control 'buttons'");
                }

                // The button panel is shown when the user has global modify, global delete, or
                // create rights on this list.
                if (Host.Manager.GetPermission(CrudRights.Modify).CheckDemand() ||
                    Host.Manager.GetPermission(CrudRights.Delete).CheckDemand() ||
                    Host.Manager.GetPermission(listId, CrudRights.Create).CheckDemand())
                {
                    buttonsPanel.Visible = true;
                }
                else
                {
                    buttonsPanel.Visible = false;
                }
                // Dynamic links are resolved only in a local copy for display, and only when the
                // item has such links and a content URL service is available; otherwise the stored
                // content is shown unchanged.
                ITextControl itemContent = (ITextControl)e.Item.FindControl("Content");
                if (itemContent != null)
                {
                    string txt = datas.Content;
                    //replace dynamic links with readable content.
                    if (datas.HasDynamicLinks)
                    {
                        IUrlService resolver = UrlServices.GetContentService();
                        if (resolver != null)
                        {
                            resolver.TryResolveDynamicLinks(ref txt);
                        }
                    }
                    itemContent.Text = txt;
                }
            }
        }

        /// <summary>
        /// The editor's content is passed through LinkParser.UnresolveLinks before it is stored;
        /// ListItems_ItemDataBound resolves dynamic links again when it displays items.
        /// </summary>
        protected virtual void CreateNewListItem()
        {
            if (item == null)
            {
                this.item = Host.Manager.CreateListItem(listId);
            }
            this.item.Headline = this.Headline.Text;
            this.item.Content = Telerik.Cms.Web.LinkParser.UnresolveLinks(Content.Content);
            // Global create permission is demanded only after the item has been created and
            // filled, and before SaveListItem runs.
            Host.Manager.GetPermission(CrudRights.Create).Demand();
            Host.Manager.SaveListItem(item);
            // Navigates back to this insert view for the same list, so the form is shown again for
            // the next item.
            this.NavigateHostCommand<ListItemInsert<AllListsView>>(listId.ToString());
        }
    }
}
