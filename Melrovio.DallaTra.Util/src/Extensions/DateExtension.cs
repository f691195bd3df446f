/*
 * Extension methods on DateTime that pin a value to the first or last whole second of its calendar
 * day, reject the earliest and latest days DateTime can hold, and compute a week-of-year number.
 */
using System;
using System.Globalization;

namespace Melrovio.DallaTra.Util.Extensions
{
    public static class DateExtension
    {

        public static DateTime SetDateStart(this DateTime dateTime)
        {
            return new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, 0, 0, 0);
        }

        public static DateTime SetDateEnd(this DateTime dateTime)
        {
            // Seconds stop at 23:59:59 with zero milliseconds, so a time such as 23:59:59.500 on
            // the same day is later than this result.
            return new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, 23, 59, 59);
        }


        public static bool IsValid(this DateTime dateTime)
        {

            // Only the date part is compared, so any time on those two boundary days counts as
            // invalid.
            if (dateTime.Date == DateTime.MinValue.Date || dateTime.Date == DateTime.MaxValue.Date)
            {
                return false;
            }

            return true;
        }

        public static int GetWeekNumber(this DateTime dateTime)
        {
            // With FirstDay, week 1 is the week holding 1 January and weeks begin on Monday. If 1
            // January is a Sunday, it is week 1 and Monday 2 January is week 2.
            return CultureInfo.CurrentCulture.Calendar.GetWeekOfYear(dateTime, CalendarWeekRule.FirstDay, DayOfWeek.Monday);
        }
    }
}
