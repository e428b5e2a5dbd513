namespace RalnoRa.Entities.TorleDor.DataTypes
{
    /// <summary>
    /// What the payment hub holds of a card at this moment: its billing state (e.g.
    /// "BillRequested", "BillingFinalized") and its payment state (e.g. "Pending", "Success").
    /// </summary>
    public class CardInMemoryState
    {
        public int CardId { get; set; }

        public string BillingState { get; set; }

        public string PaymentState { get; set; }
    }
}
