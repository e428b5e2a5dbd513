using System;
using RalnoRa.Entities.Brazil.Pix;

namespace RalnoRa.Entities
{
    /// <summary>
    /// A payment by QR code (e.g. Pix): the code shown, the amount, until when it can be paid (no
    /// date: it does not expire), and how it ended.
    /// </summary>
    public class QrCodePaymentTransactionBE
    {
        /// <summary>
        /// The "copia e cola" text of the QR code.
        /// </summary>
        public string QrCodeString { get; set; }
        public decimal Amount { get; set; }
        public DateTime? ExpirationDate { get; set; }
        public StatusQrCodePaymentTransaction Status { get; set; }
        public string ErrorMessage { get; set; }
        public string PayerInformation { get; set; }
    }
}
