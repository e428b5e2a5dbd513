/*
 * Runs TEF card payments end to end against an ITefClient. Each run first refunds transactions
 * left pending by an earlier run, then starts the client and the transaction, resumes it to obtain
 * the coupons, ends it, saves it to history and prints the coupons. ProcessTransaction handles one
 * transaction, while ProcessMultipleTransactions resumes several in a row and ends only the last.
 * Printing is handed to PrintingRequestReceived subscribers, and the processing thread waits on
 * _printingStatus until a subscriber reports the outcome through ConfirmPrintSuccess or
 * ConfirmPrintFailure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities.Brazil.TEF.TefGeneric;
using RalnoRa.PosDevices.Brazil.Tef;

namespace RalnoRa.Business.Brazil.Tef
{
    public class TefTransactionProcessor : ITefTransactionProcessor
    {
        private readonly ITefClient _tefClient;
        private readonly IPendingTefTransactionManager _pendingTefTransactionManager;
        private readonly TefHistoryProvider _tefHistoryProvider = new TefHistoryProvider();
        /// <summary>
        /// Shared between the processing thread, which polls it in PrintCoupons, and whichever
        /// thread calls the Confirm methods.
        /// </summary>
        private PrintingStatus _printingStatus;

        public event EventHandler<PrintingResponseEventArgs> PrintingRequestReceived;

        public TefTransactionProcessor(ITefClient tefClient)
        {
            _tefClient = tefClient;
            _tefClient.PrintingRequestReceived += OnPrintingRequestReceived;
            // The manager comes from GetInstance and is bound to this client through SetTefClient,
            // and the object SetTefClient returns is the one kept.
            _pendingTefTransactionManager = PendingTefTransactionManager.GetInstance().SetTefClient(tefClient);
        }

        /// <summary>
        /// As TefTransactionProcessor(tefClient), refunding what was left pending through the
        /// pending-transaction manager given (bound to this client).
        /// </summary>
        public TefTransactionProcessor(ITefClient tefClient, IPendingTefTransactionManager pendingTefTransactionManager)
        {
            _tefClient = tefClient;
            _tefClient.PrintingRequestReceived += OnPrintingRequestReceived;
            // A null manager falls back to GetInstance, so this then behaves like the
            // single-argument constructor.
            _pendingTefTransactionManager = (pendingTefTransactionManager ?? PendingTefTransactionManager.GetInstance()).SetTefClient(tefClient);
        }
        
        public TefFunctionResponse<Transaction> ProcessTransaction(Transaction transaction)
        {
            // Pending transactions are refunded before any new one starts. A failed refund aborts
            // the run, and its errors come back typed as this method's response.
            var refund = RefundPendingTransactionsIfExists<Transaction>();
            if (refund != null && !refund.Success)
            {
                return refund;
            }
            
            var initTransactionResponse = InitTransaction(transaction);
            if (initTransactionResponse != null && !initTransactionResponse.Success)
            {
                return initTransactionResponse;
            }

            // ResumeTransaction reports a user cancellation in the tuple even when Success is
            // false.
            var resumeTransactionResponse = ResumeTransaction(initTransactionResponse.ResponseData);
            var (resumedTransaction, userCancelled) = resumeTransactionResponse.ResponseData;

            // A user cancellation does not stop here: the transaction still goes to EndTransaction
            // with resumeSuccess false and is then saved and printed. Any other resume failure
            // returns without ending the transaction.
            if (resumeTransactionResponse != null && !resumeTransactionResponse.Success && !userCancelled)
            {
                return new TefFunctionResponse<Transaction> {ResponseData = resumedTransaction}.Merge(resumeTransactionResponse);
            }

            var resumeSuccess = resumeTransactionResponse != null && resumeTransactionResponse.Success;

            var endTransactionResponse = _tefClient.EndTransaction(resumedTransaction, resumeSuccess);
            if (endTransactionResponse != null && !endTransactionResponse.Success)
            {
                return endTransactionResponse;
            }

            // A reprint is not recorded in history a second time.
            if (endTransactionResponse.ResponseData.Operation != Operation.ReprintLast)
            {
                _tefHistoryProvider.Save(endTransactionResponse.ResponseData, true);
            }

            var printCouponsResponse = PrintCoupons(resumedTransaction);
            if (printCouponsResponse != null && !printCouponsResponse.Success)
            {
                // Print errors are merged onto the end response, so the caller gets the ended
                // transaction together with the print failure.
                return endTransactionResponse.Merge(printCouponsResponse);
            }

            return endTransactionResponse;
        }

        public TefFunctionResponse<List<Transaction>> ProcessMultipleTransactions(List<Transaction> transactions)
        {
            // ReprintLast is rejected because this path ends only the last transaction.
            if (transactions.Any(t => t.Operation == Operation.ReprintLast))
            {
                throw new ArgumentException("Only one transaction must be used to reprint last tef");
            }

            var refund = RefundPendingTransactionsIfExists<List<Transaction>>();
            if (refund != null && !refund.Success)
            {
                return refund;
            }

            var processMultipleTransactionsResponse = new TefFunctionResponse<List<Transaction>> {ResponseData = new List<Transaction>()};
            // Counts the transactions that got through resume, including a user-cancelled first
            // one. A later failure can then stop the loop and still end what was done.
            var processedTransactionsCount = 0;
            bool IsTefFunctionsInProcess() => processedTransactionsCount > 0;

            // Merges a step's result into the running response and appends the transaction, so
            // ResponseData keeps the order in which transactions were resumed.
            TefFunctionResponse<List<Transaction>> PrettifyResponse<T>(TefFunctionResponse<T> functionResponse, Transaction transaction)
            {
                processMultipleTransactionsResponse.Merge(functionResponse);
                processMultipleTransactionsResponse.ResponseData.Add(transaction);
                return processMultipleTransactionsResponse;
            }

            foreach (var transaction in transactions)
            {
                var initTransactionResponse = InitTransaction(transaction);
                processMultipleTransactionsResponse.Merge(initTransactionResponse);
                // If the first transaction fails to start, the method returns at once with that
                // transaction. On a later one the loop breaks without adding it, so the last
                // resumed transaction is ended. Example: with t1, t2, t3 and t3 failing, the count
                // is 2, ResponseData is [t1, t2] and t2 is ended.
                if (initTransactionResponse != null && !initTransactionResponse.Success)
                {
                    if (IsTefFunctionsInProcess())
                    {
                        break;
                    }

                    processMultipleTransactionsResponse.ResponseData.Add(initTransactionResponse.ResponseData);
                    return processMultipleTransactionsResponse;
                }
                
                var resumeTransactionResponse = ResumeTransaction(initTransactionResponse.ResponseData);
                var (resumedTransaction, userCancelled) = resumeTransactionResponse.ResponseData;
                PrettifyResponse(resumeTransactionResponse, resumedTransaction);
                
                // This checks the accumulated response, which also holds the init result merged
                // above, not only this resume.
                if (processMultipleTransactionsResponse != null && !processMultipleTransactionsResponse.Success)
                {
                    if (IsTefFunctionsInProcess())
                    {
                        break;
                    }

                    // Reached only for the first transaction. A user cancellation falls through,
                    // is counted, and the loop goes on; any other failure returns.
                    if (!userCancelled)
                    {
                        return processMultipleTransactionsResponse;
                    }
                }
                
                processedTransactionsCount++;
            }

            // When the server is down, nothing is ended or printed. The last transaction in
            // ResponseData goes to the pending manager, so the next run refunds it first.
            if (processMultipleTransactionsResponse.TefServerIsDown)
            {
                _pendingTefTransactionManager.SetPendingTransactionToBeRefunded(processMultipleTransactionsResponse.ResponseData.Last());
                return processMultipleTransactionsResponse;
            }

            var transactionsToPrint = processMultipleTransactionsResponse.ResponseData;
            var successOfLastTransaction = processMultipleTransactionsResponse.Success;
            var transactionToEnd = transactionsToPrint.Last();

            // Only the last transaction is ended, and its success flag is that of the whole
            // accumulated response.
            var endTransactionResponse = _tefClient.EndTransaction(transactionToEnd, successOfLastTransaction);
            processMultipleTransactionsResponse.Merge(endTransactionResponse);
            if (processMultipleTransactionsResponse != null && !processMultipleTransactionsResponse.Success)
            {
                return processMultipleTransactionsResponse;
            }

            // Every transaction in the list is saved to history once ending succeeds, before any
            // coupon is printed.
            transactionsToPrint.ForEach(p => _tefHistoryProvider.Save(p, true));

            var printCouponsResponse = PrintMultipleCoupons(transactionsToPrint);
            if (printCouponsResponse != null && !printCouponsResponse.Success)
            {
                return processMultipleTransactionsResponse.Merge(printCouponsResponse);
            }

            return processMultipleTransactionsResponse;
        }

        /// <summary>
        /// Called by a PrintingRequestReceived subscriber, from the handler or from another thread,
        /// to release the wait in PrintCoupons with a failure.
        /// </summary>
        public void ConfirmPrintFailure()
        {
            _printingStatus = PrintingStatus.Failed;
        }

        public void ConfirmPrintSuccess()
        {
            _printingStatus = PrintingStatus.Success;
        }

        /// <summary>
        /// Starts the client before each transaction. A client start failure returns without
        /// passing the transaction to the client.
        /// </summary>
        private TefFunctionResponse<Transaction> InitTransaction(Transaction transaction)
        {
            var initClientResponse = _tefClient.InitClient();
            if (initClientResponse != null && !initClientResponse.Success)
            {
                return initClientResponse;
            }

            return _tefClient.InitTransaction(transaction);
        }

        private TefFunctionResponse<(Transaction transaction, bool userCanceledTransaction)> ResumeTransaction(Transaction transaction)
        {
            var response = _tefClient.ResumeTransaction(transaction);
            if (response != null && !response.Success)
            {
                return response;
            }

            var transactionResponse = response.ResponseData.transaction;
            // A transaction with neither a store nor a client coupon counts as failed. The new
            // response has default ResponseData, so the caller gets no transaction and no user
            // cancellation.
            if (string.IsNullOrEmpty(transactionResponse.StoreCoupon) && string.IsNullOrEmpty(transactionResponse.ClientCoupon))
            {
                return new TefFunctionResponse<(Transaction, bool)>()
                    .AppendNewError("Não foi possível obter o comprovante, a transação foi cancelada")
                    .Build();
            }

            return response;
        }

        private TefFunctionResponse<Transaction> PrintCoupons(Transaction transaction)
        {
            var response = new TefFunctionResponse<Transaction> {ResponseData = transaction};
            // With no subscriber the status is NotPrinting, so the wait below is skipped and the
            // coupon counts as printed.
            _printingStatus = PrintingRequestReceived != null ? PrintingStatus.Printing : PrintingStatus.NotPrinting;
            // Handlers run synchronously. One that confirms inside the handler lets the wait below
            // end at once.
            PrintingRequestReceived?.Invoke(this, new PrintingResponseEventArgs {Transaction = transaction});

            // Blocks the calling thread until ConfirmPrintSuccess or ConfirmPrintFailure moves the
            // status out of Printing or Checking. If neither is called from another thread, this
            // loop never ends. The status is set to Printing above whenever a handler is subscribed.
            while (_printingStatus == PrintingStatus.Printing || _printingStatus == PrintingStatus.Checking)
            {
                System.Threading.Thread.Sleep(100);
            }

            if (_printingStatus == PrintingStatus.Failed)
            {
                return response.AppendNewError("Ocorreu um erro ao imprimir o comprovante").Build();
            }

            // The reset happens only on success. After a failure the status stays Failed until the
            // next PrintCoupons call sets it again.
            _printingStatus = PrintingStatus.NotPrinting;
            return response;
        }
        
        private TefFunctionResponse<List<Transaction>> PrintMultipleCoupons(List<Transaction> transactionsToPrint)
        {
            // Prints in list order. The first failure stops the run and returns its errors without
            // ResponseData, and later coupons stay unprinted.
            var response = new TefFunctionResponse<List<Transaction>>();

            for (var i = 0; i < transactionsToPrint.Count; i++)
            {
                var printCouponsResponse = PrintCoupons(transactionsToPrint[i]);
                if (printCouponsResponse != null && !printCouponsResponse.Success)
                {
                    return response.Merge(printCouponsResponse);
                }
                // Writes the printed transaction back into the same list, which is also the
                // caller's ResponseData.
                transactionsToPrint[i] = printCouponsResponse.ResponseData;
            }

            response.ResponseData = transactionsToPrint;
            return response;
        }
        
        private void OnPrintingRequestReceived(object sender, PrintingResponseEventArgs e)
        {
            // Passes client print requests on to this class's subscribers with the client's sender
            // unchanged. PrintCoupons raises the same event with this processor as sender.
            PrintingRequestReceived?.Invoke(sender, e);
        }

        /// <summary>
        /// Wraps the manager's refund result in a response of the caller's type, so each public
        /// method can return it directly. On success it shows the last refund message and returns
        /// an empty response.
        /// </summary>
        private TefFunctionResponse<T> RefundPendingTransactionsIfExists<T>()
        {
            var response = new TefFunctionResponse<T>();
            var refund = _pendingTefTransactionManager.RefundPendingTransactionsIfExists();

            if (refund != null && !refund.Success)
            {
                return response.Merge(refund);
            }

            _pendingTefTransactionManager.ShowLastRefundedPendingTransactionMessage();
            return response;
        }
    }
}
