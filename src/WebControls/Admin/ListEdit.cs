using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Telerik.Cms.Web;

namespace Telerik.Lists.WebControls.Admin
{
    /// <summary>
    /// Control for editing lists - i.e. changing the global values and deleting/changing the order of the list items. 
    /// </summary>
    /// <typeparam name="THost">The type of the host which contains this view (unsused).</typeparam>
    public class ListEdit<THost> : Telerik.Cms.Web.UI.ViewModeControl<THost> where THost : AllListsView
    {
        /// <summary>
        /// The path to the Layout Template used by this Control (if LayoutTemplatePath is not set).
        /// </summary>
        public const string ListEditTemplateName = "Telerik.Lists.Resources.ControlTemplates.Backend.ListEdit.ascx";

        /// <summary>
        /// Holds the mode applied together with the message in OnPreRender; it is only set by
        /// SaveList.
        /// </summary>
        Telerik.Cms.Web.UI.MessageMode messageMode;

        /// <summary>
        /// Gets or sets the path to the layout template for this Control.
        /// </summary>
        /// <value>
        /// The path of the layout template.
        /// </value>
        [WebSysTemplate(ListEditTemplateName, "ListEdit_EditTemplate_Desc", "/Lists/", false, "2009-01-16")]
        public override string LayoutTemplatePath
        {
            get { return base.LayoutTemplatePath; }
            set { base.LayoutTemplatePath = value; }
        }

        /// <summary>
        /// Gets the location of the Layout template with which this Control is initialized.
        /// </summary>
        /// <returns>A string containing absolute virtual path to the template.</returns>
        protected override string LayoutTemplateName
        {
            get { return ListEditTemplateName; }
        }

        INamedList list;
        /// <summary>
        /// Loaded lazily and cached in the field; stays null when DataItemId is empty, so callers
        /// such as Title then dereference null.
        /// </summary>
        private INamedList List
        {
            get
            {
                // InitializeControls also fills the field directly, so after initialization this
                // getter returns that instance without another lookup.
                if (list == null && DataItemId != Guid.Empty)
                    list = Host.Manager.GetList(DataItemId);
                return list;
            }
        }



        /// <summary>
        /// Gets or sets the title of the control (shown in the work area header). Default value is "{$Lists.Resources.Messages,Edit} {List.Name}"
        /// </summary>        
        public override string Title
        {
            get
            {
                // The resource text is concatenated directly with the name, so any separator has
                // to be part of the Edit resource itself.
                return Telerik.Lists.Resources.Messages.Edit + List.Name;
            }
            set
            {
                base.Title = value;
            }
        }



        /// <summary>
        /// Gets the list items repeater.
        /// </summary>        
        public Repeater ListItems
        {
            get
            {
                return Container.GetControl<Repeater>("listItems", true);
            }
        }



        /// <summary>
        /// Gets the panel containing the different tool buttons that will be shown in the Responsive mode.
        /// </summary>        
        public HtmlGenericControl ToolsAllPanel
        {
            get
            {
                return Container.GetControl<HtmlGenericControl>("pnlToolsAll", true);
            }
        }



        /// <summary>
        /// Gets the back button 1.
        /// </summary>        
        public HyperLink BackButton1
        {
            get
            {
                // Fetched as a plain Control and cast with "as", so a "backButton" control of
                // another type yields null and is skipped by the null check below.
                return Container.GetControl<Control>("backButton", false) as HyperLink;
            }
        }



        /// <summary>
        /// Gets the back button 2.
        /// </summary>        
        public HyperLink BackButton2
        {
            get
            {
                return Container.GetControl<HyperLink>("backButton2", false);
            }
        }



        /// <summary>
        /// Gets the message 1.
        /// </summary>        
        public Telerik.Cms.Web.UI.MessageControl Message1
        {
            get
            {
                return Container.GetControl<Telerik.Cms.Web.UI.MessageControl>("messageControl", false);
            }
        }



        /// <summary>
        /// Gets the panel containing the various back buttons (displayed in the Responsive mode).
        /// </summary>        
        public HtmlGenericControl BackToAllListsPanel
        {
            get
            {
                return Container.GetControl<HtmlGenericControl>("pnlBackToAllLists", true);
            }
        }



        /// <summary>
        /// Gets the title text.
        /// </summary>        
        public IEditableTextControl TitleText
        {
            get
            {
                return Container.GetControl<ITextControl>("titleText", true) as IEditableTextControl;
            }
        }



        /// <summary>
        /// Gets the save button.
        /// </summary>        
        public IButtonControl SaveButton
        {
            get
            {
                return Container.GetControl<IButtonControl>("saveButton", true);
            }
        }



        /// <summary>
        /// Gets the cancel button.
        /// </summary>        
        public HyperLink CancelButton
        {
            get
            {
                return Container.GetControl<HyperLink>("cancelButton", true);
            }
        }

        /// <summary>
        /// Gets the FAQ section.
        /// </summary>        
        public HtmlGenericControl FaqSection
        {
            get { return Container.GetControl<HtmlGenericControl>("divFaq", false); }
        }

        /// <summary>
        /// Gets the Work area section of the management pages.
        /// </summary>        
        protected HtmlGenericControl WorkAreaSection
        {
            get { return Container.GetControl<HtmlGenericControl>("divWorkArea", false); }
        }



        /// <summary>
        /// The provider name is used as an extra key, so each lists provider can have its own
        /// template for this view.
        /// </summary>
        protected override string AdditionalTemplateKey
        {
            get
            {
                return Host.Manager.Provider.Name;
            }
        }



        Guid listId = Guid.Empty;

        /// <summary>
        /// Initializes the passed Control.
        /// </summary>
        /// <param name="viewContainer">The <see cref="T:System.Web.UI.Control"></see> to initialize.</param>
        protected override void InitializeControls(Control viewContainer)
        {
            // Must run first: the template controls read below through Container only exist after
            // the base initialization.
            base.InitializeControls(viewContainer);

            listId = DataItemId;
            // Loaded here rather than through the lazy List property so that listId and the list
            // always refer to the same item.
            list = Host.Manager.GetList(listId);

            // The data source is created on every initialization and added to this control, so the
            // repeater's DataSourceID can resolve it by ID.
            var itemsDataSource = new ObjectDataSource();
            itemsDataSource.ID = "ListItemsDataSource";
            itemsDataSource.TypeName = "Telerik.Lists.ListManager";
            itemsDataSource.SelectMethod = "GetListItems";
            // The repeater always shows items of the list known at initialization.
            itemsDataSource.Selecting += delegate(object s, ObjectDataSourceSelectingEventArgs e) { e.InputParameters["parentId"] = listId; };
            // Without this handler ObjectDataSource would construct a new ListManager itself;
            // supplying Host.Manager keeps the host's provider and context.
            itemsDataSource.ObjectCreating += new ObjectDataSourceObjectEventHandler(dataSource_ObjectCreating);
            Controls.Add(itemsDataSource);

            //initialize the back buttons            
            if (BackButton1 != null)
                BackButton1.NavigateUrl = this.CreateHostViewCommand<ListsAll<AllListsView>>();
            if (BackButton2 != null)
                BackButton2.NavigateUrl = this.CreateHostViewCommand<ListsAll<AllListsView>>();

            //initialize the cancel button
            if (CancelButton != null)
                CancelButton.NavigateUrl = this.CreateHostViewCommand<ListItemsAll<AllListsView>>(listId.ToString());

            //initialize the list name display
            if (TitleText != null)
                TitleText.Text = Host.Manager.GetList(listId).Name;

            //add list items
            ListItems.DataSourceID = itemsDataSource.ID;
            // Handlers are attached on every request so that postback commands from the item
            // buttons are raised again.
            ListItems.ItemCommand += new RepeaterCommandEventHandler(ListItems_ItemCommand);
            ListItems.ItemDataBound += new RepeaterItemEventHandler(ListItems_ItemDataBound);

            //init the save button ("Save Changes")
            SaveButton.CommandName = "Save";
            // The command name is set in code, so the template's button does not need one;
            // Button_Command dispatches on "Save".
            SaveButton.Command += new CommandEventHandler(this.Button_Command);

            if (this.FaqSection != null)
            {
                // The FAQ column defaults to visible when the personalization value has never been
                // stored.
                bool show = Telerik.Personalization.PersonalizationManager.DefaultInstance.GetGlobalValue<bool>("showFaq", true);
                this.FaqSection.Visible = show;
                if (!show)
                {
                    if (this.WorkAreaSection != null)
                    {
                        string css = this.WorkAreaSection.Attributes["class"];
                        // Avoids appending the class twice; it assumes the work area already has a
                        // class attribute, since a missing one gives a null string here.
                        if (!css.Contains("noInfoColumn"))
                        {
                            css += " noInfoColumn";
                        }
                        this.WorkAreaSection.Attributes["class"] = css;
                    }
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

            // The IsNullOrEmpty test already implies Length > 0; the message is only applied when
            // a save set it during this request.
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
        void dataSource_ObjectCreating(object sender, ObjectDataSourceEventArgs e)
        {
            e.ObjectInstance = Host.Manager;
        }

        /// <summary>
        /// Manages button click events.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Web.UI.WebControls.CommandEventArgs"/> instance containing the event data.</param>
        protected virtual void Button_Command(object sender, CommandEventArgs e)
        {
            switch (e.CommandName)
            {
                case "Save":
                    SaveList();
                    break;
            }
        }

        /// <summary>
        /// Handles the ItemCommand event of the ListItems control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Web.UI.WebControls.RepeaterCommandEventArgs"/> instance containing the event data.</param>
        void ListItems_ItemCommand(object sender, RepeaterCommandEventArgs e)
        {
            Repeater r = (Repeater)sender;

            switch (e.CommandName)
            {
                case "delete":
                    // The delete command is skipped unless the user holds at least one of delete,
                    // modify, or create on this list, matching the rule that shows the buttons
                    // panel.
                    if (!Host.Manager.GetPermission(Telerik.Security.Permissions.CrudRights.Delete).CheckDemand()
                        && !Host.Manager.GetPermission(Telerik.Security.Permissions.CrudRights.Modify).CheckDemand()
                        && !Host.Manager.GetPermission(this.listId, Telerik.Security.Permissions.CrudRights.Create).CheckDemand())
                    {
                        break;
                    }
                    // Read before deletion because the headline is needed for the confirmation
                    // message once the item is gone.
                    IListItem item = Host.Manager.GetListItem(new Guid(e.CommandArgument.ToString()));
                    Host.Manager.DeleteListItem(new Guid(e.CommandArgument.ToString()));
                    // Rebinding reloads the items from the data source, so the repeater reflects
                    // the deletion in the same response.
                    r.DataBind();
                    Message1.Message = String.Format(Telerik.Lists.Resources.Messages.ItemDeleted_Message, item.Headline);
                    break;
                case "moveUp":
                    // Moving requires global modify or create on this particular list, the same
                    // rule that enables the arrows in ItemDataBound.
                    if (!Host.Manager.GetPermission(Telerik.Security.Permissions.CrudRights.Modify).CheckDemand() && !Host.Manager.GetPermission(this.listId, Telerik.Security.Permissions.CrudRights.Create).CheckDemand())
                    {
                        break;
                    }
                    Host.Manager.MoveItemUp(new Guid(e.CommandArgument.ToString()));
                    r.DataBind();
                    // The item is fetched again after the move only to put its headline into the
                    // message.
                    Message1.Message = String.Format(Telerik.Lists.Resources.Messages.ItemMoveUp_Message, Host.Manager.GetListItem(new Guid(e.CommandArgument.ToString())).Headline);
                    break;
                case "moveDown":
                    if (!Host.Manager.GetPermission(Telerik.Security.Permissions.CrudRights.Modify).CheckDemand() && !Host.Manager.GetPermission(this.listId, Telerik.Security.Permissions.CrudRights.Create).CheckDemand())
                    {
                        break;
                    }
                    Host.Manager.MoveItemDown(new Guid(e.CommandArgument.ToString()));
                    r.DataBind();
                    Message1.Message = String.Format(Telerik.Lists.Resources.Messages.ItemMoveDown_Message, Host.Manager.GetListItem(new Guid(e.CommandArgument.ToString())).Headline);
                    break;
            }


        }



        /// <summary>
        /// Only holds the id of the last bound item that received an edit link.
        /// </summary>
        Guid selectedItemId;
        /// <summary>
        /// Handles the ItemDataBound event of the ListItems control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Web.UI.WebControls.RepeaterItemEventArgs"/> instance containing the event data.</param>
        void ListItems_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {

            Repeater repeater = (Repeater)sender;
            // Header, footer and separator rows have no data item, so the item-specific buttons
            // are set only for Item and AlternatingItem rows.
            if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
            {
                #region delete button init
                IButtonControl del = (IButtonControl)e.Item.FindControl("delete");
                // The confirmation script can only be attached to a WebControl; other
                // IButtonControl implementations are posted without a prompt.
                if (del is WebControl)
                    (del as WebControl).Attributes["onclick"] = "return confirm('" + Telerik.Lists.Resources.Messages.AreYouSure + "');";

                // The item id travels as the command argument, and ListItems_ItemCommand parses it
                // back with new Guid.
                del.CommandArgument = ((IListItem)e.Item.DataItem).ID.ToString();
                #endregion
                #region edit button init
                HyperLink edit = (HyperLink)e.Item.FindControl("edit");

                // The link stays enabled by default when the user has rights but the item id is
                // empty; without rights it is explicitly disabled.
                if (Host.Manager.GetPermission(this.listId, Telerik.Security.Permissions.CrudRights.Create).CheckDemand()
                    || Host.Manager.GetPermission(Telerik.Security.Permissions.CrudRights.Modify).CheckDemand())
                {
                    if (((IListItem)e.Item.DataItem).ID != Guid.Empty)
                    {
                        edit.Enabled = true;
                        selectedItemId = new Guid(((IListItem)e.Item.DataItem).ID.ToString());
                        edit.NavigateUrl = this.CreateHostViewCommand<ListItemEdit<AllListsView>>(selectedItemId.ToString());
                    }
                }
                else
                { edit.Enabled = false; }

                #endregion
                #region arrow button init
                WebControl up = (WebControl)e.Item.FindControl("up");
                WebControl down = (WebControl)e.Item.FindControl("down");

                ((IButtonControl)up).CommandArgument = ((IListItem)e.Item.DataItem).ID.ToString();
                ((IButtonControl)down).CommandArgument = ((IListItem)e.Item.DataItem).ID.ToString();

                if (Host.Manager.GetPermission(Telerik.Security.Permissions.CrudRights.Modify).CheckDemand()
                    || Host.Manager.GetPermission(this.listId, Telerik.Security.Permissions.CrudRights.Create).CheckDemand())
                {

                    // The first row has nothing above it, so its up arrow is disabled.
                    if (e.Item.ItemIndex == 0)
                        up.Enabled = false;


                    // Each row's down arrow starts disabled as if it were last; binding the next
                    // row re-enables it, so only the final row keeps it off. For three rows, rows
                    // 0 and 1 end up enabled and row 2 stays disabled.
                    down.Enabled = false;


                    if (e.Item.ItemIndex > 0)
                    {
                        // Rows bound earlier are already in repeater.Items, so the row at
                        // ItemIndex - 1 is available here.
                        WebControl downPrevious = (WebControl)repeater.Items[e.Item.ItemIndex - 1].FindControl("down");
                        downPrevious.Enabled = true;
                    }
                }
                else
                {
                    up.Enabled = false;
                    down.Enabled = false;
                }
                #endregion
                #region container hide/show buttons
                Control buttonsControl = e.Item.FindControl("buttons");
                // The template must supply a "buttons" container; without it, rendering stops with
                // an exception.
                if (buttonsControl == null)
                    throw new Exception("Can't find required control 'buttons'");

                // The panel is hidden only when the user has none of modify, delete, or create on
                // this list.
                if (!Host.Manager.GetPermission(Telerik.Security.Permissions.CrudRights.Modify).CheckDemand()
                    && !Host.Manager.GetPermission(Telerik.Security.Permissions.CrudRights.Delete).CheckDemand()
                    && !Host.Manager.GetPermission(this.listId, Telerik.Security.Permissions.CrudRights.Create).CheckDemand())
                {
                    buttonsControl.Visible = false;
                }
                else
                { buttonsControl.Visible = true; }
                #endregion
            }

            if (e.Item.ItemType == ListItemType.Header)
            {
                #region init add new item button

                // A missing header link is a template error and ends the binding with an
                // exception.
                HyperLink linkAddNewItem = (HyperLink)e.Item.FindControl("addNewListItemButton");
                if (linkAddNewItem == null)
                    throw new Exception("Can't find in repeater header template required HyperLink 'addNewListItemButton'!");
                linkAddNewItem.NavigateUrl = this.CreateHostViewCommand<ListItemInsert<AllListsView>>(listId.ToString());

                if (Host.Manager.GetPermission(Telerik.Security.Permissions.CrudRights.Modify).CheckDemand()
                    || Host.Manager.GetPermission(this.listId, Telerik.Security.Permissions.CrudRights.Create).CheckDemand())
                {
                    linkAddNewItem.Visible = true;
                }
                else
                {
                    linkAddNewItem.Visible = false;
                }
                #endregion
            }
            else if (e.Item.ItemType == ListItemType.Footer)
            {
                HyperLink linkAddNewItem2 = (HyperLink)e.Item.FindControl("addNewListItemButton2");
                if (linkAddNewItem2 != null)
                {
                    linkAddNewItem2.NavigateUrl = this.CreateHostViewCommand<ListItemInsert<AllListsView>>(listId.ToString());
                    if (Host.Manager.GetPermission(this.listId, Telerik.Security.Permissions.CrudRights.Create).CheckDemand()
                        || Host.Manager.GetPermission(Telerik.Security.Permissions.CrudRights.Modify).CheckDemand())
                    {
                        // The second add link appears only after at least one item row has been
                        // bound, so an empty list shows only the header link.
                        linkAddNewItem2.Visible = (e.Item.NamingContainer as Repeater).Items.Count > 0;
                    }
                    else
                    {
                        linkAddNewItem2.Visible = false;
                    }
                }
            }

        }

        /// <summary>
        /// Set by SaveList and shown by OnPreRender; stays empty on other requests.
        /// </summary>
        string message = string.Empty;
        /// <summary>
        /// Saves the list - i.e. the various properties (changed in the UI) for each list item.
        /// </summary>
        protected virtual void SaveList()
        {
            // The list is reloaded by listId to rename the stored list rather than the instance
            // cached during initialization.
            list = Host.Manager.GetList(listId);
            list.Name = TitleText.Text;
            Host.Manager.SaveList(list);

            // Resetting this flag forces the child controls to be rebuilt for the rest of the
            // request.
            this.ChildControlsCreated = false;

            message = Telerik.Lists.Resources.Messages.ListSuccessfullySaved_Message;
            messageMode = Telerik.Cms.Web.UI.MessageMode.Information;

            // Navigation takes the user to the item overview for this list once the save is done.
            NavigateHostCommand<ListItemsAll<AllListsView>>(listId.ToString());
        }
    }
}

namespace Telerik.Lists.WebControls.Admin
{
    /// <summary>
    /// Control for creating a new list.
    /// </summary>
    /// <typeparam name="THost">The type of the host in which this editor is placed (not used)</typeparam>
    public class ListInsert<THost> : Telerik.Cms.Web.UI.ViewModeControl<THost> where THost : AllListsView
    {
        /// <summary>
        /// The path to the Layout Template used by this Control.
        /// </summary>
        public const string ListInsertTemplateName = "Telerik.Lists.Resources.ControlTemplates.Backend.ListInsert.ascx";
        
        /// <summary>
        /// The path to the Layout Template set for this Control.
        /// </summary>
        string layoutTemplatePath;

        /// <summary>
        /// Gets the location of the Layout template with which this Control is initialized.
        /// </summary>
        /// <returns>A string containing absolute virtual path to the template.</returns>
        protected override string LayoutTemplateName
        {
            get { return ListInsertTemplateName; }
        }
        /// <summary>
        /// Gets or sets the path to the Layout Template used by this Control.
        /// </summary>
        /// <value>The body of the Property.</value>
        [WebSysTemplate(ListInsertTemplateName, "ListInsert_Template_Desc", "/Lists/", false, "2009-01-16")]
        public override string LayoutTemplatePath
        {
            get { return layoutTemplatePath; }
            set { layoutTemplatePath = value; }
        }

        /// <summary>
        /// Set only by CreateNewList and applied in OnPreRender.
        /// </summary>
        string message1;
        Telerik.Cms.Web.UI.MessageMode messageMode;

        /// <summary>
        /// Gets or sets the title of the control (shown in the work area header). Default value is "{$Lists.Resources.Messages,NewList}"
        /// </summary>        
        public override string Title
        {
            get
            {
                return Telerik.Lists.Resources.Messages.NewList;
            }
            set
            {
                base.Title = value;
            }
        }

        /// <summary>
        /// Gets the list name textbox.
        /// </summary>        
        public ITextControl ListName
        {
            get
            {
                return Container.GetControl<ITextControl>("listName", false);
            }
        }



        /// <summary>
        /// Gets the message control.
        /// </summary>        
        public Telerik.Cms.Web.UI.MessageControl Message1
        {
            get
            {
                return Container.GetControl<Telerik.Cms.Web.UI.MessageControl>("messageControl", false);
            }
        }



        /// <summary>
        /// Gets the add new list button.
        /// </summary>        
        protected IButtonControl AddNewListButton
        {
            get
            {
                return Container.GetControl<Control>("createButton", true) as IButtonControl;
            }
        }



        /// <summary>
        /// Gets the cancel button.
        /// </summary>        
        protected HyperLink CancelButton
        {
            get
            {
                return Container.GetControl<Control>("cancelButton", true) as HyperLink;
            }
        }

        /// <summary>
        /// Gets the FAQ section.
        /// </summary>        
        public HtmlGenericControl FaqSection
        {
            get { return Container.GetControl<HtmlGenericControl>("divFaq", false); }
        }

        /// <summary>
        /// Gets the Work area section of the management pages.
        /// </summary>        
        protected HtmlGenericControl WorkAreaSection
        {
            get { return Container.GetControl<HtmlGenericControl>("divWorkArea", false); }
        }



        protected override string AdditionalTemplateKey
        {
            get
            {
                return Host.Manager.Provider.Name;
            }
        }



        /// <summary>
        /// Never assigned in this class, so the data source below always queries with Guid.Empty.
        /// </summary>
        Guid listId = Guid.Empty;

        /// <summary>
        /// Initializes the passed Control.
        /// </summary>
        /// <param name="viewContainer">The <see cref="T:System.Web.UI.Control"></see> to initialize.</param>
        protected override void InitializeControls(Control viewContainer)
        {
            base.InitializeControls(viewContainer);


            // This command name is the one Button_Command checks; if either changes, clicks stop
            // creating lists.
            AddNewListButton.CommandName = "AddNewListButton";
            AddNewListButton.Command += new CommandEventHandler(Button_Command);

            var itemsDataSource = new ObjectDataSource();
            itemsDataSource.ID = "ListItemsDataSource";
            itemsDataSource.TypeName = "Telerik.Lists.ListManager";
            itemsDataSource.SelectMethod = "GetListItems";
            itemsDataSource.SelectParameters.Add("parentId", listId.ToString());
            itemsDataSource.ObjectCreating += new ObjectDataSourceObjectEventHandler(dataSource_ObjectCreating);
            Controls.Add(itemsDataSource);

            //initialize the cancel button
            if (CancelButton != null)
                CancelButton.NavigateUrl = this.CreateHostViewCommand<ListsAll<AllListsView>>();

            if (this.FaqSection != null)
            {
                bool show = Telerik.Personalization.PersonalizationManager.DefaultInstance.GetGlobalValue<bool>("showFaq", true);
                this.FaqSection.Visible = show;
                if (!show)
                {
                    if (this.WorkAreaSection != null)
                    {
                        string css = this.WorkAreaSection.Attributes["class"];
                        if (!css.Contains("noInfoColumn"))
                        {
                            css += " noInfoColumn";
                        }
                        this.WorkAreaSection.Attributes["class"] = css;
                    }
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
            // Message1 is optional in this template, so it is null-checked here as well.
            if (!string.IsNullOrEmpty(message1) && message1.Length > 0 && Container != null && Message1 != null)
            {
                Message1.Message = message1;
                Message1.Mode = messageMode;
            }

        }



        void dataSource_ObjectCreating(object sender, ObjectDataSourceEventArgs e)
        {
            e.ObjectInstance = Host.Manager;
        }
        /// <summary>
        /// Manages button click events.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Web.UI.WebControls.CommandEventArgs"/> instance containing the event data.</param>
        protected virtual void Button_Command(object sender, CommandEventArgs e)
        {
            switch (e.CommandName)
            {
                case "AddNewListButton":
                    CreateNewList();
                    break;
            }
        }

        /// <summary>
        /// Creates the new list (when the Save button is clicked).
        /// </summary>
        protected virtual void CreateNewList ()
        {
            // Without a listName control in the template, nothing is created and the click has no
            // effect.
            if (ListName != null)
            {
                INamedList list = Host.Manager.CreateList();
                list.Name = ListName.Text;
                Host.Manager.SaveList(list);

                this.ChildControlsCreated = false;

                message1 = Telerik.Lists.Resources.Messages.ListSuccessfullySaved_Message;
                messageMode = Telerik.Cms.Web.UI.MessageMode.Information;

                // After creating the list, the user goes straight to adding its first item,
                // addressed by the new list's ID.
                NavigateHostCommand<ListItemInsert<AllListsView>>(list.ID.ToString());
            }
        }


    }
}
