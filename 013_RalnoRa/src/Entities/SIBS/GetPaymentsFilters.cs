using System;

namespace RalnoRa.Entities.SIBS
{
    /// <summary>
    /// Filters of the payments list: payment type and date range (either end may be open).
    /// </summary>
    public class GetPaymentsFilters
    {
        public string PaymentType { get; set; }

        public DateTime? StartDate { get; set; }

        public DateTime? EndDate { get; set; }
    }
}
