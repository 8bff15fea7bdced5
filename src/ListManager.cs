using System;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using System.Security.Principal;
using Telerik.Cms.Engine;
using Telerik.Security;
using Telerik.Security.Permissions;
using Telerik.Modules;
using Telerik.Content;
using Telerik.Content.ContentTypes;
using Telerik.Content.Providers;
using Telerik.Framework.Configuration;
using Telerik.Framework.Xml;
using Telerik.Lists.Security;
using Telerik.Lists.Resources;
using Telerik.Personalization;
using Telerik.Utilities;
using Telerik.Utilities.Parsers;
using Telerik.Configuration;

namespace Telerik.Lists
{
	/// <summary>
	/// Wrapper around list and list item providers.
	/// </summary>
	public class ListManager : ManagerBase<ListProvider>
	{
		#region Members
		private int count = 0;
		private static IDictionary<string, ListProvider> providers;
		private static Dictionary<string, ISecured> securityRoots;
		string _personalizedProviderName = string.Empty;
		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="ListManager"/> class.
		/// </summary>
		public ListManager() : base()
		{
			// A per-user personalized provider, when set, overrides the configured default
			// provider for managers built with this constructor.
			_personalizedProviderName = PersonalizationManager.DefaultInstance.GetModuleValue<string>("defaultProvider", ModuleName);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ListManager"/> class.
		/// </summary>
		/// <param name="providerName">The name of the provider.</param>
		public ListManager(string providerName) : base(providerName)
		{
		}
		#endregion

		#region Properties

		/// <summary>
		/// Gets the number of searched records for paging.
		/// </summary>
		/// <value>The count.</value>
		public int Count
		{
			get { return this.count; }
		}

		/// <summary>
		/// Gets the default provider name.
		/// </summary>
		public static string DefaultProviderName
		{ 
			get 
			{
                // Returns an empty string, not null, when the configuration section is missing.
                if (Lists.Configuration.ConfigHelper.Handler != null)
                {
                    return Lists.Configuration.ConfigHelper.Handler.DefaultProvider; 
                }
                else
                {
                    return string.Empty;
                }
            }
		}

        /// <summary>
        /// Gets the providers settings collection.
        /// </summary>
        /// <value>The providers settings.</value>
		protected override System.Configuration.ProviderSettingsCollection ProvidersSettings
		{
			get
			{
				// Unlike DefaultProviderName, this throws when the configuration section is
				// missing.
				return Lists.Configuration.ConfigHelper.Handler.Providers;
			}
		}

        /// <summary>
        /// Gets name of the current module.
        /// </summary>
		public override string ModuleName
		{
			get
			{
				return ListModule.ModuleName;
			}
		}

        /// <summary>
        /// Gets the global permissions.
        /// </summary>
        /// <value></value>
		public GlobalPermissions Permissions
		{
			get
			{
				// Throws KeyNotFoundException if the provider name has no entry in SecurityRoots.
				return (GlobalPermissions)ListManager.SecurityRoots[this.Provider.Name];
			}
		}

		/// <summary>
		/// Gets all providers.
		/// </summary>
		public static IDictionary<string, ListProvider> Providers
		{
			get
			{
				// Populated lazily from a new manager and kept for the process; the check is not
				// synchronized, so two first calls may both build the dictionary.
				if (providers == null)
				{
					providers = new ListManager().GetProviders();
				}
				return providers;
			}
		}

		/// <summary>
		/// Gets the security roots for the provider
		/// </summary>
		public static Dictionary<string, ISecured> SecurityRoots 
		{
			get 
			{
				// One GlobalPermissions root per provider name, built once from Providers and
				// never refreshed if providers change later. The dictionary is filled before it is
				// published, so a concurrent first call never sees it half built.
				if (securityRoots == null)
				{
                    Dictionary<string, ISecured> roots = new Dictionary<string, ISecured>(ListManager.Providers.Count);
                    foreach (string key in ListManager.Providers.Keys)
                    {
                        roots.Add(key, new GlobalPermissions(key));
                    }
                    securityRoots = roots;
                }
                return securityRoots;
			}
		}
		#endregion

		#region Public Methods

		/// <summary>
		/// Sets the custom variable.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="value">The value.</param>
		public void SetVariable(Variables name, string value)
		{
			this.Provider.SetVariable(name.ToString(), value);
		}

		/// <summary>
		/// Gets the variable.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <returns>Value for the specified variable.</returns>
		public string GetVariable(Variables name)
		{
			return this.Provider.GetVariable(name.ToString());
		}

		/// <summary>
		/// Creates a new list.
		/// </summary>
		/// <returns>New list object.</returns>
		public INamedList CreateList()
		{
			return this.Provider.CreateList();
		}

        /// <summary>
        /// Creates a new List with the specified name.
        /// </summary>
        /// <returns>New list object.</returns>
        public INamedList CreateList(string name)
        {
            return this.Provider.CreateList(name);		
        }

		/// <summary>
		/// Saves changes to the specified list.
		/// </summary>
		/// <param name="list">List object containing new data.</param>
		public void SaveList(INamedList list)
		{
			this.Provider.SaveList(list);
		}

		/// <summary>
		/// Deletes the specified list.
		/// </summary>
		/// <param name="list">List object to be deleted.</param>
		public void DeleteList(INamedList list)
		{
			this.Provider.DeleteList(list);
		}

		/// <summary>
		/// Deletes the list by id.
		/// </summary>
		/// <param name="id">The id.</param>
		public void DeleteList(Guid id)
		{
			this.Provider.DeleteList(id);
		}

		/// <summary>
		/// Gets the list.
		/// </summary>
		/// <param name="id">The id.</param>
		/// <returns></returns>
		public INamedList GetList(Guid id)
		{
			return this.Provider.GetList(id);
		}

        /// <summary>
        /// Gets all lists.
        /// </summary>
        /// <returns></returns>
        public IList GetLists()
        {
            return this.Provider.GetLists();			
        }

        /// <summary>
        /// Gets all Lists in a custom sorted order.
        /// </summary>
        /// <param name="sortExp">Custom sort expression</param>
        /// <returns>Collection of List objects.</returns>
        public IList GetLists(string sortExp)
        {
            return this.Provider.GetLists(sortExp);			
        }

		/// <summary>
		/// Gets the paged lists.
		/// </summary>
		/// <param name="from">The from.</param>
		/// <param name="max">The max.</param>
        /// <returns>Paged IList of INamedLists</returns>
		public IList GetLists(int from, int max)
		{
            // The provider writes the total record count into count for paging.
            return this.Provider.GetLists(from, max, ref this.count);
		}

        /// <summary>
        /// Gets the paged and sorted lists.
        /// </summary>
        /// <param name="from">The from.</param>
        /// <param name="max">The max.</param>
        /// <param name="sortExp">Custom sort expression</param>
        /// <returns>Paged list in the specified order.</returns>
        public IList GetLists(int from, int max, string sortExp)
        {
            return this.Provider.GetLists(from, max, ref this.count, sortExp);
        }

		/// <summary>
		/// Gets the lists for the specified ids.
		/// </summary>
		/// <param name="ids">The ids.</param>
		/// <returns></returns>
		public IList GetListsByIds(params Guid[] ids)
		{
			return this.Provider.GetListsByIds(ids);
		}

		/// <summary>
		/// Creates the list item.
		/// </summary>
		/// <returns>New list item.</returns>
		public IListItem CreateListItem()
		{
			return this.Provider.CreateListItem();
		}
		
		/// <summary>
		/// Creates a new list item with the specified parent.
		/// </summary>
		/// <param name="parentId">The parent id.</param>
		/// <returns>New ListItem object.</returns>
		public IListItem CreateListItem(Guid parentId)
		{
			return this.Provider.CreateListItem(parentId);
		}
		
		/// <summary>
		/// Creates a new list item with the specified parent.
		/// </summary>
		/// <param name="parent">The parent list.</param>
		/// <returns></returns>
		public IListItem CreateListItem(INamedList parent)
		{
			return this.Provider.CreateListItem(parent);
		}

		/// <summary>
		/// Saves the list item item.
		/// </summary>
		/// <param name="item">The item.</param>
		public void SaveListItem(IListItem item)
		{
			this.Provider.SaveListItem(item);
		}

		/// <summary>
		/// Deletes the specified list item.
		/// </summary>
		/// <param name="item">The item to be deleted.</param>
		public void DeleteListItem(IListItem item)
		{
			this.Provider.DeleteListItem(item);
		}

		/// <summary>
		/// Deletes the list item by id.
		/// </summary>
		/// <param name="id">The id.</param>
		public void DeleteListItem(Guid id)
		{
			this.Provider.DeleteListItem(id);
		}

		/// <summary>
		/// Moves the specified item up in the list.
		/// </summary>
		/// <param name="id">The id.</param>
		public void MoveItemUp(Guid id)
		{
			this.Provider.MoveItemUp(id);
		}

		/// <summary>
		/// Moves the down.
		/// </summary>
		/// <param name="id">The id.</param>
		public void MoveItemDown(Guid id)
		{
			this.Provider.MoveItemDown(id);
		}

		/// <summary>
		/// Gets the list item.
		/// </summary>
		/// <param name="id">The id.</param>
		/// <returns></returns>
		public IListItem GetListItem(Guid id)
		{
			return this.Provider.GetListItem(id);
		}

		/// <summary>
		/// Gets the list items.
		/// </summary>
		/// <param name="parentId">The parent id.</param>
		/// <returns></returns>
		public IList GetListItems(Guid parentId)
		{
			return this.Provider.GetListItems(parentId);
		}

		/// <summary>
		/// Gets the list items.
		/// </summary>
		/// <param name="parent">The parent.</param>
		/// <returns></returns>
		public IList GetListItems(INamedList parent)
		{
			return this.Provider.GetListItems(parent);
		}

        /// <summary>
        /// Selects the count.
        /// </summary>
        /// <returns></returns>
        public int SelectCount()
        {
            return this.count;
        }

        /// <summary>
        /// Gets the permission object.
        /// </summary>
        /// <returns></returns>
        public GlobalPermission GetPermission()
        {
            return new GlobalPermission(this.Permissions);
        }

        /// <summary>
        /// Gets the permission object.
        /// </summary>
        /// <returns></returns>
        public GlobalPermission GetPermission(int requestRights)
        {
            return new GlobalPermission(this.Permissions, requestRights);
        }

        /// <summary>
        /// Gets the permission object.
        /// </summary>
        /// <param name="listOwnerID"></param>
        /// <returns></returns>
        public GlobalPermission GetPermission(Guid listOwnerID)
        {
            // Looks up the list first so the permission is evaluated against its owner; a missing
            // list is passed through as returned.
            INamedList owner = this.GetList(listOwnerID);
            return this.GetPermission(owner);
        }

        /// <summary>
        /// Gets the permission object.
        /// </summary>
        /// <param name="listOwnerId"></param>
        /// <param name="requestRights"></param>
        /// <returns></returns>
        public GlobalPermission GetPermission(Guid listOwnerId, int requestRights)
        {
            INamedList owner = this.GetList(listOwnerId);
            return this.GetPermission(owner, requestRights);
        }

        /// <summary>
        /// Gets the permission object.
        /// </summary>
        /// <param name="listOwner"></param>
        /// <returns></returns>
        public GlobalPermission GetPermission(INamedList listOwner)
        {
            return new GlobalPermission(this.Permissions, listOwner);
        }

        /// <summary>
        /// Gets the permission object.
        /// </summary>
        /// <param name="listOwner"></param>
        /// <param name="requestRights"></param>
        /// <returns></returns>
        public GlobalPermission GetPermission(INamedList listOwner, int requestRights)
        {
            return new GlobalPermission(this.Permissions, requestRights, listOwner);
        }
        #endregion

        #region Public Overrides

        public override string DefaultProvider
        {
            get
            {
                // An empty personalized value falls back to the configuration default.
                if (!string.IsNullOrEmpty(_personalizedProviderName))
                    return _personalizedProviderName;
                else
                    return Telerik.Lists.Configuration.ConfigHelper.Handler.DefaultProvider;
            }
        }
        #endregion
    }
}
