using System;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.GC.Reports.Utils
{
    /// <summary>The dates the saved report parameters name by a DateTimeFunctions value, counted from today.</summary>
    public static class ReportUtils
    {
        public static Date GetDate(DateTimeFunctions function)
        {
            return GetDateTime(function).Date;
        }

        /// <summary>Weeks start on Monday; a start is the day's first moment, an end its last.</summary>
        public static DateTime GetDateTime(DateTimeFunctions function)
        {
            DateTime today = DateTime.Today;
            DateTime week = today.AddDays(-(((int)today.DayOfWeek + 6) % 7));
            DateTime month = new DateTime(today.Year, today.Month, 1);
            DateTime quarter = new DateTime(today.Year, (today.Month - 1) / 3 * 3 + 1, 1);
            DateTime year = new DateTime(today.Year, 1, 1);
            switch (function)
            {
                case DateTimeFunctions.Yesterday: return today.AddDays(-1);
                case DateTimeFunctions.Today: return today;
                case DateTimeFunctions.Tomorrow: return today.AddDays(1);
                case DateTimeFunctions.StartOfLastWeek: return week.AddDays(-7);
                case DateTimeFunctions.EndOfLastWeek: return End(week);
                case DateTimeFunctions.StartOfWeek: return week;
                case DateTimeFunctions.EndOfWeek: return End(week.AddDays(7));
                case DateTimeFunctions.StartOfNextWeek: return week.AddDays(7);
                case DateTimeFunctions.EndOfNextWeek: return End(week.AddDays(14));
                case DateTimeFunctions.StartOfLastMonth: return month.AddMonths(-1);
                case DateTimeFunctions.EndOfLastMonth: return End(month);
                case DateTimeFunctions.StartOfMonth: return month;
                case DateTimeFunctions.EndOfMonth: return End(month.AddMonths(1));
                case DateTimeFunctions.StartOfNextMonth: return month.AddMonths(1);
                case DateTimeFunctions.EndOfNextMonth: return End(month.AddMonths(2));
                case DateTimeFunctions.StartOfYear: return year;
                case DateTimeFunctions.EndOfYear: return End(year.AddYears(1));
                case DateTimeFunctions.StartOfCurrentQuarter: return quarter;
                case DateTimeFunctions.EndOfCurrentQuarter: return End(quarter.AddMonths(3));
                case DateTimeFunctions.StartOfLastQuarter: return quarter.AddMonths(-3);
                case DateTimeFunctions.EndOfLastQuarter: return End(quarter);
                case DateTimeFunctions.NextYear: return year.AddYears(1);
                default: return DateTime.Now;
            }
        }

        /// <summary>The last moment before the given day.</summary>
        private static DateTime End(DateTime nextDay)
        {
            return nextDay.AddTicks(-1);
        }
    }
}
