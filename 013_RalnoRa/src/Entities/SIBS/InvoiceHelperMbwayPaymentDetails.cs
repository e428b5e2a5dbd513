namespace RalnoRa.Entities.SIBS
{
    /// <summary>
    /// The MB WAY payment of the sale being closed, held between the payment window that charges it
    /// and the invoicing steps that store it (FillTableMbwayPaymentDetails) or refund it.
    /// </summary>
    public static class InvoiceHelperMbwayPaymentDetails
    {
        public static string PhoneNumber { get; set; }

        public static string TransactionId { get; set; }

        /// <summary>
        /// True once the payment window has charged the sale through MB WAY.
        /// </summary>
        public static bool MbWay { get; set; }

        public static decimal Amount { get; set; }

        /// <summary>
        /// The document whose MB WAY payment is being refunded.
        /// </summary>
        public static string DocumentGuid { get; set; }

        public static bool VerifySucess { get; set; }

        public static int Counter { get; set; }
    }
}
