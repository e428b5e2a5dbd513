/*
 * Asks the configured payment terminal to open its accounting period on a background worker, with
 * a waiting dialog showing progress. A missing terminal configuration, or a driver without
 * accounting-period support, only produces a message. The worker hooks the terminal's intermediate
 * and final communication events, which update and then close the dialog. A finished flag shared
 * with the completion handler ensures the dialog is closed once, either by the final event or
 * after an exception.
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
    [FunctionDescription(LanguageIndex.TpaFunctionOpenDayDescription)]
    public class TPAOpenAccountingPeriodFunction : XDFunction
    {
        public FunctionProperties GetFunctionProperties()
        {
            return new TPAProperties();
        }

        public string GetFunctionName()
        {
            return "TPAOPENAPERIOD";
        }

        public void ExecuteFunction(ItemsSelectionWT functionPanel, string buttonParameter)
        {
            if (TpaMachine.HasConfiguredMachine)
            {
                var tpa = TpaMachine.Current;

                // Support is checked by casting to IAccountingPeriodSupport; on failure the
                // message names the driver description.
                var tpaAccounting = tpa as IAccountingPeriodSupport;
                if (tpaAccounting == null)
                {
                    MessageDispatcher.Show(Language.Translate(LanguageIndex.TpaMachineOpenDay_X_NotSupported, TpaMachine.Current.DriverDescription), Language.Translate(LanguageIndex.TpaMachineFunctionNotSupportedTitle), MessageButton.OK, MessageImage.Information);
                    return;
                }

                // Shown before the worker starts so that early intermediate events can already
                // change its text.
                var waitingMessage = FeedbackDialogHandler.Show(Language.Translate(LanguageIndex.TPA_MENU_OPENINGDAY), null);

                var backgroundWorker = new BackgroundWorker();
                // Shared by every handler of this press. When true, intermediate messages and
                // later final events are ignored.
                var finished = false;
                backgroundWorker.DoWork += (s, a) =>
                {
                    var tpaCommunication = TpaMachine.Current;
                    // Handlers are added on every press and never removed here; those of a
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
                        // A null final argument skips the result text and the pause and ends the
                        // dialog directly.
                        if (e != null)
                        {
                            waitingMessage.ChangeWaitingMessage(e.Successfully ? Language.Translate(LanguageIndex.MESSAGE_SUCCESSFULLY) : e.Message);
                            // The outcome text remains for three seconds before the dialog closes;
                            // the thread raising the event waits for it.
                            Thread.Sleep(3000);
                        }

                        waitingMessage.EndWaiting();
                    };

                    // If this throws, the exception leaves DoWork and shows up as a.Error in
                    // RunWorkerCompleted.
                    tpaAccounting.OpenAccountingPeriod();
                };
                backgroundWorker.RunWorkerCompleted += (s, a) =>
                {
                    // Successful runs are finished by the final communication event, so only the
                    // error case is handled.
                    if (a.Error != null)
                    {
                        if (!finished)
                        {
                            finished = true;
                            waitingMessage.EndWaiting();
                        }
                        // The exception text is shown as a warning after the dialog has been
                        // ended.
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
