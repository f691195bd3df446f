/*
 * Carries the start and end of the period a recalculation covers.
 */
using System;

namespace Melrovio.DallaTra.Portal.Model.RequestModel
{
    public class RecalculateRequest
    {
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
    }
}
