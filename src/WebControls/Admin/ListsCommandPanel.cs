/*
 * A command panel for the lists module's control panel that offers a link to all lists, a
 * permissions link and a provider picker. Its host is the control panel passed to the constructor
 * when that panel is a ListsControlPanel. InitializeControls marks the active command with " sel"
 * from the host's view mode and picks a provider name from the query string, the module's
 * personalized default, or the first visible provider. It fills the picker when more than one
 * provider is registered and shows the permissions link only if the ChangePermissions check
 * passes. Changing the picker sets the host's provider and rebuilds the child controls.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Cms.Web.UI;
using Telerik.Security.Permissions;
using Telerik.Lists.Extensibility;
using Telerik.Web;
using Telerik.Lists.Security;
using Telerik.Web.UI;
using Telerik.Personalization;
namespace Telerik.Lists.WebControls.Admin
{


    public class ListsCommandPanel : ViewModeControl<ListsControlPanel>, ICommandPanel
    {
        public const string ListsCommandPanelTemplate = "Telerik.Lists.Resources.ControlTemplates.Backend.ListsCommandPanel.ascx";

        private IControlPanel controlPanel;
        private ListsControlPanel host;
        private string providerName;

        public ListsCommandPanel(IControlPanel ctrlPnl)
        {
            controlPanel = ctrlPnl;
        }

        #region IConsoleControl Members

        [WebSysTemplate(ListsCommandPanelTemplate, "ListsCommandPanel_Desc", "/Lists/", false, "2009-01-16")]
        public override string LayoutTemplatePath
        {
            get { return base.LayoutTemplatePath; }
            set { base.LayoutTemplatePath = value; }
        }

        protected override string LayoutTemplateName
        {
            get 
            { 
                return ListsCommandPanelTemplate; 
            }
        }

        #endregion IConsoleControl Members

        /// <summary>
        /// When no host has been set, it is taken from the constructor's control panel, and only if
        /// that panel is a ListsControlPanel; otherwise it stays null.
        /// </summary>
        public override ListsControlPanel Host
        {
            get 
            {
                if (host == null && controlPanel is ListsControlPanel)
                {
                    this.host = (ListsControlPanel)controlPanel;
                }
                return host;
            }
            set 
            { 
                this.host = value; 
            }
        }

        protected ListManager Manager
        {
            get
            {
                return Host.Manager;
            }
        }

        protected virtual HyperLink ListsAllCommand
        {
            get
            {
                return Container.GetControl<HyperLink>("allListsButton", true);
            }
        }

        protected virtual HyperLink PermissionsViewCommand
        {
            get
            {
                return Container.GetControl<HyperLink>("permissionsButton", true);
            }
        }

        public Control ProvidersPanel
        {
            get
            {
                return Container.GetControl<Control>("providersPanel", true);
            }
        }

        public ListControl ProvidersList
        {
            get
            {
                return (ListControl)(Container.GetControl<Control>("providersList", true));
            }
        }

        public Control PermissionsCommand
        {
            get
            {
                return Container.GetControl<Control>("permissionsCommand", true);
            }
        }

        protected override void InitializeControls(Control viewContainer)
        {
            PermissionsViewCommand.NavigateUrl = this.CreateHostViewCommand<PermissionsView<ListsControlPanel>>();
            // The root view command walks from ListsControlPanel through AllListsView to ListsAll.
            this.ListsAllCommand.NavigateUrl =
                CreateRootViewCommand(string.Empty, new Type[] 
					{ 
						typeof(ListsControlPanel), 
						typeof(AllListsView), 
						typeof(ListsAll<AllListsView>) 
					});

            // Any of these six list or item views marks the all-lists command as selected.
            if (Host.ViewModeType == typeof(ListsAll<AllListsView>) ||
                Host.ViewModeType == typeof(ListInsert<AllListsView>) ||
                Host.ViewModeType == typeof(ListEdit<AllListsView>) ||
                Host.ViewModeType == typeof(ListItemsAll<AllListsView>) ||
                Host.ViewModeType == typeof(ListItemInsert<AllListsView>) ||
                Host.ViewModeType == typeof(ListItemEdit<AllListsView>)
                )
            {
                ListsAllCommand.CssClass += " sel";
            }

            if (Host.ViewModeType == typeof(PermissionsView<ListsControlPanel>))
            {
                PermissionsViewCommand.CssClass += " sel";
                // On the permissions view, the all-lists link's class is replaced by a single
                // space, which drops any earlier selection.
                ListsAllCommand.CssClass = " ";
            }

            // The provider is chosen in this order: query string "provider", then the module's
            // personalized default, then the first visible provider found below.
            if (!String.IsNullOrEmpty(Page.Request.QueryString["provider"]))
            {
                providerName = Page.Request.QueryString["provider"];
            }
            
            if (String.IsNullOrEmpty(providerName))
            {
                providerName = PersonalizationManager.DefaultInstance.GetModuleValue<string>("defaultProvider", ListModule.ModuleName);
            }
            string[] sources = null;
            // The array is sized for all providers but only visible ones are stored, so trailing
            // slots stay null and are skipped below. For example, with three providers of which
            // two are visible, sources becomes [first, second, null].
            if (ListManager.Providers.Count > 1)
            {
                int i = 0;
                sources = new string[ListManager.Providers.Count];
                foreach (ListProvider provider in ListManager.Providers.Values)
                {
					if (provider.Visible)
					{
                        if (String.IsNullOrEmpty(providerName))
                        {
                            providerName = provider.Name;
                        }
						sources[i++] = provider.Name;
					}
                }
            }

            ListControl menu = this.ProvidersList;
            if (sources != null)
            {
                foreach (string source in sources)
                {
                    if (!String.IsNullOrEmpty(source))
                    {
                        // Underscores become spaces only in the display text, so "My_Lists" is
                        // shown as "My Lists" and keeps "My_Lists" as its value.
                        ListItem item = new ListItem(source.Replace('_',' '), source);
                        if (source == this.providerName)
                        {
                            item.Selected = true;
                        }                        
                        menu.Items.Add(item);
                    }
                }
                menu.SelectedIndexChanged += new EventHandler(Providers_SelectedIndexChanged);
            }
            // The picker and its panel are shown only when more than one provider was added.
            menu.Visible = menu.Items.Count > 1;
            if (ProvidersPanel != null)
            {
                this.ProvidersPanel.Visible = menu.Visible;
            }

            // The permission is built from the security root stored for the host's provider name,
            // cast to GlobalPermissions.
            GlobalPermission p = new GlobalPermission((GlobalPermissions)ListManager.SecurityRoots[Host.ProviderName], CrudRights.ChangePermissions);
            PermissionsViewCommand.Visible = p.CheckDemand();
        }

        private void Providers_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The chosen provider is copied to the host, and the child controls are rebuilt so
            // InitializeControls runs again with it.
            providerName = ((ListControl)sender).SelectedValue;
            Host.ProviderName = providerName;
            this.RecreateChildControls();
        }

        public IControlPanel ControlPanel
        {
            get
            {
                return controlPanel;
            }
        }
        protected override string AdditionalTemplateKey
        {
            get
            {
                return Host.Manager.Provider.Name;
            }
        }
        /// <summary>
        /// Clearing ChildControlsCreated makes ASP.NET create the child controls again the next
        /// time they are ensured.
        /// </summary>
        public void Refresh()
        {
            this.ChildControlsCreated = false;
        }
    }
}
