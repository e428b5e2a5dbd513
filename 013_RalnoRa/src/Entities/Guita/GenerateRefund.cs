/*
 * Refund request body that names only the parent transaction to reverse. Service and type are
 * get-only constants, "wallet" and "refund".
 */
using System;
using Newtonsoft.Json;

namespace RalnoRa.Entities.Guita
{
    public class GenerateRefund
    {
        [JsonProperty("parent_transaction_id")]
        public string ParentTransactionId { get; set; }

        [JsonProperty("service")]
        public string Service { get; } = "wallet";

        [JsonProperty("type")]
        public string Type { get; } = "refund";
    }
}
