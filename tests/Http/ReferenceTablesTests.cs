/*
 * Exercises the reference-table endpoints of the running site with a random suffix on every name,
 * so runs against the same data do not collide. The shared theory builds each URL as
 * api/{controller}/ plus an action plus an optional kind. It drives each table through create,
 * list, get, edit, a refused duplicate create and delete. The facts cover the read-only systems
 * and equipment types, menus with their default permissions, and permissions unique per menu. Two
 * further facts cover the duplicate-name rule and soft delete, where a deleted row may still be
 * readable with its Delete flag set.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MelrovioDallaTra.Tests.Http
{
    /// <summary>Jobs 1 to 19: the reference tables kept in AF tables, through the running site.</summary>
    [Collection("site")]
    public class ReferenceTablesTests
    {
        private readonly HttpClient client;

        public ReferenceTablesTests(SiteFixture site) { client = site.Client(); }

        /// <summary>
        /// Sends a DELETE to the url and returns the parsed body, which for most tables is the
        /// deleted id.
        /// </summary>
        private Task<JToken> Delete(string url) => client.Ok(url, method: HttpMethod.Delete);

        /// <summary>
        /// Takes the first 8 hex digits of a new GUID, so Unique("Teste") gives something like
        /// "Teste 1a2b3c4d".
        /// </summary>
        private static string Unique(string prefix) => prefix + " " + Guid.NewGuid().ToString("N").Substring(0, 8);

        /// <summary>
        /// Returns null when no row has the name. SingleOrDefault throws when two rows share it,
        /// which the duplicate checks rely on never happening.
        /// </summary>
        private static JToken Named(JToken list, string name) => list.SingleOrDefault(x => (string)x["Name"] == name);

        /// <summary>
        /// Builds the expected refusal text. When typeEquip is true, an equipment-type clause takes
        /// the place of the bare closing exclamation mark.
        /// </summary>
        private static string Duplicate(string label, string name, bool typeEquip) =>
            $"Já existe um(a) {label} com este nome \"{name}\"" + (typeEquip ? " e com este tipo de equipamento!" : "!");

        /// <summary>
        /// Jobs 1 to 14: create, list, get, edit, a duplicate name refused with the code's message, delete.
        /// `extra` holds the fields beyond the common ones, checked as stored.
        /// </summary>
        [Theory]
        [InlineData("area", "", "disciplina", false, "{'lineId':'11111111-0000-0000-0000-000000000001'}")]
        [InlineData("line", "", "disciplina", false, "{'code':'LX','goal':2.5,'tag':'HID.LX','tag_Forecast':'HID.LX.F'}")]
        [InlineData("discipline", "", "disciplina", false, "{'typeDetail':'Operação'}")]
        [InlineData("action", "", "ação", true, "{}")]
        [InlineData("cause", "", "causa", true, "{}")]
        [InlineData("cause", "CauseDirect", "causa", false, "{}")]
        [InlineData("cause", "CauseRoot", "causa", false, "{'idCauseDirect':'88888888-0000-0000-0000-000000000001'}")]
        [InlineData("component", "", "Componente", true, "{}")]
        [InlineData("event", "", "origem", false, "{}")]
        [InlineData("failmode", "", "Modo de Falha", true, "{'typeEquipment':'Motor','idComponent':'aaaaaaaa-0000-0000-0000-000000000001'}")]
        [InlineData("material", "", "material", false, "{}")]
        [InlineData("origin", "", "origem", false, "{}")]
        [InlineData("responsiblemaintenance", "", "ação", true, "{}")]
        [InlineData("responsibleprocess", "", "ação", true, "{}")]
        public async Task ReferenceTable_CreateListGetEditDelete(string controller, string kind, string label, bool typeEquip, string extra)
        {
            // For controller "cause" and kind "CauseDirect", api is "api/cause/", so the calls
            // below go to api/cause/createCauseDirect, listCauseDirect, getCauseDirect/{id} and so
            // on.
            string api = $"api/{controller}/", name = Unique("Teste"), renamed = name + " editado";
            // The extra JSON uses single quotes, which Json.NET accepts. The name is added after
            // parsing, so extra never holds it.
            var body = JObject.Parse(extra);
            body["name"] = name;
            var created = await client.Ok(api + "create" + kind, body);
            var row = Named(await client.Ok(api + "list" + kind), name);
            Assert.NotNull(row);
            var id = (string)row["ID"];
            // For line and discipline, create returns a fixed message rather than the row. The id
            // is therefore always taken from the list by name.
            if (controller == "line" || controller == "discipline") Assert.Equal("Excluído com sucesso", (string)created);
            else Assert.Equal(id, (string)created["ID"]);

            var got = (JObject)await client.Ok(api + "get" + kind + "/" + id);
            Assert.Equal(name, (string)got["Name"]);
            // Extra is parsed again because body was changed by adding the name. Field names are
            // matched ignoring case, so a camel-case input name such as lineId matches whatever
            // casing the response uses.
            foreach (var field in JObject.Parse(extra).Properties())
                Assert.True(JToken.DeepEquals(field.Value, got.GetValue(field.Name, StringComparison.OrdinalIgnoreCase)), field.Name);
            // The seeded direct cause 88888888-…-0001 comes back embedded in the root cause, found
            // by its name.
            if (kind == "CauseRoot") Assert.Equal("Falha mecânica", (string)got["CauseDirect"]["Name"]);

            got["Name"] = renamed;
            await client.Ok(api + "edit" + kind, got);
            var list = await client.Ok(api + "list" + kind);
            // Edit changes the row in place: the old name is gone and the new name keeps the same
            // ID.
            Assert.Null(Named(list, name));
            Assert.Equal(id, (string)Named(list, renamed)["ID"]);

            // Reuses the create body under the edited name, so the create clashes with the live
            // row just renamed.
            body["name"] = renamed;
            (await client.Call(api + "create" + kind, body)).Refused(Duplicate(label, renamed, typeEquip));
            // The refused create neither adds a row nor removes the existing one, so exactly one
            // row still has this name.
            Assert.NotNull(Named(await client.Ok(api + "list" + kind), renamed));

            // Delete answers with the deleted id. After it, the row is absent from the list.
            Assert.Equal(id, (string)await Delete(api + "delete" + kind + "/" + id));
            Assert.Null(Named(await client.Ok(api + "list" + kind), renamed));
        }

        /// <summary>Job 15: systems are read only (list and get).</summary>
        [Fact]
        public async Task Systems_ListAndGet()
        {
            var list = await client.Ok("api/systembalance/list");
            var names = list.Select(x => (string)x["Name"]).ToList();
            Assert.Contains("Sistema 1", names);
            // The list must already come back sorted by name.
            Assert.Equal(names.OrderBy(x => x), names);
            var system = await client.Ok("api/systembalance/get/12121212-0000-0000-0000-000000000002");
            Assert.Equal("Sistema 2", (string)system["Name"]);
            // An unknown id gives JSON null rather than an error status.
            Assert.Equal(JTokenType.Null, (await client.Ok("api/systembalance/get/" + Guid.NewGuid())).Type);
        }

        /// <summary>Job 16: equipment types are the element templates of the configured category.</summary>
        [Fact]
        public async Task EquipmentTypes_AreTemplatesOfTheCategory()
        {
            var names = (await client.Ok("api/typeequipment/list")).Select(x => (string)x["Name"]).ToList();
            // Exactly these two template names, in this order, make up the list.
            Assert.Equal(new[] { "Bomba", "Motor" }, names);
        }

        /// <summary>
        /// Jobs 17 and 18: a menu is created with its three default permissions; adding them again adds
        /// none, and adding them to a missing menu creates it.
        /// </summary>
        [Fact]
        public async Task Menus_CreateWithDefaultPermissions_EditDelete()
        {
            string name = Unique("Menu"), renamed = name + " editado";
            var created = await client.Ok("api/menu/create", new JObject { ["name"] = name, ["typeItem"] = "Database" });
            var id = (string)created["IDItem"];
            var menu = Named(await client.Ok("api/menu/list"), name);
            Assert.Equal(id, (string)menu["IDItem"]);
            // Creating a menu attaches three permissions. They are sorted here because the list
            // order is not asserted.
            Assert.Equal(new[] { "Escrever", "Excluir", "Ler" }, menu["PermissionsList"].Select(x => (string)x["Name"]).OrderBy(x => x));

            var write = (await client.Ok("api/permission/getByMenuId/" + id)).Single(x => (string)x["Name"] == "Escrever");
            await Delete("api/permission/delete/" + write["ID"]);
            // With Escrever deleted, adding the defaults restores it without duplicating Ler or
            // Excluir, so the count stays at three names.
            Assert.Equal("Sucesso!", (string)await client.Ok("api/menu/addDefaultPermissions", new JObject { ["name"] = name }));
            Assert.Equal(new[] { "Escrever", "Excluir", "Ler" },
                (await client.Ok("api/permission/getByMenuId/" + id)).Select(x => (string)x["Name"]).OrderBy(x => x));
            string missing = Unique("Menu");
            // For a name with no menu, the same call creates the menu together with its three
            // permissions.
            Assert.Equal("Sucesso!", (string)await client.Ok("api/menu/addDefaultPermissions", new JObject { ["name"] = missing }));
            var added = Named(await client.Ok("api/menu/list"), missing);
            Assert.Equal(3, added["PermissionsList"].Count());
            await Delete("api/menu/delete/" + added["IDItem"]);

            var got = (JObject)await client.Ok("api/menu/get/" + id);
            Assert.Equal(name, (string)got["Name"]);
            got["Name"] = renamed;
            await client.Ok("api/menu/edit", got);
            // After renaming, the menu still reads TypeItem "Database". The duplicate create that
            // follows is refused with the menu label and the equipment-type suffix.
            Assert.Equal("Database", (string)(await client.Ok("api/menu/get/" + id))["TypeItem"]);
            (await client.Call("api/menu/create", new JObject { ["name"] = renamed })).Refused(Duplicate("menu", renamed, true));
            Assert.Equal(id, (string)Named(await client.Ok("api/menu/list"), renamed)["IDItem"]);

            await Delete("api/menu/delete/" + id);
            Assert.Null(Named(await client.Ok("api/menu/list"), renamed));
            // After delete the menu is gone from the list, and get by id returns JSON null.
            Assert.Equal(JTokenType.Null, (await client.Ok("api/menu/get/" + id)).Type);

            // A new menu under a deleted menu's name gets the default permissions itself.
            var again = (string)(await client.Ok("api/menu/create", new JObject { ["name"] = renamed }))["IDItem"];
            Assert.Equal(3, Named(await client.Ok("api/menu/list"), renamed)["PermissionsList"].Count());
            await Delete("api/menu/delete/" + again);
        }

        /// <summary>Job 19: permissions are unique by name within a menu; createList stops at the first duplicate.</summary>
        [Fact]
        public async Task Permissions_CreateListEditDelete()
        {
            // Random menu ids: permissions are tied to a menuId string, and no menu row is created
            // for these ids.
            string menuId = Guid.NewGuid().ToString(), otherMenu = Guid.NewGuid().ToString();
            JObject P(string n, string m = null) => new JObject { ["name"] = n, ["menuId"] = m ?? menuId };
            var id = (string)(await client.Ok("api/permission/create", P("Aprovar")))["ID"];
            Assert.Contains(await client.Ok("api/permission/list"), x => (string)x["ID"] == id && (string)x["MenuId"] == menuId);
            var got = (JObject)await client.Ok("api/permission/get/" + id);
            Assert.Equal(menuId, (string)got["MenuId"]);
            got["Name"] = "Revisar";
            await client.Ok("api/permission/edit", got);

            // createList returns the created permissions, two here.
            var listed = await client.Ok("api/permission/createList", new JArray(P("Ler"), P("Escrever")));
            Assert.Equal(2, listed.Count());
            (await client.Call("api/permission/createList", new JArray(P("Excluir"), P("Revisar"), P("Imprimir")))).Refused(Duplicate("Permissão", "Revisar", true));
            // The batch just refused was Excluir, Revisar and Imprimir; Revisar already exists
            // from the edit above. Excluir was stored before the stop, and Imprimir never was, so
            // the menu holds Escrever, Excluir, Ler and Revisar. The same name under another menu
            // is accepted.
            await client.Ok("api/permission/create", P("Revisar", otherMenu));
            Assert.Equal(new[] { "Escrever", "Excluir", "Ler", "Revisar" },
                (await client.Ok("api/permission/getByMenuId/" + menuId)).Select(x => (string)x["Name"]).OrderBy(x => x));

            await Delete("api/permission/delete/" + id);
            Assert.DoesNotContain(await client.Ok("api/permission/getByMenuId/" + menuId), x => (string)x["ID"] == id);
            // A deleted permission leaves the menu's list, but get still returns it with Delete
            // true.
            Assert.True((bool)(await client.Ok("api/permission/get/" + id))["Delete"]);
        }

        /// <summary>
        /// The duplicate rule: exact (case-sensitive) names among live rows only, the row being edited
        /// excluded; failure modes are unique by (name, equipment type); root causes whatever their direct cause.
        /// </summary>
        [Fact]
        public async Task DuplicateCheck_ExactNameAmongLiveRowsOtherThanItself()
        {
            // Two names differing only in case, e.g. "Área 1a2b3c4d" and "área 1a2b3c4d", are both
            // accepted because the check is case-sensitive.
            string name = Unique("Área"), lower = name.ToLowerInvariant();
            var line = "11111111-0000-0000-0000-000000000001";
            await client.Ok("api/area/create", new JObject { ["name"] = name, ["lineId"] = line });
            await client.Ok("api/area/create", new JObject { ["name"] = lower, ["lineId"] = line });
            var list = await client.Ok("api/area/list");
            JObject first = (JObject)Named(list, name), second = (JObject)Named(list, lower);
            // Saving a row with its own unchanged name passes, because the edited row is left out
            // of the check. Renaming the second row to the first's name is then refused.
            await client.Ok("api/area/edit", first);
            second["Name"] = name;
            (await client.Call("api/area/edit", second)).Refused(Duplicate("causa", name, false));
            // Once the first row is deleted, its name no longer counts, so creating it again
            // succeeds.
            await Delete("api/area/delete/" + first["ID"]);
            await client.Ok("api/area/create", new JObject { ["name"] = name, ["lineId"] = line });

            string mode = Unique("Modo");
            await client.Ok("api/failmode/create", new JObject { ["name"] = mode, ["typeEquipment"] = "Bomba" });
            await client.Ok("api/failmode/create", new JObject { ["name"] = mode, ["typeEquipment"] = "Motor" });
            // The same failure-mode name is allowed twice when the equipment types differ.
            Assert.Equal(2, (await client.Ok("api/failmode/list")).Count(x => (string)x["Name"] == mode));

            // A root cause whose direct cause is deleted still names the duplicate.
            var direct = (string)(await client.Ok("api/cause/createCauseDirect", new JObject { ["name"] = Unique("Direta") }))["ID"];
            var root = new JObject { ["name"] = Unique("Raiz"), ["idCauseDirect"] = direct };
            await client.Ok("api/cause/createCauseRoot", root);
            // Deleting the direct cause does not free the root cause's name: creating the same
            // root again is refused.
            await Delete("api/cause/deleteCauseDirect/" + direct);
            (await client.Call("api/cause/createCauseRoot", root)).Refused(Duplicate("causa", (string)root["name"], false));
        }

        /// <summary>
        /// Soft delete keeps the row flagged; only the lookups that include deleted rows (material, origin,
        /// root cause) still find it, so deleting again succeeds there and fails elsewhere, as do an edit
        /// of an unknown id and an edit without id.
        /// </summary>
        [Fact]
        public async Task SoftDelete_KeepsTheRowFlagged()
        {
            // For material and origin, a deleted row can still be read with Delete true, and
            // deleting it a second time succeeds.
            foreach (var controller in new[] { "material", "origin" })
            {
                var id = (string)(await client.Ok($"api/{controller}/create", new JObject { ["name"] = Unique("Apagar") }))["ID"];
                await Delete($"api/{controller}/delete/{id}");
                Assert.True((bool)(await client.Ok($"api/{controller}/get/{id}"))["Delete"]);
                await Delete($"api/{controller}/delete/{id}");
            }
            var action = (string)(await client.Ok("api/action/create", new JObject { ["name"] = Unique("Apagar") }))["ID"];
            await Delete("api/action/delete/" + action);
            // An action is hidden once deleted: get returns null. A second delete, an edit with an
            // unknown id and an edit with no id are each refused with the generic message.
            Assert.Equal(JTokenType.Null, (await client.Ok("api/action/get/" + action)).Type);
            (await client.Call("api/action/delete/" + action, method: HttpMethod.Delete)).Refused("Exceção inesperada.");
            (await client.Call("api/action/edit", new JObject { ["id"] = Guid.NewGuid(), ["name"] = Unique("X") })).Refused("Exceção inesperada.");
            (await client.Call("api/action/edit", new JObject { ["name"] = Unique("X") })).Refused("Exceção inesperada.");
        }
    }
}
