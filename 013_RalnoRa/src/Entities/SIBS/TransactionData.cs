namespace RalnoRa.Entities.SIBS
{
    /// <summary>
    /// A payment transaction as the payment service reports it.
    /// </summary>
    public class TransactionData
    {
        public string RowKey { get; set; }

        public string TransactionId { get; set; }

        public string TransactionSignature { get; set; }

        public string MerchantTransactionId { get; set; }

        public string Description { get; set; }

        public string PaymentType { get; set; }

        public string PaymentStatus { get; set; }

        /// <summary>
        /// "Success" or "Declined" once the payment is final.
        /// </summary>
        public string Status { get; set; }

        public decimal Amount { get; set; }

        public string Currency { get; set; }

        public string Reference { get; set; }

        public string Entity { get; set; }

        public System.DateTime? CreationDate { get; set; }
    }
}
