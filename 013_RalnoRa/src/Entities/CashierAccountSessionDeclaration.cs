using System;

namespace RalnoRa.Entities
{
    /// <summary>
    /// An amount declared at the closing of a cashier session for one payment group (cash per
    /// currency, cards, others), as table CashierAccountSessionDeclarations holds it.
    /// </summary>
    public class CashierAccountSessionDeclaration
    {
        public Guid CashierAccountSessionGuid { get; set; }

        public int PaymentGroupId { get; set; }

        public int PaymentTypeId { get; set; }

        public int CurrencyId { get; set; }

        public decimal Amount { get; set; }

        public string Description { get; set; }
    }
}
