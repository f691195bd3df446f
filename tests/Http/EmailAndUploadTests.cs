using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MelrovioDallaTra.Tests.Http
{
    /// <summary>Job 55 (the discipline-change e-mail) and job 56 (the forecast worksheet upload).</summary>
    [Collection("site")]
    public class EmailAndUploadTests
    {
        private const string Event01 = "ef000000-0000-0000-0000-000000000001";
        private readonly SiteFixture site;

        public EmailAndUploadTests(SiteFixture site) { this.site = site; }

        private static JObject EmailRequest(string id, string seq) => new JObject
        {
            ["eventFrame"] = new JObject { ["id"] = id, ["attributes"] = new JArray(new JObject { ["name"] = "ID Sequencial", ["value"] = seq }) },
            ["discipline"] = "Elétrica"
        };

        /// <summary>
        /// Job 55: event 01 is of Área A and Mecânica, whose group maps tester (with mail) and analyst (without):
        /// one HTML message to tester only, with the sequential ID of the body and the event's link. A group
        /// that does not exist (Área A Operação, event 02) sends nothing; a missing event gives the raw message.
        /// </summary>
        [Fact]
        public async Task DisciplineChangeEmail_GoesToTheGroupMembersWithMail()
        {
            var client = site.Client("tester");
            var seq = "S" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var sent = await client.Ok("api/email/sendEmailWhenDisciplineChanges", EmailRequest(Event01, seq));
            Assert.Equal("Email enviado com sucesso!", (string)sent["Message"]);

            var mail = site.Smtp.Messages.Single(m => m.Data.Contains(seq));
            Assert.Equal(new[] { "tester@example.local" }, mail.To);
            Assert.Contains("sgp@example.local", mail.From);
            Assert.Equal("SGP Hidrato - Modificação de disciplina feita pelo Engenheiro de turno - Evento " + seq, mail.Subject);
            Assert.Contains("text/html", mail.Data);
            var body = WebUtility.HtmlDecode(mail.Body);
            Assert.Contains($"O Apontamento Detalhado do evento {seq} foi modificado pelo engenheiro de turno Teodoro Tester e a disciplina Elétrica " +
                $"foi modificada para a disciplina Mecânica da área Área A <a href='http://127.0.0.1:9300/#/Events/edit/{Event01} '>Link do Evento</a>.", body);
            Assert.Contains("Linha: Linha 1", body);
            Assert.Contains("Equipamento: Equipamento 01", body);

            var none = "S" + Guid.NewGuid().ToString("N").Substring(0, 8);
            await client.Ok("api/email/sendEmailWhenDisciplineChanges", EmailRequest("ef000000-0000-0000-0000-000000000002", none));
            (await client.Call("api/email/sendEmailWhenDisciplineChanges", EmailRequest(Guid.NewGuid().ToString(), none)))
                .Refused("Object reference not set to an instance of an object");
            Assert.DoesNotContain(site.Smtp.Messages, m => m.Data.Contains(none));
        }

        /// <summary>An .xlsx workbook with one sheet whose rows are given cell by cell: a number, a shared
        /// string, or null for a cell with no value.</summary>
        internal static byte[] Workbook(string sheetName, params object[][] rows)
        {
            using (var stream = new MemoryStream())
            {
                using (var document = SpreadsheetDocument.Create(stream, SpreadsheetDocumentType.Workbook))
                {
                    var workbook = document.AddWorkbookPart();
                    workbook.Workbook = new Workbook();
                    var strings = workbook.AddNewPart<SharedStringTablePart>();
                    strings.SharedStringTable = new SharedStringTable();
                    var data = new SheetData();
                    foreach (var values in rows)
                        data.AppendChild(new Row(values.Select(v =>
                            v == null ? new Cell()
                            : v is string text ? new Cell { DataType = CellValues.SharedString, CellValue = new CellValue(AddString(strings.SharedStringTable, text)) }
                            : new Cell { CellValue = new CellValue(Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture)) })));
                    var sheet = workbook.AddNewPart<WorksheetPart>();
                    sheet.Worksheet = new Worksheet(data);
                    workbook.Workbook.AppendChild(new Sheets(new Sheet { Id = workbook.GetIdOfPart(sheet), SheetId = 1, Name = sheetName }));
                }
                return stream.ToArray();
            }
        }

        private static string AddString(SharedStringTable table, string text)
        {
            table.AppendChild(new SharedStringItem(new Text(text)));
            return (table.ChildElements.Count - 1).ToString();
        }

        private Task<(HttpStatusCode Status, JToken Body)> Upload(string fileName, byte[] content)
            => site.Client().Call("api/forecastworksheetupload/upload", new MultipartFormDataContent { { new ByteArrayContent(content), "file", fileName } });

        /// <summary>
        /// Job 56: each row after the header becomes a scheduled stop with TonneLTH = reduction × Meta Forecast /
        /// Fator Divisao of its line (Linha 1: 500/100, Linha 2: 400/100), checked through the scheduled-vs-actual
        /// chart (job 47), which sums TonneLTH per area and line. Rows without motive, reduction or time (also
        /// a cell with no value, or left out) are skipped and reported; a row without a date value is passed over;
        /// a blank date ends the import; a second stop on the same day and line, and a row of an unknown line, are
        /// only logged; a new motive is created once and then found. A name that does not start with the workbook
        /// name, and a file that is not .xlsx, are refused.
        /// </summary>
        [Fact]
        public async Task ForecastUpload_RowsBecomeScheduledStops()
        {
            var motive = "Motivo " + Guid.NewGuid().ToString("N").Substring(0, 8);
            double Day(int d) => DateTime.Today.AddDays(d).ToOADate();
            var workbook = Workbook("Forecast",
                new object[] { "Data", "Área", "Linha", "Motivo", "Redução LTH", "Tempo" },
                new object[] { Day(-6), "Área A", "Linha 1", motive, 10, 8 },
                new object[] { Day(-6), "Área A", "Linha 9", motive, 5, 5 },
                new object[] { Day(-5), "Área A", "Linha 1", "Manutenção preventiva", 3, 2 },
                new object[] { Day(-6), "Área A", "Linha 1", motive, 2, 2 },
                new object[] { Day(-5), "Área B", "Linha 2", motive, 4, 1 },
                new object[] { Day(-4), "Área A", "Linha 1", "", 7, 8 },
                new object[] { Day(-4), "Área A", "Linha 1", motive, 0, 8 },
                new object[] { Day(-4), "Área A", "Linha 1", motive, 7, 0 },
                new object[] { Day(-4), "Área A", "Linha 1", null, 7, 8 },
                new object[] { Day(-4), "Área A", "Linha 1", motive, 7 },
                new object[] { null, "Área A", "Linha 1", motive, 7, 8 },
                new object[] { Day(-3), "Área B", "Linha 2", motive, 1, 1 },
                new object[] { "", "Área A", "Linha 1", motive, 7, 8 },
                new object[] { Day(-2), "Área A", "Linha 1", motive, 1, 1 });
            var (status, text) = await Upload("Forecast semana.xlsx", workbook);
            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Equal("Upload realizado, porém alguns registros não foram inseridos. Verifique na planilha quais registros estão com os campos motivo/redução LTH/tempo vazios ou zerados", (string)text);

            var chart = new JObject
            {
                ["startTime"] = DateTime.Today.AddDays(-7).ToString("o"),
                ["endTime"] = DateTime.Now.ToString("o"),
                ["attributeGroupData"] = new JObject { ["name"] = "Área" },
                ["filterDataAttributes"] = new JArray(new JObject { ["name"] = "Linha", ["value"] = "Linha 1,Linha 2" },
                    new JObject { ["name"] = "Área", ["value"] = "Área A,Área B" }, new JObject { ["name"] = "Disciplina", ["value"] = "Mecânica,Elétrica,Operação" })
            };
            var scheduled = (await site.Client("tester").Ok("api/graphic/graphicScheduledPlannedStop", chart))["Data"].ToDictionary(g => (string)g["ItemLabel"], g => (double)g["OverlappedItems"][0]["ItemValue"]);
            Assert.Equal(10 * 500 / 100 + 3 * 500 / 100, scheduled["Área A"]);
            Assert.Equal(4 * 400 / 100 + 1 * 400 / 100, scheduled["Área B"]);

            foreach (var (name, message) in new[] {
                ("Plano.xlsx", "Arquivo incorreto. A planilha a ser enviada deve começar com Forecast. Nome da planilha enviada: Plano.xlsx"),
                ("Forecast.xls", "Apenas extensões .xlsx são permitidas!") })
                (await Upload(name, workbook)).Refused(message);
        }
    }
}
