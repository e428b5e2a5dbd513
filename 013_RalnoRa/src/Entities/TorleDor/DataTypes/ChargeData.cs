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

        /// <summary>
        /// The POS's names of the card's balance and currency.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public decimal CardValue
        {
            get => Balance;
            set => Balance = value;
        }

        [Newtonsoft.Json.JsonIgnore]
        public string Currency
        {
            get => CurrencyISO4217Code;
            set => CurrencyISO4217Code = value;
        }
    }
}
