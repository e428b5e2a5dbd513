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
    }
}
