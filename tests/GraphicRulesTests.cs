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

        /// <summary>Ungrouping keeps the group of events without a value under the name "Vazio".</summary>
        [Fact]
        public void Ungrouping_NamesTheEmptyGroupVazio()
        {
            // The events start at 00:00, 01:00 and 02:00 with disciplines null, A and null. With
            // UngroupingAmount 1, only the largest group (the two nulls, named Vazio) is kept, and
            // A falls into Outros.
            var events = new[] { null, "A", null }.Select((d, i) => Event(new DateTime(2024, 5, 1, i, 0, 0), 1, d)).ToList();
            var request = new GraphicRequest { AttributeGroupData = new AttributeAF { Name = "Disciplina" }, Ungroup = true, UngroupingAmount = 1 };
            Assert.Equal(new[] { "Vazio:2", "Outros:1" }, charts.GetGroupingBaseParetoXY(request, events).Select(g => g.Key + ":" + g.Count()));
        }

        /// <summary>The per-day grouping holds each day of the range, with its events and hours.</summary>
        [Fact]
        public void OverTime_HoldsEachDayOfTheRange()
        {
            // The range ends at 23:59:59 on 3 May, so it spans three days. Days without events
            // still appear, with zero events and zero hours.
            var request = new GraphicRequest { StartTime = new DateTime(2024, 5, 1), EndTime = new DateTime(2024, 5, 3, 23, 59, 59) };
            var days = charts.GetGroupingBaseOverTime(request, new List<EventFrameAF> { Event(new DateTime(2024, 5, 2, 10, 0, 0), 3) });
            Assert.Equal(new[] { "01/05 0 0", "02/05 1 3", "03/05 0 0" }, days.Select(d => $"{d.Key:dd/MM} {d.Value.NumEvents} {d.Value.Duration}"));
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

            // An event with no EndTime counts as inactive. So does one starting exactly at 00:00
            // the next day.
            Assert.Equal(new[] { true, true, true, true, false, false },
                new[] { fromDayBefore, inside, intoNextDay, whole, open, after }.Select(e => charts.CheckEventActiveInPeriod(e, day)));
            // The bucket ends at 23:59:59. From 22:00 the day before for 4h leaves 2h inside. From
            // 23:00 for 2h leaves 1h less one second. A 48h event gives 24h less one second.
            // Rounding to 6 places absorbs floating error.
            Assert.Equal(new[] { 2, 3, 1 - 1.0 / 3600, 24 - 1.0 / 3600 }.Select(h => Math.Round(h, 6)),
                new[] { fromDayBefore, inside, intoNextDay, whole }.Select(e => Math.Round(charts.CalculateDurationEventInDate(e, day).TotalHours, 6)));
        }
    }
}
