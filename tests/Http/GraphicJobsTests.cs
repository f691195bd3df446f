/*
 * Checks the chart endpoints, read as the viewer, by recomputing each expected series from the
 * events that the loss-event list returns for the same window and filters. Helper methods build
 * request bodies from start, end and extra fields, post them, and turn a chart's Data array into a
 * label-to-value dictionary. Sums are rounded to two decimals so they can be compared directly
 * with chart values. MTBF, MTTR and the scheduled stop compare against fixed dates and hand-worked
 * figures instead.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MelrovioDallaTra.Tests.Http
{
    /// <summary>
    /// Jobs 40-47: the charts, read as EXAMPLE\viewer (Read only). Expectations are computed from the events that
    /// job 29's list finds in the same window (the search most charts use), so frames other tests add do not matter.
    /// </summary>
    [Collection("site")]
    public class GraphicJobsTests
    {
        private const string BadDates = "Fim não pode ser inferior ao Início.";
        // The last seven whole days hold the closed seed frames 01, 02 and 06-10; 03 is open, 04 is in 2023, 05 deleted.
        private static readonly DateTime Today = DateTime.Today, From = Today.AddDays(-7);
        /// <summary>
        /// Shared collection fixture; only its "viewer" client is used here.
        /// </summary>
        private readonly SiteFixture site;

        public GraphicJobsTests(SiteFixture site) { this.site = site; }

        [Fact]
        public async Task OptionLists_FromTemplateCategories()
        {
            // Both option endpoints must offer the same filter and grouping attributes, in these
            // orders, and a default window of about seven days.
            foreach (var action in new[] { "getParameters", "getAir" })
            {
                var view = JObject.Parse(await site.Client("viewer").GetStringAsync("api/graphic/" + action));
                Assert.Equal(new[] { "Linha", "Área", "Evento", "Disciplina" }, view["FilterDataAttributes"].Select(a => (string)a["Name"]));
                Assert.Equal(new[] { "Área", "Disciplina", "Evento", "Linha" }, view["AttributesAvailableToGroup"].Select(a => (string)a["Name"]));
                // The range tolerates a default span that is not exactly seven days.
                Assert.InRange(((DateTime)view["EndTime"] - (DateTime)view["StartTime"]).TotalDays, 6.99, 7.01);
            }
            // The MTBF and MTTR parameter endpoints preselect Linha as Asher.
            foreach (var action in new[] { "getParametersForMTBF", "getParametersForMTTR" })
                Assert.Equal("Linha", (string)JObject.Parse(await site.Client("viewer").GetStringAsync("api/graphic/" + action))["Asher"]["Name"]);
        }

        [Fact]
        public async Task Breakdown_ParetoAndPieGroupedAndUngrouped()
        {
            var events = await Events(From, Today);
            // Guards that the window really holds seed frames, so the comparisons below are not
            // between two empty sets.
            Assert.Contains(events, e => (string)e["ID"] == "ef000000-0000-0000-0000-000000000009");

            // Pareto of the count per Disciplina: descending, with the accumulated percentage of the total.
            var pareto = await Chart("paretoxy", Body(From, Today, new { filterType = 0, attributeGroupData = new { name = "Disciplina", presentationName = "Disciplina" }, informationGraphic = 2 }));
            Assert.Equal("Disciplina x Quantidade", (string)pareto["Label"]);
            // informationGraphic 2 counts events per group.
            Assert.Equal(events.GroupBy(e => Attr(e, "Disciplina")).ToDictionary(g => g.Key, g => (double)g.Count()), Items(pareto));
            var values = pareto["Data"].Select(i => (double)i["ItemValue"]).ToList();
            Assert.Equal(values.OrderByDescending(v => v), values);
            // Accumulated is the running share of the total. For example, counts 5, 3 and 2 give
            // 50, 80 and 100.
            Assert.Equal(values.Select((v, i) => Math.Round(values.Take(i + 1).Sum() * 100 / values.Sum(), 2)), pareto["Data"].Select(i => (double)i["Accumulated"]));

            // Pie of the loss in t, keeping the two groups with most events and the rest in "Outros".
            var ranked = events.GroupBy(e => Attr(e, "Disciplina")).OrderByDescending(g => g.Count()).ToList();
            // ungroupingAmount 2 keeps the two groups with the most events and sums every other
            // group into "Outros"; informationGraphic 3 sums Perda T.
            var expected = ranked.Take(2).ToDictionary(g => g.Key, g => Sum(g, LossT));
            expected["Outros"] = Sum(ranked.Skip(2).SelectMany(g => g), LossT);
            var pie = await Chart("pie", Body(From, Today, new { filterType = 0, attributeGroupData = new { name = "Disciplina", presentationName = "Disciplina" }, informationGraphic = 3, ungroup = true, ungroupingAmount = 2 }));
            Assert.Equal(expected, Items(pie));

            // By day, in hours and in m³.
            var byDay = await Chart("paretoxy", Body(From, Today, new { filterType = 3, attributeGroupData = new { name = "Linha" }, informationGraphic = 1 }));
            Assert.Equal(events.GroupBy(e => Start(e).ToString("dd/MM/yyyy")).ToDictionary(g => g.Key, g => Sum(g, Hours)), Items(byDay));
            var byMonth = await Chart("pie", Body(From, Today, new { filterType = 2, attributeGroupData = new { name = "Linha" }, informationGraphic = 4 }));
            Assert.Equal(events.GroupBy(e => Start(e).ToString("MM/yyyy")).ToDictionary(g => g.Key, g => Sum(g, e => Number(e, "Perda m3"))), Items(byMonth));

            // Start and end are swapped so that the date check refuses the request.
            await AssertBadDates("paretoxy", Body(Today, From, new { attributeGroupData = new { name = "Linha" } }));
        }

        [Fact]
        public async Task EventsOverTime_ByDayWeekMonthAndPointed()
        {
            var events = await Events(From, Today);
            var calendar = new GregorianCalendar();
            // Expected labels for each timeMeasure: 1 is the day, as dd/MM in the current year and
            // dd/MM/yyyy otherwise; 2 is "Semana" with the week of the year, weeks starting on
            // Monday and week 1 holding 1 January; 3 is MM/yyyy.
            var labels = new Dictionary<int, Func<DateTime, string>>
            {
                [1] = d => d.ToString(d.Year != DateTime.Now.Year ? "dd/MM/yyyy" : "dd/MM"),
                [2] = d => $"Semana {calendar.GetWeekOfYear(d, CalendarWeekRule.FirstDay, DayOfWeek.Monday)}/{d:yyyy}",
                [3] = d => d.ToString("MM/yyyy")
            };
            foreach (var measure in labels)
            {
                var chart = await Chart("eventsTime", Body(From, Today, new { informationGraphic = 1, timeMeasure = measure.Key }));
                Assert.Equal(events.GroupBy(e => measure.Value(Start(e))).ToDictionary(g => g.Key, g => Sum(g, Hours)), Items(chart));
                // Every listed event is also returned in the chart's EventFrames array.
                Assert.Equal(events.Count, chart["EventFrames"].Count());
            }

            // Each week split by Linha, in tonnes.
            var overlap = await Chart("eventsTime", Body(From, Today, new { informationGraphic = 3, timeMeasure = 2, overlap = true, overlapContext = "Linha" }));
            // Inside each week, OverlappedItems splits that week's Perda T by Linha.
            foreach (var week in overlap["Data"])
                Assert.Equal(events.Where(e => labels[2](Start(e)) == (string)week["ItemLabel"]).GroupBy(e => Attr(e, "Linha")).ToDictionary(g => g.Key, g => Sum(g, LossT)),
                    week["OverlappedItems"].ToDictionary(i => (string)i["ItemLabel"], i => (double)i["ItemValue"]));

            // Pointed events are those with status CREATED (5).
            var pointed = await Chart("pointmentTime", Body(From, Today, new { informationGraphic = 2, timeMeasure = 1 }));
            Assert.Equal(events.Where(e => (int)e["StatusEvent"] == 5).GroupBy(e => labels[1](Start(e))).ToDictionary(g => g.Key, g => (double)g.Count()), Items(pointed));

            (await Post("pointmentTime", new { startTime = From, endTime = Today, timeMeasure = 1 })).Refused("Exceção inesperada.");
            await AssertBadDates("eventsTime", Body(Today, From, new { timeMeasure = 1 }));
        }

        [Fact]
        public async Task MtbfAndMttr_AgainstGoals()
        {
            // Seed: maintenance losses 2021-02-14 22:00-02:00 (2 h fall on the 15th) and 2021-02-15 10:00-13:00 (3 h).
            var day = new DateTime(2021, 2, 15, 0, 0, 0, DateTimeKind.Local);
            // Two whole days, the 15th and the 16th, ending one second before the 17th.
            var twoDays = Body(day, day.AddDays(2).AddSeconds(-1), new { timeMeasure = 1, asher = "Linha 2" });
            var mtbf = await Chart("mtbf", twoDays);
            Assert.Equal("MTBF Diário - Linha 2", (string)mtbf["Label"]);
            // On the 15th, 5 h of repair across 2 failures give (24 - 5) / 2 = 9.5 h for MTBF. The
            // 16th has no failure and reports the full 24 h.
            Assert.Equal(new Dictionary<string, double> { ["15/02/2021"] = (24 - 5) / 2.0, ["16/02/2021"] = 24 }, Items(mtbf));
            Assert.All(mtbf["Data"], i => Assert.Equal(100, (int)i["Goal"]));
            var mttr = await Chart("mttr", twoDays);
            // MTTR is the repair time per failure: 5 / 2 = 2.5 h on the 15th and 0 on the 16th.
            Assert.Equal(new Dictionary<string, double> { ["15/02/2021"] = 5 / 2.0, ["16/02/2021"] = 0 }, Items(mttr));
            Assert.All(mttr["Data"], i => Assert.Equal(4, (int)i["Goal"]));

            var week = Body(day, day.AddDays(7).AddSeconds(-1), new { timeMeasure = 2 });
            // A one-week window with weekly grouping gives one point: (168 - 5) / 2 = 81.5 h.
            Assert.Equal((168 - 5) / 2.0, (double)(await Chart("mtbf", week))["Data"].Single()["ItemValue"]);
            Assert.Equal(5 / 2.0, (double)(await Chart("mttr", week))["Data"].Single()["ItemValue"]);

            (await Post("mtbf", new { startTime = day, timeMeasure = 1 })).Refused("Exceção inesperada.");
            await AssertBadDates("mtbf", Body(day, day.AddDays(-1), new { timeMeasure = 1 }));
            await AssertBadDates("mttr", Body(day, day.AddDays(-1), new { timeMeasure = 1 }));
        }

        [Fact]
        public async Task ManagementPanel_ClassifiesEveryEvent()
        {
            var last = Today.AddDays(-1);
            // The expected events run from From to one second before today.
            var events = await Events(From, Today.AddSeconds(-1));
            // The panel is asked from 15:00 on the first day to 01:00 on the last, yet its daily
            // hours must equal those of the events over whole days from From to the end of
            // yesterday.
            var panel = await Chart("management-panel", Body(From.AddHours(15), last.AddHours(1), new { filterType = 3 }));
            Assert.Equal("Painel de Gestão", (string)panel["Label"]);
            Assert.Equal(events.GroupBy(e => Start(e).ToString("dd/MM/yyyy")).ToDictionary(g => g.Key, g => Sum(g, Hours)), Items(panel));

            // The classes are tried in this order: zero loss first, then untreated status 2, then
            // the Planejamento discipline; anything else is an unplanned loss.
            string Class(JToken e) => Number(e, "Perda") == 0 ? "Sem Perda" : (int)e["StatusEvent"] == 2 ? "Eventos não tratados"
                : Attr(e, "Disciplina") == "Planejamento" ? "Perda Planejada" : "Perda não Planejada";
            var items = panel["Data"].SelectMany(d => d["OverlappedItems"]).ToList();
            // Every event appears exactly once across all days with its class as label, matched on
            // the id held in ItemValue.
            Assert.Equal(events.ToDictionary(e => (string)e["ID"], Class), items.ToDictionary(i => (string)i["ItemValue"]["ID"], i => (string)i["ItemLabel"]));
            // The window holds all four classes.
            Assert.Equal(4, items.Select(i => (string)i["ItemLabel"]).Distinct().Count());
            // Within a day, items are sorted by OrderFactor compared as strings.
            foreach (var d in panel["Data"])
                Assert.Equal(d["OverlappedItems"].Select(i => (string)i["OrderFactor"]).OrderBy(h => h), d["OverlappedItems"].Select(i => (string)i["OrderFactor"]));

            // With filterType 0 the panel returns no data.
            Assert.Empty((await Chart("management-panel", Body(From, last, new { filterType = 0 })))["Data"]);
            await AssertBadDates("management-panel", Body(Today, From, new { filterType = 3 }));
        }

        [Fact]
        public async Task AirLoss_ByDayAndLine()
        {
            var events = await Events(From, Today, "Área", "Área A");
            var filters = new { filterType = 3, attributeGroupData = new { name = "Área", presentationName = "Área" }, informationGraphic = 3,
                filterDataAttributes = new[] { new { name = "Linha", value = "[\"Linha 1\",\"Linha 2\"]" }, new { name = "Área", value = "Área A" } } };
            // airLoss returns three charts. The first two hold the daily Perda T, and the second
            // also splits each day by Linha.
            var charts = await Chart("airLoss", Body(From, Today, filters));
            var byDay = events.GroupBy(e => Start(e).ToString("dd/MM/yyyy")).ToDictionary(g => g.Key, g => Sum(g, LossT));
            Assert.Equal(byDay, Items(charts[0]));
            Assert.Equal(byDay, Items(charts[1]));
            // Every Área A event in the window is on Linha 1, so each day splits into Linha 1
            // only.
            Assert.All(charts[1]["Data"], d => Assert.Equal(new[] { "Linha 1" }, d["OverlappedItems"].Select(i => (string)i["ItemLabel"])));

            var total = Sum(events, LossT);
            Assert.Equal("Área A x Linha", (string)charts[2]["Label"]);
            // The third chart has a single Área A item with the whole total, also split by Linha.
            Assert.Equal(new Dictionary<string, double> { ["Área A"] = total }, Items(charts[2]));
            Assert.Equal(total, (double)charts[2]["Data"][0]["OverlappedItems"].Single(i => (string)i["ItemLabel"] == "Linha 1")["ItemValue"]);

            // The separate line and pie endpoints must return exactly the second and third parts
            // of airLoss.
            Assert.True(JToken.DeepEquals(charts[1], await Chart("airLossLine", Body(From, Today, filters))));
            Assert.True(JToken.DeepEquals(charts[2], await Chart("airLossLinePie", Body(From, Today, filters))));

            // One group (the month of seed frame 04) and no Área filter: the title names no area.
            DateTime april = new DateTime(2023, 4, 1, 0, 0, 0, DateTimeKind.Local);
            // Only a Linha filter and no Área filter, so the label starts with the empty area
            // name.
            var line1 = new { filterType = 2, attributeGroupData = new { name = "Linha", presentationName = "Linha" }, informationGraphic = 3,
                filterDataAttributes = new[] { new { name = "Linha", value = "Linha 1" } } };
            Assert.Equal(" x Linha", (string)(await Chart("airLossLine", Body(april, april.AddDays(3), line1)))["Label"]);
            Assert.Equal(" x Linha", (string)(await Chart("airLossLinePie", Body(april, april.AddDays(3), line1)))["Label"]);
            await AssertBadDates("airLoss", Body(Today, From, filters));
        }

        [Fact]
        public async Task ScheduledStop_AgainstActualLoss()
        {
            // Seed: frame 04 (Linha 1, Área A) on 2023-04-02 and a Parada Programada row for that line and day of 50 t.
            DateTime start = new DateTime(2023, 4, 1, 0, 0, 0, DateTimeKind.Local), end = start.AddDays(2);
            // The actual loss expected is the Perda T of the Linha 1 events in the two-day window.
            var events = await Events(start, end, "Linha", "Linha 1");
            var filters = new { attributeGroupData = new { name = "Linha" }, informationGraphic = 3, filterDataAttributes = new[] {
                new { name = "Linha", value = "Linha 1,Linha 2" }, new { name = "Área", value = "Área A,Área B" },
                new { name = "Disciplina", value = "Mecânica,Elétrica,Operação,Planejamento,Manutenção" } } };
            var chart = await Chart("graphicScheduledPlannedStop", Body(start, end, filters));
            Assert.Equal(new Dictionary<string, double> { ["Linha 1"] = Sum(events, LossT) }, Items(chart));
            // The scheduled 50 t appears as the single overlapped item under Linha 1.
            var scheduled = chart["Data"][0]["OverlappedItems"].Single();
            Assert.Equal("Linha 1", (string)scheduled["ItemLabel"]);
            Assert.Equal(50, (double)scheduled["ItemValue"]);
            await AssertBadDates("graphicScheduledPlannedStop", Body(end, start, filters));
        }

        /// <summary>
        /// Starts from the window and an empty filter list, then merges the given fields over them,
        /// so a field with the same name replaces the default.
        /// </summary>
        private static JObject Body(DateTime start, DateTime end, object fields)
        {
            var body = JObject.FromObject(new { startTime = start, endTime = end, filterDataAttributes = new object[0] });
            body.Merge(JObject.FromObject(fields));
            return body;
        }

        /// <summary>
        /// Post returns the status and body without asserting, so refusals can be checked. Chart
        /// goes through Ok and yields the body of a successful call.
        /// </summary>
        private Task<(HttpStatusCode Status, JToken Body)> Post(string action, object body)
            => site.Client("viewer").Call("api/graphic/" + action, body);

        private Task<JToken> Chart(string action, object body) => site.Client("viewer").Ok("api/graphic/" + action, body);

        private async Task AssertBadDates(string action, object body) => (await Post(action, body)).Refused(BadDates);

        /// <summary>The events job 29 lists in the window, with optional attribute filters given as name, value pairs.</summary>
        private async Task<List<JToken>> Events(DateTime start, DateTime end, params string[] filter)
        {
            // Filter strings are read in name, value pairs: ("Área", "Área A") makes one
            // attribute. With an odd count, the integer division drops the last string.
            var attributes = Enumerable.Range(0, filter.Length / 2).Select(i => new { name = filter[2 * i], value = filter[2 * i + 1] });
            return (await site.Client("viewer").Ok("api/eventframe/list", new { startTime = start, endTime = end, attributeList = attributes })).ToList();
        }

        /// <summary>
        /// A duplicated label would make ToDictionary throw, so each chart must return distinct
        /// labels.
        /// </summary>
        private static Dictionary<string, double> Items(JToken chart) =>
            chart["Data"].ToDictionary(i => (string)i["ItemLabel"], i => (double)i["ItemValue"]);

        /// <summary>
        /// First throws when the event lacks the attribute, so a missing attribute fails the test.
        /// </summary>
        private static string Attr(JToken e, string name) => (string)e["Attributes"].First(a => (string)a["Name"] == name)["Value"];
        /// <summary>
        /// Invariant culture, so "12.5" parses with a dot whatever the machine's locale.
        /// </summary>
        private static double Number(JToken e, string name) => double.Parse(Attr(e, name), CultureInfo.InvariantCulture);
        private static double LossT(JToken e) => Number(e, "Perda T");
        private static DateTime Start(JToken e) => (DateTime)e["StartTime"];
        private static double Hours(JToken e) => ((DateTime)e["EndTime"] - Start(e)).TotalHours;
        /// <summary>
        /// Rounds to two decimals to match the chart values, which are compared exactly.
        /// </summary>
        private static double Sum(IEnumerable<JToken> events, Func<JToken, double> value) => Math.Round(events.Sum(value), 2);
    }
}
