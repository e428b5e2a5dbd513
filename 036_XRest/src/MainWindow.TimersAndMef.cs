/*
 * Startup and background services for the main point-of-sale window: certificate expiry warnings,
 * scheduled app tasks, periodic timers (clock label, auto-send countdown, inbox polling), cashier
 * session closing, keyboard and serial barcode wiring, and MEF plug-in composition. Timer handlers
 * run off the GTK thread and post UI work through Application.Invoke, while the static auto-send
 * and inbox timers share state with the static reset/stop/enable methods. The ENVIA, SCONTA and
 * FCONTA flags pause both the auto-send and inbox timers while they are set. MEF composition runs
 * on its own thread: internal types first, then the plugins folder into the same container, then
 * payment terminals and plug-in entry points.
 */
using Gtk;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Timers;
using Autofac;
using MonoReports;
using Thread = System.Threading.Thread;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using static RalnoRa.Entities.Enums;
using RalnoRa.Framework;
using RalnoRa.Interfaces;
using RalnoRa.License;
using RalnoRa.Utils;
using Timer = System.Timers.Timer;
using XRest.ViewModel;
using XRest.Util;
using RalnoRa.PosDevices.Brazil.Tef;
using static RalnoRa.Utils.Localization;
using System.Linq.Expressions;
using System.Threading.Tasks;
using RalnoRa.Entities.Brazil.Pix;
using System.Security.Cryptography.X509Certificates;
using RalnoRa.Business.Brazil.Tef;
using RalnoRa.Business.Brazil.Certificate;
using RalnoRa.BusinessAccountFlow.Utils;

namespace XRest
{
	public partial class MainWindow: Gtk.Window
	{

        /// <summary>
        /// Keyboard mapper handlers reach the grid and barcode box through this field, so it must
        /// be assigned before keyboard input starts producing events.
        /// </summary>
        public ItemsSelectionWT itemsSelectionWT = null;



        #region Verifica certificado Brasil
        /// <summary>
        /// Shows the general certificate warning unconditionally, then checks the PIX certificate
        /// only when a global PIX configuration exists and is active.
        /// </summary>
        private void VerifyBrazilianConfigsCertificate()
        {
            BrazilCertificateMessageHelper.ShowCertificateWarning();

            PixConfig globalPixConfig = GlobalVars.GlobalPixConfig;
            if (globalPixConfig != null && globalPixConfig.Active)
            {
                try
                {
                    X509Certificate2 certificate = globalPixConfig.Certificate;
                    if (certificate != null)
                    {
                        // NotAfter is in local time, like DateTime.Now, and the cast truncates:
                        // 9.8 days left gives 9 (info message), 0.6 gives 0 and an already expired
                        // certificate gives a negative number (both the exclamation), while 10.2
                        // gives 10 and shows nothing.
                        int expiresInDays = (int)(certificate.NotAfter - DateTime.Now).TotalDays;
                        if (expiresInDays < 1)
                        {
                            MessageDG.ShowExclamation(this, "Certificado", $"O certificado do PIX está muito perto de expirar. Se isso acontecer, deixará de conseguir receber via PIX!");
                        }
                        else if (expiresInDays < 10)
                        {
                            MessageDG.ShowInfo(this, "Certificado", $"Tenha atenção que o certificado do PIX está a {expiresInDays} dias de expirar.");
                        }
                    }
                }
                catch
                {
                    // Any failure reading or evaluating the certificate is reported to the user
                    // instead of stopping the caller.
                    MessageDG.ShowExclamation(this, "Certificado", "Ocorreu um erro ao tentar validar o certificado PIX. Por favor, verifique se o certificado está válido nas configurações de PIX.");
                }
            }
        }
        #endregion
        #region App Tasks
        /// <summary>
        /// Dialog request handlers are attached first, then every task type is loaded from its
        /// provider and handed to a new task manager, which is started last.
        /// </summary>
        private void LoadAppTasks() {
            AppTaskManager.ShowAppTaskDialogRequest += AppTaskManager_ShowAppTaskDialogRequest;
            GlobalVars.ShowAppTaskExecuteDialogRequest += MainWindow_ShowAppTaskExecuteDialogRequest;

            List<UpdatePricesTask> updatePriceTaskList = new AppTaskProvider<UpdatePricesTask>().GetAll();
            List<UpdateItemsTaxesTask> updateItemsTaxesTaskList = new AppTaskProvider<UpdateItemsTaxesTask>().GetAll();

            // Capacity covers only the two task kinds every country has; the report tasks added
            // below simply grow the list.
            List<BaseAppTask> appTaskList = new List<BaseAppTask>(
                updatePriceTaskList.Count +
                updateItemsTaxesTaskList.Count
                );
            appTaskList.AddRange(updatePriceTaskList);
            appTaskList.AddRange(updateItemsTaxesTaskList);

            // Only for client country code 55 are the monthly and weekly report tasks loaded, and
            // all of them share the single list of PDF generators created here.
            if(SolroMex.ClientCountryCode == 55)
            {
                List<IBRExtractPDFGenerator> extractPDFGenerators = BRDocumentGeneratorFactory.CreateAll();
               
                List<BRMonthlyReportTask> brazulMonthlyReportTaskList = new AppTaskProvider<BRMonthlyReportTask>().GetAll();
                foreach (BRMonthlyReportTask brazulMonthlyReportTask in brazulMonthlyReportTaskList)
                {
                    brazulMonthlyReportTask.ExtractPDFGenerators = extractPDFGenerators;
                }

                List<BRWeeklyReportTask> brazulWeeklyReportTaskList = new AppTaskProvider<BRWeeklyReportTask>().GetAll();
                foreach (BRWeeklyReportTask brazulWeeklyReportTask in brazulWeeklyReportTaskList)
                {
                    brazulWeeklyReportTask.ExtractPDFGenerators = extractPDFGenerators;                    
                }

                appTaskList.AddRange(brazulMonthlyReportTaskList);
                appTaskList.AddRange(brazulWeeklyReportTaskList);
            }

            // A new manager replaces the field, receives the whole list at once and is started
            // only after Tasks is set.
            AppTaskManager = new AppTaskManager();
            AppTaskManager.Tasks = appTaskList;
            AppTaskManager.Start();
        }
        #endregion

        /// <summary>
        /// True only when the user answers Yes; any other response, including closing the dialog,
        /// counts as declined.
        /// </summary>
        private bool IsDropboxBackupConfirmed()
        {
            return (MessageDG.ShowQuestionYesNo(this, "XD", Language.Translate(40296)) == MessageDG.MessageResponse.Yes);
        }

        #region Timers
        private void OnTimerClockElapsed(object sender, Clock.ClockEventArgs e)
        {
            // The label is refreshed once per minute change, only while the clock is visible and
            // labelA2 is empty; the write is posted to the GTK thread as a 24-hour "HH:mm" string.
            if (MainWindow.IsClockVisible && e.MinuteChanged && (string.IsNullOrEmpty(ItemsSelectionWT.GetInstance().labelA2.Text)))
                Application.Invoke((a, b) => ItemsSelectionWT.GetInstance().labelTime.Text = DateTime.Now.ToString("HH:mm"));
            return;

        }

        /// <summary>
        /// Counts down one step per tick and fires a single automatic send when the count is spent,
        /// then disables itself until ResetAutoSendTimer re-arms it.
        /// </summary>
        private void OnTimerEnviaElapsed(object sender, ElapsedEventArgs e)
        {
            Console.WriteLine("AUTOSEND @ " + timerEnviaInterval);
            // While a send or an account operation is running the tick is ignored, so the
            // countdown does not advance.
            if (ENVIA_FLAG || SCONTA_FLAG || FCONTA_FLAG)
            {
                return;
            }

            // StopAutoSendTimer sets this flag so a tick that is already running turns the timer
            // off instead of counting.
            if (timerEnviaCancel)
            {
                timerEnvia.Enabled = false;
                return;
            }

            // Nothing happens unless auto-send is configured, the program is not the offline
            // variant and no fixed board number is set; otherwise the timer keeps ticking with no
            // effect.
            if (IniFile.AutoSendTimer > 0 && SolroMex.XDProgram != XDProg.XDOffLine && GlobalVars.GlobalFixedBoardNumber <= 0)
            {
                if (timerEnviaInterval > 0)
                {
                    timerEnviaInterval--;
                }
                else
                {
                    // Example: with AutoSendTimer 3, a reset sets the count to 4; ticks take it to
                    // 3, 2, 1 and 0, and the fifth tick lands here and sends.
                    timerEnviaInterval = IniFile.AutoSendTimer + 1;
                    // The send runs on the GTK thread against a cloned database connection, and
                    // only when both a board and an employee are selected.
                    if (GlobalVars.GlobalBoardNumber > 0 && GlobalVars.GlobalEmployeeNumber > 0 && !ENVIA_FLAG)
                    {
                        Application.Invoke((a, b) => ItemsSelectionWT.GetInstance().ENVIA(Db.CurrentDatabase.Clone(), GlobalVars.GlobalBoardNumber, GlobalVars.GlobalEmployeeNumber, false, false, IniFile.Terminal));
                    }
                    // Disabled even when no send was possible, so a new reset is needed before the
                    // next countdown.
                    timerEnvia.Enabled = false;
                }
            }
        }

        /// <summary>
        /// Re-arms the countdown from the configured value, but only when auto-send is configured
        /// and a board and employee are both selected; before the timer exists it does nothing.
        /// </summary>
        public static void ResetAutoSendTimer()
        {
            if (timerEnvia == null)
            {
                return;
            }

            // Clearing the cancel flag first keeps the next tick from switching the timer straight
            // back off.
            timerEnviaCancel = false;
            if (IniFile.AutoSendTimer > 0 && GlobalVars.GlobalBoardNumber > 0 && GlobalVars.GlobalEmployeeNumber > 0)
            {
                timerEnviaInterval = IniFile.AutoSendTimer + 1;
                timerEnvia.Enabled = true;
            }
        }

        /// <summary>
        /// Setting the flag also covers a tick that is already in progress, since the handler
        /// checks it before counting.
        /// </summary>
        public static void StopAutoSendTimer()
        {
            timerEnviaCancel = true;
            if (timerEnvia != null)
            {
                timerEnvia.Enabled = false;
            }
        }

        /// <summary>
        /// Polls the inbox for messages addressed to this terminal, queues a dialog for each one on
        /// the GTK thread and removes it from the inbox.
        /// </summary>
        private void OnTimerMessageElapsed(object sender, ElapsedEventArgs e)
        {
            string messageTitle;

            if (FCONTA_FLAG || SCONTA_FLAG || ENVIA_FLAG)
            {
                return;
            }

            try
            {
                InboxProvider inboxProvider = new InboxProvider(DbContexts.Inbox);
                List<InboxBE> messages;
                // CheckMessages returns true when there are messages for this terminal number and
                // fills the list through the out parameter.
                if (inboxProvider.CheckMessages(IniFile.Terminal.ToString(), InboxBE.InboxMessageType.Terminal, out messages))
                {
                    messageTitle = string.Empty;
                    for (int i = 0; i < messages.Count; i++)
                    {
                        InboxBE message = messages[i];
                        messageTitle = Language.Translate(14413, Language.Translate(20038), message.Sender.ToString());
                        string dialogTitle = messageTitle;
                        // Polling stops while a dialog is pending; it resumes only when the dialog
                        // queued below reports success.
                        timerMessage.Enabled = false;
                        // The lambda captures the per-iteration message and its own copy of the
                        // title, so each invoked dialog shows the title of its own message.
                        Application.Invoke((a, b) =>
                        {
                            if (ShowInboxMessage(message.Priority, dialogTitle, message.Message))
                                timerMessage.Enabled = true;
                        });
                        // The message is deleted as soon as its dialog is queued, before the user
                        // has seen it.
                        inboxProvider.Delete(message);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors from the inbox provider or deletion are logged and the timer carries on
                // with the next tick.
                Log.Write(ex);
            }
        }

        /// <summary>
        /// Maps the priority to dialog severity (High to error, Default to exclamation, Low to
        /// info) and returns true when the user answers Ok.
        /// </summary>
        bool ShowInboxMessage(InboxBE.InboxMessagePriority priority, string title, string msg)
        {
            switch (priority)
            {
                case InboxBE.InboxMessagePriority.High:
                    return MessageDG.ShowError(this, title, msg) == MessageDG.MessageResponse.Ok;
                case InboxBE.InboxMessagePriority.Default:
                    return MessageDG.ShowExclamation(this, title, msg) == MessageDG.MessageResponse.Ok;
                case InboxBE.InboxMessagePriority.Low:
                    return MessageDG.ShowInfo(this, title, msg) == MessageDG.MessageResponse.Ok;
                // An unknown priority shows nothing and returns true, so the caller re-enables
                // polling straight away.
                default:
                    return true;
            }
        }

        /// <summary>
        /// Callers use this to pause and resume inbox polling around other work.
        /// </summary>
        public static void SetTimerMessageEnable(bool enable)
        {
            timerMessage.Enabled = enable;
            if (enable) timerMessage.Start();
        }

        /// <summary>
        /// Only asks the pending TEF transaction manager to show its message when at least one TEF
        /// configuration is active.
        /// </summary>
        private static void ShowLastRefundedPendingTransactionMessage()
        {
            if (TefUtils.AnyTefActive)
            {
                RalnoRa.Entities.Brazil.TEF.TefGeneric.PendingTefTransactionManager.GetInstance().ShowLastRefundedPendingTransactionMessage();
            }
        }
        #endregion
        #region Cashier
        /// <summary>
        /// Closes open cashier sessions before continuing; returns false as soon as the user
        /// declines or a session cannot be closed here, and true once none remain open.
        /// </summary>
        private bool VerifyCashierSessions()
        {
            var xConfig = new XConfigProvider().Get(IniFile.ConfigID);
            var cashierSessionProvider = new CashierAccountSessionProvider();
            // With CloseDayCashier set, every account with an open cashier counts; otherwise only
            // daily-session accounts with an open cashier count.
            Predicate<BusinessAccount> getSessionPredicate = xConfig.CloseDayCashier ? (Predicate<BusinessAccount>)(x => cashierSessionProvider.IsOpenCashier(x.Id)) : (x => x.DailySession && cashierSessionProvider.IsOpenCashier(x.Id));
            // The default account is taken only when it is among the accounts that currently match
            // the predicate.
            BusinessAccount defaultSessionAccount = GetDefaultBusinessAccount() != null ? GlobalVars.GlobalListBusinessAccount.FindAll(getSessionPredicate).FirstOrDefault(x => x.Id == GetDefaultBusinessAccount().Id) : null;

            // The default account's session gets its own confirmation; declining stops the whole
            // check.
            if (defaultSessionAccount != null)
            {
                if (MessageDG.ShowQuestionYesNo(this, Constant.ApplicationName, Language.Translate(46747, defaultSessionAccount.ToString())) == MessageDG.MessageResponse.No)
                    return false;
                else
                {
                    // The closing dialog runs modally, and the open sessions are counted again
                    // afterwards.
                    var ui = new CashierClosingUI(this, Language.Translate(10168));
                    ui.ShowAll();
                    ui.Run();
                }
            }

            // The predicate is evaluated again on each pass, so the loop ends only when no
            // matching session remains; if the closing dialog leaves one open, the user is asked
            // again.
            while (GlobalVars.GlobalListBusinessAccount.FindAll(getSessionPredicate).Any())
            {
                var otherSessionOpenCashierNames = GlobalVars.GlobalListBusinessAccount.FindAll(getSessionPredicate).Select(y => y.ToString());
                var openSessionCashierName = string.Join(", ", otherSessionOpenCashierNames);
                // All open account names are joined with ", " into a single prompt, for example
                // "Bar, Terrace".
                if (!CloseCashier(openSessionCashierName))          
                    return false;
            }
            
            return true;
        }

        /// <summary>
        /// Builds the lookup settings from the offline flag, the current user and this terminal's
        /// configuration, and leaves the choice of account to the getter.
        /// </summary>
        private BusinessAccount GetDefaultBusinessAccount()
        {
            var config = new DefaultBusinessAccountConfig(GlobalVars.IsOffline)
            {
                User = SystemSettings.CurrentUser,
                Terminal = IniFile.TerminalConfiguration
            };

            var defaultGetter = new DefaultBusinessAccountGetter(new BusinessAccountProvider());
            return defaultGetter.GetDefaultBusinessAccount(config);
        }

        /// <summary>
        /// Refuses when the terminal or the current user has a default account, and otherwise asks
        /// for confirmation before opening the closing dialog.
        /// </summary>
        private bool CloseCashier(string openSessionCashierName)
        {
            // A non-zero DefaultAccountId on either the terminal or the user means the session
            // cannot be closed from here, so a warning is shown and false returned.
            var terminalOpenSession = new TerminalProvider().Get(IniFile.Terminal).DefaultAccountId != 0;
            var userOpenSession = SystemSettings.CurrentUser.DefaultAccountId != 0;

            if (terminalOpenSession || userOpenSession)
            {
                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(46719, openSessionCashierName));
                return false;
            }

            if (MessageDG.ShowQuestionYesNo(this, Constant.ApplicationName, Language.Translate(46349, openSessionCashierName)) == MessageDG.MessageResponse.No)
            {
                return false;
            }

            // True is returned whatever the user does in the dialog; the caller's loop checks
            // whether sessions are still open.
            var ui = new CashierClosingUI(this, Language.Translate(10168));
            ui.ShowAll();
            ui.Run();

            return true;
        }
        #endregion
        #region Commands
        /// <summary>
        /// Builds the command receiver and the keyboard mapper and links mapper events to barcode
        /// box feedback and command processing; any error is logged and shown to the user.
        /// </summary>
        private void setUpCommands()
        {
            try
            {
                commandReceiver = new CommandReceiver(this);

                keyboardMapper = new KeyboardMapper(this);
                // Barcode reading mode comes from the terminal configuration, while function key
                // lookup is always on.
                keyboardMapper.ReadBarcodes = IniFile.TerminalConfiguration.DirectBarcode;
                keyboardMapper.AltBarcodeMode = IniFile.TerminalConfiguration.AltBarcodeMode;
                keyboardMapper.ReadFunctions = true;

                // Each handler first returns focus to the item grid, and shows or hides the
                // barcode box only when HideBCInput is off.
                keyboardMapper.StringCodeChange += barcode =>
                                                   {
                                                       this.itemsSelectionWT.dataGridListView.GrabFocus();
                                                       if (IniFile.TerminalConfiguration != null && !IniFile.TerminalConfiguration.HideBCInput)
                                                       {
                                                           this.itemsSelectionWT.SetBarcodeBoxVisible(true);
                                                           this.itemsSelectionWT.SetBarcodeBoxText(barcode);
                                                       }
                                                   };

                // A finished barcode hides the box and is passed to the command receiver as a
                // string code.
                keyboardMapper.BarcodeReadCompleted += barcode =>
                                                       {
                                                           this.itemsSelectionWT.dataGridListView.GrabFocus();
                                                           if (IniFile.TerminalConfiguration != null && !IniFile.TerminalConfiguration.HideBCInput)
                                                           {
                                                               this.itemsSelectionWT.SetBarcodeBoxVisible(false);
                                                           }

                                                           commandReceiver.ProcessStringCode(barcode);
                                                       };

                // The mapper's buffer is cleared after the command is dispatched so the next
                // keystrokes start a new code.
                keyboardMapper.CommandFound += command =>
                                               {
                                                   this.itemsSelectionWT.dataGridListView.GrabFocus();
                                                   if (IniFile.TerminalConfiguration != null && !IniFile.TerminalConfiguration.HideBCInput)
                                                   {
                                                       this.itemsSelectionWT.SetBarcodeBoxVisible(false);
                                                   }

                                                   commandReceiver.SearchCommand(command);
                                                   keyboardMapper.ClearString();
                                               };

                // Cancelling only hides the box; nothing is sent to the command receiver.
                keyboardMapper.StringCodeCanceled += barcode =>
                                                     {
                                                         this.itemsSelectionWT.dataGridListView.GrabFocus();
                                                         if (IniFile.TerminalConfiguration != null && !IniFile.TerminalConfiguration.HideBCInput)
                                                         {
                                                             this.itemsSelectionWT.SetBarcodeBoxVisible(false);
                                                         }
                                                     };

                // Serial scanners are set up last, after the keyboard path and its command
                // receiver exist.
                InitializeSerialPortMapper();
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                MessageDG.ShowExclamation(this, Constant.ApplicationName, ex.Message);
            }
        }

        /// <summary>
        /// Static so the serial scanner can be set up again from elsewhere; scans reach the
        /// receiver of the main window linked to the items selection singleton.
        /// </summary>
        public static void InitializeSerialPortMapper()
        {
            SerialPortMapper.Initialize();
            SerialPortMapper.BarcodeReadCompleted += barcode =>
                                                        {
                                                            // The serial event comes from outside the GTK
                                                            // thread, so all widget work and command processing
                                                            // is posted to the main loop.
                                                            Application.Invoke((a, b) =>
                                                            {
                                                                if (ItemsSelectionWT.GetInstance().dataGridListView != null && ItemsSelectionWT.GetInstance().dataGridListView.CanFocus)
                                                                    ItemsSelectionWT.GetInstance().dataGridListView.GrabFocus();

                                                                if (!IniFile.TerminalConfiguration.HideBCInput)
                                                                    ItemsSelectionWT.GetInstance().SetBarcodeBoxVisible(false);

                                                                ItemsSelectionWT.GetInstance().mainWindow.commandReceiver.ProcessStringCode(barcode);
                                                            });
                                                        };
        }
        #endregion
        #region MEF
        /// <summary>
        /// Composition runs on a separate thread so the window stays responsive; the first
        /// exception skips every later step.
        /// </summary>
        private void LoadMef()
        {
            new Thread((o) => {
                try
                {
                    // The internal container must exist before plug-ins are added to it, and both
                    // must finish before terminals are loaded and entry points initialised.
                    var container = ComposeMefInternalInterfaces();
                    ComposeMefExternalInterfaces(container);
                    // The payment terminal drivers composed above (plugins/ included) are loaded once composed.
                    RalnoRa.Business.TpaMachine.Load(_tpaMachines);
                    // Each plug-in's entry point registers what it brings to the POS.
                    foreach (var entryPoint in entryPoints)
                        entryPoint.Value.Init();
                }
                catch (ReflectionTypeLoadException e)
                {
                    Log.Write(e);
                    foreach (var exception in e.LoaderExceptions)
                    {
                        Log.Write(exception);
                    }

                    // On Windows a type load failure also logs a hint to update the .NET
                    // Framework.
                    if (Platform.IsWindows)
                    {
                        Log.Write("Please update your .NET Framework version to the latest available to your operating system. Usually you can find this marked as an Important Windows Update.");
                    }
                }
                catch (TypeLoadException e)
                {
                    // Only the exception and its inner exception are logged, plus a runtime
                    // upgrade hint on X11.
                    Log.Write(e);
                    Log.Write(e.InnerException);
                    if (Platform.IsX11)
                    {
                        Log.Write("Please upgrade your Mono version to v3 or higher to have access to all functionality");
                    }
                }
                catch (Exception ex)
                {
                    Log.Write(ex);
                }
            }).Start();
        }

        /// <summary>
        /// Collects the loadable types of three assemblies, builds one catalog per type and
        /// composes this window's imports from them.
        /// </summary>
        private CompositionContainer ComposeMefInternalInterfaces()
        {
            var catalog = new AggregateCatalog();

            var types = new List<Type>();
            types.AddRange(Assembly.GetExecutingAssembly().GetLoadableTypes());
            types.AddRange(typeof(Log).Assembly.GetLoadableTypes());
            types.AddRange(typeof(RalnoRa.GC.Reports.Model.ReportBase).Assembly.GetLoadableTypes());

            // Per-type catalogs are built in parallel; types that export no parts, or that throw,
            // are left out, so one broken type does not block the rest.
            System.Threading.Tasks.Parallel.ForEach(types, t =>
            {
                try
                {
                    var typeCatalog = new TypeCatalog(t);
                    if (typeCatalog.Parts.ToArray().Length > 0)
                    {
                        catalog.Catalogs.Add(typeCatalog);
                    }
                }
                catch (Exception)
                {
                    // In case of problems while loading the assembly, just ignore the current type.
                }
            });

            CompositionContainer container = new CompositionContainer(catalog);
            
            // Satisfies this window's imports, such as the customer VAT functions and entry points
            // used after composition.
            container.ComposeParts(this);
            // The lambda reads CustomerVatFunctions when it is called, so it returns whatever the
            // field holds at that time.
            CustomerVatFunction.Imports = () => CustomerVatFunctions;

            return container;
        }

        /// <summary>
        /// Adds parts from assemblies in the plugins folder under the current working directory to
        /// the existing container in a single batch.
        /// </summary>
        private void ComposeMefExternalInterfaces(CompositionContainer container)
        {
            if (Directory.Exists("plugins"))
            {
                // The directory catalog is used only to list the plug-in files; each one is loaded
                // again on its own below.
                DirectoryCatalog directoryCatalog = new DirectoryCatalog("plugins");
                CompositionBatch batch = new CompositionBatch();

                var loadedFiles = directoryCatalog.LoadedFiles;
                foreach (var file in loadedFiles)
                {
                    AssemblyCatalog assemblyCatalog = null;

                    try
                    {
                        // Assembly.Load is tried first with the file string, and any exception
                        // just leaves the catalog null.
                        assemblyCatalog = new AssemblyCatalog(Assembly.Load(file));
                    }
                    catch
                    {
                    };

                    if (assemblyCatalog == null)
                    {
                        try
                        {
                            // Fallback that loads straight from the file path; if this fails too,
                            // the file is skipped without logging.
                            assemblyCatalog = new AssemblyCatalog(Assembly.UnsafeLoadFrom(file));
                        }
                        catch
                        {
                        };
                    }

                    if (assemblyCatalog != null)
                    {
                        try
                        {
                            // Each part is instantiated now; if one throws, parts already added
                            // from that file stay in the batch and the next file is still
                            // processed.
                            foreach (var part in assemblyCatalog.Parts.ToArray())
                            {
                                batch.AddPart(part.CreatePart());
                            }

                        }
                        catch (Exception exp)
                        {
                            Log.Write(exp);
                            Log.Write(exp.InnerException);

                            var loaderException = exp as ReflectionTypeLoadException;
                            if (loaderException != null)
                            {
                                for (int i = 0; i < loaderException.LoaderExceptions.Length; i++)
                                {
                                    Log.Write(loaderException.LoaderExceptions[i]);
                                }
                            }
                        }
                    }
                }

                // All collected plug-in parts are composed at once.
                container.Compose(batch);
            }
        }
        #endregion
	}
}
