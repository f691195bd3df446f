/*
 * Adds an Asher attribute to the chart search view.
 */
using Melrovio.DallaTra.Portal.Model;

namespace Melrovio.DallaTra.Portal.Model.GraphicModel
{
    public class GraphicSearchViewMTBF :GraphicSearchView
    {
        public AttributeAF Asher { get; set; }
    }
}
