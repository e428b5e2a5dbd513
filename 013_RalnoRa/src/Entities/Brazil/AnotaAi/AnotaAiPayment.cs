/*
 * Binds one AnotaAi payment, keeping externalId and changeFor as raw strings and exposing typed
 * views over them.
 */
using System;
using Newtonsoft.Json;
using RalnoRa.Utils;


namespace RalnoRa.Entities.Brazil.AnotaAi
{
    public class AnotaAiPayment
    {
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }
        [JsonProperty(PropertyName = "code")]
        public string Code { get; set; }
        [JsonProperty(PropertyName = "value")]
        public decimal Value { get; set; }
        [JsonProperty(PropertyName = "cardSelected")]
        public string CardSelected { get; set; }
        [JsonProperty(PropertyName = "externalId")]
        public string ExternalIdHolder { get; set; }

        public int ExternalId
        {
            // A missing or non-numeric id reads as 0.
            get => int.TryParse(ExternalIdHolder, out int a) ? a : 0;
            set => ExternalIdHolder = value.ToString();
        }

        [JsonProperty(PropertyName = "changeFor")]
        public string ChangeForHolder { get; set; }

        public decimal ChangeFor
        {
            // Parsing uses the invariant culture and allows only a decimal point, so "50.00" gives
            // 50 while "50,00", "-5" or "1,000" give zero.
            get => decimal.TryParse(ChangeForHolder, System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture, out decimal a) ? a : decimal.Zero;
            set => ChangeForHolder = value.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        [JsonProperty(PropertyName = "prepaid")]
        public bool Prepaid { get; set; }
        /// <summary>
        /// Prepaid payments report ONLINE and all others OFFLINE, the same keys used by the payment
        /// match settings.
        /// </summary>
        public string Type => Prepaid ? "ONLINE" : "OFFLINE";
    }
}
