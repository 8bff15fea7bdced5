namespace Telerik.Lists.Security
{
    using System;

    using Telerik.Security;
    using Telerik.Security.Permissions;

    /// <summary>
    /// Represents a permission validated against the module's <see cref="GlobalPermissions"/>.
    /// </summary>
    public class GlobalPermission : ApplicationPermission
    {
        /// <summary>
        /// Null unless one of the list-taking constructors was used; CheckDemand then skips the
        /// owner rule.
        /// </summary>
        private INamedList namedList;

        /// <summary>
        /// Initializes a new instance of the <c>GlobalPermission</c> class.
        /// </summary>
        /// <param name="providerName">The name of the provider that should be used to obtain <c>GlobalPermissions</c> instance.</param>
        public GlobalPermission(string providerName) : this(new GlobalPermissions(providerName))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <c>GlobalPermission</c> class.
        /// </summary>
        /// <param name="secObj">An instance of <see cref="GlobalPermissions"/> that should be used for validation.</param>
        public GlobalPermission(GlobalPermissions secObj) : base(secObj, 0)
        { 
        }

        /// <summary>
        /// Initializes a new instance of the <c>GlobalPermission</c> class.
        /// </summary>
        /// <param name="providerName">The name of the provider that should be used to obtain <c>GlobalPermissions</c> instance.</param>
        /// <param name="requestedRights">An integer representing a combination of the rights that should be validated.</param>
        public GlobalPermission(string providerName, int requestedRights) : this(new GlobalPermissions(providerName), requestedRights)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <c>GlobalPermission</c> class.
        /// </summary>
        /// <param name="secObj">An instance of <see cref="GlobalPermissions"/> that should be used for validation.</param>
        /// <param name="requestedRights">An integer representing a combination of the rights that should be validated.</param>
        public GlobalPermission(GlobalPermissions secObj, int requestedRights) : base(secObj, requestedRights)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <c>GlobalPermission</c> class.
        /// </summary>
        /// <param name="secObj">An instance of <see cref="GlobalPermissions"/> that should be used for validation.</param>
        /// <param name="namedList">The instance of <see cref="INamedList"/> that the permission check should consider.</param>
        public GlobalPermission(GlobalPermissions secObj, INamedList namedList)
            : base(secObj, 0)
        {
            // The requested rights are zero here, so for an unowned list the base check runs with
            // no specific rights requested.
            this.namedList = namedList;
        }

        /// <summary>
        /// Initializes a new instance of the <c>GlobalPermission</c> class.
        /// </summary>
        /// <param name="secObj">An instance of <see cref="GlobalPermissions"/> that should be used for validation.</param>
        /// <param name="requestedRights">An integer representing a combination of the rights that should be validated.</param>
        /// <param name="namedList">The instance of <see cref="INamedList"/> that the permission check should consider.</param>
        public GlobalPermission(GlobalPermissions secObj, int requestedRights, INamedList namedList)
            : base(secObj, requestedRights)
        {
            this.namedList = namedList;
        }

        /// <summary>
        /// Performs a check whether the <see cref="GlobalPermission"/> instance has
        /// the requested perission rights.
        /// </summary>
        /// <returns>True if the user is authorized, false otherwise.</returns>
        public override bool CheckDemand()
        {
            // Unrestricted users pass before any owner or rights check, so they are never refused
            // here.
            if (SecurityManager.IsCurrentUserUnrestricted())
                return true;

            // Owner stays null when no list was given or the list does not implement IOwnership,
            // which sends the check on to the granted rights.
            string owner = null; 
            string currentUser = SecurityManager.GetCurrentUserName(); 
            if (this.namedList is IOwnership)
            {
                owner = ((IOwnership)this.namedList).Owner;
            }
                        
            // A null or empty owner counts as unowned, so only a list with a real owner takes the
            // ownership path.
            if (!string.IsNullOrEmpty(owner))
            {
                // User names are matched without regard to case, so an owner stored as "Admin"
                // matches a current user "admin".
                if (owner.Equals(currentUser, StringComparison.OrdinalIgnoreCase))
                {
                    // current user is the data item's owner
                    return true;
                }
                else
                {
                    // will not check GlobalPermission for non-owner users
                    return false;
                }                
            }

            // Reached only for unowned lists or lists without ownership data; the granted rights
            // of the base permission decide.
            return base.CheckDemand();
        }
    }
}
