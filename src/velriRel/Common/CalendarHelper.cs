using System;
using System.Globalization;

namespace velriRel.Common
{
    public static class CalendarHelper
    {
        /// <summary>
        /// Returns null for years before 1900 or weeks above 54. Otherwise it returns the Monday of
        /// the given week, found by counting from the first Thursday of January.
        /// </summary>
        public static DateTime? FirstDateOfWeekISO8601(int year, int weekOfYear)
        {
            if (weekOfYear > 54 || year < 1900)
                return null;

            DateTime jan1 = new DateTime(year, 1, 1);

            int daysOffset = DayOfWeek.Thursday - jan1.DayOfWeek;

            // Use first Thursday in January to get first week of the year as it will never be in Week 52/53
            var firstThursday = jan1.AddDays(daysOffset);

            // As we're adding days to a date in Week 1, 
            // we need to subtract 1 in order to get the right date for week #1
            Calendar cal = CultureInfo.CurrentCulture.Calendar;

            int firstWeek = cal.GetWeekOfYear(firstThursday, CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday);

            int weekNum = weekOfYear;

            if (firstWeek <= 1)
                weekNum -= 1;

            var result = firstThursday.AddDays(weekNum * 7);

            // The first Thursday minus 3 days is the Monday of that week.
            return result.AddDays(-3);
        }

        /// <summary>
        /// Uses the current culture's week rule and first day of week, so results can differ from
        /// ISO weeks.
        /// </summary>
        public static int WeekOfYear(DateTime date)
        {
            DateTimeFormatInfo dfi = DateTimeFormatInfo.CurrentInfo;

            Calendar cal = dfi.Calendar;

            return cal.GetWeekOfYear(date, dfi.CalendarWeekRule, dfi.FirstDayOfWeek);
        }
    }
}
