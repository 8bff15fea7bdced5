// Stand-in for the host CMS's security types (Telerik.Security, Telerik.Security.Permissions):
// rights allowed or denied per role on a secured object's ID, kept by this stand-in in memory
// and in an XML file (SecurityManager.DataFile), and checked against the current user's roles.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security;
using System.Web;
using System.Web.Security;
using System.Xml.Linq;
using System.Linq;
using Telerik.Security.Permissions;

namespace Telerik.Security
{
    /// <summary>An object that records the user who owns it.</summary>
    public interface IOwnership
    {
        string Owner { get; set; }
    }

    /// <summary>Names the current user and keeps the rights granted to roles.</summary>
    public class SecurityManager
    {
        /// <summary>Roles whose members pass every check.</summary>
        public static string[] UnrestrictedRoles = { "Administrators" };

        /// <summary>Where the granted rights are kept; null keeps them in memory only.</summary>
        public static string DataFile;

        private static Dictionary<string, int[]> grants;
        /// <summary>This stand-in keeps one store for every security provider.</summary>
        public SecurityManager(string providerName)
        {
        }

        public static string GetCurrentUserName()
        {
            HttpContext context = HttpContext.Current;
            if (context == null || context.User == null || !context.User.Identity.IsAuthenticated)
                return string.Empty;
            return context.User.Identity.Name;
        }

        /// <summary>Whether the signed-in user is in the role; false without a signed-in user.</summary>
        public static bool IsCurrentUserInRole(string role)
        {
            return GetCurrentUserName().Length > 0 && HttpContext.Current.User.IsInRole(role);
        }

        public static bool IsCurrentUserUnrestricted()
        {
            return UnrestrictedRoles.Any(IsCurrentUserInRole);
        }

        /// <summary>All role names known to the site's role provider.</summary>
        public static string[] GetRoles()
        {
            return Roles.Enabled ? Roles.GetAllRoles() : new string[0];
        }

        /// <summary>Gets the rights allowed (index 0) and denied (index 1) to a role on an object.</summary>
        public static int[] GetRights(Guid securedId, string role)
        {
            lock (typeof(SecurityManager))
            {
                int[] value;
                return Grants.TryGetValue(Key(securedId, role), out value) ? (int[])value.Clone() : new int[2];
            }
        }

        /// <summary>Gets the rights allowed (index 0) and denied (index 1) to the current user's roles on an object.</summary>
        public static int[] GetCurrentUserRights(Guid securedId)
        {
            int[] result = new int[2];
            lock (typeof(SecurityManager))
            {
                string prefix = Key(securedId, string.Empty);
                foreach (KeyValuePair<string, int[]> grant in Grants)
                {
                    if (grant.Key.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) && IsCurrentUserInRole(grant.Key.Substring(prefix.Length)))
                    {
                        result[0] |= grant.Value[0];
                        result[1] |= grant.Value[1];
                    }
                }
            }
            return result;
        }

        public static void SetRights(Guid securedId, string role, int allowed, int denied)
        {
            lock (typeof(SecurityManager))
            {
                Grants[Key(securedId, role)] = new[] { allowed, denied };
                if (DataFile != null)
                {
                    new XElement("rights", Grants.Select(g => new XElement("grant",
                        new XAttribute("key", g.Key), new XAttribute("allow", g.Value[0]), new XAttribute("deny", g.Value[1]))))
                        .Save(DataFile);
                }
            }
        }

        private static Dictionary<string, int[]> Grants
        {
            get
            {
                if (grants == null)
                {
                    grants = new Dictionary<string, int[]>(StringComparer.OrdinalIgnoreCase);
                    if (DataFile != null && File.Exists(DataFile))
                    {
                        foreach (XElement g in XElement.Load(DataFile).Elements("grant"))
                            grants[(string)g.Attribute("key")] = new[] { (int)g.Attribute("allow"), (int)g.Attribute("deny") };
                    }
                }
                return grants;
            }
        }

        private static string Key(Guid id, string role)
        {
            return id.ToString() + "|" + role;
        }
    }
}

namespace Telerik.Security.Permissions
{
    /// <summary>An object whose actions are guarded by rights.</summary>
    public interface ISecured
    {
        Guid ID { get; }
        Rights GetRights();
    }

    /// <summary>The named rights an object offers, each a bit flag.</summary>
    public class Rights
    {
        private readonly Dictionary<string, int> rights = new Dictionary<string, int>();

        protected void Add(string name, int value)
        {
            this.rights.Add(name, value);
        }

        public ICollection<string> Keys
        {
            get { return this.rights.Keys; }
        }

        public int this[string name]
        {
            get { return this.rights[name]; }
        }
    }

    /// <summary>View, create, modify, delete and change-permissions rights.</summary>
    public class CrudRights : Rights
    {
        public const int View = 1;
        public const int Create = 2;
        public const int Modify = 4;
        public const int Delete = 8;
        public const int ChangePermissions = 16;

        public static readonly CrudRights Instance = new CrudRights();

        public CrudRights()
        {
            Add("View", View);
            Add("Create", Create);
            Add("Modify", Modify);
            Add("Delete", Delete);
            Add("ChangePermissions", ChangePermissions);
        }
    }

    /// <summary>Base of a secured object.</summary>
    public abstract class SecuredBase : ISecured
    {
        protected Rights rights;

        public virtual Guid ID
        {
            get { return Guid.Empty; }
        }

        public virtual Rights GetRights()
        {
            return this.rights;
        }
    }

    /// <summary>A demand for rights on a secured object, checked against the current user's roles.</summary>
    public class ApplicationPermission
    {
        private readonly ISecured secured;
        private readonly int requested;

        public ApplicationPermission(ISecured secured, int requestedRights)
        {
            this.secured = secured;
            this.requested = requestedRights;
        }

        public virtual bool CheckDemand()
        {
            return CheckDemand(this.requested);
        }

        /// <summary>
        /// Passes for unrestricted users, and where the user's roles are allowed every requested
        /// right and denied none.
        /// </summary>
        public bool CheckDemand(int requestedRights)
        {
            if (SecurityManager.IsCurrentUserUnrestricted())
                return true;
            int[] rights = SecurityManager.GetCurrentUserRights(this.secured.ID);
            return (rights[0] & requestedRights) == requestedRights && (rights[1] & requestedRights) == 0;
        }

        public void Demand()
        {
            if (!CheckDemand())
                throw new SecurityException("Access denied.");
        }
    }
}
