/*
 * View row for one payment: card id, transaction id, status, method, a decimal amount in Value and
 * an update DateTime.
 */
using System;

namespace RalnoRa.Entities.TorleDor
{
    public class TorleDorPaymentsViewData
    {
        public string CardId { get; set; }
        public string TorleDorTransactionId { get; set; }
        public string PaymentStatus { get; set; }
        public decimal Value { get; set; }
        public string PaymentMethod { get; set; }
        public DateTime UpdateDate { get; set; }

        public TorleDorPaymentsViewData() { }
    }
}
