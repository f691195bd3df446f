using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MelrovioDallaTra.Tests.Http
{
    /// <summary>Jobs 20 to 24: templates, asset elements, line goals, form metadata and search defaults.</summary>
    [Collection("site")]
    public class AssetMetadataTests
    {
        /// <summary>
        /// The ids that the searches below expect for Bomba 01 and Equipamento 01.
        /// </summary>
        private const string Bomba01 = "20000000-0000-0000-0000-000000000014", Equipamento01 = "20000000-0000-0000-0000-000000000013";
        private readonly SiteFixture site;
        private readonly HttpClient client;

        public AssetMetadataTests(SiteFixture site) { this.site = site; client = site.Client("viewer"); }

        /// <summary>
        /// Template replies use camelCase keys ("name") and element replies use PascalCase
        /// ("Name"), hence the field parameter.
        /// </summary>
        private static string[] Names(JToken list, string field = "Name") => list.Select(x => (string)x[field]).ToArray();

        /// <summary>
        /// Single fails the test if the attribute is missing or listed twice.
        /// </summary>
        private static JToken Attribute(JToken attributes, string name) => attributes.Single(x => (string)x["Name"] == name);

        private Task<JToken> Search(object request) => client.Ok("api/elements/getByRequest", request);

        /// <summary>Job 20: the event-frame templates of the categories, their sorted attributes and lookup options; the derived templates.</summary>
        [Fact]
        public async Task Templates_ListInsertAndDerived()
        {
            // Exactly one insertable event-frame template is expected.
            var template = (await client.Ok("api/template/list")).Single();
            Assert.Equal("SGP Hidrato - Perda", (string)template["name"]);
            var attributes = template["templateAttributes"];
            var names = Names(attributes, "name");
            // Sorted ascending by name, as the reply must already be.
            Assert.Equal(names.OrderBy(x => x), names);
            Assert.Contains("Sistema", names);
            var discipline = attributes.Single(x => (string)x["name"] == "Disciplina");
            Assert.True((bool)discipline["isTableLookup"]);
            // The listed disciplines must all be among the options; other options may exist too.
            Assert.Subset(Names(discipline["optionsTable"], "nome").ToHashSet(), new[] { "Mecânica", "Elétrica", "Operação", "Planejamento", "Manutenção" }.ToHashSet());
            Assert.All(discipline["optionsTable"], row => Assert.False((bool)row["deletado"]));
            Assert.Equal("ID Disciplina", (string)discipline["children"].Single()["name"]);
            // A non-lookup attribute gives a JSON null for optionsTable, not an empty array.
            Assert.Equal(JTokenType.Null, attributes.Single(x => (string)x["name"] == "Linha")["optionsTable"].Type);

            var insert = await client.Ok("api/template/listInsert");
            Assert.Contains("SGP Hidrato - Perda", Names(insert, "name"));
            Assert.All(insert, t => Assert.Contains("Portal Inserção", (string)t["categoriesString"]));

            var derived = (await client.Ok("api/template/getByBaseTemplate")).ToObject<string[]>();
            Assert.Subset(derived.ToHashSet(), new[] { "Bomba", "Motor" }.ToHashSet());
            // The derived names come back sorted. The next call, made with no user, is refused
            // with 401.
            Assert.Equal(derived.OrderBy(x => x), derived);

            (await site.Client().Call("api/template/getByBaseTemplate")).Refused("O usuário não possui permissão para executar essa ação.", HttpStatusCode.Unauthorized);
        }

        /// <summary>Job 21: element search by name, category, template and path, by base template, by id, and children.</summary>
        [Fact]
        public async Task Elements_SearchGetByIdAndChildren()
        {
            // The trailing * acts as a wildcard, and only Bomba 01 matches.
            var found = await Search(new { name = "Bomba*" });
            Assert.Equal("Pesquisa realizada com sucesso!", (string)found["Message"]);
            var bomba = found["Data"].Single();
            Assert.Equal(Bomba01, (string)bomba["ID"]);
            Assert.Equal("Bomba 01 Bomba de recirculação", (string)bomba["Name"]);
            Assert.True((bool)bomba["IsEquipment"]);
            Assert.Equal(@"\\PIAF01\DallaTra\Hydro - Telvatec\Linha 1\Hidrato\Bomba 01", (string)bomba["Path"]);
            Assert.Equal("HID.L1.BB01", (string)Attribute(bomba["Attributes"], "Tag")["Value"]);

            Assert.Equal(new[] { Bomba01 }, Names((await Search(new { categoryName = "Tipo Equipamento" }))["Data"], "ID"));
            // The two Hidrato elements come back in line order, Linha 1 then Linha 2.
            Assert.Equal(new[] { "Linha 1", "Linha 2" }, (await Search(new { templateName = "Hidrato", path = "Hydro - Telvatec" }))["Data"]
                .Select(e => (string)Attribute(e["Attributes"], "Linha")["Value"]));
            // With a base template, "Bom" without a wildcard still finds Bomba 01.
            Assert.Equal(new[] { Bomba01 }, Names((await Search(new { name = "Bom", baseTemplate = "Equipamento" }))["Data"], "ID"));
            // An unknown base template gives an empty list, not an error.
            Assert.Empty((await Search(new { baseTemplate = "Sem Template" }))["Data"]);

            var equipment = await client.Ok("api/elements/getById", new JObject { ["id"] = Equipamento01 });
            Assert.Equal("Equipamento 01", (string)equipment["Name"]);
            Assert.True((bool)equipment["IsEquipment"]);
            // An unknown GUID gives 200 with a JSON null body. An id that is not a GUID is
            // refused.
            Assert.Equal(JTokenType.Null, (await client.Ok("api/elements/getById", new JObject { ["id"] = Guid.NewGuid() })).Type);
            (await client.Call("api/elements/getById", new JObject { ["id"] = "20000000" })).Refused("Exceção inesperada");

            // An empty path lists the root elements.
            var roots = await client.Ok("api/elements/getChildrenElements", new JObject { ["path"] = "" });
            Assert.Equal("Elementos carregados com sucesso!", (string)roots["Message"]);
            Assert.Contains("Hydro - Telvatec", Names(roots["Data"]));
            Assert.Equal(new[] { "Linha 1", "Linha 2" }, Names((await client.Ok("api/elements/getChildrenElements", new JObject { ["path"] = @"\\PIAF01\DallaTra\Hydro - Telvatec" }))["Data"]));

            Assert.Equal("Elementos carregados com sucesso!", (string)(await client.Ok("api/elements/getRootElement"))["Message"]);
            // The reply must be the JSON string "". An empty body parses to null in Call and would
            // fail this.
            Assert.Equal("", (string)await client.Ok("api/elements/listAnalysisByElement", equipment));
            // The element is posted back exactly as getById returned it.
            Assert.Equal("Equipamento atualizado com sucesso!", (string)(await client.Ok("api/elements/setMaintenanceEquipment", equipment))["Message"]);
        }

        /// <summary>Job 22: the goal (Meta) of a line's Hidrato element changes and reads back, for that line name only; an entry without a line is refused.</summary>
        [Fact]
        public async Task LineGoals_UpdateAndReadBack()
        {
            // Finds the line whose Linha value equals the name exactly, then reads its Meta.
            JToken Goal(JToken lines, string line) => Attribute(lines.Single(e => (string)Attribute(e["Attributes"], "Linha")["Value"] == line)["Attributes"], "Meta")["Value"];
            JArray Entry(string line, double goal) => new JArray(new JObject { ["attributes"] = new JArray(
                new JObject { ["name"] = "Linha", ["value"] = line }, new JObject { ["name"] = "Meta", ["value"] = goal }) });

            var lines = await client.Ok("api/elements/getElementsLines");
            Assert.All(lines, e => Assert.Equal("Hidrato", (string)e["Name"]));
            Assert.All(lines, e => Assert.Equal(new[] { "Linha", "Meta", "Meta Forecast", "Fator Divisao" }, Names(e["Attributes"])));
            // Adding 17.5 makes the new goal differ from the stored one. Linha 1's goal is kept to
            // show it stays unchanged.
            double before = (double)Goal(lines, "Linha 2"), other = (double)Goal(lines, "Linha 1"), goal = before + 17.5;

            Assert.Equal("Equipamento atualizado com sucesso!", (string)(await client.Ok("api/elements/updateElementsLines", Entry("Linha 2", goal)))["Message"]);
            lines = await client.Ok("api/elements/getElementsLines");
            Assert.Equal(goal, (double)Goal(lines, "Linha 2"));
            Assert.Equal(other, (double)Goal(lines, "Linha 1"));

            // A value that only begins the line names matches no line.
            await client.Ok("api/elements/updateElementsLines", Entry("Linha", goal));
            Assert.Equal(other, (double)Goal(await client.Ok("api/elements/getElementsLines"), "Linha 1"));

            // An entry with a Meta but no Linha is refused.
            var noLine = new JArray(new JObject { ["attributes"] = new JArray(new JObject { ["name"] = "Meta", ["value"] = 1 }) });
            (await client.Call("api/elements/updateElementsLines", noLine)).Refused("Exceção Inesperada");
            // Restores the original goal so that reruns start from the same value.
            await client.Ok("api/elements/updateElementsLines", Entry("Linha 2", before));
            Assert.Equal(before, (double)Goal(await client.Ok("api/elements/getElementsLines"), "Linha 2"));
        }

        /// <summary>Job 23: the system attribute, the attributes for creating and for the initial pointing (the id is ignored), the lookup options.</summary>
        [Fact]
        public async Task FormAttributes_SystemCreateAndPointInitial()
        {
            var system = await client.Ok("api/attribute/getAttributeSystem");
            Assert.Equal("Sistema", (string)system["Name"]);
            Assert.Equal(1, (int)system["TypeAttribute"]);
            Assert.Subset(Names(system["OptionsTable"], "Nome").ToHashSet(), new[] { "Sistema 1", "Sistema 2" }.ToHashSet());

            var create = await client.Ok("api/attribute/getAttributesForCreateEvents");
            Assert.Equal(new[] { "Evento", "Linha", "Observações" }, Names(create));
            // The Evento options come back sorted by name.
            Assert.Equal(new[] { "Parada Planejada", "Parada não planejada" }.OrderBy(x => x), Names(Attribute(create, "Evento")["OptionsTable"], "Nome"));
            Assert.Equal(2, (int)Attribute(create, "Evento")["TypeAttribute"]);

            var point = await client.Ok("api/attribute/getAttributesForPointInitial");
            Assert.Equal(new[] { "Área", "Disciplina", "Evento", "Observações", "Subárea" }, Names(point));
            // Disciplina is required; Área is not.
            Assert.Equal(new[] { true, false }, new[] { "Disciplina", "Área" }.Select(n => (bool)Attribute(point, n)["Required"]));
            // Any id in the path yields the same reply, compared in full.
            Assert.True(JToken.DeepEquals(point, await client.Ok("api/attribute/getAttributesForPointInitial/" + Guid.NewGuid())));

            // With every Evento row deleted the options are empty, and the AF table keeps its rows to undelete.
            JToken TemplateOptions(JToken templates) => templates.Single()["templateAttributes"].Single(x => (string)x["name"] == "Evento")["optionsTable"];
            var events = await client.Ok("api/event/list");
            // Each Evento row is deleted by id through DELETE.
            foreach (var row in events) await client.Ok("api/event/delete/" + row["ID"], method: HttpMethod.Delete);
            Assert.Empty(Attribute(await client.Ok("api/attribute/getAttributesForCreateEvents"), "Evento")["OptionsTable"]);
            Assert.Empty(TemplateOptions(await client.Ok("api/template/list")));
            // Posting each deleted row back to edit undeletes it. Both options then return,
            // leaving the table as later tests expect.
            foreach (var row in events) await client.Ok("api/event/edit", row);
            Assert.Equal(2, TemplateOptions(await client.Ok("api/template/list")).Count());
        }

        /// <summary>Job 24: the search form's attributes in the configured order and a seven-day window; the filter kept in session is the default.</summary>
        [Fact]
        public async Task SearchDefaults_ParametersAndFilter()
        {
            var parameters = await client.Ok("api/attribute/getParametersForSearchEvents");
            // The first four follow the configured order; any other attributes come after.
            Assert.Equal(new[] { "Linha", "Área", "Evento", "Disciplina" }, Names(parameters["AttributeList"]).Take(4));
            Assert.Equal(((DateTime)parameters["StartTime"]).AddDays(7), (DateTime)parameters["EndTime"], TimeSpan.FromSeconds(1));

            var session = site.Client("tester");
            // Asked twice: the second read comes from the session and must still be the default,
            // ending about now with a seven-day window.
            foreach (var _ in new[] { 1, 2 })
            {
                var filter = await session.Ok("api/filter/GetFilter");
                Assert.True((bool)filter["IsDefault"]);
                Assert.Equal(DateTime.Now, (DateTime)filter["EndTime"], TimeSpan.FromMinutes(1));
                Assert.Equal(((DateTime)filter["StartTime"]).AddDays(7), (DateTime)filter["EndTime"], TimeSpan.FromSeconds(1));
            }
        }
    }
}
