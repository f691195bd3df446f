// Stand-in for the PI AF SDK (namespace OSIsoft.AF): the PI System registry, databases, categories and
// named collections, kept in one process-wide in-memory store loaded from AFData.xml.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using OSIsoft.AF.Analysis;
using OSIsoft.AF.Asset;
using OSIsoft.AF.EventFrame;
using OSIsoft.AF.Time;

namespace OSIsoft.AF
{
    /// <summary>The one store of the process; every AF object hangs from it, and one lock guards it.</summary>
    internal static class AFStore
    {
        internal static readonly object Sync = new object();
        private static List<PISystem> systems;

        internal static List<PISystem> Systems
        {
            get
            {
                lock (Sync)
                {
                    return systems ?? (systems = AFDataLoader.Load());
                }
            }
        }

        /// <summary>AF wildcard match: * and ?, case-insensitive; without wildcards it is equality.</summary>
        internal static bool Like(string text, string pattern)
        {
            if (text == null || pattern == null) return false;
            var regex = "^" + Regex.Escape(pattern).Replace(@"\*", ".*").Replace(@"\?", ".") + "$";
            return Regex.IsMatch(text, regex, RegexOptions.IgnoreCase | RegexOptions.Singleline);
        }
    }

    /// <summary>Base of the named AF objects.</summary>
    [JsonObject(MemberSerialization.OptIn)]
    public abstract class AFObject
    {
        [JsonProperty] public Guid ID { get; internal set; } = Guid.NewGuid();
        [JsonProperty] public virtual string Name { get; set; }
        public override string ToString() => Name;
    }

    /// <summary>A collection of AF objects with lookups by name and ID that give null when nothing matches.</summary>
    public class AFNamedCollection<T> : ICollection<T> where T : AFObject
    {
        internal readonly List<T> Items = new List<T>();

        public int Count { get { lock (AFStore.Sync) return Items.Count; } }

        public T this[string name]
        {
            get { lock (AFStore.Sync) return name == null ? null : Items.FirstOrDefault(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase)); }
        }

        public T this[Guid id]
        {
            get { lock (AFStore.Sync) return Items.FirstOrDefault(x => x.ID == id); }
        }

        public bool Contains(T item) { lock (AFStore.Sync) return item != null && Items.Any(x => x.ID == item.ID || string.Equals(x.Name, item.Name, StringComparison.OrdinalIgnoreCase)); }

        internal void AddItem(T item) { lock (AFStore.Sync) Items.Add(item); }

        public IEnumerator<T> GetEnumerator() { lock (AFStore.Sync) return Items.ToList().GetEnumerator(); }
        bool ICollection<T>.IsReadOnly => false;
        void ICollection<T>.Add(T item) => AddItem(item);
        void ICollection<T>.Clear() { lock (AFStore.Sync) Items.Clear(); }
        bool ICollection<T>.Remove(T item) { lock (AFStore.Sync) return Items.Remove(item); }
        void ICollection<T>.CopyTo(T[] array, int index) { lock (AFStore.Sync) Items.CopyTo(array, index); }
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class PISystems : AFNamedCollection<PISystem>
    {
        public PISystems()
        {
            Items.AddRange(AFStore.Systems);
        }
    }

    public class AFConnectionInfo
    {
        public bool IsConnected { get; internal set; }
    }

    public class AFDatabases : AFNamedCollection<AFDatabase> { }

    public class PISystem : AFObject
    {
        internal PISystem(string name)
        {
            Name = name;
            SecurityIdentities.System = this;
        }

        public AFDatabases Databases { get; } = new AFDatabases();
        public AFConnectionInfo ConnectionInfo { get; } = new AFConnectionInfo();
        public AFSecurityIdentities SecurityIdentities { get; } = new AFSecurityIdentities();
        public AFSecurityMappings SecurityMappings { get; } = new AFSecurityMappings();
        public AFAnalysisService AnalysisService { get; } = new AFAnalysisService();
        public string CurrentUserIdentityString { get; private set; } = Environment.UserName;

        /// <summary>
        /// This stub only sets the connected flag; the SDK's Connect opens a connection to the AF
        /// server and throws when it cannot reach it.
        /// </summary>
        public void Connect() { ConnectionInfo.IsConnected = true; }

        /// <summary>
        /// The credential is not checked here: any credential, or null, marks the system connected,
        /// and a null credential keeps the process user name, whereas the SDK authenticates the
        /// credential against the server.
        /// </summary>
        public void Connect(NetworkCredential credential)
        {
            ConnectionInfo.IsConnected = true;
            CurrentUserIdentityString = credential?.UserName ?? Environment.UserName;
        }

        /// <summary>Identities and mappings are live in the store; checking in has nothing left to write.</summary>
        public void CheckIn() { }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class AFDatabase : AFObject
    {
        internal AFDatabase(PISystem system, string name)
        {
            PISystem = system;
            Name = name;
            Security = new AFSecurity(system)
            {
                Children = () => ElementTemplates.Items.Select(t => t.Security).Concat(Tables.Items.Select(t => t.Security))
                    .Concat(AllElements().Select(e => e.Security))
            };
        }

        public PISystem PISystem { get; }
        public AFTables Tables { get; } = new AFTables();
        public AFElementTemplates ElementTemplates { get; } = new AFElementTemplates();
        public AFCategories ElementCategories { get; } = new AFCategories();
        public AFCategories AttributeCategories { get; } = new AFCategories();
        public AFElements Elements { get; } = new AFElements();
        public AFSecurity Security { get; }
        public string UniqueID => ID.ToString();

        internal readonly List<AFEventFrame> EventFrames = new List<AFEventFrame>();
        internal readonly List<AFAnalysis> Analyses = new List<AFAnalysis>();

        /// <summary>Keeps pending edits and the same table instances, as the SDK's Refresh does.</summary>
        public void Refresh() { }

        /// <summary>Commits every event frame created in this database; tables and values are live.</summary>
        public void CheckIn()
        {
            lock (AFStore.Sync)
            {
                foreach (var ef in EventFrames) ef.CheckedIn = true;
            }
        }

        internal IEnumerable<AFElement> AllElements()
        {
            var stack = new Stack<AFElement>(Elements.Items.AsEnumerable().Reverse());
            while (stack.Count > 0)
            {
                var e = stack.Pop();
                yield return e;
                foreach (var c in e.Elements.Items.AsEnumerable().Reverse()) stack.Push(c);
            }
        }
    }

    public class AFCategory : AFObject
    {
        public AFCategory() { }
        internal AFCategory(string name) { Name = name; }
    }

    /// <summary>Categories of an object, matched by name.</summary>
    public class AFCategories : AFNamedCollection<AFCategory>
    {
        internal string Joined() { lock (AFStore.Sync) return string.Join(";", Items.Select(x => x.Name)); }
    }

    public enum AFSortField { Name, StartTime, EndTime, ID }

    public enum AFSortOrder { Ascending, Descending }

    public class AFErrors<T>
    {
        public bool HasErrors => Errors.Count > 0 || PIServerErrors.Count > 0 || PISystemErrors.Count > 0;
        public IDictionary<T, Exception> Errors { get; } = new Dictionary<T, Exception>();
        public IDictionary<PI.PIServer, Exception> PIServerErrors { get; } = new Dictionary<PI.PIServer, Exception>();
        public IDictionary<PISystem, Exception> PISystemErrors { get; } = new Dictionary<PISystem, Exception>();
    }

    /// <summary>Resolves %TEMPLATE%, %ELEMENT%, %STARTTIME[:fmt]%, %ENDTIME[:fmt]% and %@Attribute% into the object's name.</summary>
    public static class AFNameSubstitution
    {
        public static bool ResolveName(AFObject item, string name, IFormatProvider provider = null)
        {
            if (!(item is AFEventFrame ef) || string.IsNullOrEmpty(name)) return false;
            provider = provider ?? System.Globalization.CultureInfo.CurrentCulture;
            string resolved = Regex.Replace(name, @"%(@[^%]+|[A-Za-z]+)(?::([^%]*))?%", m =>
            {
                string key = m.Groups[1].Value, format = m.Groups[2].Success ? m.Groups[2].Value : null;
                if (key.StartsWith("@"))
                {
                    var attribute = ef.Attributes.FindByPath(key.Substring(1));
                    return attribute == null ? "" : attribute.GetValue().ToString();
                }
                switch (key.ToUpperInvariant())
                {
                    case "TEMPLATE": return ef.Template?.Name ?? "";
                    case "ELEMENT": return ef.PrimaryReferencedElement?.Name ?? "";
                    case "STARTTIME": return Format(ef.StartTime, format, provider);
                    case "ENDTIME": return ef.EndTime.UtcTime == DateTime.MaxValue ? "" : Format(ef.EndTime, format, provider);
                    default: return m.Value;
                }
            });
            ef.Name = resolved;
            return true;
        }

        private static string Format(AFTime time, string format, IFormatProvider provider)
            => format == null ? time.LocalTime.ToString(provider) : time.LocalTime.ToString(format, provider);
    }
}
