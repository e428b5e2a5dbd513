using Newtonsoft.Json;

namespace RalnoRa.Entities.IFood
{
    /// <summary>
    /// One payment of an iFood order: ONLINE (prepaid) or OFFLINE, its method (CASH, CREDIT, ...),
    /// the card brand or the change asked for cash.
    /// </summary>
    public class IFoodPayment
    {
        [JsonProperty("value")]
        public decimal Value { get; set; }

        [JsonProperty("currency")]
        public string Currency { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("method")]
        public string ExternalCode { get; set; }

        [JsonProperty("prepaid")]
        public bool Prepaid { get; set; }

        [JsonProperty("card")]
        public IFoodApiCard Card { get; set; }

        [JsonProperty("cash")]
        public IFoodApiCash Cash { get; set; }

        [JsonProperty("wallet")]
        public IFoodApiWallet Wallet { get; set; }

        /// <summary>
        /// Who takes the payment: the wallet's name, else the card brand.
        /// </summary>
        [JsonIgnore]
        public string Issuer => Wallet?.name ?? Card?.brand;

        [JsonIgnore]
        public decimal ChangeFor => Cash?.changeFor ?? 0;

        public class IFoodApiCard
        {
            public string brand { get; set; }
        }

        public class IFoodApiCash
        {
            public decimal changeFor { get; set; }
        }

        public class IFoodApiWallet
        {
            public string name { get; set; }
        }
    }
}
