/*
 * Checks list permissions: role rights set on a provider's security root, deny over allow,
 * Administrators passing everything, anonymous visitors failing, owners' rights on their own
 * lists, and one root per provider. SignIn replaces HttpContext.Current with a fake request whose
 * user has the given roles, and Dispose clears it again. SetRights takes the root ID, a role, the
 * allowed rights and the denied rights.
 */
using System;
using System.IO;
using SecurityException = System.Security.SecurityException;
using System.Security.Principal;
using System.Web;
using Telerik.Lists.Security;
using Telerik.Security;
using Telerik.Security.Permissions;
using Xunit;

namespace Telerik.Lists.Tests
{
    public class SecurityTests : IDisposable
    {
        private readonly ListManager manager = TestData.Manager("Lists");

        private static void SignIn(string user, params string[] roles)
        {
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(TextWriter.Null));
            HttpContext.Current.User = new GenericPrincipal(new GenericIdentity(user), roles);
        }

        public void Dispose()
        {
            HttpContext.Current = null;
        }

        [Fact]
        public void RightsOfTheUsersRolesDecideAndDenyBeatsAllow()
        {
            GlobalPermissions root = this.manager.Permissions;
            // Writers may View and Create; Blocked is denied Create, and 0 grants nothing.
            SecurityManager.SetRights(root.ID, "Writers", CrudRights.View | CrudRights.Create, 0);
            SecurityManager.SetRights(root.ID, "Blocked", 0, CrudRights.Create);
            SignIn("writer", "Writers");

            // A demand for combined flags passes when both are granted; Demand throws
            // SecurityException where CheckDemand returns false.
            Assert.True(this.manager.GetPermission(CrudRights.View | CrudRights.Create).CheckDemand());
            Assert.False(this.manager.GetPermission(CrudRights.Delete).CheckDemand());
            Assert.Throws<SecurityException>(() => this.manager.GetPermission(CrudRights.Modify).Demand());

            SignIn("writer", "Writers", "Blocked");
            Assert.True(this.manager.GetPermission(CrudRights.View).CheckDemand());
            // With both roles, Blocked's deny of Create wins over Writers' allow, while View is
            // still granted.
            Assert.False(this.manager.GetPermission(CrudRights.Create).CheckDemand());
        }

        [Fact]
        public void UnrestrictedUsersPassAndAnonymousVisitorsDoNot()
        {
            SignIn("admin", "Administrators");
            Assert.True(this.manager.GetPermission(CrudRights.ChangePermissions).CheckDemand());

            HttpContext.Current = null;
            // With no HttpContext the current user name is an empty string, and View is refused.
            Assert.Equal(string.Empty, SecurityManager.GetCurrentUserName());
            Assert.False(this.manager.GetPermission(CrudRights.View).CheckDemand());
        }

        [Fact]
        public void TheOwnerOfAListMayActOnItAndNobodyElse()
        {
            SignIn("owner", "Nobody");
            INamedList list = this.manager.CreateList("Owned");
            this.manager.SaveList(list);
            Assert.Equal("owner", this.manager.GetList(list.ID).Owner);
            // The owner may delete through the list's own permission but not provider-wide, since
            // the role Nobody has no rights.
            Assert.True(this.manager.GetPermission(list.ID, CrudRights.Delete).CheckDemand());
            Assert.False(this.manager.GetPermission(CrudRights.Delete).CheckDemand());

            SignIn("other", "Nobody");
            // Another user of the same role cannot even view the list.
            Assert.False(this.manager.GetPermission(list.ID, CrudRights.View).CheckDemand());
        }

        [Fact]
        public void EachProviderKeepsOneSecurityRootAcrossInstances()
        {
            // Every new GlobalPermissions for "Paging" gets the same ID, which matches
            // ListManager.SecurityRoots and the provider variable SecurityRootID.
            Guid root = new GlobalPermissions("Paging").ID;

            Assert.Equal(root, new GlobalPermissions("Paging").ID);
            Assert.Equal(root, ListManager.SecurityRoots["Paging"].ID);
            Assert.NotEqual(root, new GlobalPermissions("Lists").ID);
            Assert.Equal(root.ToString(), TestData.Manager("Paging").GetVariable(Variables.SecurityRootID));
        }
    }
}
