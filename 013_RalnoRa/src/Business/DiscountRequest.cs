namespace RalnoRa.Business
{
    /// <summary>
    /// Casino card discount request (service WS001): the card, the sale value, the establishment and a request number the confirmation repeats.
    /// </summary>
    public class DiscountRequest
    {
        public string CardNo { get; set; }

        public decimal Value { get; set; }

        public string EstablishmentCode { get; set; }

        public string RequestNo { get; set; }

        /// <summary>The card holder must be checked in at the casino.</summary>
        public bool ValidateCheckIN { get; set; }

        /// <summary>Discount percentage of a gold card.</summary>
        public decimal GoldDiscount { get; set; }
    }
}
