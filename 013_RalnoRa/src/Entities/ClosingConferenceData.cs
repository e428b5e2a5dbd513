namespace RalnoRa.Entities
{
    /// <summary>One line of a cashier closing conference: per payment type and currency, what was sold, what the cashier declared and the difference.</summary>
    public class ClosingConferenceData
    {
        public string PaymentTypeDescription { get; set; }

        public string CurrencyDescription { get; set; }

        public decimal Sales { get; set; }

        public decimal Declared { get; set; }

        public decimal Difference { get; set; }
    }
}
