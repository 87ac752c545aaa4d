using System;
using System.Globalization;
using System.Threading;

namespace KellermanSoftware.NetCachingLibrary
{
    /// <summary>
    /// Some helper date functions to get start and end dates of various periods
    /// </summary>
    internal static class DateUtil
    {
        /// <summary>
        /// Returns the last day of the week (based on the current culture) for the date passed
        /// </summary>
        public static DateTime LastDayOfWeek(DateTime dt)
        {
            return FirstDayOfWeek(dt).AddDays(6);
        }

        /// <summary>
        /// Returns the first day of the week (based on the current culture) for the date passed
        /// </summary>
        public static DateTime FirstDayOfWeek(DateTime dt)
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            int diff = dt.DayOfWeek - culture.DateTimeFormat.FirstDayOfWeek;
            if (diff < 0)
            {
                diff += 7;
            }
            return dt.AddDays(-diff).Date;
        }

        /// <summary>
        /// Returns the first day of the month for the date passed
        /// </summary>
        public static DateTime FirstDayOfMonth(DateTime dt)
        {
            return new DateTime(dt.Year, dt.Month, 1);
        }

        /// <summary>
        /// Returns the last day of the month for the date passed
        /// </summary>
        public static DateTime LastDayOfMonth(DateTime dt)
        {
            DateTime firstDay = FirstDayOfMonth(dt);
            firstDay = firstDay.AddMonths(1);
            return firstDay.AddDays(-1);
        }

        /// <summary>
        /// Returns the first day of the next month from the date passed
        /// </summary>
        public static DateTime FirstDayOfNextMonth(DateTime dt)
        {
            return FirstDayOfMonth(dt).AddMonths(1);
        }

        /// <summary>
        /// Gets the end of the day for a given date (one second before midnight)
        /// </summary>
        public static DateTime EndOfDay(DateTime dt)
        {
            DateTime endOfdDay = new DateTime(dt.Year, dt.Month, dt.Day);
            endOfdDay = endOfdDay.AddDays(1);
            return endOfdDay.AddSeconds(-1);
        }
    }
}
