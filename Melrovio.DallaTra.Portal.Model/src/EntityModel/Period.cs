/*
 * Holds a start and end time set together through the constructor. No order between the two is
 * enforced.
 */
using System;

namespace Melrovio.DallaTra.Portal.Model.EntityModel
{
    public class Period
    {
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }

        public Period(DateTime startTime, DateTime endTime)
        {
            StartTime = startTime;
            EndTime = endTime;
        }

    }
}
