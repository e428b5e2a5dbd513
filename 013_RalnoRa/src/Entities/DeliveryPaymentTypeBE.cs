namespace RalnoRa.Entities
{
    /// <summary>
    /// A payment type as the delivery screen offers it for an order: the payment type's Id (as
    /// text), its description and mechanism, the amount paid with it, and whether it is chosen.
    /// </summary>
    public class DeliveryPaymentTypeBE
    {
        public string Id { get; set; }

        public string Description { get; set; }

        public string Type { get; set; }

        public decimal Price { get; set; }

        public bool Selected { get; set; }
    }
}
