/*
 * Serializes a currency block as camelCase JSON: currency code, amount in that currency and
 * exchange rate.
 */
using Newtonsoft.Json;

namespace RalnoRa.Entities
{
    public class Currency
    {
        [JsonProperty("currencyCode")]
        public string CurrencyCode { get; set; }

        [JsonProperty("currencyAmount")]
        public decimal CurrencyAmount { get; set; }

        [JsonProperty("exchangeRate")]
        public decimal ExchangeRate { get; set; }
    }
}
