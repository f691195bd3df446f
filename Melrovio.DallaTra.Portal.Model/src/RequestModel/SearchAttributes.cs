/*
 * Carries the criteria for an attribute search: a name, a category, an attribute template and an
 * event frame.
 */
using Melrovio.DallaTra.Portal.Model;

namespace Melrovio.DallaTra.Portal.Model.RequestModel
{
    public class SearchAttributes
    {
        public string Name { get; set; }
        public string CategoryName { get; set; }
        public AttributeTemplateAF Template { get; set; }
        public EventFrameAF EventFrame { get; set; }
    }
}
