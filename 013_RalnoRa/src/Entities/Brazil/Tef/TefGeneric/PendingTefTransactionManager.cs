using RalnoRa.Business.Brazil.Tef;
using RalnoRa.Framework;
using RalnoRa.PosDevices.Brazil.Tef;

namespace RalnoRa.Entities.Brazil.TEF.TefGeneric
{
    /// <summary>
    /// Remembers that a TEF transaction was left unfinished (server down, interrupted flow), so
    /// that the pending transactions are refunded at the TEF server before the next one starts.
    /// What is pending is kept for the whole process: every instance (GetInstance's, or one made
    /// for a TEF scope) sees the same pending transaction; each refunds through its own client.
    /// </summary>
    public class PendingTefTransactionManager : IPendingTefTransactionManager
    {
        private static PendingTefTransactionManager _instance;

        private static Transaction _pendingTransaction;
        private static int _lastRefundedCount;

        private ITefClient _tefClient;

        public static PendingTefTransactionManager GetInstance()
        {
            return _instance ?? (_instance = new PendingTefTransactionManager());
        }

        public PendingTefTransactionManager SetTefClient(ITefClient tefClient)
        {
            _tefClient = tefClient;
            return this;
        }

        IPendingTefTransactionManager IPendingTefTransactionManager.SetTefClient(ITefClient tefClient)
        {
            return SetTefClient(tefClient);
        }

        /// <summary>
        /// A transaction is waiting to be refunded.
        /// </summary>
        public bool HasPendingTransaction => _pendingTransaction != null;

        public void SetPendingTransactionToBeRefunded(Transaction transaction)
        {
            _pendingTransaction = transaction;
        }

        /// <summary>
        /// Asks the TEF client to refund the pending transactions when one was left unfinished;
        /// the pending mark is cleared once the refund succeeds.
        /// </summary>
        public TefFunctionResponse<int> RefundPendingTransactionsIfExists()
        {
            _lastRefundedCount = 0;
            if (_pendingTransaction == null || _tefClient == null)
            {
                return new TefFunctionResponse<int>();
            }

            var response = _tefClient.RefundPendingTransactions();
            if (response != null && response.Success)
            {
                _pendingTransaction = null;
                _lastRefundedCount = response.ResponseData;
            }

            return response;
        }

        /// <summary>
        /// Tells the operator how many pending transactions the last refund undid, if any.
        /// </summary>
        public void ShowLastRefundedPendingTransactionMessage()
        {
            if (_lastRefundedCount <= 0)
            {
                return;
            }

            MessageDispatcher.Show($"{_lastRefundedCount} transação(ões) TEF pendente(s) foram desfeitas.", "TEF", MessageButton.OK, MessageImage.Information);
            _lastRefundedCount = 0;
        }
    }
}
