/*
 * Transaction outcomes and an async payment-gateway client covering account creation, login,
 * password recovery, settings, checkouts, payments and their status. The Multibanco reference and
 * MB WAY payment calls each need a transaction id together with its signature. Payment status is
 * read by payment id, optionally forcing a check. Payments are listed through a request plus
 * filters.
 */
using System.Threading.Tasks;
using RalnoRa.Entities.SIBS;

namespace RalnoRa.Business.SIBS
{
    /// <summary>
    /// Only the first nine members have their own values (0 to 8); the rest are aliases, so
    /// TimedOut equals Timeout and InvalidPhoneNumber equals ErrorInvalidData. Timeout is 0, so an
    /// unset status reads as a timeout, and a switch cannot list an alias beside its base member.
    /// </summary>
    public enum EnumSIBSTransactionStatus
    {
        Timeout,
        Success,
        Declined,
        ErrorUnspecified,
        ErrorInvalidData,
        CancelledByUs,
        Partial,
        ExpiredMomentForOperations,
        MonetaryValueLessThanPermitted,
        OK = Success,
        Accepted = Success,
        TimeOutError = Timeout,
        TimedOut = Timeout,
        MbWayRejected = Declined,
        Canceled = CancelledByUs,
        CanceledByUser = CancelledByUs,
        Error = ErrorUnspecified,
        Failure = ErrorUnspecified,
        CommunicationError = ErrorUnspecified,
        NullResponse = ErrorUnspecified,
        InvalidPhoneNumber = ErrorInvalidData
    }
    public interface ISIBSPaymentManager
    {
        Task<Response<CreateAccountResponse>> CreateAccountAsync(string userName, string Vat, string password);

        Task<Response<CreateAccountResponse>> AccessAccountAsync(string userName, string password);

        Task<Response<AccessAccountResponse>> CheckUserAccountAsync(string userName);

        Task<Response<ForgotPasswordResponse>> ForgotPasswordAsync(string token, string secret);

        Task<Response<bool>> ResetPasswordAsync(string token, string secret, string newPassword);

        Task<TransactionResponseData> CreateCheckoutAsync(string merchantTransactionId, string description, decimal value, string currency, System.DateTime? expirationDate);
        Task<TransactionResponseData> GenerateMultibancoReferenceAsync(string transactionId, string transactionSignature);

        Task<TransactionResponseData> GenerateMBWAYPaymentAsync(string customerPhone, string transactionId, string transactionSignature);

        Task<TransactionResponseData> GetPaymentStatusAsync(string paymentId, bool forceStatusCheck = false);

        /// <summary>
        /// Deletes by Multibanco reference and status, whereas DeleteOrderPaymentAsync deletes by
        /// transaction id.
        /// </summary>
        Task<TransactionResponseData> DeleteOrderMBByStatus(string referenceMB, string status);

        Task<TransactionResponseData> DeleteOrderPaymentAsync(string transactionId);

        Task<TransactionList> GetPaymentsAsync(GetPayments payments, GetPaymentsFilters filters);

        /// <summary>
        /// The endpoint route is passed as a string, so this one method serves several back-office
        /// endpoints.
        /// </summary>
        Task<TransactionBackOfficeResponse> ExecutePaymentEndpointBackOfficeAsync(string endpointRoute, string merchantTransactionId, string description, decimal value, string currency, string transactionId);

        Task<Response<SIBSSettings>> AddSettingsAsync(SIBSSettings addSettings);

        Task<Response<SIBSSettings>> UpdateSettingsAsync(string userId, SIBSSettings updateSettings);
    }
}
