// Stand-in for the PI AF SDK (OSIsoft.AF.Asset): elements, templates, attributes with their current values,
// AF tables over DataTables, and the Table Lookup data reference.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using OSIsoft.AF.Data;
using OSIsoft.AF.EventFrame;
using OSIsoft.AF.Time;
using OSIsoft.AF.UnitsOfMeasure;

namespace OSIsoft.AF.Asset
{
    public enum AFElementType { None, Other, Boundary, Container, Equipment, Facility, Measurement, Node, Transfer }

    /// <summary>What elements and event frames share.</summary>
    [JsonObject(MemberSerialization.OptIn)]
    public abstract class AFBaseElement : AFObject
    {
        internal AFBaseElement(AFDatabase database)
        {
            Database = database;
            Security = new AFSecurity(database?.PISystem);
        }

        [JsonProperty] public string Description { get; set; }
        public AFCategories Categories { get; } = new AFCategories();
        [JsonProperty] public string CategoriesString => Categories.Joined();
        public AFElementTemplate Template { get; internal set; }
        public AFAttributes Attributes { get; } = new AFAttributes();
        public AFSecurity Security { get; }
        public AFDatabase Database { get; }
        public PISystem PISystem => Database?.PISystem;

        internal void AddAttributesFrom(AFElementTemplate template)
        {
            foreach (var t in template.GetAllAttributeTemplates())
                if (Attributes[t.Name] == null) Attributes.AddItem(new AFAttribute(this, t));
        }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class AFElement : AFBaseElement
    {
        internal AFElement(AFDatabase database, string name, AFElementTemplate template, AFElement parent) : base(database)
        {
            Name = name;
            Template = template;
            Parent = parent;
            if (template != null)
            {
                foreach (var c in template.Categories) Categories.AddItem(c);
                AddAttributesFrom(template);
            }
            
        }

        public AFElement Parent { get; }
        public AFElements Elements { get; } = new AFElements();
        [JsonProperty] public bool HasChildren => Elements.Count > 0;
        [JsonProperty] public bool IsRoot => Parent == null;

        public string GetPath() => Parent == null
            ? $@"\\{Database.PISystem.Name}\{Database.Name}\{Name}"
            : Parent.GetPath() + @"\" + Name;

        /// <summary>Values are written straight into the store; nothing is left to commit.</summary>
        public void CheckIn() { }
    }

    public class AFElements : AFNamedCollection<AFElement> { }

    [JsonObject(MemberSerialization.OptIn)]
    public class AFElementTemplate : AFObject
    {
        internal AFElementTemplate(AFDatabase database, string name)
        {
            Database = database;
            Name = name;
            Security = new AFSecurity(database.PISystem);
        }

        [JsonProperty] public string Description { get; set; }
        [JsonProperty] public string NamingPattern { get; set; }
        [JsonProperty] public string CategoriesString => Categories.Joined();
        public AFCategories Categories { get; } = new AFCategories();
        [JsonProperty] public AFElementType Type { get; internal set; } = AFElementType.None;
        public Type InstanceType { get; internal set; } = typeof(AFElement);
        public AFDatabase Database { get; }
        public AFElementTemplate BaseTemplate { get; internal set; }
        public AFAttributeTemplates AttributeTemplates { get; } = new AFAttributeTemplates();
        public AFSecurity Security { get; }

        /// <summary>The template's own attribute templates, after those it inherits from its base templates.</summary>
        public IList<AFAttributeTemplate> GetAllAttributeTemplates()
        {
            lock (AFStore.Sync)
            {
                var all = BaseTemplate?.GetAllAttributeTemplates().ToList() ?? new List<AFAttributeTemplate>();
                foreach (var t in AttributeTemplates.Items)
                {
                    all.RemoveAll(x => string.Equals(x.Name, t.Name, StringComparison.OrdinalIgnoreCase));
                    all.Add(t);
                }
                return all;
            }
        }

        /// <summary>
        /// In this stub sortField is ignored and results are always ordered by name, whereas the AF
        /// SDK sorts by the field given. With includeAllDescendants, maxCount also limits each
        /// nested level before the final Take.
        /// </summary>
        public IList<AFElementTemplate> FindDerivedTemplates(bool includeAllDescendants, AFSortField sortField, AFSortOrder sortOrder, int maxCount)
        {
            lock (AFStore.Sync)
            {
                var found = Database.ElementTemplates.Items.Where(t => t.BaseTemplate == this).ToList();
                if (includeAllDescendants)
                    found.AddRange(found.ToList().SelectMany(t => t.FindDerivedTemplates(true, sortField, sortOrder, maxCount)));
                var sorted = sortOrder == AFSortOrder.Descending ? found.OrderByDescending(t => t.Name) : found.OrderBy(t => t.Name);
                return sorted.Take(maxCount).ToList();
            }
        }
    }

    public class AFElementTemplates : AFNamedCollection<AFElementTemplate> { }

    [JsonObject(MemberSerialization.OptIn)]
    public class AFAttributeTemplate : AFObject
    {
        internal AFAttributeTemplate(AFDatabase database, string name, Type type)
        {
            Database = database;
            Name = name;
            Type = type ?? typeof(string);
        }

        [JsonProperty] public string Description { get; set; }
        [JsonProperty] public string CategoriesString => Categories.Joined();
        public AFCategories Categories { get; } = new AFCategories();
        [JsonProperty] public Type Type { get; internal set; }
        [JsonProperty] public AFDataReference DataReference { get; internal set; }
        public AFDatabase Database { get; }
        public AFAttributeTemplates AttributeTemplates { get; } = new AFAttributeTemplates();
        [JsonProperty] public bool HasChildren => AttributeTemplates.Count > 0;
        [JsonProperty] public bool IsHidden { get; internal set; }
        [JsonProperty] public bool IsManualDataEntry { get; internal set; }
        internal object DefaultValue;
    }

    public class AFAttributeTemplates : AFNamedCollection<AFAttributeTemplate> { }

    /// <summary>How an attribute gets its value from elsewhere; only the Table Lookup kind is used.</summary>
    [JsonObject(MemberSerialization.OptIn)]
    public abstract class AFDataReference
    {
        [JsonProperty] public abstract string Name { get; }

        internal abstract object Evaluate(AFAttribute attribute);
    }

    /// <summary>
    /// Reads ResultColumn from the row of Table whose KeyColumn equals the value of the attribute's first
    /// child in category "Referencia Tabela".
    /// </summary>
    public class AFTableLookupDataReference : AFDataReference
    {
        public override string Name => "Table Lookup";
        [JsonProperty] public string Table { get; internal set; }
        internal string KeyColumn = "ID";
        internal string ResultColumn = "Nome";

        internal override object Evaluate(AFAttribute attribute)
        {
            var key = attribute.Attributes.Items.FirstOrDefault(a => a.CategoriesString.Contains("Referencia Tabela"))?.GetValue();
            var table = attribute.Database?.Tables[Table]?.Table;
            if (key == null || !key.IsGood || table == null || !table.Columns.Contains(KeyColumn)) return null;
            var row = table.Rows.Cast<DataRow>().FirstOrDefault(r => r.RowState != DataRowState.Deleted
                && string.Equals(Convert.ToString(r[KeyColumn], CultureInfo.InvariantCulture), Convert.ToString(key.Value, CultureInfo.InvariantCulture), StringComparison.OrdinalIgnoreCase));
            return row == null || row.IsNull(ResultColumn) ? null : row[ResultColumn];
        }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class AFAttribute : AFObject
    {
        private object value;
        private bool hasValue;
        private AFTime timestamp;

        internal AFAttribute(AFBaseElement element, AFAttributeTemplate template)
        {
            Element = element;
            Template = template;
            ID = template.ID;
            Name = template.Name;
            Description = template.Description;
            Type = template.Type;
            DataReference = template.DataReference;
            IsHidden = template.IsHidden;
            IsManualDataEntry = template.IsManualDataEntry;
            foreach (var c in template.Categories) Categories.AddItem(c);
            foreach (var child in template.AttributeTemplates) Attributes.AddItem(new AFAttribute(element, child));
            if (template.DefaultValue != null) Store(template.DefaultValue, default);
            Data = new AFData(this);
        }

        internal AFAttribute(AFBaseElement element, string name, Type type)
        {
            Element = element;
            Name = name;
            Type = type ?? typeof(string);
            Data = new AFData(this);
        }

        [JsonProperty] public string Description { get; set; }
        public AFCategories Categories { get; } = new AFCategories();
        [JsonProperty] public string CategoriesString => Categories.Joined();
        [JsonProperty] public Type Type { get; internal set; }
        public AFAttributeTemplate Template { get; }
        public AFDataReference DataReference { get; internal set; }
        public AFBaseElement Element { get; }
        public AFDatabase Database => Element?.Database;
        public AFAttributes Attributes { get; } = new AFAttributes();
        [JsonProperty] public bool HasChildren => Attributes.Count > 0;
        [JsonProperty] public bool IsHidden { get; internal set; }
        [JsonProperty] public bool IsManualDataEntry { get; internal set; }
        public AFData Data { get; }

        /// <summary>The current value; a Table Lookup is read from its table, else "No Data" until written.</summary>
        public AFValue GetValue()
        {
            lock (AFStore.Sync)
            {
                var ts = timestamp.IsEmpty ? (Element as AFEventFrame)?.StartTime ?? AFTime.Now : timestamp;
                var looked = DataReference?.Evaluate(this);
                if (looked != null) return new AFValue(this, looked, ts);
                return hasValue ? new AFValue(this, value, ts) : AFValue.NoData(this, ts);
            }
        }

        public void SetValue(AFValue newValue)
        {
            if (newValue == null) throw new ArgumentNullException(nameof(newValue));
            lock (AFStore.Sync)
            {
                if (newValue.IsNoData) { hasValue = false; value = null; }
                else Store(newValue.Value, newValue.Timestamp);
            }
        }

        /// <summary>
        /// In this stub the uom argument is ignored and the value is stored as given. The AF SDK
        /// instead converts the value from that unit to the attribute's own unit.
        /// </summary>
        public void SetValue(object newValue, UOM uom)
        {
            lock (AFStore.Sync)
            {
                if (newValue is AFValue v) SetValue(v);
                else Store(newValue, default);
            }
        }

        internal void Store(object newValue, AFTime time)
        {
            value = ConvertTo(newValue, Type);
            hasValue = value != null;
            timestamp = time;
        }

        /// <summary>Converts a written value to the attribute's type, as the server does; a value that cannot be converted throws.</summary>
        internal static object ConvertTo(object v, Type type)
        {
            if (v == null || v is DBNull) return null;
            if (type == null || type == typeof(object) || type.IsInstanceOfType(v)) return v;
            if (v is AFFile || type == typeof(AFFile)) return v;
            string text = Convert.ToString(v, CultureInfo.CurrentCulture);
            if (type == typeof(string)) return text;
            if (string.IsNullOrWhiteSpace(text)) return null;
            if (type == typeof(Guid)) return Guid.Parse(text);
            if (type == typeof(AFTime)) return new AFTime(v);
            if (type.IsEnum) return System.Enum.Parse(type, text, true);
            try
            {
                return Convert.ChangeType(v, type, CultureInfo.CurrentCulture);
            }
            catch (FormatException)
            {
                return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// The attributes named attributeNameFilter on the checked-in event frames of the template that
        /// fall in the window, sorted and paged; the value-type filter is not applied.
        /// </summary>
        public static AFAttributeList FindEventFrameAttributes(AFDatabase database, Search.AFSearchMode searchMode, object startTime, object endTime,
            AFEventFrame searchRoot, string nameFilter, string referencedElementNameFilter, AFCategory elemCategory, AFElementTemplate elemTemplate,
            object durationQuery, string attributeNameFilter, AFCategory attrCategory, TypeCode valueType, bool searchFullHierarchy,
            AFSortField sortField, AFSortOrder sortOrder, int startIndex, int maxCount)
        {
            var start = new AFTime(startTime);
            var end = new AFTime(endTime);
            lock (AFStore.Sync)
            {
                // searchRoot, durationQuery and searchFullHierarchy are also unused in this stub.
                // As a result there is no duration filter and no search under a root frame, unlike
                // the AF SDK, which applies them.
                var frames = database.EventFrames.Where(ef => ef.CheckedIn && ef.InWindow(searchMode, start, end)
                    && (elemTemplate == null || ef.Template == elemTemplate)
                    && (nameFilter == null || AFStore.Like(ef.Name, nameFilter))
                    && (referencedElementNameFilter == null || AFStore.Like(ef.PrimaryReferencedElement?.Name, referencedElementNameFilter))
                    && (elemCategory == null || ef.Categories.Contains(elemCategory)));
                frames = sortField == AFSortField.Name
                    ? (sortOrder == AFSortOrder.Descending ? frames.OrderByDescending(f => f.Name) : frames.OrderBy(f => f.Name))
                    : (sortOrder == AFSortOrder.Descending ? frames.OrderByDescending(f => f.StartTime) : frames.OrderBy(f => f.StartTime));
                var list = new AFAttributeList();
                list.AddRange(frames.Select(f => f.Attributes.FindByPath(attributeNameFilter))
                    .Where(a => a != null && (attrCategory == null || a.Categories.Contains(attrCategory)))
                    .Skip(startIndex).Take(maxCount));
                return list;
            }
        }
    }

    public class AFAttributes : AFNamedCollection<AFAttribute>
    {
        public AFValues GetValue() => AFValues.Of(this);

        /// <summary>Finds "A", "|A" or "|A|B" (a child of A).</summary>
        internal AFAttribute FindByPath(string path)
        {
            if (string.IsNullOrEmpty(path)) return null;
            AFAttributes level = this;
            AFAttribute found = null;
            foreach (var part in path.TrimStart('|').Split('|'))
            {
                found = level?[part];
                if (found == null) return null;
                level = found.Attributes;
            }
            return found;
        }
    }

    public class AFAttributeList : List<AFAttribute>
    {
        public AFValues GetValue() => AFValues.Of(this);
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class AFValue
    {
        public AFValue() { }

        public AFValue(object value) { Value = value; }

        public AFValue(AFAttribute attribute, object value, AFTime timestamp)
        {
            Attribute = attribute;
            Value = value;
            Timestamp = timestamp;
        }

        internal static AFValue NoData(AFAttribute attribute, AFTime timestamp)
            => new AFValue(attribute, "No Data", timestamp) { IsNoData = true };

        internal bool IsNoData { get; private set; }

        [JsonProperty] public object Value { get; set; }
        public AFAttribute Attribute { get; set; }
        [JsonProperty] public AFTime Timestamp { get; set; }
        [JsonProperty] public bool IsGood => !IsNoData;

        public int ValueAsInt32() => Convert.ToInt32(Value, CultureInfo.CurrentCulture);

        public override string ToString() => IsNoData ? "No Data" : Convert.ToString(Value, CultureInfo.CurrentCulture) ?? "";
    }

    public class AFValues : List<AFValue>
    {
        /// <summary>The current values of the attributes, in their order.</summary>
        internal static AFValues Of(IEnumerable<AFAttribute> attributes)
        {
            var values = new AFValues();
            values.AddRange(attributes.Select(a => a.GetValue()));
            return values;
        }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class AFTable : AFObject
    {
        internal AFTable(AFDatabase database, string name)
        {
            Database = database;
            Name = name;
            Table = new DataTable(name);
            Security = new AFSecurity(database.PISystem);
        }

        public AFDatabase Database { get; }
        /// <summary>The live table: callers edit it and check the database in.</summary>
        public DataTable Table { get; }
        public AFSecurity Security { get; }

        /// <summary>Keeps pending edits and the same DataTable instance.</summary>
        public void Refresh() { }
    }

    public class AFTables : AFNamedCollection<AFTable> { }

    public class AFFile
    {
        public string Name { get; set; }
        internal byte[] Content;

        /// <summary>
        /// In this stub the whole file is read into memory and only its file name is kept, while
        /// the AF SDK uploads the file to the AF server.
        /// </summary>
        public void Upload(string path)
        {
            Content = File.ReadAllBytes(path);
            Name = Path.GetFileName(path);
        }

        public override string ToString() => Name;
    }
}

namespace OSIsoft.AF.UnitsOfMeasure
{
    /// <summary>A unit of measure; no conversion is used.</summary>
    public class UOM
    {
        public string Name { get; set; }
        public override string ToString() => Name;
    }
}
