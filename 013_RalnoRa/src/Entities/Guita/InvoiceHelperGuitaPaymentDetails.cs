using System;

namespace RalnoRa.Entities.Guita
{
    /// <summary>
    /// The Guita payment of the sale being closed, held between the payment window that charges it
    /// and the invoicing steps that store it (SaveGuitaPaymentDetails) or refund it.
    /// </summary>
    public static class InvoiceHelperGuitaPaymentDetails
    {
        public static Guid TransactionId { get; set; }

        public static decimal Amount { get; set; }

        /// <summary>
        /// True once the payment window has charged the sale through Guita.
        /// </summary>
        public static bool IsGuitaPayment { get; set; }

        /// <summary>
        /// The document whose Guita payment is being refunded.
        /// </summary>
        public static Guid DocumentGuid { get; set; }

        public static bool IsVerificationSuccessful { get; set; }

        public static int Counter { get; set; }

        /// <summary>
        /// Forgets the held payment (a new sale or customer starts with none).
        /// </summary>
        public static void ResetValues()
        {
            TransactionId = DocumentGuid = Guid.Empty;
            Amount = 0;
            IsGuitaPayment = IsVerificationSuccessful = false;
            Counter = 0;
        }
    }
}
