using System.Collections.Generic;

namespace RalnoRa.Entities.SIBS
{
    /// <summary>
    /// A page of the merchant's payments.
    /// </summary>
    public class TransactionList
    {
        public TransactionList()
        {
            Data = new List<TransactionData>();
        }

        public List<TransactionData> Data { get; set; }

        public int TotalItems { get; set; }

        public int Page { get; set; }

        public bool Success { get; set; }
    }
}
