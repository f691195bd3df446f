// Stand-in for the PI AF server's stored content: reads the starting AF content from AFData.xml, found
// beside this assembly (or in the application's bin folder), into the in-memory store.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using OSIsoft.AF.Analysis;
using OSIsoft.AF.Asset;
using OSIsoft.AF.EventFrame;
using OSIsoft.AF.PI;
using OSIsoft.AF.Time;

namespace OSIsoft.AF
{
    /// <summary>
    /// The file holds &lt;AF&gt; with &lt;PIServer name/&gt; and &lt;PISystem name&gt; elements. A PISystem holds
    /// &lt;Identity name description/&gt;, &lt;Mapping account identity description/&gt; and &lt;Database name&gt;.
    /// A Database holds, in this order of use: &lt;ElementCategory name/&gt;, &lt;AttributeCategory name/&gt;,
    /// &lt;Table name&gt; with &lt;Column name type/&gt; and &lt;Row&gt;&lt;C&gt;value&lt;/C&gt;...&lt;/Row&gt; (an empty &lt;C/&gt; is null),
    /// &lt;ElementTemplate name base categories instanceType namingPattern&gt; with nested
    /// &lt;AttributeTemplate name type categories default hidden manual table keyColumn resultColumn&gt;,
    /// &lt;Element name template categories&gt; with &lt;Attribute name type value/&gt; and nested elements,
    /// &lt;EventFrame name template element start end locked&gt; with &lt;Value attribute="A|B"&gt;text&lt;/Value&gt;
    /// and &lt;Annotation creator&gt;text&lt;/Annotation&gt;, and &lt;Analysis name categories/&gt;.
    /// &lt;Right identity rights="Read,Write"/&gt; inside a Database, ElementTemplate, Table or Element grants
    /// rights on it. Names in "categories" are separated by ';'; types are .NET names without "System.";
    /// start and end are AF time strings ("2023-04-02T08:00:00" in local time, or "t-2d+8h"; no end is an open frame).
    /// </summary>
    internal static class AFDataLoader
    {
        internal const string FileName = "AFData.xml";
        internal static readonly List<PIServer> PIServers = new List<PIServer>();

        internal static List<PISystem> Load()
        {
            var path = new[] { Path.GetDirectoryName(new Uri(typeof(AFDataLoader).Assembly.CodeBase).LocalPath), AppDomain.CurrentDomain.RelativeSearchPath, AppDomain.CurrentDomain.BaseDirectory }
                .Where(d => !string.IsNullOrEmpty(d))
                .Select(d => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, d, FileName))
                .FirstOrDefault(File.Exists)
                ?? throw new FileNotFoundException("The AF content file was not found beside the AF SDK stand-in.", FileName);
            var root = XDocument.Load(path).Root;
            PIServers.AddRange(root.Elements("PIServer").Select(e => new PIServer((string)e.Attribute("name"))));
            return root.Elements("PISystem").Select(LoadSystem).ToList();
        }

        private static PISystem LoadSystem(XElement x)
        {
            var system = new PISystem((string)x.Attribute("name"));
            foreach (var i in x.Elements("Identity"))
                system.SecurityIdentities.Add((string)i.Attribute("name")).Description = (string)i.Attribute("description");
            foreach (var m in x.Elements("Mapping"))
                system.SecurityMappings.Load((string)m.Attribute("name"), new System.Security.Principal.NTAccount((string)m.Attribute("account")),
                    system.SecurityIdentities[(string)m.Attribute("identity")]).Description = (string)m.Attribute("description");
            foreach (var d in x.Elements("Database"))
                system.Databases.AddItem(LoadDatabase(system, d));
            return system;
        }

        private static AFDatabase LoadDatabase(PISystem system, XElement x)
        {
            var db = new AFDatabase(system, (string)x.Attribute("name"));
            foreach (var c in x.Elements("ElementCategory")) db.ElementCategories.AddItem(new AFCategory((string)c.Attribute("name")));
            foreach (var c in x.Elements("AttributeCategory")) db.AttributeCategories.AddItem(new AFCategory((string)c.Attribute("name")));
            foreach (var t in x.Elements("Table")) db.Tables.AddItem(LoadTable(db, t));
            foreach (var t in x.Elements("ElementTemplate")) db.ElementTemplates.AddItem(LoadTemplate(db, t));
            foreach (var t in x.Elements("ElementTemplate"))
                if (t.Attribute("base") != null) db.ElementTemplates[(string)t.Attribute("name")].BaseTemplate = db.ElementTemplates[(string)t.Attribute("base")];
            foreach (var e in x.Elements("Element")) db.Elements.AddItem(LoadElement(db, e, null));
            foreach (var e in x.Elements("EventFrame")) LoadEventFrame(db, e);
            foreach (var a in x.Elements("Analysis"))
            {
                var analysis = new AFAnalysis((string)a.Attribute("name"));
                AddCategories(analysis.Categories, a, db.ElementCategories);
                db.Analyses.Add(analysis);
            }
            Grant(system, db.Security, x);
            foreach (var t in x.Elements("ElementTemplate")) Grant(system, db.ElementTemplates[(string)t.Attribute("name")].Security, t);
            foreach (var t in x.Elements("Table")) Grant(system, db.Tables[(string)t.Attribute("name")].Security, t);
            return db;
        }

        private static void Grant(PISystem system, AFSecurity security, XElement x)
        {
            foreach (var r in x.Elements("Right"))
                security.Grant(system.SecurityIdentities[(string)r.Attribute("identity")]
                    ?? throw new InvalidDataException($"Unknown identity {(string)r.Attribute("identity")}"),
                    (AFSecurityRights)System.Enum.Parse(typeof(AFSecurityRights), (string)r.Attribute("rights")), AFSecurityRights.None);
        }

        private static Type TypeOf(XElement x) => Type.GetType("System." + ((string)x.Attribute("type") ?? "String"), true);

        private static void AddCategories(AFCategories target, XElement x, AFCategories known)
        {
            foreach (var name in ((string)x.Attribute("categories") ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var category = known[name.Trim()];
                if (category == null) known.AddItem(category = new AFCategory(name.Trim()));
                target.AddItem(category);
            }
        }

        private static AFTable LoadTable(AFDatabase db, XElement x)
        {
            var table = new AFTable(db, (string)x.Attribute("name"));
            foreach (var c in x.Elements("Column")) table.Table.Columns.Add((string)c.Attribute("name"), TypeOf(c));
            foreach (var r in x.Elements("Row"))
            {
                var row = table.Table.NewRow();
                var cells = r.Elements("C").ToList();
                for (int i = 0; i < cells.Count && i < table.Table.Columns.Count; i++)
                    row[i] = cells[i].IsEmpty ? (object)DBNull.Value : AFAttribute.ConvertTo(cells[i].Value, table.Table.Columns[i].DataType);
                table.Table.Rows.Add(row);
            }
            table.Table.AcceptChanges();
            return table;
        }

        private static AFElementTemplate LoadTemplate(AFDatabase db, XElement x)
        {
            var template = new AFElementTemplate(db, (string)x.Attribute("name"))
            {
                Description = (string)x.Attribute("description"),
                NamingPattern = (string)x.Attribute("namingPattern"),
                InstanceType = (string)x.Attribute("instanceType") == "AFEventFrame" ? typeof(AFEventFrame) : typeof(AFElement)
            };
            AddCategories(template.Categories, x, db.ElementCategories);
            foreach (var a in x.Elements("AttributeTemplate")) template.AttributeTemplates.AddItem(LoadAttributeTemplate(db, a));
            return template;
        }

        private static AFAttributeTemplate LoadAttributeTemplate(AFDatabase db, XElement x)
        {
            var t = new AFAttributeTemplate(db, (string)x.Attribute("name"), TypeOf(x))
            {
                Description = (string)x.Attribute("description"),
                IsHidden = (bool?)x.Attribute("hidden") ?? false,
                IsManualDataEntry = (bool?)x.Attribute("manual") ?? false
            };
            if (x.Attribute("default") != null) t.DefaultValue = AFAttribute.ConvertTo((string)x.Attribute("default"), t.Type);
            if (x.Attribute("table") != null)
                t.DataReference = new AFTableLookupDataReference
                {
                    Table = (string)x.Attribute("table"),
                    KeyColumn = (string)x.Attribute("keyColumn") ?? "ID",
                    ResultColumn = (string)x.Attribute("resultColumn") ?? "Nome"
                };
            AddCategories(t.Categories, x, db.AttributeCategories);
            foreach (var c in x.Elements("AttributeTemplate")) t.AttributeTemplates.AddItem(LoadAttributeTemplate(db, c));
            return t;
        }

        private static AFElement LoadElement(AFDatabase db, XElement x, AFElement parent)
        {
            var element = new AFElement(db, (string)x.Attribute("name"), db.ElementTemplates[(string)x.Attribute("template") ?? ""], parent)
            {
                Description = (string)x.Attribute("description")
            };
            if (x.Attribute("id") != null) element.ID = (Guid)x.Attribute("id");
            AddCategories(element.Categories, x, db.ElementCategories);
            foreach (var a in x.Elements("Attribute"))
            {
                var attribute = element.Attributes[(string)a.Attribute("name")];
                if (attribute == null) element.Attributes.AddItem(attribute = new AFAttribute(element, (string)a.Attribute("name"), TypeOf(a)));
                if (a.Attribute("value") != null) attribute.Store((string)a.Attribute("value"), default);
            }
            foreach (var c in x.Elements("Element")) element.Elements.AddItem(LoadElement(db, c, element));
            Grant(db.PISystem, element.Security, x);
            return element;
        }

        private static void LoadEventFrame(AFDatabase db, XElement x)
        {
            var template = db.ElementTemplates[(string)x.Attribute("template")]
                ?? throw new InvalidDataException($"Unknown template {(string)x.Attribute("template")}");
            var ef = new AFEventFrame(db, (string)x.Attribute("name"), template) { IsLocked = (bool?)x.Attribute("locked") ?? false };
            if (x.Attribute("id") != null) ef.ID = (Guid)x.Attribute("id");
            ef.SetStartTime(new AFTime((string)x.Attribute("start")));
            ef.SetEndTime(x.Attribute("end") == null ? null : (object)new AFTime((string)x.Attribute("end")));
            var element = (string)x.Attribute("element");
            if (element != null) ef.PrimaryReferencedElement = db.AllElements().FirstOrDefault(e => e.GetPath().EndsWith(@"\" + element, StringComparison.OrdinalIgnoreCase));
            foreach (var v in x.Elements("Value"))
                (ef.Attributes.FindByPath((string)v.Attribute("attribute")) ?? throw new InvalidDataException($"Unknown attribute {(string)v.Attribute("attribute")} of {ef.Name}"))
                    .Store(v.Value, ef.StartTime);
            foreach (var a in x.Elements("Annotation"))
                new Data.AFAnnotation(ef) { Value = a.Value, Creator = (string)a.Attribute("creator") }.Save();
            ef.CheckIn();
        }
    }
}
