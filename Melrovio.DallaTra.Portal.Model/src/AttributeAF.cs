/*
 * Wraps an AF attribute, an attribute template or a template-side model as a portal attribute. It
 * carries the attribute's value, type and flags and, for Table Lookup data references, a filtered
 * DataTable of options. Each constructor fills base state through SetProperties, then sets
 * IsTableLookup and loads the options table, and only then calls SetTypeAttribute. That order
 * matters because SetTypeAttribute reads IsTableLookup, Name and CategoriesString. Only the
 * AFAttribute constructor recurses into child attributes, and Required comes from a configured
 * category name appearing in the categories string.
 */
using Melrovio.DallaTra.Configuration;
using Melrovio.DallaTra.Enum;
using Melrovio.DallaTra.Portal.Model.EntityModel;
using OSIsoft.AF.Asset;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using AFConfig = Melrovio.DallaTra.Configuration.AFConfig;

namespace Melrovio.DallaTra.Portal.Model
{
    /// <summary>
    /// Equality and hashing both use Name alone, so two instances with the same name but different
    /// values collapse into one entry in sets and dictionary keys.
    /// </summary>
    public class AttributeAF : ObjectAF, IEquatable<AttributeAF>
    {
        /// <summary>
        /// Sets only Name and Value, so TypeAttribute stays at the enum's default and Children and
        /// OptionsTable stay null.
        /// </summary>
        public AttributeAF(string name, string value)
        {
            Name = name;
            Value = value;
        }

        /// <summary>
        /// Name with a leading number-and-hyphen prefix removed; see GetNameWithoutNumber.
        /// </summary>
        public string PresentationName => GetNameWithoutNumber();
        public List<AttributeAF> Children { get; set; }
        public Type Type { get; set; }
        public string ReferenceAttribute { get; set; }
        public string ColumnReferenceAttribute { get; set; }
        public bool Required { get; set; }
        public string TypeName => Type?.Name;
        public OSIsoft.AF.UnitsOfMeasure.UOM DisplayUOM { get; set; }
        public OSIsoft.AF.UnitsOfMeasure.UOM DefaultUOM { get; set; }
        public AFAttributeTemplate Template { get; set; }
        public bool IsManualDataEntry { get; set; }
        public string AttributeChildName { get; set; }
        public bool IsTableLookup { get; set; }
        public DataTable OptionsTable { get; set; }
        public object Value { get; set; }
        public object ValueReference { get; set; }
        public Enum.Enums.TypeAttribute TypeAttribute { get; set; }
        public bool IsHidden { get; set; }
        public int Order { get; set; }
        public Guid EventFrameId { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime OffSet { get; set; }

        public AttributeAF() { }

        public AttributeAF(AFAttribute aFAttribute)
        {
            this.SetProperties(aFAttribute);

            if (aFAttribute.DataReference != null)
            {
                // The reference is read through dynamic to reach its Table property, and that name
                // is looked up in the owning database's tables. A null table from the lookup
                // leaves OptionsTable unset because SetOptionsTable ignores null.
                IsTableLookup = aFAttribute.DataReference.Name == "Table Lookup";

                if (IsTableLookup)
                {
                    dynamic dataReference = aFAttribute.DataReference;
                    AFTable table = aFAttribute.Database.Tables[dataReference.Table];
                    SetOptionsTable(table);
                }
            }

            // Each child goes through this same constructor, so the whole attribute subtree is
            // built recursively.
            SetChildren(aFAttribute);
            // Must come after IsTableLookup is set above; otherwise a lookup attribute would end
            // up classed as Value or Reference.
            SetTypeAttribute();
            // A substring match on the categories string, so a category whose name merely contains
            // the configured text also marks the attribute as required.
            Required = aFAttribute.CategoriesString.Contains(AFConfig.Config.GetAppSetting("CategoryAttributeRequired"));
        }
        public AttributeAF(AFAttributeTemplate aFAttributeTemplate)
        {
            this.SetProperties(aFAttributeTemplate);

            if (aFAttributeTemplate.DataReference != null)
            {
                IsTableLookup = aFAttributeTemplate.DataReference.Name == "Table Lookup";

                if (IsTableLookup)
                {
                    dynamic dataReference = aFAttributeTemplate.DataReference;
                    AFTable table = aFAttributeTemplate.Database.Tables[dataReference?.Table];
                    SetOptionsTable(table);
                }
            }
            // Template-based attributes get no Children, since only the AFAttribute constructor
            // calls SetChildren.
            SetTypeAttribute();
            Required = aFAttributeTemplate.CategoriesString.Contains(AFConfig.Config.GetAppSetting("CategoryAttributeRequired"));
        }
        public AttributeAF(AttributeTemplateAF attributeTemplateAF)
        {
            this.SetProperties(attributeTemplateAF);

            if (attributeTemplateAF.DataReference != null)
            {
                IsTableLookup = attributeTemplateAF.DataReference.Name == "Table Lookup";

                if (IsTableLookup)
                {
                    dynamic dataReference = attributeTemplateAF.DataReference;
                    AFTable table = attributeTemplateAF.Database.Tables[dataReference?.Table];
                    SetOptionsTable(table);
                }
            }

            SetTypeAttribute();
            Required = attributeTemplateAF.CategoriesString.Contains(AFConfig.Config.GetAppSetting("CategoryAttributeRequired"));
        }

        /// <summary>
        /// Later checks override earlier ones: Value is the default, the element-reference category
        /// gives Reference, and a table lookup gives TabelaLookup. A name equal to the configured
        /// system-balance name gives Reference above everything else.
        /// </summary>
        public void SetTypeAttribute()
        {
            TypeAttribute = Enum.Enums.TypeAttribute.Value;
            if (CategoriesString.Contains(AFConfig.Config.GetAppSetting("CategoryAttributeElementReference")))
            {
                TypeAttribute = Enum.Enums.TypeAttribute.Reference;
            }
            if (IsTableLookup)
            {
                TypeAttribute = Enum.Enums.TypeAttribute.TabelaLookup;
            }
            if (Name == AFConfig.Config.GetAppSetting("AttributeNameSystemBalance"))
            {
                TypeAttribute = Enum.Enums.TypeAttribute.Reference;
            }
        }

        /// <summary>
        /// Children stays null rather than empty when the attribute has no children, so callers
        /// must null-check it.
        /// </summary>
        public void SetChildren(AFAttribute aFAttribute)
        {
            if (aFAttribute.HasChildren)
            {
                Children = new List<AttributeAF>();
                foreach (var attr in aFAttribute.Attributes)
                {
                    Children.Add(new AttributeAF(attr));
                }
            }
        }
        /// <summary>
        /// Sorts the AF table by its Nome column and keeps rows whose Deletado column is false.
        /// Tables whose name contains Linha are then de-duplicated. A null table leaves
        /// OptionsTable as it was.
        /// </summary>
        public void SetOptionsTable(AFTable table)
        {
            if (table != null)
            {
                var view = table.Table.DefaultView;
                view.Sort = "Nome ASC";
                // ToTable materialises the sorted view, so the rows returned by Select follow Nome
                // order. The filter accepts both spellings of false.
                var rows = view.ToTable().Select("Deletado = False OR Deletado = false");
                if (table.Name.Contains("Linha"))
                {
                    // Keeps the first row, in Nome order, for each distinct second-column value;
                    // rows (A, x), (B, x), (C, y) reduce to A and C.
                    var groups = rows.GroupBy(x => x.ItemArray[1]);
                    rows = new DataRow[groups.Count()];
                    int i = 0;
                    foreach (var group in groups)
                    {
                        var row = group.ElementAt(0);
                        rows[i] = row;
                        i = i +1;
                    }
                }
                // CopyToDataTable throws on an empty sequence, so with no rows left the schema
                // alone is cloned into an empty table.
                if (rows.Length > 0)
                {
                    OptionsTable = rows.CopyToDataTable();
                }
                else
                {
                    OptionsTable = table.Table.Clone();
                }
            }
        }
        /// <summary>
        /// Strips leading digits, optional spaces and a hyphen, then trims: "01 - Pressure" gives
        /// "Pressure". "12 Pressure" stays unchanged because the hyphen is required.
        /// </summary>
        public string GetNameWithoutNumber()
        {
            string pattern = @"^(\d*)(\s*)(\-)";
            return Regex.Replace(Name, pattern, string.Empty).Trim();
        }
        public bool Equals(AttributeAF other)
        {
            if (other == null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            // Ordinal, case-sensitive comparison, so "Flow" and "flow" are different attributes.
            return Name.Equals(other.Name);
        }
        public override int GetHashCode()
        {
            return Name?.GetHashCode() ?? 0;
        }
        public override string ToString()
        {
            // For example "Name: Flow; Value: 12.5"; a null Value leaves nothing after "Value: ".
            return "Name: " + Name + "; Value: " + Value?.ToString();
        }
    }
}
