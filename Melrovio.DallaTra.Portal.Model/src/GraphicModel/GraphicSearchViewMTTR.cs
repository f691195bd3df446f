/*
 * Adds an Asher attribute to the chart search view.
 */
namespace Melrovio.DallaTra.Portal.Model.GraphicModel
{
    public class GraphicSearchViewMTTR:GraphicSearchView
    {
        public AttributeAF Asher { get; set; }
    }
}
