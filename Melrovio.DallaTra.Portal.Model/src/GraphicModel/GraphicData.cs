/*
 * Holds one chart series: a label, its data items, the highest axis tick and a list of event
 * frames.
 */
using Melrovio.DallaTra.Portal.Model;
using System.Collections.Generic;

namespace Melrovio.DallaTra.Portal.Model.GraphicModel
{
    public class GraphicData
    {
        public string Label { get; set; }
        public List<GraphicDataItem> Data { get; set; }
        public double MaxTick { get; set; }
        public IList<EventFrameAF> EventFrames { get; set; }
    }
}
