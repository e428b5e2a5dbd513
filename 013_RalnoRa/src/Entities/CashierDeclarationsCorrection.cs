using System;

namespace RalnoRa.Entities
{
    /// <summary>
    /// A change made to an amount declared at a cashier closing, as table
    /// CashierDeclarationsCorrection keeps it: who changed it and when, the amounts before and
    /// after, and why.
    /// </summary>
    public class CashierDeclarationsCorrection
    {
        public Guid CashierAccountSessionGuid { get; set; }

        public int BusinessAccountId { get; set; }

        public int CorrectedUserId { get; set; }

        public DateTime CorrectedDate { get; set; }

        public decimal OriginalAmount { get; set; }

        public decimal CorrectedAmount { get; set; }

        public int PaymentGroupId { get; set; }

        public int PaymentTypeId { get; set; }

        public int CurrencyId { get; set; }

        public string CorrectionReason { get; set; }
    }
}
