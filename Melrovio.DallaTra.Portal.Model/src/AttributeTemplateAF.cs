/*
 * Wraps an OSIsoft AF attribute template or attribute in a flat model for the portal. Both
 * constructors use reflection to copy each writable public non-indexed property whose name matches
 * a public property of the AF object. When the data reference is a Table Lookup, they then load
 * the referenced AF table's rows not flagged Deletado into OptionsTable. Only the template
 * constructor goes on to wrap child templates as AttributeAF items.
 */
using OSIsoft.AF;
using OSIsoft.AF.Asset;
using OSIsoft.AF.UnitsOfMeasure;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Data;

namespace Melrovio.DallaTra.Portal.Model
{
    public class AttributeTemplateAF
    {
        public Guid ID { get; set; }
        public AFDatabase Database { get; set; }
        public string Description { get; set; }
        public string NamingPattern { get; set; }
        public string Name { get; set; }
        public bool HasChildren { get; set; }
        public string CategoriesString { get; set; }
        public virtual List<AttributeAF> Children { get; set; }
        public AFCategories Categories { get; set; }
        public Type Type { get; set; }
        /// <summary>
        /// Throws NullReferenceException while Type is unset or was copied as null.
        /// </summary>
        public string TypeName { get { return Type.Name; } }
        public UOM DisplayUOM { get; set; }
        public UOM DefaultUOM { get; set; }
        public AFAttributeTemplate Template { get; set; }
        public bool IsManualDataEntry { get; set; }
        public AFAttribute AttributeReference { get; set; }
        string _htmlInput;
        public string HtmlInput
        {
          get { return _htmlInput; }
          set { _htmlInput = value; }
        }
        public bool IsTableLookup { get; set; }
        public DataTable OptionsTable { get; set; }
        public AFDataReference DataReference { get; set; }

        public AttributeTemplateAF()
        {

        }

        public AttributeTemplateAF(AFAttributeTemplate aFAttributeTemplate)
        {
            // Indexers are excluded because GetValue and SetValue without index arguments would
            // fail on them. Matching is by exact, case-sensitive name, and a same-named property
            // of an incompatible type makes SetValue throw.
            var properties = typeof(AttributeTemplateAF).GetProperties().Where(p => !p.GetIndexParameters().Any());
            var afProperties = typeof(AFAttributeTemplate).GetProperties().Where(p => !p.GetIndexParameters().Any());
            foreach (var prop in properties)
            {
                var afProperty = afProperties.Where(x => x.Name == prop.Name).FirstOrDefault();
                if (afProperty != null)
                {
                    var value = afProperty.GetValue(aFAttributeTemplate);
                    // Target properties without a setter, such as TypeName, are skipped after the
                    // source value has already been read.
                    if (prop.CanWrite)
                    {
                        prop.SetValue(this, value);
                    }
                }
            }
            if (aFAttributeTemplate.DataReference != null)
            {
                // Matched by the data reference's name, so any other kind of reference sets
                // IsTableLookup to false.
                IsTableLookup = aFAttributeTemplate.DataReference.Name == "Table Lookup";
                if (IsTableLookup)
                {
                    // The data reference is read dynamically for its Table name, which is used as
                    // a key into the database's tables. The null check below leaves OptionsTable
                    // unset if no table comes back.
                    AFTable table = aFAttributeTemplate.Database.Tables[((dynamic)aFAttributeTemplate.DataReference).Table];
                    if (table != null)
                    {
                        // The DataTable.Select filter keeps rows whose Deletado column is false,
                        // and a table without that column makes Select throw.
                        var validRows = table.Table.Select("Deletado = false");
                        // CopyToDataTable throws on an empty row set, so zero matches fall back to
                        // the table's schema instead.
                        if (validRows.Count() > 0)
                        {
                          OptionsTable = validRows.CopyToDataTable();
                        }
                        else
                        {
                          // Clone copies the columns but no rows, so OptionsTable is non-null and
                          // has zero rows.
                          OptionsTable = table.Table.Clone();
                        }
                    }
                }
            }
            // Children stays null when there are no child templates, so callers must check it
            // before use.
            if (aFAttributeTemplate.HasChildren)
            {
                Children = new List<AttributeAF>();
                foreach (var item in aFAttributeTemplate.AttributeTemplates)
                {
                    Children.Add(new AttributeAF(item));
                }
            }
        }

        /// <summary>
        /// Builds the same flat view from a concrete attribute, but it never fills Children, even
        /// when the copied HasChildren is true.
        /// </summary>
        public AttributeTemplateAF(AFAttribute aFAttribute)
        {
            var properties = typeof(AttributeTemplateAF).GetProperties().Where(p => !p.GetIndexParameters().Any());
            var afProperties = typeof(AFAttribute).GetProperties().Where(p => !p.GetIndexParameters().Any());
            foreach (var prop in properties)
            {
                var afProperty = afProperties.Where(x => x.Name == prop.Name).FirstOrDefault();
                if (afProperty != null)
                {
                    var value = afProperty.GetValue(aFAttribute);
                    if (prop.CanWrite)
                    {
                        prop.SetValue(this, value);
                    }
                }
            }
            if (aFAttribute.DataReference != null)
            {
                IsTableLookup = aFAttribute.DataReference.Name == "Table Lookup";
                if (IsTableLookup)
                {
                    // Same Table Lookup resolution as the template constructor, using the
                    // attribute's own database.
                    AFTable table = aFAttribute.Database.Tables[((dynamic)aFAttribute.DataReference).Table];
                    if (table != null)
                    {
                      var validRows = table.Table.Select("Deletado = false");
                      if (validRows.Count() > 0)
                      {
                        OptionsTable = validRows.CopyToDataTable();
                      }
                      else
                      {
                        OptionsTable = table.Table.Clone();
                      }
                    }
                }
            }
        }
    }
}
