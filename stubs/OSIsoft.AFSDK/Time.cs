// Stand-in for the PI AF SDK (OSIsoft.AF.Time): AF times and time ranges, with the AF time-string syntax.
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace OSIsoft.AF.Time
{
    /// <summary>A point in time kept in UTC; DateTime.MaxValue marks an open end.</summary>
    public struct AFTime : IComparable, IComparable<AFTime>, IEquatable<AFTime>
    {
        private readonly long utcTicks;

        public AFTime(DateTime time)
        {
            // Unspecified counts as UTC; Local is converted; MaxValue and MinValue stay as they are.
            if (time.Kind == DateTimeKind.Local && time != DateTime.MaxValue && time != DateTime.MinValue)
                time = time.ToUniversalTime();
            utcTicks = time.Ticks;
        }

        public AFTime(string time) : this(Parse(time)) { }

        public AFTime(object time) : this(time is AFTime t ? t.UtcTime
            : time is DateTime d ? new AFTime(d).UtcTime
            : new AFTime(time as string).UtcTime) { }

        /// <summary>
        /// This property is internal in this stub, while the AF SDK offers AFTime.Now as a public
        /// property.
        /// </summary>
        internal static AFTime Now => new AFTime(DateTime.UtcNow);

        public DateTime UtcTime => new DateTime(utcTicks, DateTimeKind.Utc);

        public DateTime LocalTime => utcTicks == DateTime.MaxValue.Ticks || utcTicks == 0
            ? new DateTime(utcTicks, DateTimeKind.Local) : UtcTime.ToLocalTime();

        public bool IsEmpty => utcTicks == 0;

        /// <summary>
        /// Reads "*" (now), "t" (today), "y" (yesterday), each with optional offsets such as "*-5d" or
        /// "t+8h", a bare offset such as "-3mo" (from now), or a date in the current culture (local time).
        /// Null or blank means now.
        /// </summary>
        private static DateTime Parse(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return DateTime.UtcNow;
            text = text.Trim();
            var m = Regex.Match(text, @"^(\*|t|today|y|yesterday)?((\s*[+-]\s*\d+(\.\d+)?\s*(mo|ms|s|m|h|d|w|y)[a-z]*)*)$", RegexOptions.IgnoreCase);
            if (m.Success && (m.Groups[1].Success || m.Groups[2].Value.Length > 0))
            {
                string anchor = m.Groups[1].Value.ToLowerInvariant();
                DateTime local = anchor == "t" || anchor == "today" ? DateTime.Today
                    : anchor == "y" || anchor == "yesterday" ? DateTime.Today.AddDays(-1) : DateTime.Now;
                foreach (Match o in Regex.Matches(m.Groups[2].Value, @"([+-])\s*(\d+(?:\.\d+)?)\s*(mo|ms|s|m|h|d|w|y)", RegexOptions.IgnoreCase))
                {
                    double n = double.Parse(o.Groups[2].Value, CultureInfo.InvariantCulture) * (o.Groups[1].Value == "-" ? -1 : 1);
                    switch (o.Groups[3].Value.ToLowerInvariant())
                    {
                        case "ms": local = local.AddMilliseconds(n); break;
                        case "s": local = local.AddSeconds(n); break;
                        case "m": local = local.AddMinutes(n); break;
                        case "h": local = local.AddHours(n); break;
                        case "d": local = local.AddDays(n); break;
                        case "w": local = local.AddDays(7 * n); break;
                        case "mo": local = local.AddMonths((int)n); break;
                        case "y": local = local.AddYears((int)n); break;
                    }
                }
                return DateTime.SpecifyKind(local, DateTimeKind.Local).ToUniversalTime();
            }
            var parsed = DateTime.Parse(text, CultureInfo.CurrentCulture, DateTimeStyles.AssumeLocal | DateTimeStyles.AdjustToUniversal);
            return DateTime.SpecifyKind(parsed, DateTimeKind.Utc);
        }

        public static implicit operator AFTime(DateTime time) => new AFTime(time);

        public int CompareTo(AFTime other) => utcTicks.CompareTo(other.utcTicks);
        public int CompareTo(object obj) => obj is AFTime t ? CompareTo(t) : 1;
        public bool Equals(AFTime other) => utcTicks == other.utcTicks;
        public override bool Equals(object obj) => obj is AFTime t && Equals(t);
        public override int GetHashCode() => utcTicks.GetHashCode();

        public static bool operator ==(AFTime a, AFTime b) => a.utcTicks == b.utcTicks;
        public static bool operator !=(AFTime a, AFTime b) => a.utcTicks != b.utcTicks;
        public static bool operator <(AFTime a, AFTime b) => a.utcTicks < b.utcTicks;
        public static bool operator >(AFTime a, AFTime b) => a.utcTicks > b.utcTicks;
        public static bool operator <=(AFTime a, AFTime b) => a.utcTicks <= b.utcTicks;
        public static bool operator >=(AFTime a, AFTime b) => a.utcTicks >= b.utcTicks;

        public override string ToString() => LocalTime.ToString(CultureInfo.CurrentCulture);
    }

    public struct AFTimeRange
    {
        /// <summary>
        /// This stub ignores both arguments and keeps neither time. The AF SDK's AFTimeRange keeps
        /// them and returns them as StartTime and EndTime.
        /// </summary>
        public AFTimeRange(AFTime startTime, AFTime endTime) { }
    }
}
