/*
 * Checks the security endpoints through the running site, acting as different logins. Each login
 * gets its own client. Groups named with the shared prefix are created, given members and given
 * menu permissions, and the tests then read the results back through group listings and the
 * current-user endpoint. Marked flattens a menu tree into sorted "Menu - Permission" strings for
 * the permissions flagged as held, so whole permission sets compare as arrays. New groups use
 * GUID-based names, and the tests that add a member to one remove that member at the end.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MelrovioDallaTra.Tests.Http
{
    /// <summary>Jobs 48 to 54: the current user, access groups, their members and menu permissions.</summary>
    [Collection("site")]
    public class SecurityJobsTests
    {
        /// <summary>
        /// Group names in results carry this prefix, and some test names already include it.
        /// </summary>
        private const string Prefix = "SGP Hidrato - ";
        private readonly SiteFixture site;

        public SecurityJobsTests(SiteFixture site) { this.site = site; }

        /// <summary>
        /// Each call gets a client for the given login, "tester" by default; passing null sends the
        /// call with a null login.
        /// </summary>
        private Task<(HttpStatusCode Status, JToken Body)> Post(string action, object body, string login = "tester")
            => site.Client(login).Call("api/security/" + action, body);

        private Task<(HttpStatusCode Status, JToken Body)> GetUser(string login) => site.Client(login).Call("api/login/getUser");

        /// <summary>The permissions marked on the menus, as "Menu - Permission".</summary>
        private static string[] Marked(JToken menus)
            => menus.SelectMany(m => m["PermissionsList"].Where(p => (bool)p["HasPermission"]).Select(p => $"{m["Name"]} - {p["Name"]}")).OrderBy(x => x).ToArray();

        private static JToken Group(JToken groups, string name) => groups.Single(g => (string)g["Name"] == name);

        private Task<(HttpStatusCode Status, JToken Body)> NewGroup(string name)
            => Post("addIdentity", new { Name = name, Description = "Teste" });

        [Fact]
        public async Task CurrentUser_OrdinaryUserGetsItsGroupPermissions()
        {
            // The current user's data sits under "Data": domain-qualified name, admin flag, group
            // names and menus.
            var user = (await GetUser("viewer")).Body["Data"];
            Assert.Equal(@"EXAMPLE\viewer", (string)user["Name"]);
            Assert.False((bool)user["HasAdmin"]);
            Assert.Equal(new[] { Prefix + "Área B Operação" }, user["Groups"].ToObject<string[]>());
            Assert.Equal(new[] { "Eventos - Ler" }, Marked(user["Menus"]));
            // Every menu of this user reports CanRead, even though only Eventos has a marked
            // permission.
            Assert.All(user["Menus"], m => Assert.True((bool)m["Permissions"]["CanRead"]));
        }

        [Fact]
        public async Task SecurityIdentities_ListGroupsWithUsersAndMenus()
        {
            // The search "área b" finds "Área B Operação", so the name filter ignores case and
            // matches part of the name.
            var (status, groups) = await Post("getSecurityIdentities", new { Name = "área b" });
            Assert.Equal(HttpStatusCode.OK, status);
            var group = Assert.Single(groups);
            Assert.Equal(Prefix + "Área B Operação", (string)group["Name"]);
            Assert.Equal(new[] { @"EXAMPLE\viewer" }, group["Users"].Select(u => (string)u["Account"]).ToArray());
            Assert.Equal(new[] { "Eventos - Ler" }, Marked(group["Menus"]));

            var named = (await Post("getSecurityIdentitiesWithUserNames", new { Name = "Mecânica" })).Body;
            var users = Assert.Single(named)["Users"];
            Assert.Contains(users, u => (string)u["Account"] == @"EXAMPLE\analyst" && (string)u["UserName"] == "Analyst");
            // The variant with user names fills in each user's display name but returns Menus as
            // null.
            Assert.Equal(JTokenType.Null, named[0]["Menus"].Type);
        }

        [Fact]
        public async Task UpdateSecurityIdentity_MembersGetTheNewPermissions()
        {
            string name = Prefix + "Permissões " + Guid.NewGuid().ToString("N");
            // The name already holds the prefix, so the group is found under the name as given.
            var group = Group((await NewGroup(name)).Body["Data"], name);
            await Post("addUser", new { Account = @"EXAMPLE\analyst", Description = "Analyst", SecurityIdentityAF = new { ID = group["ID"] } });
            var menus = group["Menus"];
            // The first update marks only Ler. The second marks only Excluir, and the check after
            // it shows just the Excluir entries, so an update replaces the group's permissions
            // instead of adding to them.
            foreach (var p in menus.SelectMany(m => m["PermissionsList"]))
                p["HasPermission"] = (string)p["Name"] == "Ler";
            await Post("UpdateSecurityIdentity", new { ID = group["ID"], Menus = menus });
            foreach (var p in menus.SelectMany(m => m["PermissionsList"]))
                p["HasPermission"] = (string)p["Name"] == "Excluir";

            var (status, body) = await Post("UpdateSecurityIdentity", new { ID = group["ID"], Menus = menus });
            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Equal("Atualizado", (string)body);
            Assert.Equal(new[] { "Cadastros - Excluir", "Eventos - Excluir", "Gráficos - Excluir", "Segurança - Excluir" },
                Marked(Group((await Post("getSecurityIdentities", new { Name = name })).Body, name)["Menus"]));
            var marked = Marked((await GetUser("analyst")).Body["Data"]["Menus"]);
            Assert.Contains("Cadastros - Excluir", marked);
            // The analyst's permissions combine all their groups, so Eventos - Escrever from
            // another group remains.
            Assert.Contains("Eventos - Escrever", marked); // still from Área A Mecânica

            await Post("removeUser", new { Name = @"EXAMPLE\analyst", SecurityIdentityAF = new { ID = group["ID"] } });
        }

        [Fact]
        public async Task GetUsers_SearchesTheDirectoryByDisplayName()
        {
            // The search matches part of the display name, "vera" finding "Vera Viewer", and the
            // account comes back without its domain.
            var (status, users) = await Post("GetUsers", new { Name = "vera" });
            Assert.Equal(HttpStatusCode.OK, status);
            var user = Assert.Single(users);
            Assert.Equal("Vera Viewer", (string)user["Name"]);
            Assert.Equal("viewer", (string)user["Account"]);
            Assert.Equal("6f0c1a52-3b1e-4c4e-9a61-000000000002", (string)user["ID"]);

            (await Post("GetUsers", new { Name = (string)null })).Refused("Exceção inesperada: ");
        }

        [Fact]
        public async Task AddAndRemoveUser_ChangeTheGroupMembers()
        {
            string name = Prefix + "Membros " + Guid.NewGuid().ToString("N");
            // NewGroup answers with every group under "Data", so the new group is picked out by
            // name.
            var id = Group((await NewGroup(name)).Body["Data"], name)["ID"];

            var (status, added) = await Post("addUser", new { Account = @"EXAMPLE\viewer", Description = "Vera", SecurityIdentityAF = new { ID = id } });
            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Equal("Usuário Inserido com sucesso!", (string)added["Message"]);
            // The mapping returned by addUser holds the domain-qualified account. Its Name is what
            // removeUser takes below.
            var mapping = Assert.Single(added["Data"]["Users"]);
            Assert.Equal(@"EXAMPLE\viewer", (string)mapping["Account"]);
            var listed = Assert.Single(Group((await Post("getSecurityIdentitiesWithUserNames", new { Name = name })).Body, name)["Users"]);
            Assert.Equal("Vera", (string)listed["UserName"]);
            // Membership shows up in the user's own group list at once, and is gone again after
            // removal.
            Assert.Contains(name, (await GetUser("viewer")).Body["Data"]["Groups"].ToObject<string[]>());

            var removed = (await Post("removeUser", new { Name = mapping["Name"], SecurityIdentityAF = new { ID = id } })).Body;
            Assert.Empty(removed["Data"]["Users"]);
            Assert.Empty(Group((await Post("getSecurityIdentitiesWithUserNames", new { Name = name })).Body, name)["Users"]);
            Assert.DoesNotContain(name, (await GetUser("viewer")).Body["Data"]["Groups"].ToObject<string[]>());

            (await Post("addUser", new { Account = @"EXAMPLE\nobody", SecurityIdentityAF = new { ID = id } })).Refused("Exceção inesperada: ");
        }

        [Fact]
        public async Task AddIdentity_CreatesAPrefixedGroup()
        {
            string name = "Novo " + Guid.NewGuid().ToString("N");
            var (status, body) = await NewGroup(name);
            Assert.Equal(HttpStatusCode.OK, status);
            // The group is stored under the prefix plus the given name, with no users and no
            // marked permissions.
            var group = Group(body["Data"], Prefix + name);
            Assert.Empty(group["Users"]);
            Assert.Empty(Marked(group["Menus"]));
            Assert.Contains(body["Data"], g => (string)g["Name"] == Prefix + "Área B Operação");

            (await NewGroup(name)).Refused("Exceção inesperada: ");
        }

        [Fact]
        public async Task HasIdentityPermission_TellsWhetherTheCallerIsInTheGroup()
        {
            // The group name matches ignoring case, and an admin login belongs to it while viewer
            // does not.
            Assert.True((bool)(await Post("hasIdentityPermission", new { Name = "administrador" }, "tester")).Body);
            Assert.False((bool)(await Post("hasIdentityPermission", new { Name = "Administrador" }, "viewer")).Body);
            (await Post("hasIdentityPermission", new { Name = "Administrador" }, null)).Refused("Exceção inesperada: ");
        }

        [Fact]
        public async Task Rules_PrefixFilterComesBeforeAdministratorDetection()
        {
            // A name holding the prefix is kept as given, so this group does not start with it.
            string name = "Externo " + Prefix + "Administrador " + Guid.NewGuid().ToString("N");
            // An empty ID with a Name makes addUser create a group under exactly that name, prefix
            // left inside it.
            var (status, added) = await Post("addUser", new { Account = @"EXAMPLE\visitor", Description = "Vitor", SecurityIdentityAF = new { ID = Guid.Empty, Name = name } });
            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Equal(name, (string)added["Data"]["Name"]);
            // The group is left out of listings, which keep only names starting with the prefix,
            // and it does not grant administrator rights. A user whose only group is this one is
            // refused by getUser.
            Assert.Empty((await Post("getSecurityIdentities", new { Name = name })).Body);
            Assert.False((bool)(await Post("hasIdentityPermission", new { Name = name }, "visitor")).Body);
            (await GetUser("visitor")).Refused("Exceção inesperada.");
        }

        [Fact]
        public async Task Rules_PermissionsComeFromEachGroupsRowsAndAdministratorsGetAll()
        {
            var groups = (await Post("getSecurityIdentities", new { Name = "" })).Body;
            // The administrator group has no permission rows marked, yet an administrator login
            // gets every permission on every menu.
            Assert.Empty(Marked(Group(groups, Prefix + "Administrador")["Menus"]));
            Assert.Equal(new[] { "Eventos - Escrever", "Eventos - Ler" }, Marked(Group(groups, Prefix + "Área A Mecânica")["Menus"]));
            Assert.Equal(new[] { "Eventos - Ler" }, Marked(Group(groups, Prefix + "Área B Operação")["Menus"]));

            var admin = (await GetUser("tester")).Body["Data"]["Menus"];
            Assert.All(admin.SelectMany(m => m["PermissionsList"]), p => Assert.True((bool)p["HasPermission"]));
        }
    }
}
