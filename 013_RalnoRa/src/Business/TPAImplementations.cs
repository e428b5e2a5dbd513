/*
 * Drives payment terminal (TPA) operations. A registry selects the active machine from lazily
 * loaded drivers, the license and the saved config. A transaction manager runs a purchase or
 * refund on a background worker while the calling thread blocks until the machine signals that it
 * is finished. The operation talks back through three events. Intermediate events update the
 * waiting dialog, receipt events store merchant and customer receipts on the payment detail, and
 * the final event records the outcome in a shared TransactionState. Handlers are attached before
 * work starts and detached in finally, after which the caller prints the receipt, links and saves
 * the detail, and shows a result message.
 */
using System;
using System.ComponentModel;
using RalnoRa.Entities.TorleDor;
using RalnoRa.Framework;
using RalnoRa.PosDevices;
using static RalnoRa.Utils.Localization;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.License;
using RalnoRa.Utils;
using RalnoRa.Data;
using RalnoRa.Entities;
using System.Threading.Tasks;

namespace RalnoRa.Business
{
    /// <summary>
    /// A placeholder that does nothing: it has no config and no commands, and it never raises its
    /// events. It always sits first in AllMachines and is not counted as a configured machine.
    /// </summary>
    public class DummyTpaMachine : ITpaMachine
    {
        public string DriverDescription => $"({Language.Translate(35397)})";
        public BasicCommand ShowConfigOperation => null;
        public BasicCommand StartupOperation => null;
        public BasicCommand ShutdownOperation => null;
        public ITpaConfig CurrentConfig => null;
		
		public event EventHandler<TpaMachineFinalCommunicationEventArgs> RequestFinalCommunication;
        public event EventHandler<TpaMachineIntermediateCommunicationEventArgs> RequestIntermediateCommunication;
        public event EventHandler<TpaMachineReceiptCommunicationEventArgs> RequestReceiptCommunication;
        public void Purchase(decimal total) { }
        public void Refund(decimal total, string operationIdentification) { }
        public void TerminalStatus() { }
        public void VerifyLastTransaction() { }
    }
	
    public static class TpaMachine
    {
		/// <summary>
		/// False when no machine is selected or when the placeholder is selected.
		/// </summary>
		public static bool HasConfiguredMachine => Current != null && !(Current is DummyTpaMachine);
		
        public static ITpaMachine Current { get; set; }
        public static List<ITpaMachine> AllMachines { get; private set; }

        /// <summary>
        /// Rebuilds AllMachines on every call. Current is only reassigned when the payment terminal
        /// license module is active.
        /// </summary>
        public static void Load(IEnumerable<Lazy<ITpaMachine>> tpaMachines)
        {
            AllMachines = new List<ITpaMachine> { new DummyTpaMachine() };
            // Without the module, the list holds only the placeholder and Current keeps whatever
            // value it had before.
            if (!SolroMex.IsModuleActive(LicenseModules.TerminalDePagemento)) return;

            AllMachines.AddRange(tpaMachines.Where(m => !(m.Value is DummyTpaMachine)).Select(x => x.Value).ToList());

            var tpaMachineConfig = new TpaMachineConfig();
            var configProvider = new ConfigProvider();
            // When no config is stored yet, the default one is saved, so later loads find it.
            if (!configProvider.Get(tpaMachineConfig))
                configProvider.Save(tpaMachineConfig);

            // Matches on the simple type name only. If no name matches, Current becomes null and
            // HasConfiguredMachine is false.
            Current = AllMachines.Find(current => current.GetType().Name == tpaMachineConfig.SelectedDriver);
        }

        #region Menu features

        // Machine features support flags
        public static bool SupportsAccountingPeriod => Current is IAccountingPeriodSupport;

        public static bool SupportsMainMenu => Current is IMainMenuSupport;

        public static bool SupportsTransactionVerification => Current is ITransactionVerificationSupport;

        // Machine features execution methods
        public static bool TryOpenMainMenu()
        {
            // Each Try method returns false without doing anything when the current machine lacks
            // the matching capability interface, including when Current is null.
            if (Current is IMainMenuSupport pomenu)
            {
                pomenu.OpenMainMenu();
                return true;
            }

            return false;
        }

        public static bool TryOpenAccountingPeriod()
        {
            if (Current is IAccountingPeriodSupport apLine)
            {
                apLine.OpenAccountingPeriod();
                return true;
            }

            return false;
        }

        public static bool TryCloseAccountingPeriod()
        {
            if (Current is IAccountingPeriodSupport apLine)
            {
                apLine.CloseAccountingPeriod();
                return true;
            }

            return false;
        }

        public static bool TryVerifyLastTransaction()
        {
            if (Current is ITransactionVerificationSupport checkLine)
            {
                checkLine.VerifyLastTransaction();
                return true;
            }

            return false;
        }

        #endregion
    }

    public class TpaMachineTransactionManager
    {
        /// <summary>
        /// Inicia uma operação de Compra com a Máquina da TPA
        /// </summary>
        /// <param name="paymentDetail">Objecto à qual os detalhes do pagamento serão adicionados</param>
        /// <param name="tpaPaymentDetail">Detalhes do pagamento devolvidos pela máquina</param>
        /// <param name="saveTPADetail">Indica se os detalhes do pagamento devem ser gravados</param>
        public static bool ExecutePurchaseTransaction(ITPAPayment paymentDetail,
            TPAPaymentDetail tpaPaymentDetail, bool saveTPADetail, DbUniversal dbContext)
        {
            // The waiting dialog stays open until ExecuteTpaOperationAndWait ends it, and
            // intermediate machine messages replace its text.
            var waitingNotifier = FeedbackDialogHandler.Show(Language.Translate(47394));
            var transactionState = CreateInitialTransactionState();
            // Captured once, so the work lambda and the handlers all use the same machine even if
            // Current changes meanwhile.
            var tpaMachine = TpaMachine.Current;

            // Blocks until the final event completes the operation or the machine call throws.
            ExecuteTpaOperationAndWait(waitingNotifier, transactionState, tpaPaymentDetail, tpaMachine,
                isPurchase: true,
                doTpaWork: () => tpaMachine.Purchase(tpaPaymentDetail.Amount));

            // FinalEventArgs is always set once a success is recorded; without a final event (a
            // thrown exception) no receipt is printed and nothing is saved.
            if (transactionState.SuccessfullyOperation && transactionState.FinalEventArgs != null)
            {
                PrintMerchantReceipt(transactionState.FinalEventArgs, tpaPaymentDetail);

                if (transactionState.FinalEventArgs.ShowStaticMessage)
                    MessageDispatcher.Show(transactionState.FinalEventArgs.StaticMessage,
                        Language.Translate(47397));

                // Links the payment to the terminal detail through its Guid before the optional
                // save.
                paymentDetail.ChildGuid = tpaPaymentDetail.Guid;
                paymentDetail.TPAPaymentDetail = tpaPaymentDetail;

                if (saveTPADetail)
                {
                    // A failed save is logged and does not change the result: the method still
                    // reports success.
                    try
                    {
                        var tpaPaymentDetailProvider = new TPAPaymentDetailProvider(dbContext);
                        tpaPaymentDetailProvider.Save(tpaPaymentDetail, true);
                    }
                    catch (Exception ex)
                    {
                        LogTPAOperation.Write(tpaPaymentDetail, "");
                        Log.Write(ex);
                    }
                }
            }

            // The failure message includes FinalMessage, which holds either the machine's message
            // or the thrown exception's message.
            if (transactionState.SuccessfullyOperation)
            {
                MessageDispatcher.Show(Language.Translate(47398), Language.Translate(47379));
                return true;
            }
            else
            {
                MessageDispatcher.Show(Language.Translate(47399, transactionState.FinalMessage), Language.Translate(47379),
                    MessageButton.OK, MessageImage.Error);
                return false;
            }
        }

        /// <summary>
        /// Executa uma operação de Estorno com a Máquina da TPA
        /// </summary>
        public static bool ExecuteRefundTransaction(ITPAPayment paymentDetail,
            TPAPaymentDetail tpaPaymentDetail, string tpaPaymentIdentification, bool saveTPADetail,
            DbUniversal dbContext)
        {
            var waitingNotifier = FeedbackDialogHandler.Show(Language.Translate(47400));
            var transactionState = TpaMachineTransactionManager.CreateInitialTransactionState();
            var tpaMachine = TpaMachine.Current;

            // Refunds are run with isPurchase false, so a failed refund never offers the
            // verify-last-transaction prompt.
            TpaMachineTransactionManager.ExecuteTpaOperationAndWait(waitingNotifier, transactionState, tpaPaymentDetail, tpaMachine,
                isPurchase: false,
                doTpaWork: () => tpaMachine.Refund(tpaPaymentDetail.Amount, tpaPaymentIdentification));

            if (transactionState.SuccessfullyOperation && transactionState.FinalEventArgs != null)
            {
                TpaMachineTransactionManager.PrintMerchantReceipt(transactionState.FinalEventArgs, tpaPaymentDetail);

                // Unlike a purchase, ChildGuid is not set here.
                paymentDetail.TPAPaymentDetail = tpaPaymentDetail;

                if (saveTPADetail)
                {
                    try
                    {
                        var tpaPaymentDetailProvider = new TPAPaymentDetailProvider(dbContext);
                        // A refund stores the receipt through SaveReceipt with an empty Guid
                        // instead of saving the whole detail as a purchase does.
                        tpaPaymentDetailProvider.SaveReceipt(tpaPaymentDetail, Guid.Empty,
                            false);
                    }
                    catch (Exception ex)
                    {
                        LogTPAOperation.Write(tpaPaymentDetail, "");
                        Log.Write(ex);
                    }
                }
            }

            if (transactionState.SuccessfullyOperation)
            {
                MessageDispatcher.Show(Language.Translate(47402), Language.Translate(47379));
                return true;
            }
            else
            {
                MessageDispatcher.Show(Language.Translate(47403, transactionState.FinalMessage), Language.Translate(47379), 
                    MessageButton.OK, MessageImage.Error);
                return false;
            }
        }
        
        #region PrivateMethods

        /// <summary>
        /// Starts incomplete and unsuccessful with an empty message, so a failure with no event
        /// still has a defined state.
        /// </summary>
        private static TransactionState CreateInitialTransactionState()
        {
            return new TransactionState
            {
                OperationCompleted = false,
                SuccessfullyOperation = false,
                FinalMessage = "",
                FinalEventArgs = null
            };
        }

        /// <summary>
        /// Subscribes the three handlers to the machine, runs doTpaWork on a BackgroundWorker and
        /// blocks the calling thread on a TaskCompletionSource. It returns only once the final
        /// handler marks the operation completed or doTpaWork throws. The handlers may run on
        /// whatever thread the machine raises its events, and they write to the same
        /// TransactionState and TPAPaymentDetail the caller reads afterwards.
        /// </summary>
        private static void ExecuteTpaOperationAndWait(WaitingNotifier waitingNotifier, TransactionState transactionState, TPAPaymentDetail tpaPaymentDetail, ITpaMachine tpaMachine, bool isPurchase, Action doTpaWork)
        {
            // Store handlers in locals to ensure proper unsubscription.
            EventHandler<TpaMachineIntermediateCommunicationEventArgs> intermediateHandler =
                (_, e) => HandleIntermediateCommunication(waitingNotifier, e);
            
            EventHandler<TpaMachineReceiptCommunicationEventArgs> receiptHandler =
                (_, e) => HandleReceiptCommunication(tpaPaymentDetail, e);

            // TrySetResult is used on both completion paths, so a second completion signal is
            // ignored instead of throwing.
            var tcs = new TaskCompletionSource<bool>();
            EventHandler<TpaMachineFinalCommunicationEventArgs> finalHandler =
                (_, e) => 
                { 
                    HandleFinalCommunication(transactionState, tpaPaymentDetail, isPurchase, tpaMachine, e);
                    // A final event that leaves the operation incomplete (the user chose to verify
                    // the last transaction) does not release the wait; a later final event must
                    // finish it.
                    if (transactionState.OperationCompleted) 
                        tcs.TrySetResult(true);
                };

            tpaMachine.RequestIntermediateCommunication += intermediateHandler;
            tpaMachine.RequestReceiptCommunication += receiptHandler;
            tpaMachine.RequestFinalCommunication += finalHandler;

            try
            {
                var worker = new BackgroundWorker();
                worker.DoWork += (_, __) =>
                {
                    try
                    {
                        doTpaWork();
                    }
                    catch (Exception ex)
                    {
                        Log.Write(ex);
                        // An exception does not overwrite an outcome that a final event already
                        // recorded; otherwise its message becomes the failure text.
                        if (!transactionState.OperationCompleted)
                        {
                            transactionState.FinalMessage = ex.Message;
                            transactionState.OperationCompleted = true;
                        }
                        tcs.TrySetResult(true);
                    }
                };
                worker.RunWorkerAsync();
                // Synchronous wait; the thread that called Execute*Transaction stays blocked for
                // the whole terminal operation.
                tcs.Task.GetAwaiter().GetResult();
            }
            finally
            {
                // Handlers are removed even when the work fails, so a later transaction on the
                // same machine does not trigger these closures.
                tpaMachine.RequestIntermediateCommunication -= intermediateHandler;
                tpaMachine.RequestReceiptCommunication -= receiptHandler;
                tpaMachine.RequestFinalCommunication -= finalHandler;
                waitingNotifier.EndWaiting();
            }
        }

        private static void PrintMerchantReceipt(TpaMachineFinalCommunicationEventArgs e, TPAPaymentDetail tpaPaymentDetail)
        {
            // Settings come from the current machine's config, not from the machine used in the
            // transaction.
            var currentConfig = TpaMachine.Current.CurrentConfig;

            // Is disabled
            if (currentConfig.PrintMode == TPAPrintMode.Disabled)
                return;

            // Disabled mode always wins. Otherwise a receipt the machine marks mandatory ignores
            // the NeverPrint and AskToPrint options.
            if (!e.MandatoryPrintMerchantReceipt && currentConfig.PrintMerchantReceiptOption == TPAPrintMerchantReceiptOption.NeverPrint)
                return;

            var result = MessageResult.Yes;
            // Only the AskToPrint option prompts; any other option prints without asking.
            if (!e.MandatoryPrintMerchantReceipt && currentConfig.PrintMerchantReceiptOption == TPAPrintMerchantReceiptOption.AskToPrint)
                result = MessageDispatcher.Show(Language.Translate(47380), Language.Translate(47381), MessageButton.YesNo, MessageImage.Question);

            // Nothing is printed when no merchant receipt arrived through the receipt event, even
            // if the user said yes.
            if (result == MessageResult.Yes && !string.IsNullOrEmpty(tpaPaymentDetail.MerchantReceipt))
            {
                TpaMachinePrinter.PrintCuppon(TpaMachine.Current.CurrentConfig.DokPrinterId,
                    tpaPaymentDetail.MerchantReceipt, tpaPaymentDetail.DocumentTypeId);
            }
        }

        private static void HandleIntermediateCommunication(WaitingNotifier waitingNotifier, TpaMachineIntermediateCommunicationEventArgs e)
        {
            waitingNotifier.ChangeWaitingMessage(e.Message);
        }

        private static void HandleReceiptCommunication(TPAPaymentDetail tpaPaymentDetail, TpaMachineReceiptCommunicationEventArgs e)
        {
            if (e == null) return;
            // Receipt types other than Merchant and Customer are ignored.
            if (e.Type == TPAReceiptType.Merchant) tpaPaymentDetail.MerchantReceipt = e.Receipt;
            else if (e.Type == TPAReceiptType.Customer) tpaPaymentDetail.CustomerReceipt = e.Receipt;
        }

        private static void HandleFinalCommunication(TransactionState transactionState, TPAPaymentDetail tpaPaymentDetail, bool isPurchase, ITpaMachine tpaMachine, TpaMachineFinalCommunicationEventArgs e)
        {
            if (e == null) return;
            transactionState.FinalEventArgs = e;

            // Records the args before deciding, so the caller can read print flags and static
            // messages from the last final event.
            if (e.Successfully)
            {
                // On success the machine's message is stored as the payment identification, which
                // a later refund can pass back to the machine.
                tpaPaymentDetail.PaymentIdentification = e.Message;
                transactionState.OperationCompleted = true;
                transactionState.SuccessfullyOperation = true;
                return;
            }

            // For a failed purchase that allows checking, the user may verify the last
            // transaction. Verifying returns without completing, so a later final event must
            // finish the operation; declining fails it.
            if (!e.Successfully && e.AskVerifyOperation && isPurchase)
            {
                if (MessageDispatcher.Show(Language.Translate(47395, e.Message),
                    Language.Translate(47396), MessageButton.YesNo, MessageImage.Question) == MessageResult.Yes)
                {
                    // Returns without marking completion, so the blocked caller keeps waiting for
                    // the next final event.
                    tpaMachine.VerifyLastTransaction();
                    return;
                }
            }

            // Any failure that reaches here (declined verification, no verification offered, or a
            // refund) completes the operation as failed with the machine's message.
            transactionState.FinalMessage = e.Message;
            transactionState.OperationCompleted = true;
        }
        
        /// <summary>
        /// Shared between the caller, the worker and the event handlers for a single transaction; a
        /// new instance is made for every operation.
        /// </summary>
        private class TransactionState
        {
            public bool OperationCompleted { get; set; }
            public bool SuccessfullyOperation { get; set; }
            public string FinalMessage { get; set; }
            public TpaMachineFinalCommunicationEventArgs FinalEventArgs { get; set; }
        }

        #endregion
    }
}
