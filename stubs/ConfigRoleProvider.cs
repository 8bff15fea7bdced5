// A plain stand-in for the CMS's sign-in/role store: a role provider that reads its roles from
// its own configuration attributes. Each attribute other than name, type, description and
// applicationName is a role name whose value is a comma list of user names, e.g.
// <add name="config" type="Telerik.Security.ConfigRoleProvider, Telerik.Stubs" Administrators="admin" Editors="editor"/>
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Web.Security;

namespace Telerik.Security
{
    public class ConfigRoleProvider : RoleProvider
    {
        private readonly Dictionary<string, string[]> roles = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);

        public override string ApplicationName { get; set; }

        public override void Initialize(string name, NameValueCollection config)
        {
            base.Initialize(name, config);
            this.ApplicationName = config["applicationName"] ?? "/";
            foreach (string key in config.AllKeys.Except(new[] { "name", "type", "description", "applicationName" }))
            {
                this.roles[key] = config[key].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(u => u.Trim()).Where(u => u.Length > 0).ToArray();
            }
        }

        public override string[] GetAllRoles()
        {
            return this.roles.Keys.ToArray();
        }

        public override string[] GetRolesForUser(string username)
        {
            return this.roles.Where(r => r.Value.Contains(username, StringComparer.OrdinalIgnoreCase)).Select(r => r.Key).ToArray();
        }

        public override bool IsUserInRole(string username, string roleName)
        {
            return RoleExists(roleName) && this.roles[roleName].Contains(username, StringComparer.OrdinalIgnoreCase);
        }

        public override bool RoleExists(string roleName)
        {
            return roleName != null && this.roles.ContainsKey(roleName);
        }

        public override string[] GetUsersInRole(string roleName)
        {
            return RoleExists(roleName) ? (string[])this.roles[roleName].Clone() : new string[0];
        }

        public override string[] FindUsersInRole(string roleName, string usernameToMatch)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// This and the other write methods throw NotSupportedException, so the roles are only
        /// those that Initialize read from the configuration.
        /// </summary>
        public override void CreateRole(string roleName)
        {
            throw new NotSupportedException();
        }

        public override bool DeleteRole(string roleName, bool throwOnPopulatedRole)
        {
            throw new NotSupportedException();
        }

        public override void AddUsersToRoles(string[] usernames, string[] roleNames)
        {
            throw new NotSupportedException();
        }

        public override void RemoveUsersFromRoles(string[] usernames, string[] roleNames)
        {
            throw new NotSupportedException();
        }
    }
}
