/*
 * Connects the main window to requests raised by its view model, by static events on
 * MainWindowViewModel and GlobalVars, and by database, task, mailing, background-process and
 * validation services, and answers each one with a dialog or an action. SubscribeEvents attaches
 * every handler once. Most handlers build a view, open it with ShowDialog and write the outcome
 * back into the event args (Cancel, Handled, Data or a selected value), so the code that raised
 * the event can read the answer after the event returns. A few events are delegates that return a
 * value, and GetIView is assigned rather than added. The database retry handler shares the
 * offlineMessageShowing field so that only one offline prompt is open at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using DevExpress.Mvvm;
using DevExpress.Xpf.Ribbon;
using RalnoRa.GC.Core.Model;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.ViewModel;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Manager;
using RalnoRa.GC.Core.Utils;
using RalnoRa.GC.Views;
using RalnoRa.GC.Views.CustomControls;
using RalnoRa.GC.Views.Wizard;
using RalnoRa.Utils;
using RalnoRa.UI;
using System.Windows.Documents;
using System.ComponentModel;
using DevExpress.Xpf.WindowsUI;
using DevExpress.Xpf.LayoutControl;
using DevExpress.Xpf.Docking;
using RalnoRa.License;
using RalnoRa.Business;
using DevExpress.Xpf.Grid;
using System.Windows.Media.TextFormatting;
using RalnoRa.GC.Reports.Utils;
using static RalnoRa.Utils.Localization;
using System.Diagnostics;

namespace RalnoRa.GC
{
	/// <summary>
	/// Lógica de interacción para MainWindow.xaml
	/// </summary>
	public partial class MainWindow : DXRibbonWindow, IViewManager, ISubscriber
	{
        /// <summary>
        /// Adds handlers to instance events of viewModel and to static events on other types. A +=
        /// adds a handler again if it is already attached, so calling this method twice would make
        /// each request run twice.
        /// </summary>
        private void SubscribeEvents()
        {
            // Lets the global sync service ask this window whether an entity is being edited,
            // through the CheckEntityEdition handler.
            GlobalVars.GlobalSyncService.CheckEntityEdition += CheckEntityEdition;
            this.viewModel.ShowExternConnViewRequest += new EventHandler<EventArgs>(this.viewModel_ShowExternConnViewRequest);
            this.viewModel.ShowRecalculateStockViewRequest += new EventHandler<EventArgs>(this.viewModel_ShowRecalculateStockViewRequest);
            this.viewModel.ShowCustomDataExportImportDialog += new EventHandler<CustomDataImportExportEventArgs>(this.viewModel_ShowExportTestViewEvent);
            this.viewModel.ShowCrmViewConfig += new EventHandler<EventArgs>(this.MainWindowViewModel_ShowCrmViewConfig);
            this.viewModel.ShowSOLRENIARequest += new EventHandler<SOLRENIAEventArgs>(this.viewModel_ShowSOLRENIARequest);
            this.viewModel.ShowImportSaftDataRequest += new EventHandler(this.viewModel_ShowImportSaftDataRequest);
            this.viewModel.ShowGuitaSettingRequest += new EventHandler(this.InstallGuitaConfigRequest);
            this.viewModel.ShowMatchingAccountsRequest += new EventHandler(this.viewModel_ShowMatchingAccountsRequest);
            this.viewModel.OfflineUploadRequest += new EventHandler<EventArgs>(this.viewModel_OfflineUploadRequest);
            this.viewModel.OfflineDownloadRequest += new EventHandler<EventArgs>(this.viewModel_OfflineDownloadRequest);
            this.viewModel.PreferencesRequest += new EventHandler<EventArgs>(this.viewModel_PreferencesRequest);
            this.viewModel.RequestAutoUpdate += new EventHandler<RalnoRa.Utils.RequestEventArgsViewModel>(this.RequestAutoUpdate);
            this.viewModel.RequestAutoPen += new EventHandler<EventArgs>(this.RequestAutoPen);
            this.viewModel.RequestCashDro += new EventHandler<EventArgs>(this.RequestCashDro);
            this.viewModel.RequestCashlogy += new EventHandler<EventArgs>(this.RequestCashlogy);
            this.viewModel.RequestPluginManager += new EventHandler<EventArgs>(this.RequestPluginManager);

            this.viewModel.RequestFastDemo += new EventHandler<EventArgs>(this.RequestFastDemo);
            // The view model passes its work in ExecuteWithWaitingDialogEventArgs, and
            // ExecuteWaitingAction runs that work.
            this.viewModel.ExecuteWithWaitingDialog += new EventHandler<ExecuteWithWaitingDialogEventArgs>(ExecuteWaitingAction);
            this.viewModel.RequestRectifyLicense += new EventHandler<RalnoRa.Utils.RequestEventArgsViewModel>(this.RequestRectifyLicense);
            this.viewModel.RequestLicenseExtension += new EventHandler<EventArgs>(this.RequestLicenseExtension);
            this.viewModel.RequestSupport += new EventHandler<RalnoRa.Utils.RequestEventArgsViewModel>(this.RequestSupport);
            this.viewModel.OpenAccessoriesRequest += new EventHandler(this.RequestOpenAccessories);
            this.viewModel.ShowBulkPaymentViewEvent += new EventHandler<EventArgs>(viewModel_ShowBulkPaymentView);
            this.viewModel.RebuildCheckingAccountsRequest += new EventHandler<ExecuteWithWaitingDialogEventArgs>(this.viewModel_RebuildCheckingAccountsRequest);
            this.viewModel.ClosureSlipRequest += new MainWindowViewModel.ClosureSlipRequestEventArgs(this.viewModel_ClosureSlipRequest);

            this.viewModel.RequestShowAbout += new EventHandler<EventArgs>(this.viewModel_RequestShowAbout);
            this.viewModel.RequestOnlineShopView += new EventHandler<EventArgs>(this.RequestOnlineShopView);
            this.viewModel.TPAMenuRequest += viewModel_TPAMenuRequest;
            this.viewModel.TPAOpenPeriodRequest += viewModel_TPAOpenPeriodRequest;
            this.viewModel.TPAClosePeriodRequest += viewModel_TPAClosePeriodRequest;

            // From here on the events are static members of MainWindowViewModel. They keep a
            // reference to this window through its handlers, whatever view-model instance raises
            // them.
            MainWindowViewModel.MenuChanged += new EventHandler<MenuChangedEventArgs>(viewModel_MenuChanged);
            MainWindowViewModel.CheckItemEdition += MainWindowViewModel_CheckItemEdition;
            MainWindowViewModel.ShowPanelConfigRequest += MainWindowViewModel_ShowPanelConfigRequest;
            MainWindowViewModel.ShowDocumentsOrderConfigRequest += MainWindowViewModel_ShowDocumentsOrderConfigRequest;

            MainWindowViewModel.UpdateLockViewPanelsInLoadedViewsRequest += MainWindowViewModel_UpdateLockViewPanelsInLoadedViewsRequest;
            MainWindowViewModel.ShowExtraFieldsConfigRequest += MainWindowViewModel_ShowExtraFieldsConfigRequest;
            MainWindowViewModel.CreateSingleExtraTablePanelsRequest += CreateSingleExtraTablePanels;
            MainWindowViewModel.ClearDeletedExtraTablePanelsRequest += ClearDeletedExtraTablePanels;
            MainWindowViewModel.ClearSingleExtraTablePanelsRequest += ClearSingleExtraTablePanels;
            MainWindowViewModel.CreateMultipleExtraTablePanelsRequest += CreateMultipleExtraTablePanels;
            MainWindowViewModel.ClearMultipleExtraTablePanelsRequest += ClearMultipleExtraTablePanels;

            MainWindowViewModel.ShowFileChooserDialogRequest += MainWindowViewModel_ShowFileChooserDialogRequest;
            MainWindowViewModel.ShowFolderBrowserDialogRequest += MainWindowViewModel_ShowFolderBrowserDialogRequest;
            MainWindowViewModel.ShowExtraReportsConfigRequest += MainWindowViewModel_ShowExtraReportsConfigRequest;
            MainWindowViewModel.ShowFileChooserDialogWithResultRequest += MainWindowViewModel_ShowFileChooserDialogWithResultRequest;
            MainWindowViewModel.ShowItemPriceChangesSetupView += MainWindowViewModel_ShowItemPriceChangesSetupView;
            MainWindowViewModel.ShowConfigDocStatusView += MainWindowViewModel_ShowConfigDocStatusView;
            MainWindowViewModel.ShowPdfSigningManagerViewRequest += MainWindowViewModel_ShowPDFSigningManagerView;
            MainWindowViewModel.ShowEntityModelManagerView += MainWindowViewModel_ShowEntityModelManagerView;
            MainWindowViewModel.PrintLayoutOptsRequest += MainWindowViewModel_PrintLayoutOptsRequest;
            MainWindowViewModel.RequestMailSelection += MainWindowViewModel_RequestMailSelection;

            MainWindowViewModel.ShowPosWindow += MainWindowViewModel_ShowPosWindow;

            MainWindowViewModel.SetViewContainerPanelsRequest += SetViewContainerPanelsRequest;

            MainWindowViewModel.ShowPointsConfigDiscountViewRequest += this.MainWindowViewModel_ShowPointsConfigDiscountViewRequest;
            MainWindowViewModel.CloseViewsRequest += MainWindowViewModel_CloseViewsRequest;

            // Plain assignment, not +=, so this replaces any delegate already stored in GetIView
            // instead of adding to it.
            MainWindowViewModel.GetIView = GetIView;
            MainWindowViewModel.ShowGenericCrudViewModel += MainWindowViewModel_ShowGenericCrudViewModel;
            MainWindowViewModel.RefreshRibbonUserGroupChange += MainWindowViewModel_RefreshRibbonUserGroupChange;
            MainWindowViewModel.InterventionEditDialog += MainWindowViewModel_InterventionEdit;

            // The cashier handlers return bool, so these events are typed as delegates that return
            // a value, and the raiser receives true only when the dialog was accepted.
            MainWindowViewModel.OpenCashierRequest += this.MainWindowViewModel_OpenCashierRequest;
            MainWindowViewModel.CloseCashierRequest += this.MainWindowViewModel_CloseCashierRequest;

            MainWindowViewModel.RequestItemBatchInfoEvent += RequestItemBatchInfoEvent;
            MainWindowViewModel.RequestItemSerialNumberInfoEvent += RequestItemSerialNumberInfoEvent;
            MainWindowViewModel.RequestItemCompositeInfoEvent += RequestItemCompositeInfoEvent;
            MainWindowViewModel.RequestAttributeSearchEvent += this.OnRequestAttributeSearchEvent;
            MainWindowViewModel.RequestItemIssueInfoEvent += RequestItemIssueInfoEvent;
            MainWindowViewModel.ShowItemAttributesBarcodesConfigRequest += MainWindowViewModel_ShowItemAttributesBarcodesConfigRequest;
            MainWindowViewModel.TextInfoRequest += MainWindowViewModel_TextInfoRequest;
            MainWindowViewModel.RequestItemContractDetailsSelectionEvent += RequestItemContractDetailsSelection;
            MainWindowViewModel.RequestColumnChooser += MainWindowViewModel_RequestColumnChooser;
            MainWindowViewModel.ShowSeriesCommunicationWizzardRequest += MainWindowViewModel_ShowSeriesCommunicationWizzardRequest;
            MainWindowViewModel.ShowNewSeriesCommunicationRequest += MainWindowViewModel_ShowNewSeriesCommunicationRequest;
            MainWindowViewModel.ShowSwiftImportRequest += MainWindowViewModel_ShowSwiftImportRequest;
            GlobalVars.ShowTaxFreeSettingsRequest += GlobalVars_ShowTaxFreeSettingsRequest;
            GlobalVars.TaxFreeSummaryRequest += GlobalVars_ShowTaxFreeSummaryRequest;
            GlobalVars.CustomerDirectDebitRequest += Global_CustomerDirectDebitRequest;
            GlobalVars.ShowAppTaskExecuteDialogRequest += MainWindowViewModel_ShowAppTaskExecuteDialogRequest;
            GlobalVars.RubyMaximaConfigRequest += Global_RequestRubyMaximaConfig;


            // Subscriptions to services outside the view model: database connection loss, app task
            // dialogs, mailing views, background-process progress, and shipment-document choice
            // during item transaction validation.
            Db.ConnectionRetriesExceeded += Db_ConnectionRetriesExceeded;
            AppTaskManager.ShowAppTaskDialogRequest += AppTaskManager_ShowAppTaskDialogRequest;
            MailingManager.OnMailingView += OnMailingViewShow;
            RalnoRa.Utils.BackgroundProcess.BackgroundProcessManager.OnViewProgressRequest += OnViewProgressRequest;
            RalnoRa.Utils.BackgroundProcess.BackgroundProcessManager.OnHideProgressRequest += OnHideProgressRequest;
            RalnoRa.Utils.BackgroundProcess.BackgroundProcessManager.OnProgressRequestFinishLabelUpdate += OnProgressRequestFinishLabelUpdate;
            RalnoRa.Utils.BackgroundProcess.BackgroundProcessManager.ProcessesChanged += Processes_CollectionChanged;
            ItemTransactionValidator.RequestShipmentDocumentSelection += Validator_RequestShipmentDocumentSelection;
        }

        /// <summary>
        /// Sets Cancel to true before the search, so closing it without a choice leaves the request
        /// cancelled. Only a non-null result clears Cancel and supplies SelectedDocument.
        /// </summary>
        void Validator_RequestShipmentDocumentSelection(object sender, ShipmentDocumentSelectionRequestEventArgs e)
        {
            e.Cancel = true;
            ItemTransactionDocument selectedSaleTransaction = Search.FindEntity<ItemTransactionDocument>(e.Documents, null, null, false, Language.Translate(42322));
            if (selectedSaleTransaction != null)
            {
                e.Cancel = false;
                e.SelectedDocument = selectedSaleTransaction;
            }
        }

        void MainWindowViewModel_ShowSwiftImportRequest(object sender, SwiftImportRequestEventArgs e)
        {
            // ShowDialog returns a nullable bool, so a false or null result both count as a
            // cancel.
            var view = new SwiftImportApplyView(e.SwiftImporter);
            e.Cancel = view.ShowDialog() != true;
        }

        /// <summary>
        /// Opens the scale configuration view in a fixed-size (1024x720) tool window that stays on
        /// top. It uses Show, not ShowDialog, so this handler returns before the user decides.
        /// e.Settings and e.Handled are set later, when one of the two callbacks runs.
        /// </summary>
        void Global_RequestRubyMaximaConfig(object sender, RalnoRa.Scales.RubyMaximaConfigEventArgs e)
        {
            // Declared first and set to null so the callbacks below can capture it. They run only
            // after the dialog is shown, and by then it has been assigned.
            GenericDialogView dialog = null;
            ConfigureScalesViewModel viewModel = new ConfigureScalesViewModel(e.Settings, e.GenericScaleSettings);

            ConfigureScalesView view = new ConfigureScalesView(viewModel);
            view.Height = 720;
            view.Width = 1024;
            Utils.DXToolWindowStyle dialogStyle = new Utils.DXToolWindowStyle();
            dialogStyle.Topmost = true;
            dialogStyle.WindowStyle = WindowStyle.ToolWindow;
            dialogStyle.SetOwner(true);
            dialogStyle.CloseButton = false;
            dialogStyle.IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/scale.png";
            dialogStyle.IconPathType = UriKind.Absolute;

            dialog = new GenericDialogView(view, Language.Translate(41816), new Action<DevExpress.Xpf.Core.DXWindow>(window =>
            {
                // Accept callback: copies the edited configuration from the view model into the
                // args and marks the request handled.
                e.Settings = viewModel.ScalesConfiguration;
                e.Handled = true;
                dialog.DialogResult = true;
            }), new Action<DevExpress.Xpf.Core.DXWindow>(window =>
            {
                // Cancel callback: replaces the settings with a new ScaleConfiguration and leaves
                // e.Handled unchanged.
                e.Settings = new Entities.ScaleConfiguration();
                dialog.DialogResult = false;
            }), dialogStyle, true);

            dialog.ResizeMode = ResizeMode.NoResize;
            dialog.Topmost = true;

            dialog.Show();
        }

        private void MainWindowViewModel_RequestColumnChooser(object sender, ColumnChooserViewModelArgs e)
        {
            // Only builds the view from the request args and keeps no reference to it, so any
            // display is left to the view itself.
            var cw = new ColumnChooserView(e);
        }

        private void MainWindowViewModel_ShowSeriesCommunicationWizzardRequest(object sender, EventArgs e)
        {
            // Builds the wizard manager with null, while the next handler passes the series from
            // its args. The instance is not used after construction.
            var wiz = new SeriesCommunicationWizardManager(null);
        }

        private void MainWindowViewModel_ShowNewSeriesCommunicationRequest(object sender, Core.ViewModel.SeriesCommunicationEventArgs e)
        {
            var wiz = new NewSeriesCommunicationWizardManager(e.CurrentSerie);
        }

        void viewModel_TPAMenuRequest(object sender, EventArgs e)
        {
            // Walks each level of the terminal configuration with null checks before reading
            // UseTPAConfiguration. If any level is missing or the flag is false, the warning
            // branch runs. The two handlers below repeat the same check.
            if (IniFile.TerminalConfiguration != null && IniFile.TerminalConfiguration.TerminalMisc != null && IniFile.TerminalConfiguration.TerminalMisc.TPAIngenicoConfig != null && IniFile.TerminalConfiguration.TerminalMisc.TPAIngenicoConfig.UseTPAConfiguration)
            {
                // Each handler differs only in the TPAOperation passed in: Menu for the menu,
                // OpenAccountingPeriod to open a period, and CloseAccountingPeriod to close one. Close is
                // called after ShowDialog returns so the window is disposed even if the view left
                // itself open.
                var view = new TPAIngenicoCommunicationView(new RalnoRa.ViewModel.TPAIngenicoCommunicationViewModel(TPAOperation.Menu));
                view.ShowDialog();
                view.Close();
            }
            else
            {
                // Shown when the terminal is not set up to use the Ingenico TPA configuration. No
                // view is opened.
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(41025), Language.Translate(41026));
            }
        }
        void viewModel_TPAOpenPeriodRequest(object sender, EventArgs e)
        {
            if (IniFile.TerminalConfiguration != null && IniFile.TerminalConfiguration.TerminalMisc != null && IniFile.TerminalConfiguration.TerminalMisc.TPAIngenicoConfig != null && IniFile.TerminalConfiguration.TerminalMisc.TPAIngenicoConfig.UseTPAConfiguration)
            {
                var view = new TPAIngenicoCommunicationView(new RalnoRa.ViewModel.TPAIngenicoCommunicationViewModel(TPAOperation.OpenAccountingPeriod));
                view.ShowDialog();
                view.Close();
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(41025), Language.Translate(41026));
            }
        }
        void viewModel_TPAClosePeriodRequest(object sender, EventArgs e)
        {
            if (IniFile.TerminalConfiguration != null && IniFile.TerminalConfiguration.TerminalMisc != null && IniFile.TerminalConfiguration.TerminalMisc.TPAIngenicoConfig != null && IniFile.TerminalConfiguration.TerminalMisc.TPAIngenicoConfig.UseTPAConfiguration)
            {
                var view = new TPAIngenicoCommunicationView(new RalnoRa.ViewModel.TPAIngenicoCommunicationViewModel(TPAOperation.CloseAccountingPeriod));
                view.ShowDialog();
                view.Close();
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(41025), Language.Translate(41026));
            }
        }

        void GlobalVars_ShowTaxFreeSummaryRequest(object sender, Entities.TaxFreeSummaryEventArgs e)
        {
            TaxFreeCustomerDataWindow taxFreeSummaryUI = new TaxFreeCustomerDataWindow(e.SaleTransaction, e.EligibleDetails, e.TotalRefund, e.Settings);
            // The request counts as cancelled unless the customer-data window returns true.
            e.Cancel = taxFreeSummaryUI.ShowDialog() != true;
        }

        /// <summary>
        /// Opens the settings window modally. The CancelEventArgs is never changed, so Cancel keeps
        /// whatever value the raiser set.
        /// </summary>
        void GlobalVars_ShowTaxFreeSettingsRequest(object sender, System.ComponentModel.CancelEventArgs e)
        {
            TaxFreeSettingsWindow window = new TaxFreeSettingsWindow();
            window.ShowDialog();
        }

        void MainWindowViewModel_TextInfoRequest(object sender, TextInfoRequestEventArgs e)
        {
            // Starts as cancelled. Only an accepted dialog clears Cancel and fills e.Data.
            e.Cancel = true;
            // Multi-line text entry that accepts Return and Tab, can be resized and opens at
            // 250x250. MaxLength, title, header, starting text and NullText come from the request,
            // and Validate is off.
            TextRequestView tiw = new TextRequestView(new TextRequestViewArgs()
            {
                MaxLength = e.MaxLength,
                AcceptsReturn = true,
                AcceptsTab = true,
                AllowResize = true,
                WindowTitle = e.Title,
                Header = e.Description,
                Validate = false,
                Height = 250,
                Width = 250,
                CurrentText = e.CurrentText,
                NullText = e.NullText
            });
            if (tiw.ShowDialog() == true)
            {
                e.Cancel = false;
                // An empty answer is replaced by NullText when one is given. For example, if
                // NullText is "N/A" and the box is cleared, Data becomes "N/A". With no NullText,
                // an empty string is returned as it is.
                if (string.IsNullOrEmpty(tiw.Text) && !string.IsNullOrEmpty(e.NullText))
                {
                    e.Data = e.NullText;
                }
                else
                {
                    e.Data = tiw.Text;
                }
            }
        }

        void MainWindowViewModel_ShowItemAttributesBarcodesConfigRequest(object sender, EventArgs e)
        {
            var itemAttributeBarcodeConfigView = new ItemAttributeBarcodeConfigView(new ItemAttributeBarcodeConfigViewModel());
            itemAttributeBarcodeConfigView.ShowDialog();
        }

        void Global_CustomerDirectDebitRequest(object sender, Entities.CustomerDirectDebitRequestEventArgs e)
        {
            // Null args are ignored. Otherwise Handled and DirectDebitId are set only when the
            // selection dialog is accepted.
            if (e != null)
            {
                DirectDebitSelectionView directSelectionView = new DirectDebitSelectionView(e.Customer, e.DirectDebits);
                if (directSelectionView.ShowDialog() == true)
                {
                    e.Handled = true;
                    // Returns the EndToEndId of the chosen direct debit, not the object itself.
                    e.DirectDebitId = directSelectionView.SelectedDirectDebit.EndToEndId;
                }
            }
        }

        private bool MainWindowViewModel_CloseCashierRequest()
        {
            // The close-cashier view model is built with true and two null arguments. The method
            // reports true only when the dialog result is true.
            CloseCashierView closeCashierView = new CloseCashierView(new RalnoRa.ViewModel.CloseCashierViewModel(true, null, null));
            return closeCashierView.ShowDialog() == true;
        }

        /// <summary>
        /// With a cashier account id, the view model is built for that account; without one, the
        /// default constructor is used. showSuccessMessage defaults to false, so the success
        /// message is off unless the caller asks for it.
        /// </summary>
        private bool MainWindowViewModel_OpenCashierRequest(int? cashierAccountId, bool showSuccessMessage = false)
        {
            OpenCashierViewModel vm = cashierAccountId != null ? new OpenCashierViewModel(cashierAccountId.Value) : new OpenCashierViewModel();
            vm.ShouldShowSuccessMessage = showSuccessMessage;
            OpenCashierView openCashierView = new OpenCashierView(vm);
            return openCashierView.ShowDialog() == true;
        }

        void MainWindowViewModel_RequestMailSelection(object sender, RequestMailSelectionEventArgs e)
        {
            EmailSelectionView selection = new EmailSelectionView(e.Entity);
            // Handled doubles as the accept flag. The selected addresses are gathered only when
            // the dialog returns true.
            e.Handled = selection.ShowDialog() == true;
            if (e.Handled)
            {
                List<string> lista = new List<string>();
                foreach (string mail in selection.EListEmail)
                {
                    // Each entry is split on "  -  " (two spaces, a hyphen, two spaces) and the
                    // last piece is kept. "Label  -  value" gives "value", and an entry with no
                    // separator is kept whole.
                    lista.Add(mail.Split(new string[] { "  -  " }, StringSplitOptions.None).Last());
                }
                e.ListMailSelection = lista;
            }
        }

        void MainWindowViewModel_PrintLayoutOptsRequest(object sender, PrintLayoutOptsRequestEventArgs e)
        {
            // The options view receives the request args and edits them directly. The dialog
            // result is not checked.
            var printingOPtionsView = new PrintingOptionsView(e);
            printingOPtionsView.ShowDialog();
        }

        void MainWindowViewModel_CheckItemEdition(object sender, CheckEntityEditionArgs e)
        {
            // EntityKeyId is read with "as string", so a key that is not a string reaches
            // ItemIsBeingUsedInDocuments as null.
            e.InEdition = this.ItemIsBeingUsedInDocuments(e.EntityKeyId as string);
        }

        /// <summary>
        /// Asks the user whether to keep trying to connect or to switch to offline mode after the
        /// database gives up retrying. options[1] is the default choice.
        /// </summary>
        void Db_ConnectionRetriesExceeded(object sender, EventArgs e)
        {
            List<MessageOption> options = new List<MessageOption>();
            options.Add(new MessageOption(Language.Translate(30876)));
            options.Add(new MessageOption(Language.Translate(36475)));

            // While a prompt is open, further raises of this event return at once, so several
            // failed connections show only one prompt.
            if (offlineMessageShowing)
            {
                return;
            }
            offlineMessageShowing = true;

            MessageOption selectedOption = MessageDispatcher.ShowOptionsMessage(true, "Offline", Language.Translate(38606), string.Empty, options, options[1]);
            // A dismissed prompt (null) is treated the same as choosing the second option: the
            // offline flag is saved and the application restarts.
            if (selectedOption == null || selectedOption == options[1])
            {
                IniFile.IsOffline = true;
                IniFile.Save();

                // The restart launches the executable by its relative file name with
                // /FromLauncher, so the working directory decides which file starts.
                ProcessStartInfo start = new ProcessStartInfo();
                start.FileName = "RalnoRa.GC.exe";
                start.Arguments = "/FromLauncher";
                try
                {
                    // Passes the ini and license files on only when they differ from the default
                    // names. For example, IniFile "branch.ini" adds " /IniFile=branch.ini", so the
                    // new process reads the same configuration.
                    if (RalnoRa.Utils.Constant.IniFile != "xd.ini")
                    {
                        start.Arguments += " /IniFile=" + RalnoRa.Utils.Constant.IniFile;
                    }
                    if (RalnoRa.Utils.Constant.LicFile != "xd.lic")
                    {
                        start.Arguments += " /LicFile=" + RalnoRa.Utils.Constant.LicFile;
                    }

                    Process.Start(start);
                }
                catch { }
                // Runs even when Process.Start throws, because that exception is swallowed. The
                // current process shuts down whether or not the new one started.
                RalnoRa.Utils.Shutdown.Now(true);
            }
            else if (selectedOption == options[0])
            {
                // Clears the flag before reconnecting, so another failed connection can show the
                // prompt again.
                offlineMessageShowing = false;
                Db.Connect();
            }
        }

        void MainWindowViewModel_ShowPosWindow(object sender, EventArgs e)
        {
            // Forwards the request to ShowPosWindow. The sender and args are not used.
            ShowPosWindow();
        }
    }
}
