using System;

namespace RalnoRa.Business
{
    public static class DateUtils
    {
        /// <summary>
        /// True when the two periods share some time; periods that only touch at an end do not.
        /// </summary>
        public static bool DatesOverlap(DateTime start1, DateTime end1, DateTime start2, DateTime end2)
        {
            return start1 < end2 && start2 < end1;
        }

        /// <summary>A date as the documents and slips print it, e.g. 2024-03-05.</summary>
        public static string FormatDate(this DateTime date)
        {
            return date.ToString("yyyy-MM-dd");
        }

        /// <summary>A date and time as the documents and slips print it, e.g. 2024-03-05 22:10.</summary>
        public static string FormatDateTime(DateTime date)
        {
            return date.ToString("yyyy-MM-dd HH:mm");
        }

        /// <summary>The day of the week as the weekly schedules number it: 1 Monday to 7 Sunday.</summary>
        public static int GetDayOfWeek(DateTime date)
        {
            return date.DayOfWeek == DayOfWeek.Sunday ? 7 : (int)date.DayOfWeek;
        }
    }
}
