using System;

namespace RalnoRa.Entities.Brazil.Pix
{
    /// <summary>
    /// One Pix charge made for a document (a row of pixtransactions): the amount, the receiver's
    /// key, the bank's transaction id and payload location, the QR code text and how it ended.
    /// </summary>
    public class PixTransactionBE : QrCodePaymentTransactionBE
    {
        public Guid Id { get; set; }
        public string DocumentGuid { get; set; }
        public Entity Customer { get; set; }
        public DateTime Date { get; set; }
        public string PixKey { get; set; }
        /// <summary>
        /// The bank's txid of the charge.
        /// </summary>
        public string TransactionId { get; set; }
        public string Location { get; set; }
        public string EndToEndId { get; set; }
    }
}
