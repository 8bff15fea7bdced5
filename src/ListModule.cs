/*
 * Registers the Lists module with the CMS: its name, title, a single toolbox item, the control
 * panel, security roots shared with ListManager, and import/export through a ListManager's
 * provider. It also supplies personalization: a dashboard setting, a dashboard item of recently
 * created lists, a settings panel, and recent items per user. Recent data flows from
 * FillRecentList, called per provider, into GetRecentLists, which merges the lists, orders them
 * newest first and trims them. DashboardItems and GetRecentItems both consume that result, and
 * both are gated by HasLastModifiedListPermission.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Runtime.CompilerServices;
using System.Web;
using System.Web.UI;
using Telerik.Modules;
using Telerik.Security;
using Telerik.Security.Permissions;
using Telerik.Web;
using Telerik.Lists.Security;
using Telerik.Lists.Configuration;
using Telerik.Lists.Resources;
using Telerik.Lists.WebControls;
using Telerik.Framework;
using Telerik.Lists.WebControls.Admin;
using Telerik.Framework.Globalization;
using Telerik.Personalization;
using Telerik.Personalization.Configuration;
using Telerik.Utilities;
using Telerik.Utilities.Reflection;

namespace Telerik.Lists
{
    /// <summary>
    /// Represents the entry point for the Lists module.
    /// </summary>
    public class ListModule : SecuredModule, IExporterModule, IPersonalizedModule, IPersonalizedDashboard, IPersonalizationRecentItemProvider
    {
        #region Members
        /// <summary>
        /// ListManager.ModuleName returns this value, and it is also used as the module query value
        /// in recent-item URLs.
        /// </summary>
        internal const string ModuleName = "Lists";
        #endregion

        #region Inner Classes
        /// <summary>
        /// Immutable snapshot of one list, tagged with the provider it came from, used to merge
        /// lists across providers.
        /// </summary>
        sealed class RecentList
        {
            private readonly Guid _id;
            private readonly string _name;
            private readonly string _provider;
            private readonly string _owner;
            private readonly DateTime _created;

            public Guid ID
            {
                get { return _id; }
            }

            public string Name
            {
                get { return _name; }
            }

            public string Provider
            {
                get { return _provider; }
            }

            public string Owner
            {
                get { return _owner; }
            }

            public DateTime Created
            {
                get { return _created; }
            }

            /// <summary>
            /// Owner comes before provider here, unlike the field order. FillRecentList passes them
            /// in this order.
            /// </summary>
            public RecentList(Guid id, string name, string owner, string provider, DateTime created)
            {
                _id = id;
                _name = name;
                _provider = provider;
                _owner = owner;
                _created = created;
            }
        }
        #endregion

        #region Properties

        #region Public Properties

        /// <summary>
        /// Gets the name of the module.
        /// </summary>
        /// <value></value>
        public override string Name
        {
            get { return ModuleName; }
        }

        /// <summary>
        /// Gets the title of the module.
        /// </summary>
        /// <value></value>
        public override string Title
        {
            get { return Messages.ModuleTitle; }
        }

        /// <summary>
        /// Gets the description of this module.
        /// </summary>
        /// <value></value>
        public override string Description
        {
            get { return Messages.ModuleDescription; }
        }

        /// <summary>
        /// Gets a List containing the controls for this module.
        /// </summary>
        /// <value></value>
        public override IList<IToolboxItem> Controls
        {
            get 
            {
                // The module contributes exactly one toolbox item, the ListDisplay control.
                ToolboxItem[] items = new ToolboxItem[1];
                items[0] = new ListDisplayToolboxItem();
		        return new List<IToolboxItem>(items); 
            }
        }

        /// <summary>
        /// Override this method in order to create controls and add them to parent(e.g. control panel which will be located in Control panel 
        /// and so on).
        /// </summary>
        /// <param name="parent">Parent control in the controls collection of which the control panel will be added.</param>
        /// <returns>The created System.Web.UI.Control.</returns>
        public override System.Web.UI.Control CreateControlPanel(System.Web.UI.TemplateControl parent)
        {
            // The parent argument is not used; a new control panel is returned each time.
            return new Telerik.Lists.WebControls.Admin.ListsControlPanel();
        }

        /// <summary>
        /// Override this method in order to create toolbar controls and initialize with them a temporary array(this view will be located in the context bar).
        /// </summary>
        /// <returns>An array of <see cref="IControlPanelCommand"/> elements.</returns>
        public override IControlPanelCommand[] CreateToolBoxControls(System.Web.UI.TemplateControl parent)
        {
            // The module adds no toolbar commands.
            return new IControlPanelCommand[0];
        }

        /// <summary>
        /// Gets the <see cref="ISecured"/> root of the <see cref="SecurityManager"/> tree.
        /// </summary>
        /// <value>The security root.</value>
        public override ISecured SecurityRoot
        {
            get
            {
                // Keyed by the configured default provider, not by the personalized one
                // ListManager may prefer. A name missing from the roots makes the dictionary
                // indexer throw KeyNotFoundException.
                return SecurityRoots[Lists.Configuration.ConfigHelper.Handler.DefaultProvider];
            }
        }

        /// <summary>
        /// Gets the dictionary containing all sections of permissions separeted by the name of the data provider for that particular section.
        /// </summary>
        /// <value>The security roots.</value>
        public override IDictionary<string, ISecured> SecurityRoots
        {
            get
            {
                // The same static dictionary ListManager builds once, with one entry per provider
                // name.
                return ListManager.SecurityRoots;
            }
        }

        #endregion
        #endregion

        #region IImportableModule

        /// <summary>
        /// Imports data from a DataSet
        /// </summary>
        /// <param name="source"></param>
        public void Import(DataSet source)
        {
            // The parameterless constructor also reads the personalized defaultProvider, which
            // ListManager.DefaultProvider prefers over the configured one.
            ListManager manager = new ListManager();
            manager.Provider.Import(source);
        }

        /// <summary>
        /// Exports data as a DataSet
        /// </summary>
        /// <returns></returns>
        public DataSet Export()
        {
            ListManager manager = new ListManager();
            return manager.Provider.Export();
        }
        #endregion

        #region IPersonalizedModule Members

        public IDictionary<string, string> DashboardSettings
        {
            get 
            {
                // Maps a setting key to its display label. The result is empty for users without
                // the permission.
                Dictionary<string, string> settings = new Dictionary<string, string>();

                if (HasLastModifiedListPermission)
                    settings.Add("showLastModifiedLists", Messages.ShowLastModifiedLists);
                    
                return settings; 
            }
        }

        #endregion

        #region IPersonalizedDashboard Members

        public IList<IPersonalizedDashboardItem> DashboardItems
        {
            get 
            {
                using (CodeBenchmark.Start())
                {
                    List<IPersonalizedDashboardItem> allDashboardItems = new List<IPersonalizedDashboardItem>();

                    // Shown only with the permission and when the global personalization flag is
                    // on. The flag defaults to the dashboard visibility configured for the same
                    // key.
                    if (HasLastModifiedListPermission &&
                        PersonalizationManager.DefaultInstance.GetGlobalValue<bool>("showLastModifiedLists",
                        Personalization.Configuration.ConfigHelper.Handler.DashboardVisibilitySettings.IsVisible("showLastModifiedLists")))
                    {
                        PersonalizedDashboardItem dashboardItem = new PersonalizedDashboardItem();

                        //setting required fields
                        dashboardItem.ModuleName = this.Name;
                        dashboardItem.Title = Messages.ShowLastModifiedLists;
                        // Keys under which personalization stores whether the item is closed and
                        // how many rows it shows.
                        dashboardItem.CloseSettingKey = "showLastModifiedLists";
                        dashboardItem.RowPerPageSettingKey = "modifiedListRowPerPage";

                        //optional settings
                        dashboardItem.TemplatePath = Lists.Configuration.ConfigHelper.Handler.DashboardItemTemplate;
                        // The provider column is shown only when more than one provider is
                        // visible.
                        dashboardItem.ProviderColumnIndex = 1;
                        dashboardItem.ShowProviderName = HasMultipleProvider;
                        // Falls back to 5 rows when the user has saved no value.
                        int rowPerPage = PersonalizationManager.DefaultInstance.GetModuleValue<int>(dashboardItem.RowPerPageSettingKey, this.Name, 5);
                        dashboardItem.DataSource = GetRecentLists(rowPerPage);
                        // When the user saves a new row count, the item's data is fetched again
                        // with that count.
                        dashboardItem.Saved += delegate(object sender, PersonalizedDashboardItemSettingSaveEventArgs e)
                        {
                            ((PersonalizedDashboardItem)sender).DataSource = GetRecentLists(e.RowPerPage);
                        };
                        allDashboardItems.Add(dashboardItem);
                    }
                            		    
                    return allDashboardItems; 
                }
            }
        }

        #endregion

        #region helper methods

        private bool HasLastModifiedListPermission
        {
            get
            {
                // Returns true on the first provider root that has any rights entries and grants
                // View. Roots with no entries are skipped, and the result is false when none
                // qualifies.
                foreach (ISecured root in SecurityRoots.Values)
                {
                    Rights rightsKeys = root.GetRights();
                    if (rightsKeys.Keys.Count > 0)
                    {
                        ApplicationPermission perm = new ApplicationPermission(root, CrudRights.View);
                        if (perm.CheckDemand())
                            return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Returns true if there are more than 1 visible data providers for Lists module
        /// </summary>
        private static bool HasMultipleProvider
        {
            get
            {
                int visibleCount = 0;
                // Counting starts only if more than one provider is configured and stops at the
                // second visible one. For example, three providers with one visible give a count
                // of 1, so the result is false.
                if (ListManager.Providers.Count > 1)
                {
                    foreach (KeyValuePair<string, ListProvider> provider in ListManager.Providers)
                    {
                        if (provider.Value.Visible)
                        {
                            visibleCount++;
                            if (visibleCount > 1) break;
                        }
                    }
                }

                return visibleCount > 1;
            }
        }

        private static List<RecentList> GetRecentLists(int rowPerPage)
        {
            List<RecentList> allRecentLists = new List<RecentList>();

            // With several visible providers, every visible one is read. Otherwise only the
            // configured default provider is read.
            if (HasMultipleProvider)
            {
                foreach (KeyValuePair<string, ListProvider> provider in ListManager.Providers)
                {
                    if (provider.Value.Visible)
                        FillRecentList(provider.Key, allRecentLists);
                }
            }
            else
                FillRecentList(ListManager.DefaultProviderName, allRecentLists);

            // Sorting ascending by Created and then reversing gives newest first. List.Sort is not
            // stable, so lists with equal Created values have no fixed order.
            allRecentLists.Sort(delegate(RecentList r1, RecentList r2)
            {
                return r1.Created.CompareTo(r2.Created);
            });

            allRecentLists.Reverse();

            // Any value of -1 or below returns every list. Otherwise the count is clamped: 12
            // lists with rowPerPage 5 return the newest 5, 3 lists with rowPerPage 5 return all 3,
            // and rowPerPage 0 returns none.
            if (rowPerPage > -1)
            {
                if (allRecentLists.Count < rowPerPage) rowPerPage = allRecentLists.Count;

                return allRecentLists.GetRange(0, rowPerPage);
            }
            else
                return allRecentLists;
        }

        private static void FillRecentList(string providerName, List<RecentList> recentlist)
        {
            // A manager for this specific provider, so each RecentList carries the name it was
            // read from.
            ListManager manager = new ListManager(providerName);

            // Asks for lists from index 0 with a maximum of -1, sorted newest first.
            // GetRecentLists sorts the merged result again anyway.
            IList allLists = manager.GetLists(0, -1, "Created DESC");

            // A null or empty result adds nothing.
            if (allLists != null && allLists.Count > 0)
            {
                RecentList existingItem;
                foreach (INamedList item in allLists)
                {
                    existingItem = new RecentList(item.ID, item.Name, item.Owner, providerName, item.Created);
                    recentlist.Add(existingItem);
                }
            }
        }

        #endregion

        #region IPersonalizedDashboard Members

        public IPersonalizationSetting CreateSettingPanel()
        {
            Telerik.Lists.WebControls.Admin.ListModulePersonalizationSetting settingPanel = new ListModulePersonalizationSetting();

            settingPanel.ModuleName = this.Name;
            Telerik.Lists.Configuration.SectionHandler section = Telerik.Lists.Configuration.ConfigHelper.Handler;
            // Order and template come from the lists configuration section, whose defaults are 6
            // and the ListSettings.ascx path.
            settingPanel.SettingOrder = section.SettingOrder;
            settingPanel.TemplatePath = section.SettingTemplate;

            return settingPanel;
        }

        #endregion
        #region IPersonalizationRecentItemProvider Members

        public IList<PersonalizationRecentItem> GetRecentItems(string userName, int count)
        {
            using (CodeBenchmark.Start())
            {
                List<PersonalizationRecentItem> allRecentItems = new List<PersonalizationRecentItem>();

                if (HasLastModifiedListPermission)
                {
                    // Fetches every recent list untrimmed, because filtering by owner happens
                    // afterwards.
                    List<RecentList> allRecentLists = GetRecentLists(-1);

                    if (allRecentLists != null && allRecentLists.Count > 0)
                    {
                        PersonalizationRecentItem existingItem;

                        bool hasMultipleProvider = HasMultipleProvider;
                        for (int i = 0; i < allRecentLists.Count; i++)
                        {
                            // The owner match ignores case.
                            if (String.Compare(allRecentLists[i].Owner, userName, StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                existingItem = new PersonalizationRecentItem();
                                existingItem.Type = "List";
                                existingItem.LastModified = allRecentLists[i].Created;

                                // With several visible providers, the provider name is appended to
                                // the title, for example "Name (provider)".
                                if (hasMultipleProvider)
                                    existingItem.Title = string.Format(System.Globalization.CultureInfo.CurrentCulture, "{0} ({1})",
                                        allRecentLists[i].Name, allRecentLists[i].Provider);
                                else
                                    existingItem.Title = allRecentLists[i].Name;

                                existingItem.Url = String.Format(System.Globalization.CultureInfo.CurrentCulture,
                                    "~/Sitefinity/Admin/Modules.aspx?module={0}&Id={1}&provider={2}",
                                    ModuleName, allRecentLists[i].ID, allRecentLists[i].Provider);

                                allRecentItems.Add(existingItem);

                                // The loop stops once count items are collected. A count of 0 or
                                // less never matches after the first add, so all matching lists
                                // are returned.
                                if (allRecentItems.Count == count) break;
                            }
                        }
                    }
                }

                return allRecentItems;
            }
        }

        public IList<PersonalizationRecentItem> GetRecentItems(int count)
        {
            // Uses the signed-in user of the current HTTP request, so this overload needs an
            // HttpContext.
            return this.GetRecentItems(HttpContext.Current.User.Identity.Name, count);
        }

        #endregion
    }
}
