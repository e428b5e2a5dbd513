using RalnoRa.Business.Brazil.Tef;
using RalnoRa.PosDevices.Brazil.Tef;

namespace RalnoRa.Entities.Brazil.TEF.TefGeneric
{
    /// <summary>
    /// Keeps the TEF transaction left unfinished and refunds it, through the TEF client given,
    /// before the next transaction starts (PendingTefTransactionManager).
    /// </summary>
    public interface IPendingTefTransactionManager
    {
        bool HasPendingTransaction { get; }

        IPendingTefTransactionManager SetTefClient(ITefClient tefClient);

        void SetPendingTransactionToBeRefunded(Transaction transaction);

        TefFunctionResponse<int> RefundPendingTransactionsIfExists();

        void ShowLastRefundedPendingTransactionMessage();
    }
}
