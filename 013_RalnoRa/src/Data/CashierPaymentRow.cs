namespace RalnoRa.Data
{
    /// <summary>
    /// One payment type of a cashier session: what was sold with it, in its currency.
    /// </summary>
    public class CashierPaymentRow
    {
        public int PaymentTypeId { get; set; }

        public int PaymentGroup { get; set; }

        public string PaymentTypeDescription { get; set; }

        public decimal Sales { get; set; }

        public int CurrencyId { get; set; }

        public decimal CurrencyRate { get; set; }
    }
}
