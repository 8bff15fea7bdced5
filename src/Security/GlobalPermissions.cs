namespace Telerik.Lists.Security
{
    using System;
    using System.Collections.Generic;
    
    using Telerik.Security;
    using Telerik.Security.Permissions;

    /// <summary>
    /// Serves as a root in permission chain for all actions in the module.
    /// </summary>
    public class GlobalPermissions : SecuredBase
    {
        /// <summary>
        /// The root identifier is kept once per provider, so every instance for the same provider
        /// shares one permission root.
        /// </summary>
        private Guid rootId;
        private SecurityManager securityManager;
        private Dictionary<string, ApplicationPermission> permissions;

        /// <summary>
        /// Initializes the data necessary for the permission object to 
        /// be used in the permissions checking.
        /// </summary>
        /// <param name="providerName">The name of the provide that should be used to save security related values.</param>
        public GlobalPermissions(string providerName)
        {       
            ListManager manager = new ListManager(providerName);
            string id = manager.GetVariable(Variables.SecurityRootID);
            // The first use for a provider creates the root and saves it, so later instances read
            // back the same identifier.
            if (string.IsNullOrEmpty(id))
            {
                this.rootId = Guid.NewGuid();
                manager.SetVariable(Variables.SecurityRootID, this.rootId.ToString());
            }
            else
            {
                // A saved value that is not a valid Guid makes this constructor throw.
                this.rootId = new Guid(id);
            }

            // Checks go through the security provider set on the list provider, not through the
            // list provider's own name.
            this.securityManager = new SecurityManager(manager.Provider.SecurityProviderName);
            this.rights = CrudRights.Instance;           
        }

        /// <summary>
        /// Gets the identifier that is connected to the object. 
        /// </summary>
        public override Guid ID
        {
            get
            {
                return this.rootId;
            }
        }
    }
}
