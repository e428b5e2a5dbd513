using System;
using Newtonsoft.Json;

namespace RalnoRa.Entities.Guita
{
    /// <summary>
    /// A wallet transaction as the service returns it.
    /// </summary>
    public class TransactionData
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("parent_transaction_id")]
        public string ParentTransactionId { get; set; }

        [JsonProperty("mobile")]
        public string Mobile { get; set; }

        [JsonProperty("amount")]
        public decimal Amount { get; set; }

        [JsonProperty("service")]
        public string Service { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("status_reason")]
        public string StatusReason { get; set; }

        [JsonProperty("status_date_time")]
        public DateTime? StatusDateTime { get; set; }
    }
}
