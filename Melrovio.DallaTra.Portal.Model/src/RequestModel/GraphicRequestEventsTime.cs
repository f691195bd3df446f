/*
 * Adds overlap settings, a flag and a context string, to a chart request.
 */
using Melrovio.DallaTra.Portal.Model;

namespace Melrovio.DallaTra.Portal.Model.RequestModel
{
    public  class GraphicRequestEventsTime : GraphicRequest
    {
        public bool Overlap { get; set; }
        public string OverlapContext { get; set; }
    }
}
