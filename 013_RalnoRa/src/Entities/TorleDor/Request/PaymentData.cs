namespace RalnoRa.Entities.TorleDor.Request
{
    /// <summary>
    /// A TorleDor charge or checkout of a card (table): what was paid online (total, fees, the
    /// payment type and the provider's transaction) and who paid, for the invoice.
    /// </summary>
    public class PaymentData : TorleDorCardRequest
    {
        public int PaymentTypeId { get; set; }

        public decimal TotalAmount { get; set; }

        /// <summary>Fees the payment provider charged on top.</summary>
        public DataTypes.TotalWithFeesData FeesAmount { get; set; }

        public string TransactionId { get; set; }

        public string UserEmail { get; set; }

        public string UserVAT { get; set; }

        public string MobilePhone { get; set; }

        public override string ToString()
        {
            return "CardId=" + CardId + " Total=" + TotalAmount + " Fees=" + FeesAmount?.GetTotalFees() + " PaymentType=" + PaymentTypeId + " Transaction=" + TransactionId;
        }
    }
}
