using System;
using RalnoRa.Business.SIBS;
using RalnoRa.Entities.SIBS;

namespace RalnoRa.Entities
{
    /// <summary>
    /// One MB WAY payment of a document (table MbwayPaymentDetails), and its refund through the
    /// SIBS back office.
    /// </summary>
    public class PaymentMBWayDetail
    {
        public Guid Guid { get; set; }

        public int PaymentTypeId { get; set; }

        public int DocumentTypeId { get; set; }

        public int SerieId { get; set; }

        public int Number { get; set; }

        public Guid DocumentGuid { get; set; }

        public DateTime Date { get; set; }

        public decimal Amount { get; set; }

        public string PhoneNumber { get; set; }

        public string TransactionId { get; set; }

        public int BusinessAccountId { get; set; }

        /// <summary>
        /// Gives the amount back to the customer for the payment with this transaction id; true
        /// when SIBS reports the refund as done.
        /// </summary>
        public bool RefundPayment(string transactionId, decimal amount, string description)
        {
            TransactionBackOfficeResponse response = new SIBSPaymentManager()
                .ExecutePaymentEndpointBackOfficeAsync("RefundPayment", DateTime.Now.ToString(), description, amount, "EUR", transactionId).Result;

            return response != null && response.Success && response.Data != null && response.Data.PaymentStatus == "Success";
        }

        /// <summary>
        /// For a credit note paid by MB WAY, refunds the payment of the document it credits. Empty
        /// when there is nothing to refund or the refund went through, else the reason it failed.
        /// </summary>
        public string IsRefundSucceeded(ItemTransactionDocument document, DocumentReferenceBE transaction)
        {
            if (document.InvoiceType != "NC" || document.PaymentType == null || document.PaymentType.PaymentMechanism != "MW")
            {
                return string.Empty;
            }

            PaymentMBWayDetail origin = new Data.PaymentMBWayDetailsProvider().GetByDocumentGuid(transaction.OriginDocumentGuid);

            if (origin == null || origin.Amount < document.TotalAmount)
            {
                return "Não foi possível efectuar o reembolso!";
            }

            return RefundPayment(origin.TransactionId, document.TotalAmount, document.DocumentIdentifier)
                ? string.Empty
                : "Não foi possível efectuar o reembolso!";
        }
    }
}
