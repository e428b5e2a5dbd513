/*
 * Governs the single finalization of one authorized TEF transaction, which must be either
 * confirmed or reversed through the client. The constructor stamps the authorization time and
 * starts in Pending. Confirm and Reverse share one path: they check the status is still Pending,
 * call the client, record the outcome in the status, raise OnFinalizationAttempted and return the
 * client's response. Only the first call reaches the client, so callers get one attempt per flow.
 */
using System;
using System.Linq;
using RalnoRa.Entities.Brazil.Tef;
using RalnoRa.PosDevices.Brazil.Tef;

namespace RalnoRa.Business.Brazil.Tef
{
    internal class TefAuthorizationFlow : ITefAuthorizationFlow
    {
        /// <summary>
        /// Raised after every attempt that reaches the client, successful or not, never for a
        /// refused repeat call.
        /// </summary>
        public event EventHandler<TefTransactionFinalizationEventArgs> OnFinalizationAttempted;

        private readonly PosDevices.Brazil.Tef.ITefClient _tefClient;
        private TefTransactionStatus _status;

        public TefAuthorizationFlow(TefTransactionDetail authorizedTransaction, PosDevices.Brazil.Tef.ITefClient tefClient)
        {
            AuthorizedTransaction = authorizedTransaction ?? throw new ArgumentNullException(nameof(authorizedTransaction));
            _tefClient = tefClient ?? throw new ArgumentNullException(nameof(tefClient));

            AuthorizedAt = DateTime.Now;
            // Pending is the only state from which Confirm or Reverse may call the client.
            _status = TefTransactionStatus.Pending;
        }

        public TefTransactionDetail AuthorizedTransaction { get; }
        public DateTime AuthorizedAt { get; }
        public TefTransactionStatus Status => _status;

        public TefFunctionResponse Confirm()
        {
            var validationResponse = ValidateCanFinalize();
            if (!validationResponse.Success)
            {
                return validationResponse;
            }

            var response = _tefClient.Confirm(AuthorizedTransaction);

            // The status is set before the event is raised so that handlers reading Status see the
            // outcome of this attempt.
            _status = response.Success ? TefTransactionStatus.Confirmed : TefTransactionStatus.ConfirmationFailed;

            RaiseFinalizationEvent(response);
            return response;
        }

        public TefFunctionResponse Reverse()
        {
            var validationResponse = ValidateCanFinalize();
            if (!validationResponse.Success)
            {
                return validationResponse;
            }

            var response = _tefClient.Reverse(AuthorizedTransaction);
            // A failed reversal also leaves Pending, so a later Confirm is refused too.
            _status = response.Success ? TefTransactionStatus.Reversed : TefTransactionStatus.ReversalFailed;
            RaiseFinalizationEvent(response);
            return response;
        }

        private TefFunctionResponse ValidateCanFinalize()
        {
            if (_status != TefTransactionStatus.Pending)
            {
                // A second confirm or reverse after an attempt is refused without calling the
                // client again, whatever the outcome of the first attempt.
                return new TefFunctionResponse().AppendNewError($"Transação já foi finalizada com status: {_status}").Build();
            }

            // A bare success response that only gates the caller; it is never returned to callers.
            return new TefFunctionResponse(true);
        }

        private void RaiseFinalizationEvent(TefFunctionResponse response)
        {
            OnFinalizationAttempted?.Invoke(this, new TefTransactionFinalizationEventArgs
            {
                Transaction = AuthorizedTransaction,
                Status = Status,
                Response = response,
                AuthorizedAt = AuthorizedAt,
            }); ;
        }

    }
}
