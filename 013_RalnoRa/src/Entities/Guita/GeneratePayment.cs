/*
 * Confirmation request body that carries an otp and the parent_transaction_id from an earlier
 * step. Service and type are fixed to "wallet" and "confirmation".
 */
using System;
using Newtonsoft.Json;

namespace RalnoRa.Entities.Guita
{
    public class GeneratePayment
    {
        [JsonProperty("otp")]
        public string Otp { get; set; }

        [JsonProperty("parent_transaction_id")]
        public string ParentTransactionId { get; set; }

        [JsonProperty("service")]
        public string Service { get; } = "wallet";

        [JsonProperty("type")]
        public string Type { get; } = "confirmation";
    }
}
