/*
 * Checks the validation rules under the loss-event endpoints through the same shared site fixture:
 * date checks on create and split, overlap checks on create and unify, and how each pointing
 * status changes the event's status and its three user attributes. Each group works on its own
 * January day, so the overlap checks only meet the events this class makes. Refused calls are
 * followed by reads that prove the event was left unchanged.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Xunit;
using static MelrovioDallaTra.Tests.Http.EventFrameHttp;

namespace MelrovioDallaTra.Tests.Http
{
    /// <summary>The rules the loss-event jobs rest on, each group on its own day of January 2025 after the jobs' days.</summary>
    [Collection("site")]
    public class EventFrameRulesTests
    {
        private readonly SiteFixture site;

        public EventFrameRulesTests(SiteFixture site) { this.site = site; }

        [Fact]
        public async Task DateChecks()
        {
            var tester = site.Client("tester");
            (await tester.Call("api/eventframe/create", new { line = "Linha 1", startTime = Day(20, 8) })).Refused("Campo Fim possui formato inválido.");
            (await tester.Call("api/eventframe/create", new { line = "Linha 1", startTime = DateTime.Now.AddHours(-1), endTime = DateTime.Now.AddHours(1) }))
                .Refused("Fim não pode ser superior que a data atual.");

            // The only part, 09:30 to 10:00, lies outside the parent's 08:00 to 09:00 span. The
            // split answers 400 with the split error prefix, and the parent is not deleted.
            var parent = await tester.Create("Linha 1", Day(20, 8), Day(20, 9));
            var split = await tester.Call("api/eventframe/split", new
            {
                eventBase = new { id = parent, attributes = new[] { Attr("ID Sequencial", "50") } },
                splitEvents = new[] { new { startTime = Day(20, 9, 30), endTime = Day(20, 10), attributes = new object[0] } }
            });
            Assert.Equal(HttpStatusCode.BadRequest, split.Status);
            Assert.StartsWith("Erro ao dividir os eventos: ", (string)split.Body["message"]);
            Assert.Equal("False", Value(await tester.Get(parent), "Deletado"));
        }

        [Fact]
        public async Task OverlapChecks()
        {
            var tester = site.Client("tester");
            await tester.Create("Linha 1", Day(21, 9), Day(21, 10));
            // Shared refusal text for any overlap.
            const string overlap = "Perda(s) ou evento(s) existe(m) no periodo informado.";

            (await tester.Call("api/eventframe/create", new { line = "Linha 1", startTime = Day(21, 8), endTime = Day(21, 11) })).Refused(overlap);
            (await tester.Call("api/eventframe/create", new { line = "Linha 1", startTime = Day(21, 9, 30), endTime = Day(21, 10, 30) })).Refused(overlap);
            // Touching ends are not an overlap: 10:00 to 10:30 starts where 09:00 to 10:00 ends.
            // An event on Linha 2 over the same hours is also accepted at create.
            await tester.Create("Linha 1", Day(21, 10), Day(21, 10, 30));
            await tester.Create("Linha 2", Day(21, 8), Day(21, 11));

            // Unifying checks the merged span against every other event, whatever its line.
            var first = await tester.Create("Linha 2", Day(21, 12), Day(21, 12, 30));
            // The Linha 1 event at 13:00 lies inside the merged span of 12:00 to 14:30, so merging
            // the two Linha 2 events must be refused.
            await tester.Create("Linha 1", Day(21, 13), Day(21, 13, 30));
            var last = await tester.Create("Linha 2", Day(21, 14), Day(21, 14, 30));
            (await tester.Call("api/eventframe/unify", new { idEventBaseUnify = first, idEventsUnify = new[] { first, last } })).Refused(overlap);
            // The refused unify left last where it was.
            Assert.Equal(Day(21, 14), (DateTime)(await tester.Get(last))["StartTime"]);
        }

        [Fact]
        public async Task PointStatusDecidesStatusAndUserAttributes()
        {
            var tester = site.Client("tester");
            var analyst = site.Client("analyst");
            var id = await tester.Create("Linha 1", Day(22, 8), Day(22, 9));
            // Expect reads the event as tester and checks its status with Usuário, Usuário
            // Apontamento and Usuário Detalhamento, in that order.
            async Task Expect(int status, string user, string pointUser, string detailUser)
            {
                var ef = await tester.Get(id);
                Assert.Equal(status, (int)ef["StatusEvent"]);
                Assert.Equal(new[] { user, pointUser, detailUser },
                    new[] { Value(ef, "Usuário"), Value(ef, "Usuário Apontamento"), Value(ef, "Usuário Detalhamento") });
            }

            await analyst.Point(id, Day(22, 8), Day(22, 9), 4);                                 // OPENED
            await Expect(4, "Teodoro Tester", "Ana Analyst", "");
            await tester.Point(id, Day(22, 8), Day(22, 9), 6);                                  // POINTED_UPDATE keeps the status
            await Expect(4, "Teodoro Tester", "Teodoro Tester", "");
            // Status 2 sets the status and rewrites Usuário to the caller; the pointing user stays
            // as before.
            await analyst.Point(id, Day(22, 8), Day(22, 9), 2);                                 // NaoTratado
            await Expect(2, "Ana Analyst", "Teodoro Tester", "");
            await analyst.Point(id, Day(22, 8), Day(22, 9), 8, Attr("Área", "Área A", AreaA), Attr("Disciplina", "Mecânica", Mecanica)); // DETAILED
            await Expect(8, "Ana Analyst", "Teodoro Tester", "Ana Analyst");
            // The Operacao constant is sent as both value and id for Disciplina. Only the pointing
            // user changes.
            await analyst.Point(id, Day(22, 8), Day(22, 9), 7, Attr("Disciplina", Operacao, Operacao)); // POINTED_DELETE keeps the status
            await Expect(8, "Ana Analyst", "Ana Analyst", "Ana Analyst");
            // The detail type follows the latest discipline given.
            Assert.Equal("Operação", Value(await tester.Get(id), "Tipo Detalhamento"));
        }
    }
}
