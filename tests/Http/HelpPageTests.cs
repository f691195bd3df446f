/*
 * Checks the generated API help pages through the shared running site. It fetches the index, which
 * lists the endpoints, and one endpoint's page, which shows a body parameter. It also checks that
 * an unknown endpoint's page answers 404.
 */
using System.Net;
using System.Threading.Tasks;
using Xunit;

namespace MelrovioDallaTra.Tests.Http
{
    [Collection("site")]
    public class HelpPageTests
    {
        private readonly SiteFixture site;

        public HelpPageTests(SiteFixture site) { this.site = site; }

        [Fact]
        public async Task HelpPages_ListEndpointsAndShowOne()
        {
            var client = site.Client();
            var index = await client.GetStringAsync("Help");
            Assert.Contains("GET api/Area/list", index);
            Assert.Contains("/Help/Api/POST-api-EventFrame-create", index);

            var api = await client.GetStringAsync("Help/Api/POST-api-Area-create");
            Assert.Contains("POST api/Area/create", api);
            Assert.Contains("FromBody", api);

            // The page name follows the METHOD-path pattern of the index links, so this asks for
            // an endpoint that does not exist.
            Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync("Help/Api/GET-api-Nothing")).StatusCode);
        }
    }
}
