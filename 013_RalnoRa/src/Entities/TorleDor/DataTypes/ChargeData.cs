namespace RalnoRa.Entities.TorleDor.DataTypes
{
    /// <summary>
    /// The balance of a prepaid card.
    /// </summary>
    public class ChargeData
    {
        public decimal Balance { get; set; }

        public decimal Charged { get; set; }

        public decimal Spent { get; set; }

        public string CurrencyISO4217Code { get; set; }
    }
}
