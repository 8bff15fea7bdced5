using System.Collections.Generic;
using System.Configuration;
using Telerik.Cms.Web.UI.Backend;
using Telerik.Lists.Configuration;
using Telerik.Lists.Security;
using Telerik.Lists.WebControls.Admin;
using Telerik.Security.Permissions;
using Telerik.Web;
using Telerik.Cms.Web.UI;

namespace Telerik.Lists.WebControls.Admin
{
	/// <summary>
	/// A control panel for editing lists.
	/// </summary>
    public class ListsControlPanel : ProviderControlPanel<ListsControlPanel>
	{
		/*************************************************************
		 * Constants	
		 *************************************************************/
		#region Constants

		/// <summary>
		/// Detail Mode for the All List Manager page.
		/// </summary>
		public const string DM_AllLists = "AllLists";

		/// <summary>
		/// Detail Mode for the ListProvider Permissions page.
		/// </summary>
		public const string DM_Permissions = "Permissions";

		#endregion //Constants

		#region Fields (1) 

        private ListManager manager;
		#endregion Fields 

		/*************************************************************
		 * Constructors		
		 *************************************************************/
		#region Constructors (2) 

		/// <summary>
		/// Initializes a new instance of the <see cref="ListsControlPanel" /> class.
		/// </summary>
		public ListsControlPanel() { }

		/// <summary>
		/// Initializes a new instance of the <see cref="ListsControlPanel" /> class.
		/// </summary>
		/// <param name="autoGenerateViewCommands">if set to <c>true</c> [auto generate view commands].</param>
        public ListsControlPanel(bool autoGenerateViewCommands)
			: base(autoGenerateViewCommands) { }

		#endregion Constructors 

		/*************************************************************
		 * Overridden Virtual Methods
		 *************************************************************/
		#region Overridden Virtual Methods (10) 

        /// <summary>
        /// Gets the provider selector panel title.
        /// </summary>
        /// <value>The provider selector panel title.</value>
        public override string ProviderSelectorPanelTitle
        {
            get
            {
                // An unset or empty base title falls back to the module's resource title, so the
                // selector panel always shows a heading.
                if (string.IsNullOrEmpty(base.ProviderSelectorPanelTitle))
                {
                    return Resources.Messages.CommandPanelTitle;
                }
                else
                {
                    return base.ProviderSelectorPanelTitle;
                }
            }
            set
            {
                base.ProviderSelectorPanelTitle = value;
            }
        }

        /// <summary>
        /// Gets the manager for the current provider.
        /// </summary>
        /// <value>The manager.</value>
        public ListManager Manager
        {
	        get	{
                // The manager is created on first access for the provider name current at that
                // moment and then reused for the rest of this panel's lifetime. A later change of
                // ProviderName does not replace it.
                if(this.manager == null)
                {
                    this.manager = new ListManager(this.ProviderName);
                }
                return this.manager; 
	        }
        }

		/// <summary>
		/// Gets or sets the title, that will be rendered in the Control Panel Header and in the SmartBar.
		/// </summary>
		/// <value>The title.</value>
		public override string Title
		{
			get
			{
				return Resources.Messages.ModuleTitle;
			}
			set
			{
				base.Title = value;
			}
		}

		/// <summary>
		/// Creates all the views for the current <see cref="T:Telerik.Cms.Web.UI.Backend.ProviderControlPanel`1"></see> control.
		/// </summary>
		protected override void CreateViews()
		{
			// The "all" view is registered first, then the permissions view, each with its title
			// and description keys.
			base.AddView<AllListsView>(null, "CommandPanel_AllLists_Title", "CommandPanel_AllLists_Desc", "all", Resources.Messages.ResourceManager);
			base.AddView<PermissionsView<ListsControlPanel>>(null, "CommandPanel_Permissions_Title", "CommandPanel_Permissions_Desc", "globalPerm", Resources.Messages.ResourceManager);
		}

        protected override void OnPreRender(System.EventArgs e)
        {
            base.OnPreRender(e);

            // The startup script is only registered when a container exists. It reveals the
            // element with id 'showOnLoad' after the page loads, if that element is present.
            if (Container != null)
            {
                this.Page.ClientScript.RegisterStartupScript(typeof(System.Web.UI.Page), "setVisible", "if(document.getElementById('showOnLoad')!=null && typeof(document.getElementById('showOnLoad') != 'undefined')){ document.getElementById('showOnLoad').style.display = 'block';}", true);

            }
        }


		/// <summary>
		/// Gets the default name of the provider. Overrides to allow no provider permitted.
		/// </summary>
		/// <returns></returns>
		protected override string GetDefaultProviderName()
		{
			// The default provider (the user's saved one, else the configured one) is offered only
			// to users with View rights on its security root. Otherwise an empty name is returned,
			// so no provider is preselected for them.
			string defaultProvider = new ListManager().DefaultProvider;
			GlobalPermission readOnlyPermission = new GlobalPermission((GlobalPermissions)ListManager.SecurityRoots[defaultProvider], CrudRights.View);
			return readOnlyPermission.CheckDemand() ? defaultProvider : string.Empty;
		}

		/// <summary>
		/// Gets the name of the providers.
		/// </summary>
		/// <returns></returns>
		protected override string[] GetProviderNames()
		{
			// Only providers the current user may view are listed. A user without View rights on
			// any provider gets an empty array.
			List<string> providerNames = new List<string>();
			GlobalPermission gp;
			foreach (ProviderSettings pr in ConfigHelper.Handler.Providers)
			{
				gp = new GlobalPermission((GlobalPermissions)ListManager.SecurityRoots[pr.Name], CrudRights.View);
				if (gp.CheckDemand())
					providerNames.Add(pr.Name);
			}
			return providerNames.ToArray();
		}

		/// <summary>
		/// Creates the command panel of the provider control panel.
		/// </summary>
		/// <returns>The Command Panel for this control panel</returns>
		protected virtual ICommandPanel CreateListsCommandPanel()
		{
			return new ListsCommandPanel(this);
		}

		/// <summary>
		/// Hands the lists command panel to the host.
		/// </summary>
		protected override ICommandPanel[] CreateCommandPanels()
		{
			return new ICommandPanel[] { this.CreateListsCommandPanel() };
		}
		#endregion Overridden Virtual Methods 
	}
}
