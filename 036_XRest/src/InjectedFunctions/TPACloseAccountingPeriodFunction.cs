/*
 * Asks the configured payment terminal to close its accounting period on a background worker while
 * a waiting dialog shows progress. With no terminal configured, or a terminal driver without
 * accounting-period support, a message is shown and nothing runs. Inside the worker, handlers on
 * the terminal's intermediate and final communication events update the dialog and then close it.
 * A finished flag shared by the worker handlers and the completion handler keeps the dialog from
 * being ended twice, whether the final event closes it or the completion handler does after an
 * exception.
 */
using System.ComponentModel;
using System.Threading;
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.PosDevices;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest.InjectedFunctions
{
    [FunctionDescription(LanguageIndex.TpaFunctionClosedDayDescription)]
    public class TPACloseAccountingPeriodFunction : XDFunction
    {
        public FunctionProperties GetFunctionProperties()
        {
            return new TPAProperties();
        }

        public string GetFunctionName()
        {
            return "TPACLOSEAPERIOD";
        }

        public void ExecuteFunction(ItemsSelectionWT functionPanel, string buttonParameter)
        {
            if (TpaMachine.HasConfiguredMachine)
            {
                var tpa = TpaMachine.Current;

                // Support is detected by a type check. A driver without IAccountingPeriodSupport
                // gets the not-supported message, which names its driver description.
                var tpaAccounting = tpa as IAccountingPeriodSupport;
                if (tpaAccounting == null)
                {
                    MessageDispatcher.Show(Language.Translate(LanguageIndex.TpaMachineFunction_X_NotSupported, TpaMachine.Current.DriverDescription), Language.Translate(LanguageIndex.TpaMachineFunctionNotSupportedTitle), MessageButton.OK, MessageImage.Information);
                    return;
                }

                // The dialog is opened before the worker starts, so events that arrive early
                // already have a dialog to update.
                var waitingMessage = FeedbackDialogHandler.Show(Language.Translate(LanguageIndex.TPA_MENU_CLOSING_DAY), null);

                var backgroundWorker = new BackgroundWorker();
                // Captured by all three handlers; once it is set, later intermediate messages and
                // any repeated final event are ignored.
                var finished = false;
                backgroundWorker.DoWork += (s, a) =>
                {
                    var tpaCommunication = TpaMachine.Current;
                    // Handlers are added on every press and are never removed here; those of a
                    // finished press do nothing.
                    tpaCommunication.RequestIntermediateCommunication += (sender, e) =>
                    {
                        if (!finished)
                            waitingMessage.ChangeWaitingMessage(e.Message);
                    };
                    tpaCommunication.RequestFinalCommunication += (sender, e) =>
                    {
                        if (finished)
                            return;
                        finished = true;
                        // A null event argument closes the dialog at once without showing a
                        // result.
                        if (e != null)
                        {
                            waitingMessage.ChangeWaitingMessage(e.Successfully ? Language.Translate(LanguageIndex.MESSAGE_SUCCESSFULLY) : e.Message);
                            // The success or error text stays visible for three seconds before the
                            // dialog closes; the sleep blocks whichever thread raised the event.
                            Thread.Sleep(3000);
                        }

                        waitingMessage.EndWaiting();
                    };

                    // An exception thrown by this call ends DoWork and reaches RunWorkerCompleted
                    // as a.Error.
                    tpaAccounting.CloseAccountingPeriod();
                };
                backgroundWorker.RunWorkerCompleted += (s, a) =>
                {
                    // Only errors are handled here; after a normal completion, closing the dialog
                    // is left to the final communication event.
                    if (a.Error != null)
                    {
                        if (!finished)
                        {
                            finished = true;
                            waitingMessage.EndWaiting();
                        }
                        // The raw exception message is shown after the dialog has been closed,
                        // either here or earlier by the final event.
                        MessageDispatcher.Show(a.Error.Message, Language.Translate(LanguageIndex.MESSAGE_TITLE_WARNING), MessageButton.OK, MessageImage.Warning);
                    }
                };
                backgroundWorker.RunWorkerAsync();
            }
            else
            {
                MessageDispatcher.Show(Language.Translate(LanguageIndex.TpaNotConfigurated), Language.Translate(LanguageIndex.MESSAGE_TITLE_WARNING), MessageButton.OK, MessageImage.Warning);
            }
        }
    }
}
