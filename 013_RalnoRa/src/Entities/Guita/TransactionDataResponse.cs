using System;

namespace RalnoRa.Entities.Guita
{
    /// <summary>
    /// A wallet transaction with its status reason turned into the description and message shown.
    /// </summary>
    public class TransactionDataResponse
    {
        public string Id { get; set; }

        public string ParentTransactionId { get; set; }

        public string Mobile { get; set; }

        public decimal Amount { get; set; }

        public string Service { get; set; }

        public string Type { get; set; }

        public string Status { get; set; }

        public DateTime? StatusDateTime { get; set; }

        public DictionaryResponseTransaction.ResponseDetails StatusReason { get; set; }
    }
}
