/*
 * Holds the options for a chart search view: a start time with an optional end, the attributes
 * available for grouping, the information kinds offered and the attributes used to filter data.
 */
using Melrovio.DallaTra.Portal.Model;
using System;
using System.Collections.Generic;

namespace Melrovio.DallaTra.Portal.Model.GraphicModel
{
    public class GraphicSearchView
    {
        public DateTime StartTime { get; set; }
        public DateTime? EndTime { get; set; }
        public IEnumerable<AttributeAF> AttributesAvailableToGroup { get; set; }
        public IEnumerable<InformationGraphics> InformationGraphic { get;  set; }
        public IEnumerable<AttributeAF> FilterDataAttributes { get; set; }
    }
}
