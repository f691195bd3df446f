// Stand-in for the PI AF SDK (OSIsoft.AF.EventFrame): event frames kept in the in-memory store.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using OSIsoft.AF.Analysis;
using OSIsoft.AF.Asset;
using OSIsoft.AF.Data;
using OSIsoft.AF.Search;
using OSIsoft.AF.Time;

namespace OSIsoft.AF.EventFrame
{
    /// <summary>
    /// An event frame: created from a template with its attributes and their defaults, hidden from searches
    /// until checked in; an open frame ends at DateTime.MaxValue.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class AFEventFrame : AFBaseElement
    {
        internal readonly List<AFAnnotation> Annotations = new List<AFAnnotation>();
        internal bool CheckedIn;

        public AFEventFrame(AFDatabase database, string name, AFElementTemplate template) : base(database)
        {
            if (database == null) throw new ArgumentNullException(nameof(database));
            Name = name;
            Template = template;
            if (template != null)
            {
                foreach (var c in template.Categories) Categories.AddItem(c);
                AddAttributesFrom(template);
            }
            lock (AFStore.Sync) database.EventFrames.Add(this);
        }

        [JsonProperty] public AFTime StartTime { get; private set; } = AFTime.Now;
        [JsonProperty] public AFTime EndTime { get; private set; } = new AFTime(DateTime.MaxValue);
        public TimeSpan Duration => (EndTime.UtcTime == DateTime.MaxValue ? DateTime.UtcNow : EndTime.UtcTime) - StartTime.UtcTime;
        [JsonProperty] public AFElementType Type => Template?.Type ?? AFElementType.None;
        public AFElement PrimaryReferencedElement { get; set; }
        public AFAnalysis Analysis { get; internal set; }
        [JsonProperty] public bool IsLocked { get; internal set; }

        public void SetStartTime(object time) { lock (AFStore.Sync) StartTime = new AFTime(time); }

        /// <summary>A null end leaves the frame open.</summary>
        public void SetEndTime(object time) { lock (AFStore.Sync) EndTime = time == null ? new AFTime(DateTime.MaxValue) : new AFTime(time); }

        public void Unlock() { lock (AFStore.Sync) IsLocked = false; }
        public void CheckOut() { }
        public void CheckIn() { lock (AFStore.Sync) CheckedIn = true; }
        public void Refresh() { }

        /// <summary>Table Lookup values are read live from their tables, so there is nothing to freeze.</summary>
        public void CaptureValues() { }

        public IList<AFAnnotation> GetAnnotations() { lock (AFStore.Sync) return Annotations.ToList(); }

        /// <summary>Removes the frames for good.</summary>
        public static void DeleteEventFrames(PISystem system, IList<Guid> ids)
        {
            lock (AFStore.Sync)
                foreach (var db in system.Databases.Items)
                    db.EventFrames.RemoveAll(ef => ids.Contains(ef.ID));
        }

        internal bool InWindow(AFSearchMode mode, AFTime start, AFTime end) => mode == AFSearchMode.Inclusive
            ? StartTime >= start && EndTime <= end
            : StartTime < end && EndTime > start;
    }
}
