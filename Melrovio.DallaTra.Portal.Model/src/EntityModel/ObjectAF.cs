/*
 * Base class for AF-backed models, holding common identity, naming and category fields.
 * SetProperties copies values by reflection from any object whose public non-indexed properties
 * share names with this instance's runtime type.
 */
using OSIsoft.AF;
using OSIsoft.AF.Asset;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Melrovio.DallaTra.Portal.Model.EntityModel
{
    public abstract class ObjectAF
    {
        public Guid ID { get; set; }
        public string NamingPattern { get; set; }
        public String Name { get; set; }
        public string Description { get; set; }
        public string CategoriesString { get; set; }
        public AFCategories Categories { get; set; }

        public void SetProperties<T>(T obj)
        {
            // Uses the runtime type, so the properties declared on subclasses are filled as well.
            var properties = this.GetType().GetProperties().Where(p => !p.GetIndexParameters().Any());
            var afObjectProperties = typeof(T).GetProperties().Where(p => !p.GetIndexParameters().Any());
            foreach (var prop in properties)
            {
                var propAFObject = afObjectProperties.Where(x => x.Name == prop.Name).FirstOrDefault();
                if (propAFObject != null)
                {
                    // A same-named source property of an incompatible type makes SetValue throw.
                    var value = propAFObject.GetValue(obj);
                    // Read-only properties are skipped.
                    if (prop.CanWrite && prop.DeclaringType != typeof(List<ObjectAF>))
                    {
                        prop.SetValue(this, value);
                    }
                }
            }
        }
    }
}
