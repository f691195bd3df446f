/*
 * String helpers that tolerate null input: a fallback for missing text, case-insensitive contains
 * and equality checks, and parsers that return 0 or Guid.Empty instead of throwing when the text
 * does not parse.
 */
using System;

namespace Melrovio.DallaTra.Util.Extensions
{
    public static class StringExtensions
    {
        public static string Coalesce(this string value, string valueToReplace)
        {
            // The literal text "No Data" is also treated as missing, matched exactly and
            // case-sensitively.
            if (string.IsNullOrWhiteSpace(value) || value == "No Data")
            {
                return valueToReplace;
            }

            return value;
        }

        public static bool ContainsIgnore(this string value, string targetString)
        {
            if (value == null || targetString == null)
            {
                return false;
            }

            // ToUpper uses the current culture, so results can differ between cultures. An empty
            // targetString matches any non-null value.
            return value.ToUpper().Contains(targetString.ToUpper());
        }

        public static bool EqualsIgnore(this string str, string targetString)
        {
            if (str == null || targetString == null)
            {
                return false;
            }

            // Both sides are trimmed first, so " Abc " equals "abc".
            if (str.Trim().Equals(targetString.Trim(), StringComparison.CurrentCultureIgnoreCase))
            {
                return true;
            }

            return false;
        }

        public static double ParseDouble(this string value)
        {
            // TryParse reads the text with the current culture's separators, so the same text can
            // give different numbers, or 0, under different cultures.
            if (double.TryParse(value, out double result))
            {
                return result;
            }

            return 0;
        }

        public static Guid ParseGuid(this string value)
        {
            if (Guid.TryParse(value, out Guid result))
            {
                return result;
            }

            return Guid.Empty;
        }

        public static long ParseLong(this string value)
        {
            if (long.TryParse(value, out long result))
            {
                return result;
            }

            return 0;
        }

        public static int ParseInt(this string value)
        {
            if (int.TryParse(value, out int result))
            {
                return result;
            }

            return 0;
        }
    }
}
