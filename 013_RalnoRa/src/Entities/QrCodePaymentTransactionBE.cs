using System;

namespace RalnoRa.Entities
{
    /// <summary>
    /// A payment by QR code (e.g. Pix): the code shown, the amount, until when it can be paid, and
    /// how it ended.
    /// </summary>
    public class QrCodePaymentTransactionBE
    {
        public string QrCodeString { get; set; }
        public decimal Amount { get; set; }
        public DateTime ExpirationDate { get; set; }
        public int Status { get; set; }
        public string ErrorMessage { get; set; }
        public string PayerInformation { get; set; }
    }
}
