/*
 * Drives the loss-event endpoints over HTTP against the site fixture the whole "site" collection
 * shares. Each test creates events through the helper client, mostly as "tester", and reads them
 * back with get, list or post to check their attributes, status, annotations and users. Most tests
 * then send one bad request and check its refusal text and status code. Most tests work on a
 * January day of their own and query by day windows, so other tests' events stay out of their
 * lists. Some checks rest on server side effects: mail the fixture's SMTP captures, background
 * sequential numbering, and a stop scheduler fed by an uploaded forecast workbook.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;
using static MelrovioDallaTra.Tests.Http.EventFrameHttp;

namespace MelrovioDallaTra.Tests.Http
{
    /// <summary>Jobs 25 to 39 and 58: loss events (AF event frames), each on its own day of January 2025.</summary>
    [Collection("site")]
    public class EventFrameJobsTests
    {
        /// <summary>
        /// One fixture instance serves every test in the collection, so events pile up on one
        /// server; the per-day windows are what keep each test's list assertions exact.
        /// </summary>
        private readonly SiteFixture site;

        public EventFrameJobsTests(SiteFixture site) { this.site = site; }

        [Fact]
        public async Task Get_EventWithItsAttributes()
        {
            var tester = site.Client("tester");
            // Área is sent with the AreaA constant as a third argument, while the free-text
            // Observações carries only a value.
            var id = await tester.Create("Linha 1", Day(2, 8), Day(2, 9), Attr("Área", "Área A", AreaA), Attr("Observações", "ver"));

            var ef = await tester.Get(id);
            Assert.Equal(Day(2, 8), (DateTime)ef["StartTime"]);
            Assert.Equal("Área A", Value(ef, "Área"));
            Assert.Equal("ver", Value(ef, "Observações"));
            // A freshly created event reads back with StatusEvent 1.
            Assert.Equal(1, (int)ef["StatusEvent"]);
            // The read-only viewer may read the starting-point attribute set; Assert.Equal on
            // arrays also checks the order of the five names.
            var point = await site.Client("viewer").Call("api/eventframe/getAttributesPointInitial", new { id });
            Assert.Equal(new[] { "Área", "Subárea", "Evento", "Disciplina", "Observações" }, Names(point.Body["Attributes"]));

            // An unknown id gives a JSON null body rather than a refusal. A client with no user is
            // refused with 401.
            Assert.Equal(JTokenType.Null, (await tester.Get(Unknown)).Type);
            (await site.Client().Call("api/eventframe/get/" + id)).Refused("O usuário não possui permissão para executar essa ação.", HttpStatusCode.Unauthorized);
        }

        [Fact]
        public async Task Post_OpensForPointingOrDetailing()
        {
            var tester = site.Client("tester");
            // The discipline is set here so that detailing later has a discipline from which to
            // derive the detail type.
            var id = await tester.Create("Linha 2", Day(3, 8), Day(3, 9), Attr("Disciplina", "Elétrica", "44444444-0000-0000-0000-000000000002"));

            // While the event is still a starting point, post returns the same five attributes
            // that getAttributesPointInitial lists, and the creation annotation comes first.
            var opened = (await tester.Call("api/eventframe/post", new { id })).Body;
            Assert.Equal(new[] { "Área", "Subárea", "Evento", "Disciplina", "Observações" }, Names(opened["Attributes"]));
            Assert.Equal("O usuário Teodoro Tester criou a perda.", (string)opened["Annotations"][0]["Value"]);

            // Not a starting point any more: the detail type comes from the discipline, and is written back.
            Assert.Equal(HttpStatusCode.OK, (await tester.Point(id, Day(3, 8), Day(3, 9), 2)).Status);
            // After pointing with status 2, post answers with the maintenance attribute set, so
            // the names in Attributes must match MaintenanceAttributes one for one.
            var detailing = (await tester.Call("api/eventframe/post", new { id })).Body;
            Assert.Equal(Names(detailing["MaintenanceAttributes"]), Names(detailing["Attributes"]));
            // Post alone stores the detail type; get then shows Manutenção for the Elétrica
            // discipline given at creation.
            Assert.Equal("Manutenção", Value(await tester.Get(id), "Tipo Detalhamento"));

            (await tester.Call("api/eventframe/post", new { id = Unknown })).Refused($"Evento {Unknown} não foi encontrado no database DallaTra.");
        }

        [Fact]
        public async Task Create_ManualLossEvent()
        {
            var tester = site.Client("tester");
            var id = await tester.Create("Linha 1", Day(4, 8), Day(4, 9), Attr("Observações", "criada"), Attr("Evento", "Parada não planejada", NaoPlanejada));

            // Single fails if any other event falls on day 4, so this day belongs to this test
            // alone.
            var listed = (await tester.Call("api/eventframe/list", Window(Day(4, 0), Day(4, 23)))).Body.Single();
            Assert.Equal(id, (Guid)listed["ID"]);
            Assert.Equal("Linha 1", Value(listed, "Linha"));
            Assert.Equal("criada", Value(listed, "Observações"));
            Assert.Equal("Parada não planejada", Value(listed, "Evento"));
            // Usuário is filled from the caller's display name; the create request never sends it.
            Assert.Equal("Teodoro Tester", Value(listed, "Usuário"));
            // Right after creation the event has exactly one annotation.
            var annotations = (await tester.Call("api/eventframe/post", new { id })).Body["Annotations"];
            Assert.Equal("O usuário Teodoro Tester criou a perda.", (string)annotations.Single()["Value"]);

            (await tester.Call("api/eventframe/create", new { line = "Linha 1", startTime = Day(4, 11), endTime = Day(4, 10) }))
                .Refused("Fim não pode ser inferior ao Início.");
            (await site.Client("viewer").Call("api/eventframe/create", new { line = "Linha 1", startTime = Day(4, 12), endTime = Day(4, 13) }))
                .Refused("O usuário não possui permissão para executar essa ação.", HttpStatusCode.Unauthorized);
        }

        [Fact]
        public async Task CreateByHour_OneEventPerSlice()
        {
            var tester = site.Client("tester");
            // The 08:00 to 09:00 window with offset 20 is cut into 20-minute slices, so three
            // events are expected at 08:00, 08:20 and 08:40. This request names no template.
            var done = await tester.Call("api/eventframe/createEventFramesByHourAndTemplate",
                new { startTime = "2025-01-05T08:00:00", endTime = "2025-01-05T09:00:00", offset = 20, equipment = "Linha 2" });
            Assert.Equal("Operação realizada com sucesso!", (string)done.Body);
            // The template asked for is used, so one that AF does not hold creates nothing.
            var unknown = await tester.Call("api/eventframe/createEventFramesByHourAndTemplate",
                new { startTime = "2025-01-05T10:00:00", endTime = "2025-01-05T10:20:00", offset = 20, templateName = "Modelo inexistente", equipment = "Linha 2" });
            // This call fails with 400, so nothing exists at 10:00 and day 5 holds only the three
            // slices checked below.
            Assert.Equal(HttpStatusCode.BadRequest, unknown.Status);

            var listed = (await tester.Call("api/eventframe/list", Window(Day(5, 0), Day(5, 23)))).Body;
            // The list comes back newest first: 08:40, 08:20, 08:00.
            Assert.Equal(new[] { Day(5, 8, 40), Day(5, 8, 20), Day(5, 8) }, listed.Select(e => (DateTime)e["StartTime"]));
            // Each slice lasts exactly the offset, 20 minutes.
            Assert.All(listed, e => Assert.Equal(20, ((DateTime)e["EndTime"] - (DateTime)e["StartTime"]).TotalMinutes));
            Assert.All(listed, e => Assert.Equal("Linha 2", Value(e, "Linha")));

            (await tester.Call("api/eventframe/createEventFramesByHourAndTemplate", new { startTime = "*-1d", endTime = "*", offset = 0, equipment = "Linha 2" }))
                .Refused("Preencha todos os campos para prosseguir! Campos: StartTime(string), EndTime(string), TemplateName(string), Offset(double) EX da data de inicio: *-5d");
        }

        [Fact]
        public async Task ListAndListLazy_FilterPageAndSort()
        {
            var tester = site.Client("tester");
            // Three events on day 6, at 08:00, 10:00 and 12:00, two of them on Linha 1.
            var first = await tester.Create("Linha 1", Day(6, 8), Day(6, 9));
            var second = await tester.Create("Linha 2", Day(6, 10), Day(6, 11));
            var third = await tester.Create("Linha 1", Day(6, 12), Day(6, 13));

            // Filtering on Linha 1 leaves third and first, again newest first.
            var line1 = (await tester.Call("api/eventframe/list", Window(Day(6, 0), Day(6, 23), Attr("Linha", "Linha 1")))).Body;
            Assert.Equal(new[] { third, first }, line1.Select(e => (Guid)e["ID"]));

            // listLazy is asked for a page of 2 rows with searchIndex 1, sorted on StartTime with
            // sortOrder 1. The page holds third then second, and TotalRecords still counts all
            // three events of the day.
            var page = (await tester.Call("api/eventframe/listLazy",
                new { startTime = Day(6, 0), endTime = Day(6, 23), searchIndex = 1, rows = 2, sortField = "StartTime", sortOrder = 1 })).Body;
            Assert.Equal(3, (int)page["TotalRecords"]);
            Assert.Equal(new[] { third, second }, page["EventFrames"].Select(e => (Guid)e["ID"]));
            // Lazy rows carry only this summary set of attributes, in this order.
            Assert.Equal(new[] { "Linha", "Perda T", "Perda m3", "Perda Forecast T", "Perda Forecast m3", "ID Sequencial", "Tipo Detalhamento" },
                Names(page["EventFrames"][0]["Attributes"]));

            (await tester.Call("api/eventframe/list", Window(Day(6, 23), Day(6, 0)))).Refused("Exceção Inesperada.");
        }

        [Fact]
        public async Task ListForExcel_ExportColumns()
        {
            var tester = site.Client("tester");
            // Equipamento is stored as "?" with an equipment id beside it, and the loss as
            // 12.3456, to see how the export renders both.
            await tester.Create("Linha 1", Day(7, 8), Day(7, 9), Attr("Equipamento", "?"),
                Attr("ID Equipamento", "20000000-0000-0000-0000-000000000013"), Attr("Perda", 12.3456));

            var row = (await tester.Call("api/eventframe/listForExcel", Window(Day(7, 0), Day(7, 23)))).Body.Single();
            // The export has a fixed column set and order, whatever attributes the event holds.
            Assert.Equal(new[] { "ID Sequencial", "Linha", "Área", "Evento", "Disciplina", "Equipamento", "Perda" }, Names(row["Attributes"]));
            // The equipment name in the export comes from the stored id, not from the "?" value.
            Assert.Equal("Equipamento 01", Value(row, "Equipamento"));
            // The loss is rounded to two decimals: 12.3456 becomes 12.35.
            Assert.Equal(12.35, (double)row["Attributes"].Single(a => (string)a["Name"] == "Perda")["Value"]);

            (await tester.Call("api/eventframe/listForExcel", Window(Day(7, 23), Day(7, 0)))).Refused("Exceção Inesperada.");
        }

        [Fact]
        public async Task ListLossPeriod_OneSearchPerAttribute()
        {
            var tester = site.Client("tester");
            var mechanical = await tester.Create("Linha 1", Day(8, 8), Day(8, 9), Attr("Disciplina", "Mecânica", Mecanica));
            var operation = await tester.Create("Linha 2", Day(8, 10), Day(8, 11), Attr("Disciplina", "Operação", Operacao));

            // Each entry of attributeList is its own search and the results are combined. "Mec*"
            // matches the Mecânica event by wildcard and Linha 2 matches the Operação event, so
            // both come back although neither event matches both entries.
            var found = (await tester.Call("api/eventframe/listLossPeriod",
                new { startTime = Day(8, 0), endTime = Day(8, 23), rows = 10, attributeList = new[] { Attr("Disciplina", "Mec*"), Attr("Linha", "Linha 2") } })).Body;
            Assert.Equal(2, (int)found["TotalRecords"]);
            // The two ids are expected in ascending Guid order, not in start-time order.
            Assert.Equal(new[] { mechanical, operation }.OrderBy(g => g), found["EventFrames"].Select(e => (Guid)e["ID"]));
            // The attribute names of a loss-period row, in this order.
            Assert.Equal(new[] { "Linha", "Perda T", "ID Sequencial", "Tipo Detalhamento", "Evento", "Data Fim", "Área", "Observações", "Disciplina", "Tag" },
                Names(found["EventFrames"][0]["Attributes"]));

            (await tester.Call("api/eventframe/listLossPeriod", new { startTime = Day(8, 0), endTime = Day(8, 23), rows = 10 })).Refused("Exceção Inesperada.");
        }

        [Fact]
        public async Task Point_PointsDetailsAndMailsTheDisciplineChange()
        {
            var tester = site.Client("tester");
            var id = await tester.Create("Linha 1", Day(9, 8), Day(9, 9), Attr("Área", "Área A", AreaA));
            // The sequential id is read back so the pointing request below can resend it
            // unchanged.
            var seq = Value(await tester.Get(id), "ID Sequencial");
            // The number of mails already captured, so that only mail sent by this test is
            // inspected.
            int mails = site.Smtp.Messages.Count;

            // Pointing needs an end; the refused call leaves the event as it was.
            (await tester.Point(id, Day(9, 7), null, 5, Attr("Observações", "sem fim"))).Refused("Exceção Inesperada");
            // Reading the event back shows that the refused point changed none of status, start or
            // notes.
            var open = await tester.Get(id);
            Assert.NotEqual(5, (int)open["StatusEvent"]);
            Assert.Equal(Day(9, 8), (DateTime)open["StartTime"]);
            Assert.NotEqual("sem fim", Value(open, "Observações"));

            // Status 5 with a Disciplina that differs from DisciplinaOld is what leads to the
            // discipline-change mail. The Mecanica constant is sent as both value and id, yet the
            // event reads back "Mecânica".
            var created = await tester.Point(id, Day(9, 8), Day(9, 9), 5,
                Attr("ID Sequencial", seq), Attr("Disciplina", Mecanica, Mecanica), Attr("DisciplinaOld", "Operação"));
            Assert.Equal(HttpStatusCode.OK, created.Status);
            var ef = await tester.Get(id);
            Assert.Equal(5, (int)ef["StatusEvent"]);
            Assert.Equal("Mecânica", Value(ef, "Disciplina"));
            Assert.Equal("Manutenção", Value(ef, "Tipo Detalhamento"));
            Assert.Equal("Teodoro Tester", Value(ef, "Usuário Apontamento"));
            // After skipping the earlier mails, exactly one new message must exist, and it goes to
            // the pointing user.
            var mail = site.Smtp.Messages.Skip(mails).Single();
            Assert.Equal(new[] { "tester@example.local" }, mail.To);
            // The subject is searched in its quoted-printable form, where accented letters and
            // spaces appear as =XX escapes.
            Assert.Contains("Modifica=C3=A7=C3=A3o=20de=20disciplina", mail.Data);

            // Detailing needs the caller in the identity of the event's area and discipline.
            var analyst = site.Client("analyst");
            (await analyst.Point(id, Day(9, 8), Day(9, 9), 8, Attr("Área", "Área B", AreaB), Attr("Disciplina", "Operação", Operacao)))
                .Refused("O usuário não possui permissão para executar essa ação.");
            (await analyst.Point(id, Day(9, 8), Day(9, 9), 8, Attr("Área", "Área A", AreaA), Attr("Disciplina", "Operação", Operacao)))
                .Refused("Erro ao checar a permissão do usuário. Verifique se o grupo Área A Operação existe na tela de emails e se o usuário possui permissão neste grupo!");
            // Neither refused detailing moved the status off 5.
            Assert.Equal(5, (int)(await tester.Get(id))["StatusEvent"]);

            (await tester.Point(Unknown, Day(9, 8), Day(9, 9), 4)).Refused($" {Unknown} não foi encontrado no database DallaTra.");
        }

        [Fact]
        public async Task RecaptureValues_ReloadsTheEvent()
        {
            var tester = site.Client("tester");
            var id = await tester.Create("Linha 2", Day(10, 8), Day(10, 9), Attr("Observações", "recapturar"));

            // recaptureValues returns the event itself, with its id and stored attributes.
            var reloaded = (await tester.Call("api/eventframe/recaptureValues", new { id })).Body;
            Assert.Equal(id, (Guid)reloaded["ID"]);
            Assert.Equal("recapturar", Value(reloaded, "Observações"));
            Assert.Equal("Linha 2", Value(reloaded, "Linha"));

            (await tester.Call("api/eventframe/recaptureValues", new { id = Unknown })).Refused($" {Unknown} não foi encontrado no database DallaTra.");
        }

        [Fact]
        public async Task Unify_MergesIntoTheBase()
        {
            var tester = site.Client("tester");
            var early = await tester.Create("Linha 2", Day(11, 8), Day(11, 8, 30));
            var late = await tester.Create("Linha 2", Day(11, 9), Day(11, 9, 30));

            // late is the base and is also in the list to merge. The base keeps its id and spans
            // from the earliest start to the latest end, 08:00 to 09:30.
            var done = await tester.Call("api/eventframe/unify", new { idEventBaseUnify = late, idEventsUnify = new[] { early, late } });
            Assert.Equal("Eventos unificados com sucesso!", (string)done.Body);
            var merged = await tester.Get(late);
            Assert.Equal(Day(11, 8), (DateTime)merged["StartTime"]);
            Assert.Equal(Day(11, 9, 30), (DateTime)merged["EndTime"]);
            // The other merged event is removed outright, so get returns null. Delete below only
            // flags its event.
            Assert.Equal(JTokenType.Null, (await tester.Get(early)).Type);

            (await tester.Call("api/eventframe/unify", new { idEventBaseUnify = late, idEventsUnify = new[] { late } })).Refused("Exceção Inesperada");
        }

        [Fact]
        public async Task Delete_SoftDeletesOutOfTheLists()
        {
            var tester = site.Client("tester");
            var id = await tester.Create("Linha 1", Day(12, 8), Day(12, 9));

            (await site.Client("viewer").Call("api/eventframe/delete", new[] { id }))
                .Refused("O usuário não possui permissão para executar essa ação.", HttpStatusCode.Unauthorized);
            // The unknown id in the batch does not make the call fail; the known one is still
            // deleted.
            var done = await tester.Call("api/eventframe/delete", new[] { id, Unknown });
            Assert.Equal("Eventos Excluídos com sucesso!", (string)done.Body);

            // The deleted event drops out of the list, but get still finds it with Deletado set to
            // "True".
            Assert.Empty((await tester.Call("api/eventframe/list", Window(Day(12, 0), Day(12, 23)))).Body);
            Assert.Equal("True", Value(await tester.Get(id), "Deletado"));
            var annotations = (await tester.Call("api/eventframe/post", new { id })).Body["Annotations"];
            Assert.Equal(@"O usuário EXAMPLE\tester excluiu a perda.", (string)annotations.Last()["Value"]);
        }

        [Fact]
        public async Task Split_PartsCarryTheParentSequentialId()
        {
            var tester = site.Client("tester");
            var parent = await tester.Create("Linha 2", Day(13, 8), Day(13, 10));
            // Parts builds a split request that gives the parent the given sequential id and cuts
            // its 08:00 to 10:00 span into two one-hour parts with their own notes. With "0" the
            // request is refused.
            object Parts(string seq) => new
            {
                eventBase = new { id = parent, attributes = new[] { Attr("ID Sequencial", seq) } },
                splitEvents = new[]
                {
                    new { startTime = Day(13, 8), endTime = Day(13, 9), attributes = new[] { Attr("Observações", "parte 1") } },
                    new { startTime = Day(13, 9), endTime = Day(13, 10), attributes = new[] { Attr("Observações", "parte 2") } }
                }
            };

            (await tester.Call("api/eventframe/split", Parts("0")))
                .Refused("Erro ao dividir os eventos: O event frame não possui ID Sequencial ou o mesmo é inválido. Operação cancelada!");
            // With sequential id 40 the split succeeds and returns true.
            Assert.True((bool)(await tester.Call("api/eventframe/split", Parts("40"))).Body);

            var listed = (await tester.Call("api/eventframe/list", Window(Day(13, 0), Day(13, 23)))).Body;
            // The parent leaves the list, and the parts are numbered 40.1 and 40.2 in the order
            // they were sent.
            Assert.DoesNotContain(listed, e => (Guid)e["ID"] == parent);
            Assert.Equal("parte 1", Value(listed.Single(e => Value(e, "ID Sequencial") == "40.1"), "Observações"));
            Assert.Equal(Day(13, 9), (DateTime)listed.Single(e => Value(e, "ID Sequencial") == "40.2")["StartTime"]);
            Assert.Equal("True", Value(await tester.Get(parent), "Deletado"));
        }

        [Fact]
        public async Task SequentialId_NumbersTheUnnumbered()
        {
            var tester = site.Client("tester");
            var older = await tester.Create("Linha 1", Day(14, 8), Day(14, 9));
            var newer = await tester.Create("Linha 1", Day(14, 10), Day(14, 11));

            // The numbering runs over the relative window "*-5y" to "*" and gives numbers to the
            // events that lack one.
            Assert.Equal("OK", (string)(await tester.Call("api/eventframe/sequentialID", new { startTime = "*-5y", endTime = "*" })).Body);
            int olderSeq = int.Parse(Value(await tester.Get(older), "ID Sequencial"));
            int newerSeq = int.Parse(Value(await tester.Get(newer), "ID Sequencial"));
            // Both events get a positive number, and the older one gets the smaller; the message
            // shows both numbers if this fails.
            Assert.True(olderSeq > 0 && newerSeq > olderSeq, $"{olderSeq} {newerSeq}");

            (await tester.Call("api/eventframe/sequentialID", new { startTime = "*", endTime = "*-1d" })).Refused("Fim não pode ser inferior ao Início.");
        }

        [Fact]
        public async Task CopyPaste_CopiesTheCopiableAttributes()
        {
            var tester = site.Client("tester");
            var source = await tester.Create("Linha 2", Day(15, 8), Day(15, 9), Attr("Área", "Área B", AreaB), Attr("Observações", "justificativa"));
            var target = await tester.Create("Linha 1", Day(15, 10), Day(15, 11));

            // Copy only records the source. Paste then writes its copiable attributes to each
            // listed target.
            Assert.Equal("Evento Copiado com sucesso!", (string)(await tester.Call("api/eventframe/copy", new { id = source })).Body);
            var pasted = await tester.Call("api/eventframe/paste", new { idEventCopied = source, eventFrameAFs = new[] { new { id = target } } });
            Assert.Equal("Evento Replicado com sucesso!", (string)pasted.Body);
            var ef = await tester.Get(target);
            Assert.Equal("Área B", Value(ef, "Área"));
            Assert.Equal("justificativa", Value(ef, "Observações"));
            // Linha is not among the copied attributes, so the target keeps Linha 1.
            Assert.Equal("Linha 1", Value(ef, "Linha"));

            (await tester.Call("api/eventframe/paste", new { idEventCopied = source, eventFrameAFs = new object[0] }))
                .Refused("Quantidade de eventos minimo não selecionado.");
        }

        [Fact]
        public async Task SchedulerStop_RelabelsAndSplitsByTheStopThresholds()
        {
            // A 4 h stop of yesterday, uploaded (job 56) for an area of its own on Linha 1: more than 2.8 h is planned, beyond 4.4 h split;
            // only the longest match is handled. The same stop on Linha 2, matched within 4.4 h, is relabelled.
            var tester = site.Client("tester");
            // This test works on yesterday's real date, not a fixed January day. A random area
            // name per run keeps its forecast rows and events apart from earlier runs.
            var area = "Área " + Guid.NewGuid().ToString("N").Substring(0, 8);
            var areaId = (string)(await tester.Ok("api/area/create", new { name = area, lineId = "11111111-0000-0000-0000-000000000001" }))["ID"];
            var areaTwoId = (string)(await tester.Ok("api/area/create", new { name = area + " 2", lineId = "11111111-0000-0000-0000-000000000002" }))["ID"];
            // At gives a time of day on yesterday's date.
            DateTime At(int hour, int minute = 0) => DateTime.Today.AddDays(-1).AddHours(hour).AddMinutes(minute);
            // Two forecast rows dated yesterday 00:00 with Tempo 4, one per line, each with its
            // own area. ToOADate writes the date as the spreadsheet serial number.
            var workbook = EmailAndUploadTests.Workbook("Forecast", new object[] { "Data", "Área", "Linha", "Motivo", "Redução LTH", "Tempo" },
                new object[] { At(0).ToOADate(), area, "Linha 1", "Motivo " + area, 1, 4 }, new object[] { At(0).ToOADate(), area + " 2", "Linha 2", "Motivo " + area, 1, 4 });
            await site.Client().Ok("api/forecastworksheetupload/upload", new MultipartFormDataContent { { new ByteArrayContent(workbook), "file", "Forecast.xlsx" } });
            // Unplanned creates an unplanned stop on the given line in that line's area, then
            // points it with status 3 so the scheduler considers it.
            async Task<Guid> Unplanned(DateTime start, DateTime end, string line = "Linha 1")
            {
                var id = await tester.Create(line, start, end, line == "Linha 1" ? Attr("Área", area, areaId) : Attr("Área", area + " 2", areaTwoId), Attr("Evento", "Parada não planejada", NaoPlanejada));
                Assert.Equal(HttpStatusCode.OK, (await tester.Point(id, start, end, 3)).Status);
                return id;
            }
            // 00:30 to 05:30 is 5 h. That is beyond 4.4 h and the longest match on Linha 1, so it
            // is split at 00:30 + 4 h 24 min = 04:54.
            var longer = await Unplanned(At(0, 30), At(5, 30));
            // 06:00 to 09:00 is 3 h, above 2.8 h, but not the longest match on Linha 1, so it
            // stays unplanned.
            var within = await Unplanned(At(6), At(9));
            // A 30-minute stop is below 2.8 h and stays unplanned.
            var shorter = await Unplanned(At(9, 15), At(9, 45));
            // The same 3 h stop on Linha 2 is the only match on that line and within 4.4 h, so it
            // is relabelled as planned.
            var relabelled = await Unplanned(At(6), At(9), "Linha 2");

            (await site.Client().Call("api/eventframe/getSchedulerStop")).Refused("O usuário não possui permissão para executar essa ação.", HttpStatusCode.Unauthorized);
            // A successful scheduler run answers with an empty string.
            Assert.Equal("", (string)(await tester.Call("api/eventframe/getSchedulerStop")).Body);

            var moved = await tester.Get(longer);
            // The original id keeps the remainder, which starts one second after the planned part
            // ends at 04:54 and keeps the unplanned label.
            Assert.Equal(At(4, 54) + TimeSpan.FromSeconds(1), (DateTime)moved["StartTime"]);
            Assert.Equal("Parada não planejada", Value(moved, "Evento"));
            // The planned part is a separate event that keeps the 00:30 start, so it is found by
            // its start in the list.
            var planned = (await tester.Call("api/eventframe/list", Window(At(0), At(5)))).Body.Single(e => (DateTime)e["StartTime"] == At(0, 30));
            Assert.Equal(At(4, 54), (DateTime)planned["EndTime"]);
            Assert.Equal("Parada Planejada", Value(planned, "Evento"));
            Assert.Equal("Parada não planejada", Value(await tester.Get(within), "Evento"));
            Assert.Equal("Parada não planejada", Value(await tester.Get(shorter), "Evento"));
            Assert.Equal("Parada Planejada", Value(await tester.Get(relabelled), "Evento"));

            // The stop is executed now: a later unplanned stop of that day stays as it is.
            var later = await Unplanned(At(13, 30), At(16, 30));
            // A second run on the same day leaves the later 3 h stop untouched.
            await tester.Call("api/eventframe/getSchedulerStop");
            Assert.Equal("Parada não planejada", Value(await tester.Get(later), "Evento"));
        }

        [Fact]
        public async Task QueueHandler_NumbersNewEventsInTheBackground()
        {
            var tester = site.Client("tester");
            var id = await tester.Create("Linha 2", Day(16, 8), Day(16, 9));

            // Polls up to 50 times, 200 ms apart (about 10 s in all), until the background queue
            // replaces the initial "0".
            string seq = "0";
            for (int i = 0; i < 50 && seq == "0"; i++)
            {
                await Task.Delay(200);
                seq = Value(await tester.Get(id), "ID Sequencial");
            }
            Assert.True(int.Parse(seq) > 0, seq);
            // An event with this fixed id, which this test does not create, must also have been
            // numbered.
            Assert.NotEqual("0", Value(await tester.Get(new Guid("ef000000-0000-0000-0000-000000000002")), "ID Sequencial"));
        }
    }
}
