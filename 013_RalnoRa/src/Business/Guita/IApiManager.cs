/*
 * Asynchronous payment calls: create a checkout, a payment or a refund, each answered with a
 * location response, and read a payment's status by its id.
 */
using System.Threading.Tasks;
using RalnoRa.Entities.Guita;

namespace RalnoRa.Business.Guita
{
    public interface IApiManager
    {
        Task<LocationResponse> CreateCheckout(GenerateCheckout checkoutRequest);

        Task<LocationResponse> GeneratePayment(GeneratePayment paymentRequest);

        Task<LocationResponse> GenerateRefundPayment(GenerateRefund refundRequest);

        Task<TransactionDataResponse> GetPaymentStatus(string paymentId);
    }
}
