/*
 * Runs a sale or a payout on the selected cash machine while keeping the UI responsive. Transact
 * subscribes to the driver's ResponseReceived and starts a BackgroundWorker that sends the request
 * and polls the shared _status. The polling stops once the response handler, the cancel button, a
 * timeout prompt or an exception moves _status off Checking, and a waiting dialog is shown in the
 * meantime. When the worker completes it closes the dialog, unsubscribes and shows any rejection
 * or warning. Callers then use WaitForCompletion to learn the outcome.
 */
using System;
using System.ComponentModel;
using System.Threading;
using RalnoRa.Data;
using RalnoRa.Framework;
using RalnoRa.Framework.ParallelWaiting;
using RalnoRa.PosDevices;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using NLog;

namespace RalnoRa.Business
{
    public class CashMachineTransactionManager
    {
        public enum TransactionType
        {
            Sale,
            Payment
        }
        public event EventHandler<CashMachineResponse> TransactionSuccess;
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly DbUniversal _currentDb;
        /// <summary>
        /// Read and written by the caller's thread, the worker loop, the driver callback and the
        /// cancel action. It is how they signal each other.
        /// </summary>
        private CashMachineStatus _status = CashMachineStatus.Checking;
        /// <summary>
        /// A new worker is created for each transaction, and WaitForCompletion waits on the most
        /// recent one.
        /// </summary>
        private BackgroundWorker _bgWorker;

        public CashMachineTransactionManager() : this(Db.CurrentDatabase)
        {
        }

        public CashMachineTransactionManager(DbUniversal dbContext)
        {
            _currentDb = dbContext;
        }

        private void OnSuccessfulTransaction(object sender, CashMachineResponse args)
        {
            TransactionSuccess?.Invoke(sender, args);
        }

        public void Sale(decimal value) => Transact(TransactionType.Sale, value);

        public void Payment(decimal value) => Transact(TransactionType.Payment, value);

        /// <summary>
        /// The flow and the sign of the amount choose the operation. For example Credit 10 gives
        /// Sale 10, Credit -10 gives Payment 10, Debit 10 gives Payment 10, and Debit -5 gives Sale
        /// 5.
        /// </summary>
        public void Transact(int cashierFlow, decimal amount)
        {
            switch ((CashierFlow)cashierFlow)
            {
                case CashierFlow.Credit when amount > 0:
                    Transact(TransactionType.Sale, amount);
                    break;
                case CashierFlow.Credit when amount < 0:
                    Transact(TransactionType.Payment, Math.Abs(amount));
                    break;
                case CashierFlow.Debit when amount > 0:
                    Transact(TransactionType.Payment, amount);
                    break;
                case CashierFlow.Debit when amount < 0:
                    Transact(TransactionType.Sale, Math.Abs(amount));
                    break;
                // Zero amounts and unknown flows send no request. WaitForCompletion then returns
                // true, because this status is neither Checking nor Rejected.
                default:
                    _status = CashMachineStatus.NoStartWithZeroValue;
                    break;
            }
        }

        private void Transact(TransactionType type, decimal amount)
        {
            PosDevices.ResponseArgs response = null;
            var cashInOut = new CashMachineResponse();
            ICashMachine cash = null;

            // With no usable machine, cash stays null and the method returns further down after
            // resetting the status, without starting a worker.
            if (CashMachine.HasConfiguredMachine)
            {
                cash = CashMachine.Current;
            }

            Logger.Debug("Set transaction status to Checking");
            _status = CashMachineStatus.Checking;

            // A local function, so it can capture response, cashInOut and type for this
            // transaction. Responses whose identifier differs from the one stored by the request
            // are ignored and leave the status unchanged.
            void responseReceivedDelegate(object sender, PosDevices.ResponseArgs e)
            {

                Logger.Debug("Received response from Cash Machine driver {@response}", e);
                if (e.OperationIdentifier != GlobalVars.GlobalCashMachineSaleIdentification)
                {
                    Logger.Debug("Received response operation {responseCode} but global operation is {globalCode}",
                        e.OperationIdentifier, GlobalVars.GlobalCashMachineSaleIdentification);

                    return;
                }
                response = e;
                if (e.SuccessfullOperation)
                {
                    cashInOut.OperationId = e.OperationIdentifier;
                    // A sale records the money inserted and the change given. A payment records
                    // only the amount paid out, so MoneyIn stays 0.
                    switch (type)
                    {
                        case TransactionType.Sale:
                            cashInOut.MoneyIn = e.TotalInserted;
                            cashInOut.MoneyOut = e.TotalChange;
                            break;
                        case TransactionType.Payment:
                            cashInOut.MoneyOut = e.TotalPaidOut;
                            break;
                    }

                    _status = CashMachineStatus.Accepted;
                    OnSuccessfulTransaction(this, cashInOut);
                    Logger.Debug("OnSuccessfulTransaction fired. Operation identifier is {opId}", e.OperationIdentifier);
                }
                else
                {
                    // The driver's error text is stored globally. Setting Rejected ends the
                    // worker's polling loop.
                    GlobalVars.GlobalCashMachineError = e.ExtraData.Data;
                    _status = CashMachineStatus.Rejected;
                }
            }
            
            if (cash == null) return;

            // Subscribed before the worker sends the request so no response is missed. It is
            // removed in RunWorkerCompleted.
            cash.ResponseReceived += responseReceivedDelegate;

            // The timeout is never below 90 seconds: an ini value of 30 gives 90, while 120 stays
            // 120.
            var reminderSeconds = IniFile.CashMachineOperationTimeout < 90
                                                      ? 90
                                                      : IniFile.CashMachineOperationTimeout;

            // Only the prompt text uses this running total. With 90 seconds, the first prompt
            // shows 90, and after a No answer the next shows 180.
            var totalCheckingTime = reminderSeconds;

            _bgWorker = new BackgroundWorker();

            _bgWorker.DoWork += (a, b) =>
            {
                // Marks the start of the current wait window; each No answer to the timeout prompt
                // restarts it.
                DateTime firstTry = DateTime.Now;
                try
                {
                    // The identifier returned by the request is stored globally so the response
                    // handler can match it.
                    switch (type)
                    {
                        case TransactionType.Sale:
                            GlobalVars.GlobalCashMachineSaleIdentification = cash?.RequestSaleWithValue(amount, _currentDb);
                            break;
                        case TransactionType.Payment:
                            GlobalVars.GlobalCashMachineSaleIdentification = cash?.RequestPaymentWithValue(amount);
                            break;
                        default:
                            cash?.CancellationOperation?.Execute(null);
                            break;
                    }
                }
                catch (Exception e)
                {
                    // Set before the worker ends, so WaitForCompletion already sees the rejection.
                    Logger.Error(e, "Cash machine request failed");
                    // Set before the loop so it is skipped, and RunWorkerCompleted shows the
                    // exception message as a rejection.
                    response = new PosDevices.ResponseArgs
                    {
                        SuccessfullOperation = false,
                        ExtraData = new PosDevices.ExtraData
                        {
                            Data = e.Message
                        }
                    };
                    _status = CashMachineStatus.Rejected;
                }

                // Polls every 50 ms until something sets Accepted or Rejected. If nothing changes
                // and every prompt is answered No, it keeps waiting.
                while (_status == CashMachineStatus.Checking)
                {
                    if (firstTry.AddSeconds(reminderSeconds) < DateTime.Now)
                    {
                        // Yes abandons the wait as rejected. No extends the wait by another
                        // window.
                        if (MessageDispatcher.Show(
                            string.Format(Language.Translate(Messages.XD46720), cash?.DriverDescription,
                                totalCheckingTime),
                            Constant.ApplicationName, MessageButton.YesNo) == MessageResult.Yes)
                        {
                            response = new PosDevices.ResponseArgs
                            {
                                SuccessfullOperation = false,
                                ExtraData = new PosDevices.ExtraData
                                {
                                    Data = Language.Translate(Messages.XD38769)
                                }
                            };
                            _status = CashMachineStatus.Rejected;
                        }
                        else
                        {
                            totalCheckingTime += reminderSeconds;
                            firstTry = DateTime.Now;
                        }

                    }
                    Thread.Sleep(50);
                }
            };

            Logger.Debug("Starting waiting dialog");

            var cashMachineName = cash.DriverDescription;
            var options = new WaitingDialogOptions()
            {
                WaitingMessage = Language.Translate(Messages.XD20547, cashMachineName),
                WaitingWithMessagePump = true,

            };

            // A cancel button is offered only when the driver exposes a cancellation command.
            // Pressing it cancels on the device and marks the operation Rejected, which ends the
            // loop.
            if (cash.CancellationOperation != null)
            {
                options.CancelOptions = (
                    null,
                    true,
                    new System.Action(() =>
                    {
                        cash?.CancellationOperation?.Execute(null);
                        response = new PosDevices.ResponseArgs
                        {
                            SuccessfullOperation = false,
                            ExtraData = new PosDevices.ExtraData
                            {
                                Data = Language.Translate(Messages.XD38769)
                            }
                        };
                        _status = CashMachineStatus.Rejected;
                    }));

                
            }

            // The returned token is what RunWorkerCompleted cancels to close this dialog.
            var cts = MessageDispatcher.ShowWaitingWithOptions(options);

            _bgWorker.RunWorkerCompleted += (a, b) =>
            {
                Logger.Debug("Killing waiting dialog");
                cts?.Cancel();
                cash.ResponseReceived -= responseReceivedDelegate;
                // Rejected shows the stored response text, whether it came from the driver, an
                // exception or a cancel. Accepted logs the driver data and shows it only when
                // ShowMessage is set.
                switch (_status)
                {
                    case CashMachineStatus.Rejected:
                        Logger.Debug("Operation changed status to Rejected");
                        MessageDispatcher.Show(response.ExtraData.Data, Constant.ApplicationName,
                        MessageButton.OK, MessageImage.Exclamation);
                        break;
                    case CashMachineStatus.Accepted:
                        Logger.Debug("Operation changed status to Accepted");
                        RalnoRa.Utils.Log.Write(response.ExtraData.Data);
                        if (!response.ExtraData.ShowMessage) return;
                        
                        CashMachineMessageHelper.ShowMessage(response.ExtraData);
                        Logger.Debug("Showing warning message {warning}", response.ExtraData.Data);
                        break;

                }
            };

            _bgWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Waits, while pumping messages, only while the status is Checking. Every status other
        /// than Rejected counts as success.
        /// </summary>
        public bool WaitForCompletion()
        {
            if (_status == CashMachineStatus.Checking)
                MessagePumpParallelWaiter.WaitFor(_bgWorker);

            return _status != CashMachineStatus.Rejected;
        }
    }
}
