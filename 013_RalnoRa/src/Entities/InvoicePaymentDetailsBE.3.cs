namespace RalnoRa.Entities
{
    public partial class InvoicePaymentDetailsBE
    {
        /// <summary>
        /// MB WAY request behind the payment, when it was paid by MB WAY.
        /// </summary>
        public PaymentMBWayDetail PaymentMBWayDetail { get; set; }

        /// <summary>
        /// Guita wallet transaction behind the payment, when it was paid through Guita.
        /// </summary>
        public PaymentGuitaDetail PaymentGuitaDetail { get; set; }
    }
}
