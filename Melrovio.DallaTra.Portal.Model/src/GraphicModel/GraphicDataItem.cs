/*
 * Holds one chart point: its label, value, accumulated value, ordering key and goal, plus any
 * nested items that overlap it.
 */
using System.Collections.Generic;

namespace Melrovio.DallaTra.Portal.Model.GraphicModel
{
    public class GraphicDataItem
    {
        public string ItemLabel { get; set; }
        public object ItemValue { get; set; }
        public object Accumulated { get;  set; }
        public string OrderFactor { get; set; }
        public object Goal { get; set; }
        public List<GraphicDataItem> OverlappedItems { get; set; }
    }
}
