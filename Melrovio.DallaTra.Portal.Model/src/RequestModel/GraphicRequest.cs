/*
 * Carries the parameters of a chart request: a filter type, a time range with an optional end, a
 * grouping attribute, and which measure to show. It also holds the filter attributes, the ungroup
 * flag and amount, and a time measure.
 */
using Melrovio.DallaTra.Portal.Model;
using System;
using System.Collections.Generic;

namespace Melrovio.DallaTra.Portal.Model.RequestModel
{
    public class GraphicRequest
    {
        public int FilterType { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime? EndTime { get; set; }
        public AttributeAF AttributeGroupData { get; set; }
        public InformationGraphics InformationGraphic { get; set; }
        public IEnumerable<AttributeAF> FilterDataAttributes { get; set; }
        public bool Ungroup { get; set; }
        public int UngroupingAmount { get; set; }
        public TimeMeasure timeMeasure { get; set; }
    }
}
