namespace RalnoRa.Entities
{
    public partial class ReceiptPaymentDetailBE : ITPAPayment
    {
        /// <summary>
        /// MB WAY request behind the payment, when it was paid by MB WAY.
        /// </summary>
        public PaymentMBWayDetail PaymentMBWayDetail { get; set; }
    }
}
