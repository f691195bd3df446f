/*
 * Adds Asher and LineAsher strings to a chart request.
 */
using Melrovio.DallaTra.Portal.Model;

namespace Melrovio.DallaTra.Portal.Model.RequestModel
{
    public class GraphicRequestMTBF:GraphicRequest
    {
        public string Asher { get; set; }
        public string LineAsher { get; set; }
    }
}
