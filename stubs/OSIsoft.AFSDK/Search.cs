// Stand-in for the PI AF SDK (OSIsoft.AF.Search): search tokens and the event-frame, element and analysis
// searches, evaluated over the in-memory store.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using OSIsoft.AF.Analysis;
using OSIsoft.AF.Asset;
using OSIsoft.AF.EventFrame;
using OSIsoft.AF.Time;

namespace OSIsoft.AF.Search
{
    public enum AFSearchFilter { ID, EventFrameID, Name, Template, TemplateName, Category, ElementCategory, Root, AllDescendants, Value, AttributeValue, Attribute, Start, End }

    public enum AFSearchOperator { Equal, NotEqual, IsIn, AnyIn, Like, Contains, ContainsCaseSensitive, LessThan, LessThanOrEqual, GreaterThan, GreaterThanOrEqual }

    public enum AFSearchMode { Overlapped, Inclusive }

    public enum AFSearchValueType { None, String, Numeric, Boolean, DateTime }

    /// <summary>One condition of a search; all the conditions of a search must hold.</summary>
    public abstract class AFSearchTokenBase
    {
        internal AFSearchFilter Filter;
        internal AFSearchOperator Operator;
        internal string[] Values;
        internal string Path;
        internal AFTime Time;

        internal string Value => Values.FirstOrDefault();

        /// <summary>Compares a text with the token's values by its operator; search values escape "\" as "\\".</summary>
        internal bool Compare(string text)
        {
            if (text == null) return false;
            var values = Values.Select(v => v?.Replace(@"\\", @"\")).ToArray();
            switch (Operator)
            {
                case AFSearchOperator.IsIn:
                case AFSearchOperator.AnyIn:
                    return values.Any(v => string.Equals(text, v, StringComparison.OrdinalIgnoreCase));
                case AFSearchOperator.NotEqual:
                    return !string.Equals(text, values[0], StringComparison.OrdinalIgnoreCase);
                case AFSearchOperator.Like:
                    return AFStore.Like(text, values[0]);
                case AFSearchOperator.Contains:
                    return text.IndexOf(values[0] ?? "", StringComparison.OrdinalIgnoreCase) >= 0;
                case AFSearchOperator.ContainsCaseSensitive:
                    return text.IndexOf(values[0] ?? "", StringComparison.Ordinal) >= 0;
                // LessThan, GreaterThan and the other ordering operators fall through to this
                // case-insensitive text equality here, unlike the SDK, which compares the value in
                // order against the token.
                default:
                    return string.Equals(text, values[0], StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>Whether an event frame or element meets this condition.</summary>
        internal bool Matches(AFBaseElement item)
        {
            switch (Filter)
            {
                case AFSearchFilter.ID:
                case AFSearchFilter.EventFrameID:
                    return Values.Any(v => Guid.TryParse(v, out var id) && id == item.ID);
                case AFSearchFilter.Name:
                    return Operator == AFSearchOperator.IsIn || Operator == AFSearchOperator.AnyIn ? Compare(item.Name) : AFStore.Like(item.Name, Value);
                case AFSearchFilter.Template:
                case AFSearchFilter.TemplateName:
                    return item.Template != null && Compare(item.Template.Name);
                case AFSearchFilter.Category:
                case AFSearchFilter.ElementCategory:
                    return item.Categories.Any(c => Compare(c.Name));
                case AFSearchFilter.Start:
                    return item is AFEventFrame start && Order(start.StartTime);
                case AFSearchFilter.End:
                    return item is AFEventFrame end && Order(end.EndTime);
                case AFSearchFilter.Value:
                case AFSearchFilter.AttributeValue:
                case AFSearchFilter.Attribute:
                    var value = item.Attributes.FindByPath(Path)?.GetValue();
                    return value != null && value.IsGood && Compare(value.ToString());
                default:
                    return true;
            }
        }

        private bool Order(AFTime t)
        {
            switch (Operator)
            {
                case AFSearchOperator.LessThan: return t < Time;
                case AFSearchOperator.LessThanOrEqual: return t <= Time;
                case AFSearchOperator.GreaterThan: return t > Time;
                case AFSearchOperator.GreaterThanOrEqual: return t >= Time;
                default: return t == Time;
            }
        }
    }

    public class AFSearchToken : AFSearchTokenBase
    {
        public AFSearchToken(AFSearchFilter filter, string value, string path = null) : this(filter, AFSearchOperator.Equal, value, path) { }

        public AFSearchToken(AFSearchFilter filter, AFSearchOperator searchOperator, string value, string path = null)
            : this(filter, searchOperator, new[] { value }, path) { }

        public AFSearchToken(AFSearchFilter filter, AFSearchOperator searchOperator, string[] values, string path = null)
        {
            Filter = filter;
            Operator = searchOperator;
            Values = values ?? new string[0];
            Path = path;
        }

        internal static AFSearchToken ForTime(AFSearchFilter filter, AFSearchOperator op, AFTime time)
            => new AFSearchToken(filter, op, time.UtcTime.ToString("o", CultureInfo.InvariantCulture)) { Time = time };
    }

    public class AFSearchFilterToken : AFSearchTokenBase
    {
        public AFSearchFilterToken(AFSearchFilter filter, string value, AFSearchOperator searchOperator = AFSearchOperator.Equal)
        {
            Filter = filter;
            Operator = searchOperator;
            Values = new[] { value };
        }
    }

    /// <summary>A condition on an attribute's value; the path is "|Name", "Name" or "|Parent|Child".</summary>
    public class AFSearchValueToken : AFSearchFilterToken
    {
        /// <summary>
        /// The value type and its qualifier are dropped in this stub, so attribute values are
        /// always compared as text; the SDK uses the value type to compare numbers, booleans and
        /// times.
        /// </summary>
        public AFSearchValueToken(string path, string value, AFSearchOperator searchOperator = AFSearchOperator.Equal, AFSearchValueType valueType = AFSearchValueType.None, string valueTypeQualifier = null)
            : base(AFSearchFilter.Value, value, searchOperator)
        {
            Path = path;
        }
    }

    /// <summary>Finds the checked-in event frames of a database that meet every token, ordered by start time.</summary>
    public class AFEventFrameSearch : IDisposable
    {
        private readonly AFDatabase database;
        private readonly List<AFSearchTokenBase> tokens;

        public AFEventFrameSearch(AFDatabase database, string name, IEnumerable<AFSearchTokenBase> tokens)
        {
            this.database = database;
            this.tokens = tokens.ToList();
        }

        /// <summary>Only the time window is kept as tokens; the query string is not read.</summary>
        public AFEventFrameSearch(AFDatabase database, string name, AFSearchMode searchMode, AFTime startTime, AFTime endTime, string query = null)
        {
            this.database = database;
            tokens = searchMode == AFSearchMode.Inclusive
                ? new List<AFSearchTokenBase> { AFSearchToken.ForTime(AFSearchFilter.Start, AFSearchOperator.GreaterThanOrEqual, startTime), AFSearchToken.ForTime(AFSearchFilter.End, AFSearchOperator.LessThanOrEqual, endTime) }
                : new List<AFSearchTokenBase> { AFSearchToken.ForTime(AFSearchFilter.Start, AFSearchOperator.LessThan, endTime), AFSearchToken.ForTime(AFSearchFilter.End, AFSearchOperator.GreaterThan, startTime) };
        }

        public IList<AFSearchToken> Tokens => tokens.OfType<AFSearchToken>().ToList();
        public IEnumerable<AFSearchTokenBase> TokenCollection => tokens.ToList();
        public bool ThrowOnError { get; set; }
        /// <summary>
        /// These cache settings are stored and never read, and searches in this stub keep no cache,
        /// whereas the SDK uses CacheTimeout to hold search results between calls for paging.
        /// </summary>
        public TimeSpan CacheTimeout { get; set; }
        public TimeSpan CacheInterval { get; set; }

        /// <summary>
        /// The pageSize and fullLoad arguments are ignored, and every match is gathered at once
        /// under the store lock; the SDK fetches results from the server page by page.
        /// </summary>
        public IEnumerable<AFEventFrame> FindEventFrames(int startIndex = 0, bool fullLoad = false, int pageSize = 0)
        {
            lock (AFStore.Sync)
                return database.EventFrames.Where(ef => ef.CheckedIn && tokens.All(t => t.Matches(ef)))
                    .OrderBy(ef => ef.StartTime).ThenBy(ef => ef.Name).Skip(startIndex).ToList();
        }

        public IEnumerable<AFEventFrame> FindObjects(int startIndex = 0, bool fullLoad = false, int pageSize = 0) => FindEventFrames(startIndex, fullLoad, pageSize);

        public void Dispose() { }
    }

    /// <summary>
    /// Finds elements by tokens, or by a query of terms joined by "|": Name:'pattern', Template:'name',
    /// Template:IN('a'; 'b') and Category:'name'.
    /// </summary>
    public class AFElementSearch : IDisposable
    {
        private readonly AFDatabase database;
        private readonly List<AFSearchTokenBase> tokens;

        public AFElementSearch(AFDatabase database, string name, IList<AFSearchToken> tokens)
        {
            this.database = database;
            this.tokens = tokens.Cast<AFSearchTokenBase>().ToList();
        }

        public AFElementSearch(AFDatabase database, string name, string query)
        {
            this.database = database;
            tokens = ParseQuery(query);
        }

        public bool ThrowOnError { get; set; }
        public TimeSpan CacheTimeout { get; set; }
        public TimeSpan CacheInterval { get; set; }

        internal static List<AFSearchTokenBase> ParseQuery(string query)
        {
            var result = new List<AFSearchTokenBase>();
            foreach (Match term in Regex.Matches(query ?? "", @"(?:[^|'(]|'[^']*'|\([^)]*\))+"))
            {
                var m = Regex.Match(term.Value.Trim(), @"^(\w+):\s*(?:IN\((.*)\)|'([^']*)'|(\S+))$", RegexOptions.IgnoreCase);
                if (!m.Success) throw new ArgumentException($"The search query term '{term.Value}' is not valid.");
                var filter = (AFSearchFilter)System.Enum.Parse(typeof(AFSearchFilter), m.Groups[1].Value, true);
                if (m.Groups[2].Success)
                {
                    var values = Regex.Matches(m.Groups[2].Value, @"'([^']*)'").Cast<Match>().Select(x => x.Groups[1].Value).ToArray();
                    result.Add(new AFSearchToken(filter, AFSearchOperator.IsIn, values));
                }
                else
                {
                    var value = m.Groups[3].Success ? m.Groups[3].Value : m.Groups[4].Value;
                    result.Add(new AFSearchToken(filter, value.Contains("*") || value.Contains("?") ? AFSearchOperator.Like : AFSearchOperator.Equal, value));
                }
            }
            return result;
        }

        /// <summary>
        /// As with event frames, pageSize and fullLoad are ignored and all matches come back in one
        /// list.
        /// </summary>
        public IEnumerable<AFElement> FindElements(int startIndex = 0, bool fullLoad = false, int pageSize = 0)
        {
            lock (AFStore.Sync)
            {
                var root = tokens.FirstOrDefault(t => t.Filter == AFSearchFilter.Root);
                var all = tokens.FirstOrDefault(t => t.Filter == AFSearchFilter.AllDescendants);
                bool allDescendants = all == null || !string.Equals(all.Value, "False", StringComparison.OrdinalIgnoreCase);
                IEnumerable<AFElement> candidates;
                if (root == null || string.IsNullOrEmpty(root.Value))
                    candidates = allDescendants ? database.AllElements() : database.Elements.Items;
                else
                {
                    var start = FindByPath(root.Value);
                    candidates = start == null ? Enumerable.Empty<AFElement>()
                        : allDescendants ? Descendants(start) : start.Elements.Items;
                }
                return candidates.Where(e => tokens.All(t => t.Matches(e))).Skip(startIndex).ToList();
            }
        }

        public IEnumerable<AFElement> FindObjects(int startIndex = 0, bool fullLoad = false, int pageSize = 0) => FindElements(startIndex, fullLoad, pageSize);

        public void Dispose() { }

        private static IEnumerable<AFElement> Descendants(AFElement element)
            => element.Elements.Items.SelectMany(e => new[] { e }.Concat(Descendants(e)));

        /// <summary>Reads a full path (\\Server\Database\A\B) or one relative to the database (A\B).</summary>
        private AFElement FindByPath(string path)
        {
            var parts = path.TrimStart('\\').Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            if (path.StartsWith(@"\\") && parts.Count >= 2) parts.RemoveRange(0, 2);
            AFElement found = null;
            AFElements level = database.Elements;
            foreach (var part in parts)
            {
                found = level[part];
                if (found == null) return null;
                level = found.Elements;
            }
            return found;
        }
    }

    /// <summary>Finds analyses by a query such as Category:'CRM' or Name:'pattern'.</summary>
    public class AFAnalysisSearch : IDisposable
    {
        private readonly AFDatabase database;
        private readonly List<AFSearchTokenBase> tokens;

        public AFAnalysisSearch(AFDatabase database, string name, string query)
        {
            this.database = database;
            tokens = AFElementSearch.ParseQuery(query);
        }

        public TimeSpan CacheTimeout { get; set; }

        private List<AFAnalysis> Find()
        {
            lock (AFStore.Sync)
                return database.Analyses.Where(a => tokens.All(t =>
                    t.Filter == AFSearchFilter.Category ? a.Categories.Any(c => t.Compare(c.Name))
                    : t.Filter == AFSearchFilter.Name ? AFStore.Like(a.Name, t.Value) : true)).ToList();
        }

        public int GetTotalCount() => Find().Count;

        public IEnumerable<AFAnalysis> FindObjects(int startIndex = 0, bool fullLoad = false, int pageSize = 0) => Find().Skip(startIndex).ToList();

        public void Dispose() { }
    }
}
