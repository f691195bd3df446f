/*
 * Aggregates, for one date, the number of events and their duration, with a separate count and
 * duration for maintenance events.
 */
using System;

namespace Melrovio.DallaTra.Portal.Model.DTO
{
    public class GroupEvent
    {
        public GroupEvent() { }
        /// <summary>
        /// DurationMaintenance has no parameter here, so it stays 0 unless it is set afterward.
        /// </summary>
        public GroupEvent(DateTime date, int numEvents = 0, double duration = 0, int numEventsMaintenance = 0)
        {
            Date = date;
            NumEvents = numEvents;
            Duration = duration;
            NumEventsMaintenance = numEventsMaintenance;
        }

        public DateTime Date { get; set; }
        public int NumEvents { get; set; }
        public double Duration { get; set; }
        public int NumEventsMaintenance { get; set; }
        public double DurationMaintenance { get; set; }
    }
}
