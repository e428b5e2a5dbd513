namespace RalnoRa.Entities
{
    public partial class InvoicePaymentDetailsBE : ITPAPayment
    {
        /// <summary>
        /// MB WAY request behind the payment, when it was paid by MB WAY.
        /// </summary>
        public PaymentMBWayDetail PaymentMBWayDetail { get; set; }

        /// <summary>
        /// Guita wallet transaction behind the payment, when it was paid through Guita.
        /// </summary>
        public PaymentGuitaDetail PaymentGuitaDetail { get; set; }

        /// <summary>
        /// Pix charge behind the payment, when it was paid by Pix.
        /// </summary>
        public PixPaymentDetail PixPaymentDetail { get; set; }

        /// <summary>
        /// True when the payment already carries the MB WAY transaction that charged it (the sale was
        /// paid before it is invoiced), so it is not charged again.
        /// </summary>
        public bool PaymentTransactionAlreadyExecuted => !string.IsNullOrEmpty(PaymentMBWayDetail?.TransactionId);
    }
}
