/*
 * Builds a plain description of an AF element template. The constructor copies, by reflection,
 * every public non-indexed property whose name matches one on AFElementTemplate, then wraps each
 * of its attribute templates in AttributeTemplateAF. The parameterless constructor fills nothing,
 * so TemplateAttributes stays null there.
 */
using OSIsoft.AF;
using OSIsoft.AF.Asset;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Melrovio.DallaTra.Portal.Model
{
    public class TemplateAF
    {
        public Guid ID { get; set; }
        public AFDatabase Database { get; set; }
        public string Description { get; set; }
        public string NamingPattern { get; set; }
        public String Name { get; set; }
        public string CategoriesString { get; set; }
        public AFCategories Categories { get; set; }
        public AFElementType Type { get; set; }
        public Type InstanceType { get; set; }
        public List<AttributeTemplateAF> TemplateAttributes { get; set; }

        public TemplateAF() { }
        public TemplateAF(AFElementTemplate elementTemplate)
        {

            // A null template leaves every property at its default, including a null
            // TemplateAttributes.
            if (elementTemplate != null)
            {
                // Indexers are filtered out because GetValue without index arguments throws on
                // them.
                var properties = typeof(TemplateAF).GetProperties().Where(p => !p.GetIndexParameters().Any());
                var afObjectProperties = typeof(AFElementTemplate).GetProperties().Where(p => !p.GetIndexParameters().Any());

                foreach (var prop in properties)
                {
                    // A property with no same-named property on AFElementTemplate is left unset.
                    var propAFObject = afObjectProperties.Where(x => x.Name == prop.Name).FirstOrDefault();
                    if (propAFObject != null)
                    {
                        var value = propAFObject.GetValue(elementTemplate);
                        // SetValue throws if the source value's type is not assignable to this
                        // property.
                        prop.SetValue(this, value);
                    }
                }

                TemplateAttributes = GetAttributesFromElementTemplate(elementTemplate);
            }
        }

        protected List<AttributeTemplateAF> GetAttributesFromElementTemplate(AFElementTemplate elementTemplate)
        {
            List<AttributeTemplateAF> attributeList = new List<AttributeTemplateAF>();

            // Each returned AFAttributeTemplate is wrapped one for one, in the order it is
            // returned.
            var afAttribuyeTemplates = elementTemplate.GetAllAttributeTemplates();

            foreach (var afAttributeTemplate in afAttribuyeTemplates)
            {
                attributeList.Add(new AttributeTemplateAF(afAttributeTemplate));
            }

            return attributeList;
        }

    }
}
