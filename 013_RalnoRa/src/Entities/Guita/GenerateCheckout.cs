/*
 * Request body that starts a wallet authorization from a mobile number and an amount. Service and
 * type are get-only constants, "wallet" and "authorization", so callers cannot change them.
 */
using System;
using Newtonsoft.Json;

namespace RalnoRa.Entities.Guita
{
    public class GenerateCheckout
    {
        [JsonProperty("mobile")]
        public string Mobile { get; set; }

        [JsonProperty("amount")]
        public decimal Amount { get; set; }

        [JsonProperty("service")]
        public string Service { get; } = "wallet";

        [JsonProperty("type")]
        public string Type { get; } = "authorization";
    }
}
