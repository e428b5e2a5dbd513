using System;
using RalnoRa.Business.Guita;
using RalnoRa.Entities.Guita;

namespace RalnoRa.Entities
{
    /// <summary>
    /// One Guita wallet payment of a document (table GuitaPaymentDetails), and its refund.
    /// </summary>
    public class PaymentGuitaDetail
    {
        public Guid Guid { get; set; }

        public Guid DocumentGuid { get; set; }

        public Guid TransactionId { get; set; }

        public int DocumentNumber { get; set; }

        public int DocumentSerieId { get; set; }

        public int DocumentTypeId { get; set; }

        public decimal Amount { get; set; }

        /// <summary>
        /// Asks Guita to refund the transaction. Empty when the refund was accepted, else the
        /// reason Guita gave (or that no answer came).
        /// </summary>
        public string RefundPayment(Guid transactionId)
        {
            ApiManager apiManager = new ApiManager();
            LocationResponse location = apiManager.GenerateRefundPayment(new GenerateRefund { ParentTransactionId = transactionId.ToString() }).Result;

            if (location == null || location.Location == null)
            {
                return location != null && !string.IsNullOrEmpty(location.ErrorMessage) ? location.ErrorMessage : "Não foi possível efectuar o reembolso.";
            }

            TransactionDataResponse status = apiManager.GetPaymentStatus(location.Location).Result;

            if (status != null && status.Type == "refund" && status.Status == "accepted")
            {
                return string.Empty;
            }

            return status != null && status.StatusReason != null
                ? status.StatusReason.Description + ". " + status.StatusReason.Message
                : "Não foi possível efectuar o reembolso.";
        }
    }
}
