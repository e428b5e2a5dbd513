using System;
using System.Collections.Generic;
using RalnoRa.Entities.Brazil.TEF.TefGeneric;

namespace RalnoRa.Business.Brazil.Tef
{
    /// <summary>
    /// Runs TEF transactions from start to end (pending refund, init, resume, end, history and
    /// receipts): TefTransactionProcessor.
    /// </summary>
    public interface ITefTransactionProcessor
    {
        event EventHandler<PrintingResponseEventArgs> PrintingRequestReceived;

        TefFunctionResponse<Transaction> ProcessTransaction(Transaction transaction);

        TefFunctionResponse<List<Transaction>> ProcessMultipleTransactions(List<Transaction> transactions);

        void ConfirmPrintSuccess();

        void ConfirmPrintFailure();
    }
}
