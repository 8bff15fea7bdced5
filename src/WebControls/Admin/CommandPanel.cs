namespace Telerik.Lists.WebControls.Admin
{
    using System;
    using System.ComponentModel;
    using System.IO;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;

    using Telerik.Web;
    using Cms.Web.UI;
    using Lists.Resources;
    using Personalization;

    /// <summary>
    /// Creates the menu commands, providers dropdown and all list items for the current provider.
    /// </summary>
    [ToolboxItem(false)]
    [Obsolete("This class is not used anymore.")]
    public class CommandPanel : CommandPanelBase
    {
        #region Fields (4) 

        private CommandPanelContainer ctnCommandPanel;
        private ITemplate tmpCommandPanel;
        private String panelId;

        private string providerName;
        private ListManager manager;
    #endregion Fields 

		#region Constructors (1) 

		/// <summary>
		/// Initializes a new instance of the <see cref="CommandPanel"/> class with the given owner control panel.
		/// </summary>
		/// <param name="controlPanel">The control panel that will be the owner of the new instance.</param>
		public CommandPanel(ControlPanel controlPanel)
			: base(controlPanel)
		{
		}

		#endregion Constructors 

		#region Properties (1)

		/// <summary>
		/// Gets or sets the name of the provider that should be displayed.
		/// </summary>
		public string ProviderName
		{
			get
			{
				return this.providerName;
			}
			set
			{
				if (this.providerName != value)
				{
                    // Changing to a different provider drops the cached template and container and
                    // marks the child controls for rebuilding; setting the same value keeps them.
                    this.Clear();
					this.providerName = value;
				}
			}
		}

		#endregion Public Properties 

        #region Protected Members (8)

        /// <summary>
        /// Renders no begin tag.
        /// </summary>
        /// <param name="writer">The writer used to render the control.</param>
        public override void RenderBeginTag(HtmlTextWriter writer)
        {
        }

        /// <summary>
        /// Renders no end tag.
        /// </summary>
        /// <param name="writer">The writer used to render the control.</param>
        public override void RenderEndTag(HtmlTextWriter writer)
        {
        }

        /// <summary>
        /// Creates child controls.
        /// </summary>
        protected override void CreateChildControls()
        {
            this.Controls.Clear();

            // The query string is read only on the first request; on postbacks the provider comes
            // from control state or the dropdown.
            if (!this.Page.IsPostBack && !string.IsNullOrEmpty(Page.Request.QueryString["provider"]))
            {
                this.providerName = this.Page.Request.QueryString["provider"];
            }

            // When neither the query string nor control state gives a provider, the personalized
            // module default is tried next.
            if (string.IsNullOrEmpty(providerName))
            {
                this.providerName =
                    PersonalizationManager.DefaultInstance.GetModuleValue<string>("defaultProvider", ListModule.ModuleName);
            }

            string[] coll = null;
            // The dropdown list is built only when there are two or more providers; with one, coll
            // stays null and no items are added.
            if (ListManager.Providers.Count > 1)
            {
                int i = 0;
                // The array is sized for all providers, but hidden ones leave trailing null slots,
                // which the binding loop skips.
                coll = new string[ListManager.Providers.Count];
                foreach (ListProvider provider in ListManager.Providers.Values)
                {
                    if (provider.Visible)
                    {
                        // With no provider chosen so far, the first visible provider becomes the
                        // selection.
                        if (string.IsNullOrEmpty(this.providerName))
                        {
                            this.providerName = provider.Name;
                        }
                        coll[i++] = provider.Name;
                    }
                }
            }

            // This is the last fallback after query string, control state, personalization and the
            // visible providers.
            if (string.IsNullOrEmpty(providerName))
            {
                this.providerName = ListManager.DefaultProviderName;
            }

            // The manager is reused across rebuilds unless the selected provider has changed.
            if (this.manager == null || this.manager.Provider.Name != providerName)
            {
                this.manager = new ListManager(this.providerName);
            }

            ctnCommandPanel = new CommandPanelContainer(this);
            #region Default Template

            // The template is resolved only once per provider, since Clear resets it when the
            // provider changes.
            if (this.tmpCommandPanel == null)
            {
                if (this.Page != null)
                {
                    #region Custom Template

                    string ascxPath = manager.Provider.CommandPanelTemplate;
                    // A provider's custom command panel template is used only when its file
                    // exists; otherwise the built-in template is used.
                    if (File.Exists(Page.MapPath(ascxPath)))
                    {
                        tmpCommandPanel = this.Page.LoadTemplate(ascxPath);
                    }

                    #endregion
                }

                if (tmpCommandPanel == null)
                {
                    tmpCommandPanel = new DefaultCommandPanelTemplate();
                }
            }

            // The template must add controls named providersList, allListsButton,
            // permissionsButton and permissionsCommand, because the container looks them up as
            // required controls.
            tmpCommandPanel.InstantiateIn(ctnCommandPanel);

            #endregion

            #region Databinding

            ListControl ddl = ctnCommandPanel.ProvidersList;
            if (coll != null)
            {
                foreach (string pn in coll)
                {
                    if (!string.IsNullOrEmpty(pn))
                    {
                        ListItem item = new ListItem(pn.Replace('_',' '), pn);
                        // Items are compared by provider name, while the displayed text shows
                        // underscores as spaces.
                        if (pn == this.providerName)
                        {
                            item.Selected = true;
                        }

                        ddl.Items.Add(item);
                    }
                }

                ddl.SelectedIndexChanged +=
                    new EventHandler(this.Providers_SelectedIndexChanged);
            }
            // The dropdown is hidden unless it offers a real choice between at least two
            // providers.
            ddl.Visible = ddl.Items.Count > 1;

            // The providers panel is optional in custom templates, so its visibility follows the
            // dropdown only when it exists.
            if (ctnCommandPanel.ProvidersPanel != null)
            {
                ctnCommandPanel.ProvidersPanel.Visible = ddl.Visible;
            }

            ctnCommandPanel.AllListsButton.CommandName = "ShowAllLists";
            ctnCommandPanel.AllListsButton.Command +=
                new CommandEventHandler(this.Button_Command);

            var modeControl = (ControlPanel)this.ControlPanel;
            // The CSS marker is set only when the button is a LinkButton; other button types keep
            // their own styling.
            if (ctnCommandPanel.AllListsButton is LinkButton && modeControl.Mode == Admin.ControlPanel.DisplayMode.AllLists)
            {
                ((LinkButton)ctnCommandPanel.AllListsButton).CssClass = "sel";
            }

            ctnCommandPanel.PermissionsButton.CommandName = "ShowPermissions";
            ctnCommandPanel.PermissionsButton.Command +=
                new CommandEventHandler(this.Button_Command);

            this.Controls.Add(this.ctnCommandPanel);

            #endregion

        }

        /// <summary>
        /// Raises the Init event and registers itself for IControlState if its page is known.
        /// </summary>
        /// <param name="e">An EventArgs that contains the event data.</param>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            if (this.Page != null)
            {
                // Control state carries the selected provider across postbacks even when view
                // state is turned off.
                this.Page.RegisterRequiresControlState(this);
            }
        }

        /// <summary>
        /// Loads the control state of the provider for the next request.
        /// </summary>
        /// <param name="savedState">An object that represents the control state to restore.</param>
        protected override void LoadControlState(object savedState)
		{
            // Restores the provider before CreateChildControls runs on a postback, so the same
            // provider's lists are rebuilt.
            this.providerName = (string)savedState;
		}

        /// <summary>
        /// Raises the Load event of the command panel.
        /// </summary>
        /// <param name="e">An EventArgs that contains the event data.</param>
        protected override void OnLoad(EventArgs e)
        {
            // The list-changed handler is attached on every load, and it rebuilds the panel so the
            // repeater shows the current lists.
            base.OnLoad(e);
            ((ControlPanel)ControlPanel).ListChanged += new EventHandler<EventArgs>(ctrlPnl_ListChanged);
        }

        /// <summary>
        /// Saves the control state of the provider for the next request.
        /// </summary>
        /// <returns>An object that represents the provider's state.</returns>
        protected override object SaveControlState()
        {
            return this.providerName;
        }

		#endregion Overriden Members

		#region Private Members (9) 

        /// <summary>
        /// Raised when the DataSource source control calls the instantiates its DataSourceObject.
        /// </summary>
        /// <param name="sender">The object that raised the event.</param>
        /// <param name="e">An ObjectDataSourceEventArgs object that contains the event data.</param>
        void dataSource_ObjectCreating(object sender, ObjectDataSourceEventArgs e)
        {
            // Makes the data source use this panel's manager, so it reads from the selected
            // provider.
            e.ObjectInstance = manager;
        }

        /// <summary>
        /// Clears the messages list and child controls if set.
        /// </summary>
        private void Clear()
        {
            this.tmpCommandPanel = null;
            this.ctnCommandPanel = null;
            
            // Clearing the flag makes the framework run CreateChildControls again on the next
            // EnsureChildControls call.
            this.ChildControlsCreated = false;
        }

        private void ctrlPnl_ListChanged(object sender, EventArgs e)
        {
            this.RecreateChildControls();
        }

        /// <summary>
		/// Called when the selection in the providers dropdown is changed. 
		/// Changes display to show lists from the selected provider.
		/// </summary>
		/// <param name="sender">The object that raised the event.</param>
		/// <param name="e">An EventArgs object that contains the event data.</param>
        private void Providers_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The provider is set before the rebuild, because CreateChildControls does not read
            // the query string on a postback; the property drops the old provider's template.
            this.ProviderName = ((ListControl)sender).SelectedValue;

            ((ControlPanel)this.ControlPanel).ProviderName = providerName;
            
            // The rebuild repopulates the dropdown and the commands for the newly selected
            // provider.
            this.RecreateChildControls();
        }

		/// <summary>
		/// Changes display mode according to the clicked button.
		/// </summary>
		/// <param name="s">The object that raised the event.</param>
		/// <param name="e">An CommandEventArgs object that contains the event data.</param>
		private void Button_Command(object s, CommandEventArgs e)
		{
            var panel = (ControlPanel)ControlPanel;

			switch (e.CommandName)
			{
				case "ShowAllLists":
					panel.Mode = Admin.ControlPanel.DisplayMode.AllLists;
					break;
				case "ShowPermissions":
					panel.Mode = Admin.ControlPanel.DisplayMode.Permissions;
					break;
			}

            // The whole container is searched, since the buttons sit below the header.
            ChangeButtonCssClass(ctnCommandPanel.Controls, s);
		}

        /// <summary>
        /// Recursive resursive method, that changes the CSS class of all of the header buttons in the control panel.
        /// </summary>
        /// <param name="coll">The ControlCollection to be recursively searched for LinkButtons and Placeholders.</param>
        /// <param name="obj">The object, toward we should compare the .ID of the buttons when changing the Css class.</param>
        private void ChangeButtonCssClass(ControlCollection coll, object obj)
        {
            // The search goes down through every control, so buttons nested inside other
            // controls are restyled too.
            foreach (Control c in coll)
            {
                if (c is LinkButton)
                {
                    LinkButton btn = (LinkButton)c;
                    // Exactly one button, the one whose ID matches the sender, gets the "sel"
                    // class; all others are cleared.
                    if (btn.ID == (obj as LinkButton).ID)
                        btn.CssClass = "sel";
                    else
                        btn.CssClass = "";
                }
                else
                    ChangeButtonCssClass(c.Controls, obj);
            }
        }

		#endregion Private Members

        #region Helper Classes

        class DefaultCommandPanelTemplate : ITemplate
        {
            #region ITemplate Members

            public void InstantiateIn(Control container)
            {
                HtmlGenericControl header = new HtmlGenericControl("h2");
                header.InnerText = Messages.CommandPanelTitle;

                container.Controls.Add(header);

                HtmlGenericControl providersPanel = new HtmlGenericControl("div");

                container.Controls.Add(providersPanel);
                DropDownList ddl = new DropDownList();
                // This ID has to match the name the container looks up as a required control.
                ddl.ID = "providersList";
                // AutoPostBack makes a change in the dropdown post back at once, which raises the
                // provider change handler.
                ddl.AutoPostBack = true;
                providersPanel.Controls.Add(ddl);

                HtmlGenericControl menu = new HtmlGenericControl("dl");
                menu.ID = "expMenu";

                HtmlGenericControl allListsCommand = new HtmlGenericControl("dt");
                allListsCommand.ID = "all";
                LinkButton lnkShowAllLists = new LinkButton();
                lnkShowAllLists.ID = "allListsButton";
                lnkShowAllLists.Text = Messages.AllListsCommand;
                lnkShowAllLists.CausesValidation = false;

                allListsCommand.Controls.Add(lnkShowAllLists);
                menu.Controls.Add(allListsCommand);

                HtmlGenericControl dd1 = new HtmlGenericControl("dd");
                dd1.InnerText = Messages.AllListsCommandDescription;
                menu.Controls.Add(dd1);

                HtmlGenericControl lists = new HtmlGenericControl("dd");
                HtmlGenericControl listsContainer = new HtmlGenericControl("ul");

                Repeater rep = new Repeater();
                rep.ID = "lists";
                rep.ItemTemplate = new ItemTemplate();
                listsContainer.Controls.Add(rep);
                lists.Controls.Add(listsContainer);
                menu.Controls.Add(lists);


                // The PlaceHolder wraps the permissions command.
                PlaceHolder permissionsCommand = new PlaceHolder();
                permissionsCommand.ID = "permissionsCommand";

                HtmlGenericControl globalPerm = new HtmlGenericControl("dt");
                globalPerm.ID = "globalPerm";
                LinkButton lnkPermissions = new LinkButton();
                lnkPermissions.ID = "permissionsButton";
                lnkPermissions.Text = Messages.PermissionsCommand;
                globalPerm.Controls.Add(lnkPermissions);
                permissionsCommand.Controls.Add(globalPerm);
                HtmlGenericControl dd2 = new HtmlGenericControl("dd");
                dd2.InnerText = Messages.PermissionsCommandDescription;
                permissionsCommand.Controls.Add(dd2);
                menu.Controls.Add(permissionsCommand);

                container.Controls.Add(menu);

            }
            #endregion

        }



        
        class ItemTemplate : ITemplate
        {
            #region ITemplate Members

            public void InstantiateIn(Control container)
            {
                HtmlGenericControl li = new HtmlGenericControl("li");
                LinkButton button = new LinkButton();

                button.ID = "listNameButton";
                button.DataBinding += new EventHandler(this.lnkListName_DataBinding);
                li.Controls.Add(button);
                container.Controls.Add(li);
            }

            private void lnkListName_DataBinding(object sender, EventArgs e)
            {
                IButtonControl button = (IButtonControl)sender;
                RepeaterItem container = (RepeaterItem)((Control)button).NamingContainer;
                // Each bound data item has to expose a Name property, and its value becomes the
                // link text.
                button.Text = DataBinder.Eval(container.DataItem, "Name").ToString();
            }

            #endregion
        }


        private class CommandPanelContainer : GenericContainer<CommandPanel>
        {
            private Control providersPanel;
            private ListControl providersList;
            private IButtonControl allListsButton;
            private IButtonControl permissionsButton;
            private Control permissionsCommand;

            public CommandPanelContainer(CommandPanel owner) : base(owner)
            {
            }

            public Control ProvidersPanel
            {
                get
                {
                    // Each lookup runs once and its result is cached for the life of the
                    // container.
                    if (this.providersPanel == null)
                    {
                        this.providersPanel = this.FindOptionalControl<Control>("providersPanel");
                    }
                    return this.providersPanel;
                }
            }

            public ListControl ProvidersList
            {
                get
                {
                    if (this.providersList == null)
                    {
                        // Required lookups apply to controls that a custom template must supply,
                        // unlike the optional providers panel.
                        this.providersList = this.FindRequiredControl<ListControl>("providersList");
                    }
                    return this.providersList;
                }
            }

            public IButtonControl PermissionsButton
            {
                get
                {
                    if (this.permissionsButton == null)
                    {
                        this.permissionsButton = (IButtonControl)this.FindRequiredControl<Control>("permissionsButton");
                    }
                    return this.permissionsButton;
                }
            }

            public IButtonControl AllListsButton
            {
                get
                {
                    if (this.allListsButton == null)
                    {
                        this.allListsButton = (IButtonControl)this.FindRequiredControl<Control>("allListsButton");
                    }
                    return this.allListsButton;
                }
            }

            public Control PermissionsCommand
            {
                get
                {
                    if (this.permissionsCommand == null)
                    {
                        this.permissionsCommand = this.FindRequiredControl<Control>("permissionsCommand");
                    }
                    return this.permissionsCommand;
                }
            }
        }

        #endregion
    }
}
