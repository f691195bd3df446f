/*
 * Carries the criteria for an element search, all as strings: ID, name, category, template, path
 * and base template.
 */
namespace Melrovio.DallaTra.Portal.Model.RequestModel
{
    public class RequestElements
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public string CategoryName { get; set; }
        public string TemplateName { get;  set; }
        public string Path { get; set; }
        public string BaseTemplate { get; set; }
    }
}
