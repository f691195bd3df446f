using System;
using System.Collections.Generic;
using System.Linq;
using Melrovio.DallaTra.Portal.Model;
using Melrovio.DallaTra.Portal.Model.EntityModel;
using Melrovio.DallaTra.Portal.Model.RequestModel;
using Melrovio.DallaTra.Service.Service;
using Xunit;

namespace MelrovioDallaTra.Tests
{
    public class GraphicRulesTests
    {
        private readonly GraphicService charts = new GraphicService(null, null, null);

        private static EventFrameAF Event(DateTime start, double hours, string discipline = null) => new EventFrameAF
        {
            StartTime = start,
            EndTime = start.AddHours(hours),
            Attributes = new List<AttributeAF> { new AttributeAF { Name = "Disciplina", Value = discipline } }
        };

        [Fact]
        public void TimeMeasure_LabelsEachBucket()
        {
            var events = new List<EventFrameAF> { Event(new DateTime(2018, 12, 31, 8, 0, 0), 1), Event(new DateTime(2019, 1, 1, 8, 0, 0), 1), Event(new DateTime(2019, 1, 1, 20, 0, 0), 1) };
            string[] Keys(TimeMeasure measure) => charts.GetGroupingBaseByTimeMeasure(new GraphicRequestEventsTime { timeMeasure = measure }, events).Select(g => g.Key).ToArray();
            Assert.Equal(new[] { "31/12/2018", "01/01/2019" }, Keys(TimeMeasure.Daily));
            // Weeks start on Monday and week 1 is the one holding 1 January, so one calendar week gets two labels.
            Assert.Equal(new[] { "Semana 53/2018", "Semana 1/2019" }, Keys(TimeMeasure.Weekly));
            Assert.Equal(new[] { "12/2018", "01/2019" }, Keys(TimeMeasure.Monthly));
            Assert.Equal(new[] { 1, 2 }, charts.GetGroupingBaseParetoXY(new GraphicRequest { FilterType = 1 }, events).Select(g => g.Count()));
        }

        [Fact]
        public void Ungrouping_KeepsTheLargestGroupsByCount()
        {
            var day = new DateTime(2024, 5, 1);
            var events = new[] { null, "B", "A", "B", null, "C", "B" }.Select((d, i) => Event(day.AddHours(i), 1, d)).ToList();
            var request = new GraphicRequest { AttributeGroupData = new AttributeAF { Name = "Disciplina" }, Ungroup = true, UngroupingAmount = 2 };
            var groups = charts.GetGroupingBaseParetoXY(request, events);
            // B (3) and the events without a value (2, "Vazio") stay; A and C go to "Outros".
            Assert.Equal(new[] { "B:3", "Vazio:2", "Outros:2" }, groups.Select(g => g.Key + ":" + g.Count()));
        }

        [Fact]
        public void MtbfMttr_EventsAreClippedToTheBucket()
        {
            var day = new Period(new DateTime(2024, 5, 2), new DateTime(2024, 5, 2, 23, 59, 59));
            var fromDayBefore = Event(new DateTime(2024, 5, 1, 22, 0, 0), 4);
            var inside = Event(new DateTime(2024, 5, 2, 10, 0, 0), 3);
            var intoNextDay = Event(new DateTime(2024, 5, 2, 23, 0, 0), 2);
            var whole = Event(new DateTime(2024, 5, 1, 12, 0, 0), 48);
            var open = new EventFrameAF { StartTime = new DateTime(2024, 5, 1, 12, 0, 0) };
            var after = Event(new DateTime(2024, 5, 3, 0, 0, 0), 1);

            Assert.Equal(new[] { true, true, true, true, false, false },
                new[] { fromDayBefore, inside, intoNextDay, whole, open, after }.Select(e => charts.CheckEventActiveInPeriod(e, day)));
            Assert.Equal(new[] { 2, 3, 1 - 1.0 / 3600, 24 - 1.0 / 3600 }.Select(h => Math.Round(h, 6)),
                new[] { fromDayBefore, inside, intoNextDay, whole }.Select(e => Math.Round(charts.CalculateDurationEventInDate(e, day).TotalHours, 6)));
        }
    }
}
