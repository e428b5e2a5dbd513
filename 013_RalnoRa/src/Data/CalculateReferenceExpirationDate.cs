using System;

namespace RalnoRa.Data
{
    /// <summary>
    /// The date until which an MB reference can be paid.
    /// </summary>
    public static class CalculateReferenceExpirationDate
    {
        /// <summary>
        /// The end of the document's due date, or of its creation day when the due date is earlier.
        /// </summary>
        public static DateTime GetExpirationDate(DateTime dueDate, DateTime createDate)
        {
            DateTime day = dueDate.Date > createDate.Date ? dueDate.Date : createDate.Date;
            return day.AddDays(1).AddSeconds(-1);
        }
    }
}
