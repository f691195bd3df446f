/*
 * Calls the running portal through SiteFixture's clients and checks the JSON returned by the login
 * and area endpoints. One test expects tester to come back as an administrator with that group and
 * menus, and expects an anonymous call to get 400 with a fixed message. The other expects two
 * named areas in the list.
 */
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MelrovioDallaTra.Tests.Http
{
    [Collection("site")]
    public class StartJobsTests
    {
        private readonly SiteFixture site;

        public StartJobsTests(SiteFixture site) { this.site = site; }

        [Fact]
        public async Task CurrentUser_SignedInAdministrator()
        {
            var response = await site.Client("tester").GetAsync("api/login/getUser");
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            var user = JObject.Parse(await response.Content.ReadAsStringAsync())["Data"];
            Assert.Equal(@"EXAMPLE\tester", (string)user["Name"]);
            Assert.True((bool)user["HasAdmin"]);
            Assert.Contains("SGP Hidrato - Administrador", user["Groups"].ToObject<string[]>());
            Assert.NotEmpty(user["Menus"]);

            var anonymous = await site.Client().GetAsync("api/login/getUser");
            Assert.Equal(HttpStatusCode.BadRequest, anonymous.StatusCode);
            Assert.Equal("Exceção inesperada.", (string)JObject.Parse(await anonymous.Content.ReadAsStringAsync())["message"]);
        }

        [Fact]
        public async Task AreaList_GivesSeededAreas()
        {
            // GetStringAsync throws on a non-success status, so this also shows that the list
            // answers an anonymous client.
            var areas = JArray.Parse(await site.Client().GetStringAsync("api/area/list"));
            Assert.Contains(areas, a => (string)a["Name"] == "Área A");
            Assert.Contains(areas, a => (string)a["Name"] == "Área B");
        }
    }
}
