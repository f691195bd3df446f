/*
 * Records one scheduled stop for an event. It holds a date and a week, optional area, line and
 * motive IDs, a time, an executed flag, and the LTH reduction and tonne values. The related Event,
 * Area, Line and Motive objects sit alongside their IDs.
 */
using Melrovio.DallaTra.Portal.Model;
using System;

namespace Melrovio.DallaTra.Portal.Model.TableModel
{
    public class ScheduledStop : Table
    {
        public Guid EventId { get; set; }
        public DateTime Date { get; set; }
        public string Week { get; set; }
        public Guid? AreaId { get; set; }
        public Guid? LineId { get; set; }
        public Guid? MotiveId { get; set; }
        public double ReductionLTH { get; set; }
        public int Time { get; set; }
        public bool Executed { get; set; }
        public double TonneLTH { get; set; }
        public Event Event { get;  set; }
        public Area Area { get;  set; }
        public Line Line { get;  set; }
        public Motive Motive { get;  set; }
    }
}
