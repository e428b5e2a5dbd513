/*
 * One payment for Cloudware: mechanism, amount paid and info text, plus internal ids for the
 * document, series and receipt.
 */
namespace RalnoRa.Cloudware
{
    public class CloudwareReceipt
    {
        public string PaymentMechanism { get; set; }
        public decimal Paid { get; set; }
        public string Info { get; set; }

        internal string DocumentId { get; set; }
        internal string SerieId { get; set; }
        internal string ReceiptId { get; set; }
    }
}
