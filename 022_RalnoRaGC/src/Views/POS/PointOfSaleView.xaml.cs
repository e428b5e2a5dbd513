/*
 * Runs the point-of-sale window. The constructor builds the PointOfSaleViewModel, takes its
 * SalesDocumentPresenter and subscribes to dozens of request events from both. Each handler
 * answers by opening a modal dialog or adjusting the DevExpress grids, then writes the result back
 * into the event args, usually as Handled plus data. The details grid is driven from the keyboard:
 * CellValueValidate pushes each edited cell into the detail manager, TableView_PreviewKeyDown and
 * its HandleNextColumn helper move through the editable columns and start new rows, and
 * TableView_ValidateRow commits the row. Column widths are stored per document type in
 * SalesGridLayoutSettings, saved through ConfigProvider and reapplied when the columns or the user
 * change.
 */
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Core.Native;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Settings;
using DevExpress.Xpf.Grid;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using RalnoRa.Business;
using RalnoRa.Business.Retail;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using static RalnoRa.Framework.Services;
using RalnoRa.GC.Core.Model;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Utils;
using RalnoRa.GC.Views.Helpers;
using RalnoRa.Plugins.Manager;
using RalnoRa.PosDevices;
using RalnoRa.Presenter;
using RalnoRa.Utils;
using RalnoRa.ViewModel;

namespace RalnoRa.GC.Views.POS
{
    /// <summary>
    /// Interaction logic for PointOfSaleView.xaml
    /// </summary>
    public partial class PointOfSaleView :
        DXWindow, RalnoRa.Framework.IView<PointOfSaleViewModel>, ISubscriber
    {
        /// <summary>
        /// Owning main window, given to the constructor. Used on first activation and when the user
        /// is changed.
        /// </summary>
        private MainWindow _mainWindow;

        /// <summary>
        /// Created once in the constructor with this view. It is also the DataContext and the
        /// source of almost every request event handled here.
        /// </summary>
        private PointOfSaleViewModel _viewModel;

        /// <summary>
        /// The view model's presenter, cast to SalesDocumentPresenter. The cast throws if the view
        /// model builds any other presenter type, so every grid and detail-manager call below
        /// depends on that type.
        /// </summary>
        private SalesDocumentPresenter _presenter;

        private ComboBoxEditSettings _taxListCombo;

        /// <summary>
        /// Popup editors whose PopupOpened event is already wired to OnPopUpBaseEditPopupOpened.
        /// The Contains checks use this list to avoid wiring an editor twice, and
        /// DocumentInitialized uses it to unhook them all when a new document starts.
        /// </summary>
        private List<PopupBaseEdit> _popupBaseEditFocusNextEventAdded = new List<PopupBaseEdit>();

        /// <summary>
        /// Guard for the menu animations. It is set when a menu request starts and cleared in
        /// sb1_Completed or sb2_Completed, so a second request that arrives while a storyboard is
        /// still running is ignored.
        /// </summary>
        private bool control;
        /// <summary>
        /// Set by CellValueValidate when the text typed in the item column was run as a function or
        /// a scale barcode instead of being taken as an item. HandleNextColumn reads it to cancel
        /// the row edit.
        /// </summary>
        private bool functionWasExecuted;

        /// <summary>
        /// Column widths captured in View_Loaded before any saved layout is applied.
        /// LoadGridControlLayoutSettings falls back to them when no widths are stored for the
        /// current document type.
        /// </summary>
        private Dictionary<string, double> _dicOriginalConfiguration = new Dictionary<string, double>();

        /// <summary>
        /// Maps a document key to a dictionary of field name to column width. It is filled from
        /// ConfigProvider in the constructor and written back on close, on user change and on
        /// request.
        /// </summary>
        private SalesGridLayoutSettings _salesGridLayoutSettings = new SalesGridLayoutSettings();
        private ConfigProvider _configProvider = new ConfigProvider();
        /// <summary>
        /// True until the first Activated event. That event does one-time start-up work and later
        /// activations only refocus the grid.
        /// </summary>
        private bool firstAtivation = true;
        /// <summary>
        /// Unique per window instance because it is built from a new GUID.
        /// ISubscriber.SubscriberKey returns it.
        /// </summary>
        private string _subscriberKey;
        /// <summary>
        /// The only type this window subscribes to. ISubscriber.Update acts on DocumentCurrencyBE
        /// notifications and on nothing else.
        /// </summary>
        private List<Type> _subscribingTypes;
        /// <summary>
        /// Set when an item code leaves the detail with no item. The next HandleNextColumn call
        /// then blanks the item cell, cancels the row edit, restarts at column 0 and clears the
        /// flag.
        /// </summary>
        private bool _forceCleanValue;
        /// <summary>
        /// Progress window for item import. _viewModel_ImportItemsRequest creates it, and the
        /// progress and close handlers use it, so those two events must only come after an import
        /// request.
        /// </summary>
        private GenericProgressBarView importPBView;

        public PointOfSaleView(MainWindow mainWindow)
        {
            // A fresh key per instance lets the subscriber manager tell several windows apart.
            _subscriberKey = Guid.NewGuid().ToString();
            _subscribingTypes = new List<Type>()
            {
                typeof(DocumentCurrencyBE)
            };

            // Must run before any named XAML element (DetailsGrid, MainMenu, uiCustomerBalance) is
            // touched below.
            InitializeComponent();

            // The window title is a translated text, with a second translated text appended when
            // GlobalVars.IsOffline is true.
            string title = RalnoRa.Utils.Localization.Language.Translate(38569);

            if (GlobalVars.IsOffline)
            {
                title += RalnoRa.Utils.Localization.Language.Translate(41463);
            }

            this.Title = title;

            // Activated, Closed and Closing are hooked before the window can be shown, so the
            // first activation and the close confirmation are never missed.
            this.Activated += new EventHandler(PointOfSaleView_Activated);
            this.Closed += new EventHandler(PointOfSaleView_Closed);
            this.Closing += new CancelEventHandler(PointOfSaleView_Closing);

            _mainWindow = mainWindow;

            // The view model receives this view. The presenter is then read back from it, so it
            // must exist before any _presenter subscription below.
            _viewModel = new PointOfSaleViewModel(this);
            _presenter = (SalesDocumentPresenter)_viewModel.Presenter;

            // Loads the saved widths into the existing settings instance. The return value is
            // ignored here, unlike in ChangeUser, so a failed load leaves the freshly constructed
            // settings in place.
            _configProvider.Get(_salesGridLayoutSettings);

            // Three presenter requests for status reason, payment details and document reference.
            // Each is answered by a SalesViewHelper method.
            _presenter.DocumentStatusReasonRequest += new EventHandler<DocumentStatusReasonRequestEventArgs>(_presenter_DocumentStatusReasonRequest);
            _presenter.DocumentPaymentDetailsRequest += new EventHandler<DocumentPaymentDetailsRequestEventArgs>(_presenter_DocumentPaymentDetailsRequest);
            _presenter.DocumentReferenceDetailsRequest += new EventHandler<DocumentReferenceRequestEventArgs>(_presenter_DocumentReferenceDetailsRequest);

            // Method to update the description of the current detail
            _presenter.SalesManager.DetailManager.UpdateCurrentDetail += UpdateCurrentDetail;
            // The detail manager asks the view to choose among alternative items. The handler sets
            // SelectedItem and Handled only on a confirmed choice.
            _presenter.SalesManager.DetailManager.ShowAlternativeItemRequest += ShowAlternativeItemRequest;
            // Both the sales manager's RefreshDetails and the view model's RefreshData end in
            // RefreshDataGrid, which moves the work onto the UI thread when needed.
            _presenter.SalesManager.RefreshDetails += RefreshDataGrid;
            // Weighed or multi-volume quantity requests open ItemQuantityCalcView and copy its
            // totals back to the detail.
            _presenter.SalesManager.DetailManager.ItemTotalQuantityRequest += DetailManager_ItemTotalQuantityRequest;
            _presenter.SalesManager.DetailManager.RequestExtraTableRecord += DetailManager_RequestExtraTableRecord;
            // Item attribute requests go straight to a static helper, with no handler in this
            // class.
            _presenter.SalesManager.DetailManager.RequestItemAttributes += RalnoRa.GC.Views.Helpers.SalesViewHelper.HandleItemAttributes;

            // RequestTextInfo is raised through the ItemTransactionValidator type rather than an
            // instance. The text dialog it opens can cancel the request through e.Cancel.
            ItemTransactionValidator.RequestTextInfo += SalesManager_RequestTextInfo;

            // Raised with the column schema list as sender. _presenter_UpdateViewColumnsRequest
            // reapplies captions, visibility, order and read-only state from it.
            _presenter.UpdateViewColumnsRequest += _presenter_UpdateViewColumnsRequest;

            // Cash machine transactions for the sales document. Receipts use
            // Receipt_CashDroRequest with the receipt presenter's document instead.
            _viewModel.CashDroRequest += _presenter_CashDroRequest;

            _viewModel.RefreshData += RefreshDataGrid;

            // Sales payment-detail dialogs. Each handler reads PaymentDetail from the sales
            // PaymentDetailsPresenter.
            _viewModel.PaymentDetailsPresenter.DocumentPaymentBankDetailsRequest += _presenter_DocumentPaymentBankDetailsRequest;
            _viewModel.PaymentDetailsPresenter.DocumentPaymentMBWayDetailsRequest += _presenter_DocumentPaymentMBWayDetailsRequest;
            _viewModel.PaymentDetailsPresenter.DocumentPaymentGuitaDetailsRequest += PresenterDocumentPaymentGuitaDetailsRequest;
            
            // Receipt counterparts of the three subscriptions above. These handlers read
            // PaymentDetail from the receipt view model's own PaymentDetailsPresenter, so the two
            // flows never share a payment detail.
            _viewModel.ReceiptDocumentViewModel.PaymentDetailsPresenter.DocumentPaymentBankDetailsRequest += _presenter_ReceiptDocumentDocumentPaymentBankDetailsRequest;
            _viewModel.ReceiptDocumentViewModel.PaymentDetailsPresenter.DocumentPaymentMBWayDetailsRequest += _presenter_ReceiptDocumentDocumentPaymentMBWayDetailsRequest;
            _viewModel.ReceiptDocumentViewModel.PaymentDetailsPresenter.DocumentPaymentGuitaDetailsRequest += PresenterReceiptDocumentPaymentGuitaDetailsRequest;

            _viewModel.ReceiptDocumentViewModel.CashDroRequest += Receipt_CashDroRequest;

            // Voucher payments exist for both sales and receipts. The receipt handler builds its
            // voucher model from ReceiptModel instead of the sales document.
            _viewModel.PaymentDetailsPresenter.DocumentVoucherPaymentRequest += _presenter_DocumentVoucherPaymentRequest;
            _viewModel.ReceiptDocumentViewModel.PaymentDetailsPresenter.DocumentVoucherPaymentRequest += _presenter_ReceiptDocumentDocumentVoucherPaymentRequest;

            _viewModel.PrintOfferTicketRequest += _viewModel_PrintOfferTicketRequest;

            // Before a save, SaveRequest commits a still-new detail row that validates, so it is
            // part of the document that gets saved.
            _viewModel.BeforeSave += SaveRequest;
            // PDT requests open the definition dialog, or a txt/csv file picker that returns the
            // chosen path in the event args.
            _viewModel.RequestPDTDocumentDefinition += RequestPDTDocumentDefinition;
            _viewModel.RequestSelectPDTFile += _viewModel_RequestSelectPDTFile;

            // Entity filter rules: one request opens the rules manager and the other evaluates the
            // rules against the current document and shows any warnings.
            _viewModel.ManageEntityFilterRulesRequest += _viewModel_ManageEntityFilterRulesRequest;
            _viewModel.ApplyEntityFilterRulesRequest += _viewModel_ApplyEntityFilterRulesRequest;

            _viewModel.SendCustomEmailRequest += _viewModel_SendCustomEmailRequest;

            // The view model asks the view to move focus forward.
            _viewModel.UpdateSourceBindings += _viewModel_UpdateSourceBindings;

            // Raised when a document starts. View_Loaded also calls this handler directly for the
            // first document.
            _viewModel.DocumentInitialized += DocumentInitialized;

            // Raised when a new detail row begins. With FocusFirstCol it resets the grid to the
            // first editable column.
            _viewModel.NewDetailInitialized += _viewModel_NewDetailInitialized;

            // The discount dialog works on a clone, so cancelling restores the document as it was
            // before the dialog opened.
            _viewModel.ConfigDiscountRequest += _viewModel_ConfigDiscountEventHandler;
            _viewModel.ChangeCustomerInfoRequest += _viewModel_ChangeCustomerInfoRequest;
            _viewModel.ShowDocumentInfoRequest += _viewModel_ShowDocumentInfoRequest;

            _viewModel.RequestDocument += _viewModel_RequestDocument;

            // Merged details are shown by making the merged row blink.
            _presenter.SalesManager.DetailManager.DetailMergeNotify += _presenter_DetailMergeNotify;

            // Menu requests drive the storyboards that slide MainMenu and OtherOptionsMenu over
            // each other.
            _viewModel.ShowMenuRequest += _viewModel_ShowMenuRequest;

            _viewModel.DateFilterRequest += _viewModel_DateFilterRequest;

            _viewModel.NumericDataRequest += _viewModel_NumericDataRequest;

            _viewModel.ChangeUserRequest += _viewModel_ChangeUserRequest;

            // The next three requests open the shortcut list, a non-modal item editor and the
            // switch into receipt mode.
            _viewModel.RequestShortcutKeysPOS += _viewModel_RequestShortcutKeysPOS;

            _viewModel.EditCurrentItemModePos += _viewModel_EditCurrentItemModePos;

            _viewModel.ReceiptDocumentRequest += _viewModel_ReceiptDocumentRequest;
            _viewModel.SalesDocumentRequest += _viewModel_SalesDocumentRequest;

            // The receipt presenter's own payment-details request opens PaymentDetailsView built
            // on ReceiptModel.
            _viewModel.ReceiptDocumentViewModel.ReceiptPresenter.DocumentPaymentDetailsRequest += _viewModel_ReceiptDocumentViewModel_ReceiptPresenter_DocumentPaymentDetailsRequest;

            // The import handlers must be raised in this order: start, progress updates, close.
            // Only the start handler creates importPBView.
            _viewModel.ImportItemsRequest += _viewModel_ImportItemsRequest;
            _viewModel.ProgressBarImportRequest += _viewModel_ProgressBarImportRequest;
            _viewModel.ProgressBarImportCloseRequest += _viewModel_ProgressBarImportCloseRequest;

            // Writes the current column widths into the settings and persists them immediately.
            _viewModel.SaveLayoutGridControlRequest += _viewModel_SaveLayoutGridControlRequest;

            _viewModel.ProfitFunctionRequest += _viewModel_ProfitFunctionRequest;

            // Card-terminal payment communication for sales and receipts. A third handler is
            // attached per request by _viewModel_DeleteWithTPARequest.
            _viewModel.PaymentDetailsPresenter.DocumentTPAPaymentDetailsRequest += _presenter_DocumentTPAPaymentDetailsRequest;
            _viewModel.ReceiptDocumentViewModel.PaymentDetailsPresenter.DocumentTPAPaymentDetailsRequest += _presenter_ReceiptDocumentTPAPaymentDetailsRequest;
            // Attaches the terminal handler to the presenter carried in the args each time the
            // request is raised.
            _viewModel.DeleteWithTPARequest += _viewModel_DeleteWithTPARequest;

            // Raised before payment handling so a pending new row is committed and the totals
            // include it.
            _viewModel.OnForceGridCommit += _viewModel_ForceGridCommit;

            // Perform the necessary tasks to check for the spy plugin.
            VerifySpyPlugin();

            // PreviewKeyDown tunnels, so the global shortcut manager sees keys before the grid
            // editors do.
            this.PreviewKeyDown += App.ShortcutKeyManager.KeyDownShortcut;
            this.KeyUp += App.ShortcutKeyManager.KeyUpShortcut;

            // Registers this window as an ISubscriber. ISubscriber.Update then receives
            // DocumentCurrencyBE notifications.
            SubscriberManager.Attach(this);

            // Shows or hides both balance controls according to the static
            // PointOfSaleViewModel.CanViewBalance.
            UpdateBalancePanelVisibility();

            // Set after all subscriptions, so bindings activate against a view model that is
            // already wired to this view.
            this.DataContext = _viewModel;

            // View_Loaded removes its own subscription, so the grid setup inside it runs only
            // once.
            this.Loaded += new RoutedEventHandler(View_Loaded);

            // Must be created before ShowPointOfSaleSecondScreen reads its SecondScreenConfig.
            // ShowView calls that method again later.
            _secondScreenViewModel = new SecondScreenViewModel();

            ShowPointOfSaleSecondScreen();
        }

        /// <summary>
        /// Control the spy plugin.
        /// </summary>
        private void VerifySpyPlugin()
        {
            // Reads the configuration file of the executing assembly's location, not the default
            // one of the running process.
            Configuration config = ConfigurationManager.OpenExeConfiguration(Assembly.GetExecutingAssembly().Location);

            bool spyEnable = false;

            // A missing "Spy Enable" key, a value that is not a boolean, or any failure reading
            // the settings all leave the feature off.
            try
            {
                if (config.AppSettings.Settings.AllKeys.Contains("Spy Enable"))
                {
                    spyEnable = Convert.ToBoolean(config.AppSettings.Settings["Spy Enable"].Value);
                }
            }
            catch
            {
                spyEnable = false;
            }

            if (spyEnable)
            {
                // The path is relative, so File.Exists resolves it against the current working
                // directory. The mouse hook is added only when that DLL is found there.
                string path = $"plugins{Path.DirectorySeparatorChar}RalnoRa.Localize.Custom.dll";
                if (File.Exists(path))
                {
                    // Right-clicking anywhere in the window forwards to SpyEvent on the main
                    // window's view model. The cast assumes that DataContext is a
                    // MainWindowViewModel.
                    MouseRightButtonDown += (o, e) =>
                    {
                        ((MainWindowViewModel)Application.Current.MainWindow.DataContext).SpyEvent.MouseDown();
                    };
                }
            }
        }

        /// <summary>
        /// Disables the whole window and shows a progress view for the import.
        /// _viewModel_ProgressBarImportCloseRequest closes it and enables the window again.
        /// </summary>
        private void _viewModel_ImportItemsRequest(object sender, EventArgs e)
        {
            this.IsEnabled = false;
            importPBView = new GenericProgressBarView(this, RalnoRa.Utils.Localization.Language.Translate(41464));
            importPBView.Show();
        }

        /// <summary>
        /// Passes the view model's MainProgress and MainTotal to the progress window, with an empty
        /// caption.
        /// </summary>
        private void _viewModel_ProgressBarImportRequest(object sender, ProgressBarEventArgs e)
        {
            importPBView.SetCurrentProgressValue(e.MainProgress, e.MainTotal, "");
        }

        /// <summary>
        /// Closes the progress view and re-enables input. It must follow
        /// _viewModel_ImportItemsRequest, which is what creates importPBView.
        /// </summary>
        private void _viewModel_ProgressBarImportCloseRequest(object sender, EventArgs e)
        {
            importPBView.CloseProgressBarView();
            this.IsEnabled = true;
        }

        /// <summary>
        /// Opens a text prompt prefilled with e.Data and limited to e.MaxLength. OK writes the
        /// typed text back into e.Data, and any other result sets e.Cancel.
        /// </summary>
        private void SalesManager_RequestTextInfo(object sender, TextInfoRequestEventArgs e)
        {
            TextRequestView dv = new TextRequestView(e.Title, e.Description, e.Data, e.MaxLength, this);
            if (dv.ShowDialog() == true)
            {
                e.Data = dv.Text;
            }
            else
            {
                // Stop message reporting
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Sets RowBlinking.RowProperty on the view to the merged detail so that row is
        /// highlighted. RefreshData then redraws the grid with the updated quantities.
        /// </summary>
        private void _presenter_DetailMergeNotify(object sender, DetailUpdatedEventArgs e)
        {
            DetailsGrid.View.SetValue(RowBlinking.RowProperty, e.Detail);
            DetailsGrid.RefreshData();
        }

        public PointOfSaleViewModel ViewModel
        {
            get
            {
                return _viewModel;
            }
        }

        public MainWindow MainWindow
        {
            get
            {
                return _mainWindow;
            }
        }

        public event EventHandler<ViewClosedEventArgs> ViewClosed;

        /// <summary>
        /// Handles three menu names, guarded by control so a request that arrives during a running
        /// animation is dropped. "MainMenu" and "OptionsMenu" start the storyboards below.
        /// "OtherOptionsMenu" opens a modal dialog instead.
        /// </summary>
        private void _viewModel_ShowMenuRequest(object sender, ShowMenuArgs e)
        {
            if (!control)
            {
                control = true;

                // Shows MainMenu by fading it from 0 to 1 over 400 ms while OtherOptionsMenu
                // slides right from X=0 to MainMenu.ActualWidth over 200 ms. sb2_Completed then
                // collapses the options menu.
                if (e.MenuName == "MainMenu")
                {
                    MainMenu.Visibility = Visibility.Visible;
                    MainMenu.IsEnabled = true;

                    Storyboard sb2 = new Storyboard();

                    DoubleAnimation opacityAnimation = new DoubleAnimation
                    {
                        From = 0,
                        To = 1,
                        Duration = new Duration(TimeSpan.FromMilliseconds(400))
                    };

                    Storyboard.SetTarget(opacityAnimation, MainMenu);
                    Storyboard.SetTargetProperty(opacityAnimation, new PropertyPath("(UIElement.Opacity)"));

                    sb2.Children.Add(opacityAnimation);


                    DoubleAnimation translationMenu = new DoubleAnimation
                    {
                        From = 0,
                        To = MainMenu.ActualWidth,
                        Duration = new Duration(TimeSpan.FromMilliseconds(200))
                    };

                    Storyboard.SetTarget(translationMenu, OtherOptionsMenu);
                    // Targets child index 3 of OtherOptionsMenu's TransformGroup as a
                    // TranslateTransform. The XAML must keep a TranslateTransform at that position
                    // or the storyboard fails. View_Loaded sets the same transform directly.
                    Storyboard.SetTargetProperty(translationMenu, new PropertyPath("(UIElement.RenderTransform).(TransformGroup.Children)[3].(TranslateTransform.X)"));

                    sb2.Children.Add(translationMenu);

                    sb2.Completed += sb2_Completed;
                    sb2.Begin();
                }
                else if (e.MenuName == "OptionsMenu")
                {
                    // The reverse move: MainMenu is disabled and fades from 1 to 0 over 300 ms
                    // while OtherOptionsMenu slides from MainMenu.ActualWidth back to X=0 over 400
                    // ms. sb1_Completed then collapses MainMenu.
                    OtherOptionsMenu.Visibility = Visibility.Visible;
                    MainMenu.IsEnabled = false;

                    Storyboard sb1 = new Storyboard();

                    DoubleAnimation opacityAnimation = new DoubleAnimation()
                    {
                        From = 1,
                        To = 0,
                        Duration = new Duration(TimeSpan.FromMilliseconds(300))
                    };

                    Storyboard.SetTarget(opacityAnimation, MainMenu);
                    Storyboard.SetTargetProperty(opacityAnimation, new PropertyPath("(UIElement.Opacity)"));


                    sb1.Children.Add(opacityAnimation);

                    DoubleAnimation translationOptions = new DoubleAnimation
                    {
                        From = MainMenu.ActualWidth,
                        To = 0,
                        Duration = new Duration(TimeSpan.FromMilliseconds(400))
                    };

                    Storyboard.SetTarget(translationOptions, OtherOptionsMenu);
                    Storyboard.SetTargetProperty(translationOptions, new PropertyPath("(UIElement.RenderTransform).(TransformGroup.Children)[3].(TranslateTransform.X)"));

                    sb1.Children.Add(translationOptions);

                    sb1.Completed += sb1_Completed;
                    sb1.Begin();

                }
                else if (e.MenuName == "OtherOptionsMenu")
                {
                    // No animation runs on this path, so control is cleared before the modal
                    // dialog opens rather than in a Completed handler.
                    control = false;

                    XDRetailOthersCommandsView dialog = new XDRetailOthersCommandsView(_viewModel.OtherOptions2);
                    dialog.ShowDialog();
                }
            }
        }

        private void UpdateBalancePanelVisibility()
        {
            // Both the balance value and its label follow the same static permission flag, so they
            // always appear or disappear together.
            uiCustomerBalance.SetVisible(PointOfSaleViewModel.CanViewBalance);
            uiCustomerBalanceLabel.SetVisible(PointOfSaleViewModel.CanViewBalance);
        }

        /// <summary>
        /// Runs after the options menu has slid in. It collapses the faded-out MainMenu and
        /// releases the animation guard.
        /// </summary>
        private void sb1_Completed(object sender, EventArgs e)
        {
            if (MainMenu.Visibility == Visibility.Visible)
            {
                MainMenu.Visibility = Visibility.Collapsed;
            }

            control = false;
        }

        /// <summary>
        /// Runs after MainMenu has faded back in. It collapses the slid-away options menu and
        /// releases the animation guard.
        /// </summary>
        private void sb2_Completed(object sender, EventArgs e)
        {
            if (OtherOptionsMenu.Visibility == Visibility.Visible)
            {
                OtherOptionsMenu.Visibility = Visibility.Collapsed;
            }

            control = false;
        }

        /// <summary>
        /// Builds the document types and series offered by DocumentSelectionView, which reports the
        /// selection through e. Advancement requests are limited to invoice types with DocumentType
        /// 0 and InvoiceType FT, FR or FS.
        /// </summary>
        private void _viewModel_RequestDocument(object sender, RequestDocumentEventArgs e)
        {
            List<XConfigDocumentsTypesBE> list;

            if (!e.ForAdvancement)
            {
                // A copy, so adding receipt types does not change the view model's own
                // DocumentTypesList.
                list = new List<XConfigDocumentsTypesBE>(_viewModel.DocumentTypesList);

                if (e.IncludeReceipts)
                {
                    // Receipt types are those with InvoiceType "RE" and DocumentType 2 in the
                    // global document type list.
                    list.AddRange(GlobalVars.GlobalListXConfigDocumentsTypes.Where(x => x.InvoiceType == "RE" && x.DocumentType == 2));
                }
            }
            else
            {
                // Only available for Invoices
                list = GlobalVars.GlobalListXConfigDocumentsTypes.FindAll(x => x.DocumentType == 0 && (x.InvoiceType == "FT" || x.InvoiceType == "FR" || x.InvoiceType == "FS"));
            }

            List<XConfigDocumentsSeriesBE> listSeries = _viewModel.DocumentSeriesList;
            // Unless the caller allows external-consultation series, series whose SourceBilling is
            // Z are removed from the list.
            if (!e.AllowExternalConsultationSeries)
            {
                listSeries = _viewModel.DocumentSeriesList.Where(x => x.SourceBilling != (int)SourceBilling.Z).ToList<XConfigDocumentsSeriesBE>();
            }

            DocumentSelectionView documentSelectionView = new DocumentSelectionView(e, list, listSeries);
            documentSelectionView.ShowDialog();
        }

        // Handle the Closing event
        private void PointOfSaleView_Closing(object sender, CancelEventArgs e)
        {
            // Asks for confirmation, and any answer other than Yes cancels the close. On Yes the
            // current widths are stored for the loaded document and persisted before the window
            // closes.
            e.Cancel = !(MessageDispatcher.Show(RalnoRa.Utils.Localization.Language.Translate(32852) + " " + RalnoRa.Utils.Localization.Language.Translate(38569) + "?", this.Title, MessageButton.YesNo, MessageImage.Question) == MessageResult.Yes);

            if (!e.Cancel)
            {
                SaveGridControlLayoutSettings();
                _configProvider.Save(_salesGridLayoutSettings);
            }
        }

        /// <summary>
        /// Opens the document information dialog on the view model.
        /// </summary>
        private void _viewModel_ShowDocumentInfoRequest(object sender, EventArgs e)
        {
            DocumentInfo docInfo = new DocumentInfo(_viewModel);
            docInfo.ShowDialog();
        }


        //Handle the Closed event
        private void PointOfSaleView_Closed(object sender, EventArgs e)
        {
            // After this window has closed, Shutdown.Now(false) is called.
            Shutdown.Now(false);
        }

        /// <summary>
        /// Commands are added and OnShowWindow runs before the window appears. The grid then gets
        /// focus with an open editor, so typing goes straight into the current cell.
        /// </summary>
        public void ShowView()
        {
            _viewModel.AddCommands();
            _viewModel.OnShowWindow();

            this.Show();

            // Clearing the value before rebinding makes the sensitive-data control start from an
            // empty value, not the previous customer's balance.
            uiCustomerBalance.SetValue(SensitiveDataXaml.EntityValueProperty, null);
            uiCustomerBalance.SetBinding(SensitiveDataXaml.EntityValueProperty, new Binding("Customer") { Source = ViewModel, Mode = BindingMode.OneWay });

            DetailsGrid.View.Focus();
            DetailsGrid.View.ShowEditor();

            ShowPointOfSaleSecondScreen();
        }

        /// <summary>
        /// The first activation queues the main window notification and the salesperson setup on
        /// the dispatcher at Normal priority, so they run after the current activation completes.
        /// The flag is cleared before Activate(), so a re-entrant Activated event only refocuses
        /// the grid.
        /// </summary>
        private void PointOfSaleView_Activated(object sender, EventArgs e)
        {
            if (firstAtivation)
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    _mainWindow.ApplicationActivated();
                    _viewModel.SetSalesmanToPosMode();
                }), DispatcherPriority.Normal);

                firstAtivation = false;
                this.Activate();
            }
            else
            {
                DetailsGrid.View.Focus();
            }
        }

        /// <summary>
        /// One-time grid setup after the XAML has loaded. Original widths, the saved layout, the
        /// receipt checkbox header, view model loading and first-document focus are handled here,
        /// in that order.
        /// </summary>
        private void View_Loaded(object sender, RoutedEventArgs e)
        {
            this.Loaded -= new System.Windows.RoutedEventHandler(View_Loaded);

            // The original widths must be captured before LoadGridControlLayoutSettings applies
            // saved ones. Otherwise the fallback layout would already hold the saved values.
            _dicOriginalConfiguration = GetConfSalesGrid();
            LoadGridControlLayoutSettings();

            // Force header MarkedForPayment
            GridColumn column = DetailsReceiptDocumentGrid.Columns.GetColumnByFieldName("MarkedForPayment");
            // The column is optional. When present, its header becomes a checkbox template and
            // sorting, filtering, grouping, moving and resizing are all switched off.
            if (column != null)
            {
                column.HeaderTemplate = (DataTemplate)DetailsReceiptDocumentGrid.FindResource("CheckBoxColumnHeader");
                column.AllowSorting = DevExpress.Utils.DefaultBoolean.False;
                column.AllowColumnFiltering = DevExpress.Utils.DefaultBoolean.False;
                column.AllowGrouping = DevExpress.Utils.DefaultBoolean.False;
                column.AllowMoving = DevExpress.Utils.DefaultBoolean.False;
                column.AllowResizing = DevExpress.Utils.DefaultBoolean.False;
                column.HorizontalHeaderContentAlignment = HorizontalAlignment.Center;
            }

            _viewModel.OnViewLoaded();
            SetBinding(true);
            // Calls the DocumentInitialized handler directly for the presenter's current document,
            // since that document may have been set up before this handler could receive the
            // event.
            DocumentInitialized(this, new DocumentInitializeEventArgs<ItemTransactionDocument>(true, _presenter.CurrentDocument));

            ((TranslateTransform)((TransformGroup)OtherOptionsMenu.RenderTransform).Children[3]).X = MainMenu.ActualWidth;

            // Together with the transform set just above, this leaves OtherOptionsMenu hidden and
            // shifted right by MainMenu's width. That matches the end state of the "MainMenu"
            // animation.
            OtherOptionsMenu.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Prepares the grid for a freshly initialized document. It drops any pending row edit,
        /// unhooks all tracked popup editors, selects the first editable column, moves to the last
        /// row (the new detail) and opens its editor.
        /// </summary>
        private void DocumentInitialized(object sender, DocumentInitializeEventArgs<ItemTransactionDocument> e)
        {
            DetailsGrid.View.CancelRowEdit();

            // Detach RowEditFinishedEvent of PopBaseEdits
            for (int i = _popupBaseEditFocusNextEventAdded.Count - 1; i >= 0; i--)
            {
                // The loop runs backwards so RemoveAt never shifts an item that has not been
                // visited yet.
                _popupBaseEditFocusNextEventAdded[i].PopupOpened -= OnPopUpBaseEditPopupOpened;
                _popupBaseEditFocusNextEventAdded.RemoveAt(i);
            }

            // Grid Defaults
            var tableView = DetailsGrid.View as TableView;

            // A null start column asks the sales manager for the first editable column. When there
            // is none, the current column is left unchanged.
            Column firstColumn = _presenter.SalesManager.GetNextEditableColumn(null);
            if (firstColumn != null)
            {
                DetailsGrid.CurrentColumn = DetailsGrid.Columns[firstColumn.FieldName];
            }

            // Focus the GridControl and open the editor for current cell
            tableView.Focus();
            tableView.MoveLastRow(); //set the grid to point to a new detail
            tableView.ShowEditor();
        }

        /// <summary>
        /// All display-text formatting for detail cells is delegated to SalesViewHelper together
        /// with the presenter.
        /// </summary>
        private void DetailsGrid_CustomColumnDisplayText(object sender, CustomColumnDisplayTextEventArgs e)
        {
            SalesViewHelper.CustomizeSalesDetailColumnDisplayText(e, _presenter);
        }

        // Request the document reference.
        private void _presenter_DocumentReferenceDetailsRequest(object sender, DocumentReferenceRequestEventArgs e)
        {
            // The reference lookup is done by SalesViewHelper with the presenter.
            SalesViewHelper.HandleDocumentReference(e, _presenter);
        }

        // Request the document payment details.
        private void _presenter_DocumentPaymentDetailsRequest(object sender, DocumentPaymentDetailsRequestEventArgs e)
        {
            // The payment details request is handed to SalesViewHelper with the view model.
            SalesViewHelper.HandlePaymentDetails(e, _viewModel);
        }

        // Request the status description/reason.
        private void _presenter_DocumentStatusReasonRequest(object sender, DocumentStatusReasonRequestEventArgs e)
        {
            // The status reason prompt is handed to SalesViewHelper with this window as owner.
            SalesViewHelper.HandleStatusReason(e, this);
        }

        /// <summary>
        /// Applies the column schema passed as sender. Any other sender is ignored. For each grid
        /// column with a schema entry of the same FieldName it sets caption, visibility,
        /// VisibleIndex (-1 when hidden) and ReadOnly as the inverse of Editable. Grid columns with
        /// no schema entry are left unchanged.
        /// </summary>
        private void _presenter_UpdateViewColumnsRequest(object sender, EventArgs e)
        {
            if (sender is IList<Framework.Column>)
            {
                List<Framework.Column> combindedColumns = new List<Framework.Column>((IList<Framework.Column>)sender);

                // BeginUpdate and EndUpdate batch all column changes into a single layout pass.
                DetailsGrid.Columns.BeginUpdate();


                for (int i = DetailsGrid.Columns.Count - 1; i >= 0; i--)
                {
                    Framework.Column schemaColumn = combindedColumns.FirstOrDefault(x => x.FieldName == DetailsGrid.Columns[i].FieldName);

                    if (schemaColumn != null)
                    {
                        DetailsGrid.Columns[i].Header = schemaColumn.FieldCaption;
                        DetailsGrid.Columns[i].Visible = schemaColumn.Visible;
                        if (schemaColumn.Visible)
                        {
                            DetailsGrid.Columns[i].VisibleIndex = schemaColumn.VisibleIndex;
                        }
                        else
                        {
                            DetailsGrid.Columns[i].VisibleIndex = -1;
                        }
                        DetailsGrid.Columns[i].ReadOnly = !schemaColumn.Editable;
                    }
                }

                DetailsGrid.Columns.EndUpdate();

                // Saving stores the current widths under PresenterRetail.LoadedColumnsDocId.
                // Loading then applies the widths stored under Model.Type, or the original ones.
                SaveGridControlLayoutSettings();
                LoadGridControlLayoutSettings();

                DetailsGrid.RefreshData();
            }
        }

        // Method to update the description of the current detail
        private void UpdateCurrentDetail(object sender, EventArgs e)
        {
            // May be raised off the UI thread. In that case the work is run synchronously through
            // Invoke at Background priority, and the caller waits for it to finish.
            if (Application.Current.Dispatcher.CheckAccess())
            {
                UpdateCurrentDetail();
            }
            else
            {
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(UpdateCurrentDetail));
            }
        }

        /// <summary>
        /// Copies the current detail's value into the active editor when the current column is
        /// ItemKeyId, Quantity or VolumeCount, opening the editor first if needed. Any other column
        /// only notifies DocumentExtensionManager. The focused row is refreshed in every case.
        /// </summary>
        private void UpdateCurrentDetail()
        {
            TableView tableView = (TableView)DetailsGrid.View;

            if (DetailsGrid.CurrentColumn != null)
            {
                if (DetailsGrid.CurrentColumn.FieldName.Equals("ItemKeyId", StringComparison.InvariantCultureIgnoreCase))
                {
                    if (tableView.ActiveEditor == null)
                    {
                        tableView.ShowEditor();
                    }

                    if (tableView.ActiveEditor != null)
                    {
                        tableView.ActiveEditor.EditValue = _presenter.SalesManager.DetailManager.CurrentDetail.ItemKeyId;
                    }
                }
                else if (DetailsGrid.CurrentColumn.FieldName.Equals("Quantity", StringComparison.InvariantCultureIgnoreCase))
                {
                    if (tableView.ActiveEditor == null)
                    {
                        tableView.ShowEditor();
                    }

                    if (tableView.ActiveEditor != null)
                    {
                        tableView.ActiveEditor.EditValue = _presenter.SalesManager.DetailManager.CurrentDetail.Quantity;
                    }
                }
                else if (DetailsGrid.CurrentColumn.FieldName.Equals("VolumeCount", StringComparison.InvariantCultureIgnoreCase))
                {
                    if (tableView.ActiveEditor == null)
                    {
                        tableView.ShowEditor();
                    }

                    if (tableView.ActiveEditor != null)
                    {
                        tableView.ActiveEditor.EditValue = _presenter.SalesManager.DetailManager.CurrentDetail.VolumeCount;
                    }
                }

                DocumentExtensionManager.SelectedDetailChanged(_viewModel.CurrentDetail);
            }

            DetailsGrid.RefreshRow(DetailsGrid.View.FocusedRowHandle);
        }

        /// <summary>
        /// Shows the alternative items. The event is completed only when a choice is confirmed and
        /// its ComplementKeyId exists in GlobalVars.GlobalDictionaryItems. Otherwise SelectedItem
        /// and Handled stay as they came.
        /// </summary>
        void ShowAlternativeItemRequest(object sender, AlternativeItemRequest e)
        {
            ChooseAlternativeProduct cmp = new ChooseAlternativeProduct(e.TitleDescription, e.AlternativeItems);
            if (cmp.ShowDialog() == true)
            {
                if (cmp.SelectAlternativeProduct != null)
                {
                    ItemComplementBE complementItem = cmp.SelectAlternativeProduct;
                    if (GlobalVars.GlobalDictionaryItems.ContainsKey(complementItem.ComplementKeyId))
                    {
                        e.SelectedItem = GlobalVars.GlobalDictionaryItems[complementItem.ComplementKeyId];
                        e.Handled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes DetailsGrid on the UI thread. Off-thread callers are marshalled with a
        /// blocking Invoke at Background priority.
        /// </summary>
        private void RefreshDataGrid(object sender, EventArgs e)
        {
            if (Application.Current.Dispatcher.CheckAccess())
            {
                DetailsGrid.RefreshData();
            }
            else
            {
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background,
                                                      new Action(() =>
                {
                    DetailsGrid.RefreshData();
                }));
            }
        }

        /// <summary>
        /// A null detail is ignored. The dialog sets e.Handled on confirmation, and only then are
        /// TotalQuantity and VolumeCount copied onto the detail.
        /// </summary>
        private void DetailManager_ItemTotalQuantityRequest(object sender, ItemTotalQuantityEventArgs e)
        {

            if (e.Detail != null)
            {
                ItemQuantityCalcView itemQuantityCalcView = new ItemQuantityCalcView(e);
                itemQuantityCalcView.ShowDialog();
                if (e.Handled)
                {
                    e.Detail.Quantity = e.TotalQuantity;
                    e.Detail.VolumeCount = e.VolumeCount;
                }
            }
        }

        /// <summary>
        /// Any exception while building or showing the mail dialog is logged and not shown to the
        /// user.
        /// </summary>
        private void _viewModel_SendCustomEmailRequest(object sender, EntityWarningMessageEventArgs e)
        {
            try
            {
                SendCustomMailView sendMail = new SendCustomMailView(new SendCustomMailViewModel(e.Entity));
                sendMail.ShowDialog();
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }

        /// <summary>
        /// Opens the rules manager only when the entity type's DocumentType is a defined
        /// EDocumentType value. Any other value does nothing.
        /// </summary>
        private void _viewModel_ManageEntityFilterRulesRequest(object sender, EventArgs e)
        {
            if (Enum.IsDefined(typeof(EDocumentType), _viewModel.Model.TypeEntity.DocumentType))
            {
                new FilterRulesManagerView(typeof(Entity), (EDocumentType)_viewModel.Model.TypeEntity.DocumentType).ShowDialog();
            }
        }

        /// <summary>
        /// Clones the document before opening the discount dialog. On OK it picks the first payment
        /// mode with IncrementDays 0 and the first payment type, when such a mode exists, and
        /// saves. On cancel the clone replaces the current document. Discount properties are raised
        /// in both cases.
        /// </summary>
        private void _viewModel_ConfigDiscountEventHandler(object sender, EventArgs e)
        {
            ItemTransactionDocument clone = _presenter.CurrentDocument.Clone(false, false, true);

            SalesDocumentDiscountView sdv = new SalesDocumentDiscountView(_viewModel);
            if (sdv.ShowDialog() == true)
            {
                PaymentModeBE paymentMode = GlobalVars.GlobalListPaymentMode.FirstOrDefault(x => x.IncrementDays == 0);

                if (paymentMode != null)
                {
                    _presenter.SalesManager.SetPaymentMode(paymentMode);
                    // Index 0 of PaymentTypeList is taken after the payment mode is set, so it is
                    // read from the list as it stands after that change.
                    _presenter.SalesManager.SetPaymentType(_presenter.SalesManager.PaymentTypeList[0]);
                }

                _viewModel.SaveDocument(new CommandParameter("save"));
            }
            else
            {
                _presenter.CurrentDocument = clone;
            }

            _viewModel.RaisePropertiesDiscount();
        }

        /// <summary>
        /// A null or empty warning list shows nothing. Exactly one warning is shown in a single
        /// message box, and two or more are shown together in a list dialog.
        /// </summary>
        private void _viewModel_ApplyEntityFilterRulesRequest(object sender, EventArgs e)
        {
            List<string> warnings = Utils.FilterRules.EvaluateForDocument(_presenter.CurrentDocument);

            if (warnings != null && warnings.Count > 0)
            {
                if (warnings.Count == 1)
                {
                    MessageDispatcher.ShowWin8Style(text: warnings[0], caption: RalnoRa.Utils.Localization.Language.Translate(36273), messageButton: MessageButton.OK, messageIcon: MessageImage.Information);
                }
                else
                {
                    MessageDispatcher.ShowMessageList(RalnoRa.Utils.Localization.Language.Translate(38657), RalnoRa.Utils.Localization.Language.Translate(36273), warnings);
                }
            }
        }

        /// <summary>
        /// Handled first reflects whether a record was obtained. When a non-null record comes back,
        /// Handled becomes the result of assigning it to the detail. A null record leaves Handled
        /// as the Get result.
        /// </summary>
        private void DetailManager_RequestExtraTableRecord(object sender, ExtraTableRecordRequestEventArgs e)
        {
            ExtraFieldsRegistry extraTableRecord;

            e.Handled = _viewModel.GetExtraTableRecord(e.Item, out extraTableRecord);
            if (e.Handled)
            {
                if (extraTableRecord != null)
                {
                    e.Handled = _viewModel.SetDetailExtraTableRecord(extraTableRecord);
                }
            }
        }

        // Request the cash machine communication.
        private void _presenter_CashDroRequest(object sender, CashMachineReturnArgs e)
        {
            // Passes the sales manager's current document. The receipt variant passes the receipt
            // presenter's document instead.
            CashMachineHandlers.CashMachineTransactionRequest(sender, e, _presenter.SalesManager.CurrentDocument);
        }

        // Request the document payment bank details.
        private void _presenter_DocumentPaymentBankDetailsRequest(object sender, DocumentPaymentBankDetailsRequestEventArgs e)
        {
            // Builds the bank details model from the sales payment detail with 0 as second
            // argument. Only a true dialog result fills in the details, and the view is closed in
            // either case.
            PaymentBankDetailsViewModel viewModel = new PaymentBankDetailsViewModel(_viewModel.PaymentDetailsPresenter.PaymentDetail, 0);

            var view = new PaymentBankDetailsView(viewModel);

            if (view.ShowDialog() == true)
            {
                e.Handled = true;
                e.PaymentBankDetail = viewModel.PaymentBankDetail;
            }

            view.Close();
        }

        // Request the document receipt payment bank details.
        private void _presenter_ReceiptDocumentDocumentPaymentBankDetailsRequest(object sender, DocumentPaymentBankDetailsRequestEventArgs e)
        {
            // Same as the sales bank handler, but the payment detail comes from the receipt view
            // model's payment presenter.
            PaymentBankDetailsViewModel viewModel = new PaymentBankDetailsViewModel(_viewModel.ReceiptDocumentViewModel.PaymentDetailsPresenter.PaymentDetail, 0);

            var view = new PaymentBankDetailsView(viewModel);

            if (view.ShowDialog() == true)
            {
                e.Handled = true;
                e.PaymentBankDetail = viewModel.PaymentBankDetail;
            }

            view.Close();
        }

        // Request the document MBWay payment details.
        private void _presenter_DocumentPaymentMBWayDetailsRequest(object sender, DocumentPaymentMBWayDetailsRequestEventArgs e)
        {
            // Mobile payment details for a sale. The sales document's DocumentIdentifier is passed
            // along with the payment detail, 0 and null. Only a true dialog result sets Handled
            // and the detail.
            PaymentMBWayDetailsViewModel viewModel = new PaymentMBWayDetailsViewModel(_viewModel.PaymentDetailsPresenter.PaymentDetail,
                                                                                      0,
                                                                                      _presenter.CurrentDocument.DocumentIdentifier,
                                                                                      null);

            var view = new PaymentMBWayDetailsView(viewModel);

            if (view.ShowDialog() == true)
            {
                e.Handled = true;
                e.PaymentMBWayDetail = viewModel.PaymentMBWayDetail;
            }

            view.Close();
        }

        // Request the document receipt MBWay payment details.
        private void _presenter_ReceiptDocumentDocumentPaymentMBWayDetailsRequest(object sender, DocumentPaymentMBWayDetailsRequestEventArgs e)
        {
            // Receipt variant. The identifier is StringIdentifier of the document behind the
            // currently selected receipt detail, so a receipt detail must be selected when this
            // runs.
            PaymentMBWayDetailsViewModel viewModel = new PaymentMBWayDetailsViewModel(_viewModel.ReceiptDocumentViewModel.PaymentDetailsPresenter.PaymentDetail,
                                                                                      0,
                                                                                      _viewModel.ReceiptDocumentViewModel.CurrentReceiptDocumentDetail.Document.StringIdentifier,
                                                                                      null);

            var view = new PaymentMBWayDetailsView(viewModel);

            if (view.ShowDialog() == true)
            {
                e.Handled = true;
                e.PaymentMBWayDetail = viewModel.PaymentMBWayDetail;
            }

            view.Close();
        }

        // Request the document Guita payment details.
        private void PresenterDocumentPaymentGuitaDetailsRequest(object sender, DocumentPaymentGuitaDetailsRequestEventArgs e)
        {
            // Load GuitaViewModel
            PaymentGuitaDetailsViewModel viewModel = new PaymentGuitaDetailsViewModel(_viewModel.PaymentDetailsPresenter.PaymentDetail, 0);

            // Only a true dialog result copies the payment detail and sets Handled.
            var view = new PaymentGuitaView(viewModel);

            if (view.ShowDialog() == true)
            {
                e.Handled = true;
                e.PaymentGuitaDetail = viewModel.PaymentGuitaDetail;
            }

            view.Close();
        }

        // Request the document receipt Guita payment details.
        private void PresenterReceiptDocumentPaymentGuitaDetailsRequest(object sender, DocumentPaymentGuitaDetailsRequestEventArgs e)
        {
            // Receipt variant of the handler above, reading the receipt payment presenter's
            // PaymentDetail.
            PaymentGuitaDetailsViewModel viewModel = new PaymentGuitaDetailsViewModel(_viewModel.ReceiptDocumentViewModel.PaymentDetailsPresenter.PaymentDetail, 0);

            var view = new PaymentGuitaView(viewModel);

            if (view.ShowDialog() == true)
            {
                e.Handled = true;
                e.PaymentGuitaDetail = viewModel.PaymentGuitaDetail;
            }

            view.Close();
        }

        // Request the document cash machine communication.
        private void Receipt_CashDroRequest(object sender, CashMachineReturnArgs e)
        {
            // Receipt cash machine transactions use the receipt presenter's current document
            // instead of the sales document.
            CashMachineHandlers.CashMachineTransactionRequest(sender, e, _viewModel.ReceiptDocumentViewModel.ReceiptPresenter.CurrentDocument);
        }

        // Request the document voucher payment.
        private void _presenter_DocumentVoucherPaymentRequest(object sender, DocumentVoucherPaymentRequestEventArgs e)
        {
            // The voucher model gets the sales document, the amount still to pay, the current
            // payment details and the single-payment flag. Only a true dialog result returns the
            // voucher detail.
            RalnoRa.GC.Core.ViewModel.VoucherPaymentViewModel viewModel = new VoucherPaymentViewModel(_presenter.CurrentDocument, e.CurrentPaymentAmount, _viewModel.PaymentDetails, e.SinglePayment);

            if (new VoucherPaymentDialog(viewModel).ShowDialog() == true)
            {
                e.Handled = true;
                e.VoucherPaymentDetail = viewModel.VoucherPaymentDetail;
            }
        }

        // Request the document voucher payment.
        private void _presenter_ReceiptDocumentDocumentVoucherPaymentRequest(object sender, DocumentVoucherPaymentRequestEventArgs e)
        {
            // Receipt variant: ReceiptModel and the receipt's payment details replace the sales
            // document and its details.
            VoucherPaymentViewModel viewModel = new VoucherPaymentViewModel(_viewModel.ReceiptModel, e.CurrentPaymentAmount, _viewModel.ReceiptDocumentViewModel.PaymentDetails, e.SinglePayment);

            if (new VoucherPaymentDialog(viewModel).ShowDialog() == true)
            {
                e.Handled = true;
                e.VoucherPaymentDetail = viewModel.VoucherPaymentDetail;
            }
        }

        /// <summary>
        /// The offer ticket dialog gets the event args, the document types and series lists, and
        /// the transaction from the args.
        /// </summary>
        private void _viewModel_PrintOfferTicketRequest(object sender, OfferTicketPrintArgs e)
        {
            new OfferTicketPrint(e, _viewModel.DocumentTypesList, _viewModel.DocumentSeriesList, e.ItemTransaction).ShowDialog();
        }

        // Command on save
        private void SaveRequest(object sender, EventArgs e)
        {
            // Only a detail still in the New state needs handling. It is committed into the grid
            // only if it validates (called with false), then the model, header discount and
            // account properties are raised so bound controls update.
            if (_presenter.SalesManager.DetailManager.CurrentDetail.State == DetailStateType.New)
            {
                if (_presenter.SalesManager.DetailManager.ValidateDetail(false))
                {
                    DetailsGrid.View.CommitEditing();

                    _viewModel.RaisePropertyChanged(nameof(_viewModel.Model));
                    _viewModel.RaisePropertyChanged(nameof(_viewModel.IsHeaderDiscountEnable));
                    _viewModel.RaisePropertyChanged(nameof(_viewModel.CanChangeAccount));
                }
            }
        }

        /// <summary>
        /// Opens the PDT document definition dialog on a new view model. The event args are not
        /// used.
        /// </summary>
        private void RequestPDTDocumentDefinition(object sender, RequestEventArgsViewModel e)
        {
            PDTDocumentDefinitionView dialog = new PDTDocumentDefinitionView(new PDTDocumentDefinitionViewModel());
            dialog.ShowDialog();
        }

        /// <summary>
        /// Uses the WinForms file dialog filtered to .txt and .csv, starting in e.Path. OK returns
        /// the chosen file and sets Handled, and any other result sets Handled to false.
        /// </summary>
        private void _viewModel_RequestSelectPDTFile(object sender, RequestSelectPDTFileEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog browseFileDialog = new System.Windows.Forms.OpenFileDialog();

            browseFileDialog.Filter = "Files (*.txt, *.csv) | *.txt; *.csv";
            browseFileDialog.InitialDirectory = e.Path;
            browseFileDialog.Title = RalnoRa.Utils.Localization.Language.Translate(34112);

            if (browseFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                e.selectedFile = browseFileDialog.FileName;
                e.Handled = true;
            }
            else
            {
                e.Handled = false;
            }
        }

        /// <summary>
        /// Moving focus to the next element makes the focused control lose focus.
        /// </summary>
        private void _viewModel_UpdateSourceBindings(object sender, EventArgs e)
        {
            this.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
        }

        /// <summary>
        /// Does nothing unless FocusFirstCol is set or no editable column exists. Otherwise it
        /// drops the pending edit, jumps to the first editable column and opens its editor.
        /// </summary>
        private void _viewModel_NewDetailInitialized(object sender, DetailUpdatedEventArgs e)
        {
            if (e.FocusFirstCol)
            {
                Column firstColumn = _presenter.SalesManager.GetNextEditableColumn("");

                if (firstColumn != null)
                {
                    var tableView = (TableView)DetailsGrid.View;
                    tableView.CancelRowEdit();
                    DetailsGrid.CurrentColumn = DetailsGrid.Columns[firstColumn.FieldName];
                    tableView.ShowEditor();
                }
            }
        }

        /// <summary>
        /// Item search button. It does nothing unless document editing is on and ItemKeyId is
        /// editable for the current detail. A found item's KeyId goes into the active editor and
        /// the row's price list is refreshed. Errors are shown as an information message.
        /// </summary>
        private void btInfo_Click(object sender, RoutedEventArgs e)
        {
            if (!_viewModel.DocumentEditionEnabled || !_presenter.SalesManager.DetailManager.CanEditField("ItemKeyId"))
            {
                return;
            }

            var tableView = DetailsGrid.View as TableView;

            if (tableView.ActiveEditor == null)
            {
                tableView.ShowEditor();
            }

            try
            {
                if (_presenter.FindItem(out ItemBE item, ""))
                {
                    if (tableView.ActiveEditor != null)
                    {
                        tableView.ActiveEditor.EditValue = item.KeyId;
                    }

                    RefreshRowEditSettings(DetailsGrid.SelectedItem);
                    DetailsGrid.RefreshRow(DetailsGrid.View.FocusedRowHandle);
                }
            }
            catch (Exception ex)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Information, RalnoRa.Utils.Localization.Language.Translate(33860), ex.Message);
            }
        }

        /// <summary>
        /// Opens a description prompt prefilled from the active editor, limited to 200 characters,
        /// and writes the result back on OK. The editor is opened first because its EditValue is
        /// read and written directly.
        /// </summary>
        private void DescriptionColumn_DefaultButtonClick(object sender, RoutedEventArgs e)
        {


            TableView currentTableView = (TableView)DetailsGrid.View;
            if (currentTableView.ActiveEditor == null)
            {
                currentTableView.ShowEditor();
            }

            TextRequestView dv = new TextRequestView(RalnoRa.Utils.Localization.Language.Translate(33868), RalnoRa.Utils.Localization.Language.Translate(33869), (string)currentTableView.ActiveEditor.EditValue, 200, this);
            if (dv.ShowDialog() == true)
            {
                currentTableView.ActiveEditor.EditValue = dv.Text;
            }

            DetailsGrid.RefreshRow(DetailsGrid.View.FocusedRowHandle);
        }

        #region ValidationErrors

        /// <summary>
        /// True while a validation message box is up or about to be, so repeated validation of the
        /// same cell does not stack several boxes.
        /// </summary>
        private bool _isShowingValidationMessage;

        /// <summary>
        /// The reset is queued with InvokeAsync, so the flag stays set until work already queued on
        /// the dispatcher, such as a re-validation triggered by the closing box, has run.
        /// </summary>
        private void ResetValidationMessageFlagAsync()
        {
            Application.Current.Dispatcher.InvokeAsync(new Action(() => _isShowingValidationMessage = false));
        }

        /// <summary>
        /// Beeps only when the terminal configuration, its TerminalMisc section and SoundOnMessages
        /// are all present and set. It then plays both the console beep and the system beep.
        /// </summary>
        private void PlaySoundIfConfigured()
        {
            if (IniFile.TerminalConfiguration != null && IniFile.TerminalConfiguration.TerminalMisc != null &&
                IniFile.TerminalConfiguration.TerminalMisc.SoundOnMessages)
            {
                Console.Beep();
                System.Media.SystemSounds.Beep.Play();
            }
        }

        /// <summary>
        /// Return is blocked while the modal warning is shown and unblocked as soon as it closes.
        /// The repeat guard is released asynchronously afterwards.
        /// </summary>
        private void ShowErrorMessage(string errorMessage)
        {
            BlockInput.BlockKeys(new List<Key> { Key.Return });
            PlaySoundIfConfigured();
            MessageDispatcher.Show(errorMessage, 
                                   RalnoRa.Utils.Localization.Language.Translate(41734), 
                                   MessageButton.OK, 
                                   MessageImage.Warning);
            BlockInput.UnblockKeys();
            ResetValidationMessageFlagAsync();
        }

        #endregion

        /// <summary>
        /// Validates one edited cell by pushing its value into the detail manager, one case per
        /// FieldName. Valid values notify DocumentExtensionManager, and the document is
        /// recalculated unless a branch returns early. Exceptions become an invalid cell carrying
        /// the exception text.
        /// </summary>
        private void CellValueValidate(object sender, GridCellValidationEventArgs e)
        {
            FunctionResponse response = null;
            // Cleared on every validation, so HandleNextColumn only sees true for the cell that
            // was just run as a function or scale barcode.
            functionWasExecuted = false;
            var detailManager = _presenter.SalesManager.DetailManager;
            DocumentDetail sales;

            // A null value in a value-type column is rejected at once, with no recalculation or
            // extension notification.
            if (e.Value == null && e.Column.FieldType.IsValueType)
            {
                e.IsValid = false;
                return;
            }

            try
            {
                switch (e.Column.FieldName)
                {
                    // Typed text is tried in order as an item code, then a function code, then a
                    // scale barcode, and only then reported as an error. An empty value falls
                    // through with IsValid unchanged.
                    case "ItemKeyId":
                        if (e.Value != null && ((string)e.Value != string.Empty))
                        {
                            String itemValue = (string)e.Value;

                            // errorMessage from item validation is the text shown when none of the
                            // three interpretations applies.
                            if (_presenter.ValidateItem(itemValue, out var errorMessage))
                            {
                                // SetItemID decides whether the code becomes the detail's item.
                                // Success with a non-empty ItemKeyId refreshes the price list and
                                // editors, and success with an empty one cancels the row.
                                if (_presenter.SalesManager.DetailManager.SetItemID(itemValue))
                                {
                                    // The view model is notified of the nested ItemKeyId, the
                                    // new-item button label and the current item id so bound
                                    // labels change together.
                                    _viewModel.RaisePropertyChanged("CurrentDetail.ItemKeyId");
                                    _viewModel.RaisePropertyChanged(nameof(_viewModel.NewItemButtonLabel));
                                    _viewModel.RaisePropertyChanged(nameof(_viewModel.CurrentDetailItemKeyId));
                                    if (!String.IsNullOrEmpty(_presenter.SalesManager.DetailManager.CurrentDetail.ItemKeyId))
                                    {
                                        RefreshRowEditSettings(DetailsGrid.SelectedItem);
                                        UpdateCurrentDetail();
                                    }
                                    else
                                    {
                                        // This branch runs only when ItemKeyId is empty, so the
                                        // flag is always set here and the next column move clears
                                        // the row.
                                        _forceCleanValue = String.IsNullOrEmpty(_presenter.SalesManager.DetailManager.CurrentDetail.ItemKeyId);
                                        DetailsGrid.View.CancelRowEdit();
                                        UpdateCurrentDetail();
                                    }
                                    e.IsValid = true;
                                }
                                else
                                {
                                    // The item was refused. The flag is raised only if the detail
                                    // still has no item, so a failed change on a row that already
                                    // has one keeps it.
                                    _forceCleanValue = String.IsNullOrEmpty(_presenter.SalesManager.DetailManager.CurrentDetail.ItemKeyId);
                                    DetailsGrid.View.CancelRowEdit();
                                    UpdateCurrentDetail();
                                    e.IsValid = false;
                                }
                            }
                            else if (_presenter.ValidateFunction(ViewId, itemValue, out var function, out var actionId))
                            {
                                // The text was a function code. The row edit is cancelled and the
                                // function runs with actionId, or with the function's
                                // DefaultAction when actionId is blank. The return skips
                                // recalculation.
                                functionWasExecuted = true;
                                DetailsGrid.View.CancelRowEdit();
                                e.IsValid = true;
                                if (String.IsNullOrWhiteSpace(actionId) && !String.IsNullOrWhiteSpace(function.DefaultAction))
                                {
                                    actionId = function.DefaultAction;
                                }
                                function.Execute(new CommandParameter(actionId));
                                return;
                            }
                            else if (_presenter.ValidateScaleBarcode(itemValue))
                            {
                                // The presenter has already handled the scale barcode. The cell
                                // counts as valid, the row edit is dropped and recalculation is
                                // skipped.
                                functionWasExecuted = true;
                                DetailsGrid.View.CancelRowEdit();
                                e.IsValid = true;
                                return;
                            }
                            else
                            {
                                // Only the first failure shows a message box. Repeats within the
                                // same dispatcher cycle only set ErrorContent.
                                if (!_isShowingValidationMessage)
                                {
                                    _isShowingValidationMessage = true;
                                    ShowErrorMessage(errorMessage);
                                }

                                e.ErrorContent = errorMessage;
                                e.IsValid = false;
                            }
                        }
                        break;

                    // Invalid only when the detail's item has attributes and none have been chosen
                    // yet. A detail with no item, or an item without attributes, passes.
                    case "AttributesHolder":
                        sales = detailManager.CurrentDetail;

                        if (sales != null &&
                            sales.ItemKeyId != null &&
                            sales.Item != null &&
                            sales.Item.AttributeInfo != null &&
                            sales.Item.AttributeInfo.HasAttributes &&
                            String.IsNullOrEmpty(sales.AttributesHolder))
                        {
                            e.IsValid = false;
                        }
                        else
                        {
                            e.IsValid = true;
                        }
                        break;

                    case "Quantity":
                        // The value is parsed from its ToString() with the current culture. Text
                        // that does not parse as a decimal is rejected without calling the detail
                        // manager.
                        if (decimal.TryParse(e.Value.ToString(), out decimal quantity))
                        {
                            e.IsValid = detailManager.SetQuantity(quantity, true, false, false, true, false);
                        }
                        else
                        {
                            e.IsValid = false;
                        }
                        break;

                    // Same pattern as Quantity: parse as a decimal, then let the detail manager
                    // accept or refuse the volume count.
                    case "VolumeCount":
                        if (decimal.TryParse(e.Value.ToString(), out decimal volumeCount))
                        {
                            e.IsValid = detailManager.SetVolumeCount(volumeCount, true);
                        }
                        else
                        {
                            e.IsValid = false;
                        }
                        break;

                    // The price is accepted only if it parses and the detail manager's SetPrice
                    // returns true.
                    case "UnitPrice":
                        if (decimal.TryParse(e.Value.ToString(), out decimal price))
                        {
                            e.IsValid = detailManager.SetPrice(price);
                        }
                        else
                        {
                            e.IsValid = false;
                        }
                        break;


                    // Index 0 is the total discount and indices 1 to 3 are the three stacked
                    // percentages below. A refusal puts the response's error text into
                    // ErrorContent.
                    case "TotalDiscountPercent":
                        if (decimal.TryParse(e.Value.ToString(), out decimal totalDiscount))
                        {
                            response = detailManager.SetUserDiscountPercentage(0, totalDiscount);
                            e.IsValid = response.Success;

                            if (!response.Success)
                            {
                                e.ErrorContent = response.GetErrorMessage();
                            }
                        }
                        else
                        {
                            e.IsValid = false;

                        }
                        break;

                    case "DiscountPercent.Percentage1":
                        if (decimal.TryParse(e.Value.ToString(), out decimal percentage1))
                        {
                            response = detailManager.SetUserDiscountPercentage(1, percentage1);
                            e.IsValid = response.Success;

                            if (!response.Success)
                            {
                                e.ErrorContent = response.GetErrorMessage();
                            }
                        }
                        else
                        {
                            e.IsValid = false;

                        }
                        break;

                    case "DiscountPercent.Percentage2":
                        if (decimal.TryParse(e.Value.ToString(), out decimal percentage2))
                        {
                            response = detailManager.SetUserDiscountPercentage(2, percentage2);
                            e.IsValid = response.Success;

                            if (!response.Success)
                            {
                                e.ErrorContent = response.GetErrorMessage();
                            }
                        }
                        else
                        {
                            e.IsValid = false;

                        }
                        break;

                    case "DiscountPercent.Percentage3":
                        if (decimal.TryParse(e.Value.ToString(), out decimal percentage3))
                        {
                            response = detailManager.SetUserDiscountPercentage(3, percentage3);
                            e.IsValid = response.Success;

                            if (!response.Success)
                            {
                                e.ErrorContent = response.GetErrorMessage();
                            }
                        }
                        else
                        {
                            e.IsValid = false;

                        }
                        break;

                    // A plain amount discount reports only true or false, so a refusal carries no
                    // ErrorContent.
                    case "DiscountAmount":
                        if (decimal.TryParse(e.Value.ToString(), out decimal discount))
                        {
                            e.IsValid = detailManager.SetUserDiscountAmount(discount);
                        }
                        else
                        {
                            e.IsValid = false;
                        }
                        break;

                    // A null or whitespace-only description is rejected, and the untrimmed text is
                    // stored when accepted.
                    case "Description":
                        if (e.Value != null)
                        {
                            string descriptionValue = e.Value.ToString();
                            if (!string.IsNullOrEmpty(descriptionValue.Trim()))
                            {
                                detailManager.SetItemDescription(descriptionValue);
                                e.IsValid = true;
                            }
                            else
                            {
                                e.IsValid = false;
                            }
                        }
                        else
                        {
                            e.IsValid = false;
                        }
                        break;
                    // Always valid. Null becomes an empty string and other values are trimmed
                    // before being stored directly on the current detail.
                    case "Observations":
                        string observationsValue = string.Empty;
                        if (e.Value != null)
                        {
                            observationsValue = e.Value.ToString().Trim();
                        }

                        detailManager.CurrentDetail.Observations = observationsValue;
                        e.IsValid = true;
                        break;

                    // A value that does not parse as an int leaves IsValid as it arrived.
                    case "DefaultTaxId":
                        if (int.TryParse(e.Value.ToString(), out int defaultId))
                        {
                            e.IsValid = detailManager.SetTaxId(defaultId);
                        }
                        break;

                    // The date never invalidates the cell. A value that does not parse is simply
                    // not applied.
                    case "TaxPointDate":
                        if (DateTime.TryParse(e.Value.ToString(), out DateTime taxpointdate))
                        {
                            detailManager.SetTaxPointDate(taxpointdate);
                        }
                        break;

                    // Only a refused user id marks the cell invalid, with a translated message. A
                    // value that does not parse leaves IsValid unchanged.
                    case "UserId":
                        if (int.TryParse(e.Value.ToString(), out int userId))
                        {
                            if (!detailManager.SetUserId(userId))
                            {
                                e.IsValid = false;
                                e.ErrorContent = RalnoRa.Utils.Localization.Language.Translate(39324);
                            }
                        }
                        break;

                    // The warehouse id must parse as an int, and SetOriginWarehouseId's result
                    // then decides validity.
                    case "OriginWarehouse":
                        if (int.TryParse(e.Value.ToString(), out int warehouse))
                        {
                            e.IsValid = detailManager.SetOriginWarehouseId(warehouse, true);
                        }
                        break;
                }

                // Document extensions are told about a field change only when the value was
                // accepted.
                if (e.IsValid)
                {
                    DocumentExtensionManager.DetailValueChanged(this._presenter.SalesManager, detailManager.CurrentDetail, e.Column.FieldName);
                }

                // Recalculates totals after every validation that did not return early, including
                // rejected values.
                _presenter.SalesManager.Calculate();
            }
            catch (Exception ex)
            {
                // The exception text is shown in a message box and also set as the cell error.
                MessageDispatcher.Show(ex.Message);
                var s = (SalesDocumentDetail)DetailsGrid.SelectedItem;

                e.IsValid = false;
                e.ErrorContent = ex.Message;
            }
        }

        /// <summary>
        /// Makes the row the view model's CurrentDetail. When the row has an item and UnitPrice is
        /// a visible combo column, the combo lists the item's five retail prices for tax-inclusive
        /// documents, or its five net prices otherwise.
        /// </summary>
        private void RefreshRowEditSettings(object row)
        {
            if (DetailsGrid.Columns != null && DetailsGrid.Columns.Count > 0 && row != null)
            {
                var salesDetailRow = row as SalesDocumentDetail;

                if (salesDetailRow != null)
                {
                    _viewModel.CurrentDetail = salesDetailRow;
                    if (salesDetailRow.ItemKeyId != null)
                    {
                        GridColumn itemUnitPirceColumn = DetailsGrid.Columns.GetColumnByFieldName("UnitPrice");
                        if (itemUnitPirceColumn != null && itemUnitPirceColumn.Visible && itemUnitPirceColumn.EditSettings is ComboBoxEditSettings)
                        {
                            decimal[] itemVariablePericeList = null;
                            if (_presenter.CurrentDocument.HasTaxIncludedPrices)
                            {
                                itemVariablePericeList = new decimal[] {
                            salesDetailRow.Item.RetailPrice1,
                            salesDetailRow.Item.RetailPrice2,
                            salesDetailRow.Item.RetailPrice3,
                            salesDetailRow.Item.RetailPrice4,
                            salesDetailRow.Item.RetailPrice5
                        };
                            }
                            else
                            {
                                itemVariablePericeList = new decimal[] {
                            salesDetailRow.Item.NetPrice1,
                            salesDetailRow.Item.NetPrice2,
                            salesDetailRow.Item.NetPrice3,
                            salesDetailRow.Item.NetPrice4,
                            salesDetailRow.Item.NetPrice5
                        };
                            }

                            ((ComboBoxEditSettings)(DetailsGrid.Columns.GetColumnByFieldName("UnitPrice").EditSettings)).ItemsSource = itemVariablePericeList;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// DefaultTaxId and OriginWarehouse are validated as soon as their value changes, so a
        /// combo choice applies at once instead of when the cell is left.
        /// </summary>
        private void TableView_CellValueChanging(object sender, CellValueChangedEventArgs e)
        {
            if (e.Column.FieldName == nameof(DocumentDetail.DefaultTaxId))
            {
                DetailsGrid.View.ValidateEditor();
            }
            else if (e.Column.FieldName == nameof(SalesDocumentDetail.OriginWarehouse))
            {
                DetailsGrid.View.ValidateEditor();
            }
        }

        /// <summary>
        /// Rows still in the New state cannot expand their detail view.
        /// </summary>
        private void DetailsGrid_MasterRowExpanding(object sender, RowAllowEventArgs e)
        {
            if (_viewModel.CurrentDetail != null && _viewModel.CurrentDetail.State == DetailStateType.New)
            {
                e.Allow = false;
            }
        }

        /// <summary>
        /// Keeps keyboard focus in the grid when the current row changes and refreshes that row's
        /// price choices.
        /// </summary>
        private void DetailsGrid_CurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
        {
            if (!DetailsGrid.View.IsFocused)
            {
                DetailsGrid.View.Focus();
            }

            RefreshRowEditSettings(e.NewItem);
        }

        /// <summary>
        /// Cancels opening any editor that the detail manager says may not be edited for the
        /// current detail.
        /// </summary>
        private void BeforeShowingEditor(object sender, ShowingEditorEventArgs e)
        {
            e.Cancel = !_presenter.SalesManager.DetailManager.CanEditField(e.Column.FieldName);
        }

        /// <summary>
        /// Sets up each editor as it opens. AttributesHolder gets the attribute chooser popup,
        /// Quantity gets a numeric mask and a calculator or formula popup, and other popup or
        /// button editors get selection and focus-forwarding rules.
        /// </summary>
        private void InitializeEditing(object sender, EditorEventArgs e)
        {
            var detail = e.Row as SalesDocumentDetail;

            if (e.Column.FieldName == "AttributesHolder")
            {
                if (DetailsGrid.View.ActiveEditor == null)
                {
                    DetailsGrid.View.ShowEditor();
                }

                var selectedValue = (PopupBaseEdit)DetailsGrid.View.ActiveEditor;

                if (selectedValue != null)
                {
                    if (selectedValue.AllowDefaultButton.Value)
                    {
                        if (!_popupBaseEditFocusNextEventAdded.Contains(selectedValue))
                        {
                            _popupBaseEditFocusNextEventAdded.Add(selectedValue);
                            selectedValue.FocusPopupOnOpen = true;
                            selectedValue.PopupOpened += OnPopUpBaseEditPopupOpened;
                        }

                        if (detail != null && detail.ItemKeyId != null && detail.Item != null && detail.Item.AttributeInfo != null && detail.Item.AttributeInfo.HasAttributes)
                        {
                            selectedValue.IsEnabled = true;

                            Column nextColumn = _presenter.SalesManager.GetNextEditableColumn("AttributesHolder");
                            var viewModel = new CustomControls.ItemAttributeValueChooserTemplate(_presenter.SalesManager.DetailManager, detail, selectedValue, DetailsGrid, nextColumn);
                            selectedValue.DataContext = viewModel;
                            selectedValue.PopupContentTemplate = (ControlTemplate)viewModel.Content;

                            if (string.IsNullOrEmpty(detail.AttributesHolder))
                            {
                                e.Handled = true;
                                selectedValue.ShowPopup();
                            }
                        }
                        else
                        {
                            selectedValue.IsEnabled = false;
                        }
                    }
                }
            }
            else if (e.Column.FieldName == "Quantity")
            {
                if (DetailsGrid.View.ActiveEditor == null)
                {
                    DetailsGrid.View.ShowEditor();
                }

                var editor = (PopupBaseEdit)DetailsGrid.View.ActiveEditor;

                if (editor != null)
                {
                    if (editor.AllowDefaultButton.Value)
                    {
                        UserControl viewModel = null;

                        if (detail != null && detail.Item != null)
                        {
                            int quantityDecimalPlaces = _presenter.SalesManager.DefaultQuantityDecimalPlaces();

                            if (detail.Item.ItemUnit != null)
                            {
                                var mask = "###,###,###,###,###,##0";

                                if (detail.Item.ItemUnit.DecimalPlaces != -1)
                                {
                                    quantityDecimalPlaces = detail.Item.ItemUnit.DecimalPlaces;
                                }

                                if (quantityDecimalPlaces > 0)
                                {
                                    mask += "." + new string('0', quantityDecimalPlaces);
                                }

                                editor.Mask = mask;
                                editor.MaskType = MaskType.Numeric;
                                editor.MaskUseAsDisplayFormat = false;
                            }

                            if (detail.Item.ItemType == (int)ItemType.Weight &&
                                detail.Item.QuantityCalcMode != ItemQuantityCalcMode.Default)
                            {
                                viewModel = new CustomControls.ItemQuantityCalcTemplate(_presenter.SalesManager.DetailManager,
                                                                                        new ItemTotalQuantityEventArgs(detail),
                                                                                        editor, DetailsGrid,
                                                                                        _presenter.SalesManager.GetNextEditableColumn(DetailsGrid.CurrentColumn.FieldName));
                            }
                            else if (detail.Item.UnitOfSale > 0)
                            {
                                ItemUnitBE itemUnit = GlobalVars.GlobalListItemUnit.FirstOrDefault(x => x.Id == detail.Item.UnitOfSale);

                                if (itemUnit != null && itemUnit.UseFormula && !string.IsNullOrEmpty(itemUnit.Formula))
                                {
                                    viewModel = new CustomControls.ItemUnitsCalcTemplate(_presenter.SalesManager.DetailManager,
                                                                                         detail,
                                                                                         editor, DetailsGrid,
                                                                                         _presenter.SalesManager.GetNextEditableColumn(DetailsGrid.CurrentColumn.FieldName),
                                                                                         quantityDecimalPlaces);
                                }
                            }
                        }

                        if (viewModel != null)
                        {
                            editor.DataContext = viewModel;
                            editor.PopupContentTemplate = (ControlTemplate)viewModel.Content;
                            e.Handled = true;
                            editor.ShowPopup();
                        }
                        else
                        {
                            // Set editor as simple calculator
                            editor.PopupContentTemplate = new ControlTemplate() { VisualTree = new FrameworkElementFactory(typeof(PopupCalcEditCalculator)) };
                        }

                        if (!_popupBaseEditFocusNextEventAdded.Contains(editor))
                        {
                            _popupBaseEditFocusNextEventAdded.Add(editor);
                            editor.FocusPopupOnOpen = true;
                            editor.PopupOpened += OnPopUpBaseEditPopupOpened;
                        }
                    }
                }

                e.Editor.SelectAll();
            }
            else
            {
                if (e.Editor is PopupBaseEditSettings || (e.Editor is PopupBaseEdit))
                {
                    e.Editor.SelectAll();
                    PopupBaseEdit popupBaseEdit;
                    if (e.Editor is PopupBaseEdit)
                    {
                        popupBaseEdit = (PopupBaseEdit)e.Editor;
                    }
                    else
                    {
                        if (DetailsGrid.View.ActiveEditor == null)
                        {
                            DetailsGrid.View.ShowEditor();
                        }
                        popupBaseEdit = (PopupBaseEdit)DetailsGrid.View.ActiveEditor;
                    }

                    if (popupBaseEdit != null)
                    {
                        if (!_popupBaseEditFocusNextEventAdded.Contains(popupBaseEdit))
                        {
                            _popupBaseEditFocusNextEventAdded.Add(popupBaseEdit);
                            popupBaseEdit.FocusPopupOnOpen = true;
                            popupBaseEdit.PopupOpened += OnPopUpBaseEditPopupOpened;
                        }
                    }
                }
                else if (e.Editor is ButtonEdit)
                {
                    var butonEditControl = e.Editor as ButtonEdit;
                    if (butonEditControl.AcceptsReturn)
                    {
                        var mark = butonEditControl.Text.IndexOf("???");
                        if (mark >= 0)
                        {
                            butonEditControl.Select(mark, 3);
                        }
                        else
                        {
                            butonEditControl.SelectionStart = butonEditControl.Text.Length;
                        }
                    }
                    else
                    {
                        butonEditControl.SelectAll();
                    }
                }
                else
                {
                    e.Editor.SelectAll();
                }
            }
        }

        /// <summary>
        /// Fires when any tracked popup opens and calls Utils.Utils.FocusNext.
        /// </summary>
        private void OnPopUpBaseEditPopupOpened(object sender, RoutedEventArgs e)
        {
            Utils.Utils.FocusNext();
        }

        /// <summary>
        /// Commits the edited row. Extra fields are updated first. A row that fails validation is
        /// dropped silently if new, or blocked from leaving if existing. A valid row may first
        /// prompt for an asked price, then is committed and the totals properties are raised.
        /// </summary>
        private void TableView_ValidateRow(object sender, GridRowValidationEventArgs e)
        {
            _viewModel.DetailExtraFields.UpdateCustomValues();

            var detail = _presenter.SalesManager.DetailManager.CurrentDetail;

            if (!_presenter.SalesManager.DetailManager.ValidateDetail(true))
            {
                if (_presenter.SalesManager.DetailManager.CurrentDetail.State == DetailStateType.New)
                {
                    try
                    {
                        DetailsGrid.View.CancelRowEdit();
                    }
                    catch { }
                }
                else
                {
                    e.IsValid = false;
                }
            }
            else
            {
                if (detail.State == DetailStateType.Removed)
                {
                    _presenter.SalesManager.DetailManager.Init(detail, false, false);
                }
                else if (detail.Price.TaxIncludedPrice == 0 &&
                         detail.Item.AskingPrice &&
                         detail.Item.ItemType != (int)ItemType.comment)
                {
                    _viewModel.GetNumericValue(new CommandParameter("askingPrice"));
                }

                _presenter.SalesManager.DetailManager.Commit(true, false, true);

                _viewModel.RaisePropertyChanged(nameof(_viewModel.Model));
                _viewModel.RaisePropertyChanged(nameof(_viewModel.IsHeaderDiscountEnable));
                _viewModel.RaisePropertyChanged(nameof(_viewModel.CanChangeAccount));
                _viewModel.RaisePropertyChanged(nameof(_viewModel.DetailDescriptors));
            }

            _viewModel.RaisePropertyChanged(nameof(_viewModel.CanChangeTaxRegion));
        }

        /// <summary>
        /// Keyboard driver for the details grid. Ctrl+Delete removes the focused detail.
        /// Ctrl+Return searches items. Return or Tab fills empty item or user cells by search, or
        /// advances to the next column. Down on the last row starts a new detail.
        /// </summary>
        private void TableView_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var handleColumnAndRequestNewRow = false;
            var column = (GridColumn)DetailsGrid.CurrentColumn;

            if (e.Key == Key.Return && Keyboard.Modifiers == ModifierKeys.Control)
            {
                if (DetailsGrid?.View?.ActiveEditor == null)
                {
                    this.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                    e.Handled = true;
                    return;
                }
            }

            if (e.Key == Key.Delete && Keyboard.Modifiers == ModifierKeys.Control)
            {
                DetailsGrid.View.CancelRowEdit();

                if (DetailsGrid.View.FocusedRowHandle != DataControlBase.InvalidRowHandle)
                {
                    var salesDocumentDetail = (SalesDocumentDetail)DetailsGrid.SelectedItem;
                    _viewModel.RemoveDetail(salesDocumentDetail);
                    DetailsGrid.RefreshData();
                }
            }
            else if (e.Key == Key.Return && Keyboard.Modifiers == ModifierKeys.Control && column.FieldName == "ItemKeyId" && _presenter.SalesManager.DetailManager.CanEditField(column.FieldName))
            {
                string editValue = "";

                if (DetailsGrid.View.ActiveEditor != null)
                {
                    editValue = (string)DetailsGrid.View.ActiveEditor.EditValue;
                }

                if (DetailsGrid.View.ActiveEditor == null)
                {
                    DetailsGrid.View.ShowEditor();
                }

                if (_presenter.FindItem(out ItemBE item, editValue) && DetailsGrid.View.ActiveEditor != null)
                {
                    try
                    {
                        if (DetailsGrid.View.ActiveEditor != null)
                        {
                            DetailsGrid.View.ActiveEditor.EditValue = item.KeyId;
                        }

                        RefreshRowEditSettings(DetailsGrid.SelectedItem);
                        DetailsGrid.RefreshRow(DetailsGrid.View.FocusedRowHandle);
                        _viewModel.RaisePropertyChanged("CurrentDetail.ItemKeyId");
                        _viewModel.RaisePropertyChanged(nameof(_viewModel.CurrentDetailItemKeyId));
                        TableView_PreviewKeyDown_HandleNextColumn(column, e);
                    }
                    catch (Exception ex)
                    {
                        MessageDispatcher.ViewMessage(ViewMessageImage.Information, RalnoRa.Utils.Localization.Language.Translate(33870), ex.Message);
                    }
                }
                else
                {
                    e.Handled = true;
                    return;
                }
            }
            else if (e.Key == Key.Return || e.Key == Key.Tab)
            {
                if (DetailsGrid?.View?.ActiveEditor == null)
                {
                    DetailsGrid.View.Focus();
                    DetailsGrid.View.ShowEditor();
                    e.Handled = true;
                    return;
                }

                if (column.FieldName == "ItemKeyId")
                {
                    object currentCellValue = null;
                    if (DetailsGrid.View.ActiveEditor != null)
                    {
                        currentCellValue = DetailsGrid.View.ActiveEditor.EditValue;
                    }

                    if (((currentCellValue == null) ||
                        ((string)currentCellValue == "")))
                    {
                        if (DetailsGrid.View.ActiveEditor == null)
                        {
                            DetailsGrid.View.ShowEditor();
                        }

                        try
                        {
                            if (_presenter.FindItem(out ItemBE item, "") && DetailsGrid.View.ActiveEditor != null)
                            {
                                if (DetailsGrid.View.ActiveEditor != null)
                                {
                                    DetailsGrid.View.ActiveEditor.EditValue = item.KeyId;
                                }

                                RefreshRowEditSettings(DetailsGrid.SelectedItem);
                                DetailsGrid.RefreshRow(DetailsGrid.View.FocusedRowHandle);
                                _viewModel.RaisePropertyChanged("CurrentDetail.ItemKeyId");
                                _viewModel.RaisePropertyChanged(nameof(_viewModel.CurrentDetailItemKeyId));
                            }
                            else
                            {
                                e.Handled = true;
                                return;
                            }
                        }
                        catch (Exception ex)
                        {
                            MessageDispatcher.ViewMessage(ViewMessageImage.Information, RalnoRa.Utils.Localization.Language.Translate(33870), ex.Message);
                            e.Handled = true;
                            return;
                        }
                    }

                    handleColumnAndRequestNewRow = e.Handled;
                }
                else if (column.FieldName == "UserId")
                {
                    object currentCellValue = null;
                    if (DetailsGrid.View.ActiveEditor != null)
                    {
                        currentCellValue = DetailsGrid.View.ActiveEditor.EditValue;
                    }

                    if ((currentCellValue == null) || (currentCellValue is string && (string)currentCellValue == ""))
                    {
                        if (_presenter.FindUserDetail(out UserBE userDetail, "") && DetailsGrid.View.ActiveEditor != null)
                        {
                            try
                            {
                                if (userDetail != null && _presenter.SalesManager.DetailManager.SetUserId(userDetail.Id))
                                {
                                    if (_presenter.SalesManager.DetailManager.CurrentDetail.UserId == userDetail.Id)
                                    {
                                        DetailsGrid.View.ActiveEditor.EditValue = userDetail.Id;
                                        DetailsGrid.RefreshRow(DetailsGrid.View.FocusedRowHandle);
                                    }
                                    _viewModel.RaisePropertyChanged("CurrentDetail.UserId");
                                }
                            }
                            catch (Exception ex)
                            {
                                MessageDispatcher.ViewMessage(ViewMessageImage.Information, RalnoRa.Utils.Localization.Language.Translate(33870), ex.Message);
                                e.Handled = true;
                                return;
                            }
                        }
                        else
                        {
                            e.Handled = true;
                            return;
                        }
                    }

                    handleColumnAndRequestNewRow = e.Handled;
                }
                else if (column.FieldName == "Description" || column.FieldName == "Observations")
                {
                    if (Keyboard.Modifiers == ModifierKeys.Shift)
                    {
                        handleColumnAndRequestNewRow = true;
                    }
                    else if (HandleButtonEditKeyDown(DetailsGrid.View.ActiveEditor))
                    {
                        handleColumnAndRequestNewRow = true;
                        e.Handled = true;
                    }
                }

                if (!handleColumnAndRequestNewRow)
                {
                    TableView_PreviewKeyDown_HandleNextColumn(column, e);
                    return;
                }
            }
            else if (e.Key == Key.Down && DetailsGrid.View.ActiveEditor != null)
            {
                var tableView = (TableView)DetailsGrid.View;
                if (tableView.CommitEditing())
                {
                    var pos = _presenter.CurrentDocument.Details.IndexOf(_presenter.SalesManager.DetailManager.CurrentDetail);
                    if (pos == -1 || pos == _presenter.CurrentDocument.Details.Count - 1)
                    {
                        _viewModel.SelectNewDetail();
                        var firstColumn = _presenter.SalesManager.GetNextEditableColumn("");

                        if (firstColumn != null)
                        {
                            DetailsGrid.CurrentColumn = DetailsGrid.Columns[firstColumn.FieldName];
                        }

                        tableView.ShowEditor();
                        e.Handled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Moves to the next editable column after column. When none is left, the row is committed
        /// and a new detail starts at the first editable column. Typing "=" in the item column
        /// jumps to Description when it is visible and editable. Missing quantities may be prompted
        /// for on the way.
        /// </summary>
        private void TableView_PreviewKeyDown_HandleNextColumn(GridColumn column, KeyEventArgs e)
        {
            var view = _presenter.SalesManager.GetNextEditableColumn(column.FieldName);
            var tableView = (TableView)DetailsGrid.View;
            if (column.FieldName == "ItemKeyId")
            {
                if (DetailsGrid.View.ActiveEditor != null && !string.IsNullOrEmpty((string)DetailsGrid.View.ActiveEditor.EditValue) && (string)DetailsGrid.View.ActiveEditor.EditValue == "=")
                {
                    if (_presenter.SalesManager.IsColumnVisible("Description"))
                    {
                        if (_presenter.SalesManager.IsColumnEditable("Description"))
                        {
                            view = _presenter.SalesManager.Columns.FirstOrDefault(x => x.FieldName == "Description");
                        }
                    }
                }
            }

            if (view == null)
            {
                DetailsGrid.View.ValidateEditor();
                if (DetailsGrid.View.ActiveEditor != null && DetailsGrid.View.ActiveEditor.HasValidationError)
                {
                    e.Handled = true;
                    return;
                }

                if (column.FieldName == "ItemKeyId")
                {
                    object currentCellValue = DetailsGrid.GetCellValue(((TableView)DetailsGrid.View).FocusedRowHandle, column);

                    if (currentCellValue != null || (!string.IsNullOrEmpty(currentCellValue as string)))
                    {
                        if (!_presenter.SalesManager.IsColumnVisible("Quantity") ||
                            !_presenter.SalesManager.IsColumnEditable("Quantity"))
                        {
                            if (_presenter.SalesManager.DetailManager.CurrentDetail != null &&
                                _presenter.SalesManager.DetailManager.CurrentDetail.Item != null &&
                                _presenter.SalesManager.DetailManager.CurrentDetail.Item.RequiresQuantity)
                            {
                                _viewModel.GetNumericValue(new CommandParameter("numericQuantityValue"));
                            }
                        }
                    }
                }

                view = _presenter.SalesManager.GetNextEditableColumn("");
                if (view != null)
                {
                    if (tableView.CommitEditing())
                    {
                        DetailsGrid.CurrentColumn = DetailsGrid.Columns[view.FieldName];

                        _viewModel.SelectNewDetail();
                        tableView.ShowEditor();
                    }
                }
                else
                {
                    if (tableView.CommitEditing())
                    {
                        DetailsGrid.CurrentColumn = DetailsGrid.Columns[0];

                        _viewModel.SelectNewDetail();
                        tableView.ShowEditor();
                    }
                }

                e.Handled = true;
                return;
            }
            else
            {
                DetailsGrid.CurrentColumn = DetailsGrid.Columns[view.FieldName];
            }

            if (!_presenter.SalesManager.DetailManager.CanEditField(view.FieldName))
            {
                view = _presenter.SalesManager.GetNextEditableColumn(view.FieldName);
                if (view == null)
                {
                    _forceCleanValue = true;
                }
                else
                {
                    DetailsGrid.CurrentColumn = DetailsGrid.Columns[view.FieldName];
                }
            }

            if (_forceCleanValue)
            {
                if (column.FieldName == "ItemKeyId")
                {
                    DetailsGrid.SetCellValue(((TableView)DetailsGrid.View).FocusedRowHandle, column, "");
                }

                tableView.CancelRowEdit();
                DetailsGrid.CurrentColumn = DetailsGrid.Columns[0];
                _viewModel.SelectNewDetail();
                tableView.ShowEditor();
                _forceCleanValue = false;
            }
            else
            {
                if (column.FieldName == "ItemKeyId")
                {
                    object currentCellValue = DetailsGrid.GetCellValue(((TableView)DetailsGrid.View).FocusedRowHandle, column);
                    if (currentCellValue == null || string.IsNullOrEmpty(currentCellValue as string))
                    {
                        DetailsGrid.CurrentColumn = column;
                    }
                    else if (!_presenter.SalesManager.IsColumnVisible("Quantity") ||
                            !_presenter.SalesManager.IsColumnEditable("Quantity"))
                    {
                        if (_presenter.SalesManager.DetailManager.CurrentDetail != null &&
                            _presenter.SalesManager.DetailManager.CurrentDetail.Item != null &&
                            _presenter.SalesManager.DetailManager.CurrentDetail.Item.RequiresQuantity)
                        {
                            _viewModel.GetNumericValue(new CommandParameter("numericQuantityValue"));
                        }
                    }

                    if (functionWasExecuted)
                    {
                        tableView.CancelRowEdit();
                    }
                }

                tableView.ShowEditor();
            }

            e.Handled = true;
        }

        /// <summary>
        /// Looks for the "???" placeholder at or after the caret and selects its three characters.
        /// For example, with the text "Size ??? colour" and the caret at 0 it selects characters 5
        /// to 7 and returns true. With the caret at the end it returns false.
        /// </summary>
        private bool HandleButtonEditKeyDown(BaseEdit editor)
        {
            if (editor == null)
            {
                return false;
            }

            ButtonEdit buttonEditControl = editor as ButtonEdit;
            if (buttonEditControl == null)
            {
                return false;
            }

            var mark = buttonEditControl.Text.IndexOf("???", buttonEditControl.SelectionStart);
            if (mark >= 0)
            {
                buttonEditControl.Select(mark, 3);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Needs the xdRetail_setSalesperson permission. Without it a message is shown. Otherwise
        /// the view model's salesperson selection runs with null.
        /// </summary>
        private void Select_salesperson(object sender, MouseButtonEventArgs e)
        {
            if (!SystemSettings.CurrentUser.CheckActionPermission("xdRetail_setSalesperson"))
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Information, RalnoRa.Utils.Localization.Language.Translate(41452), RalnoRa.Utils.Localization.Language.Translate(41465));
                return;
            }

            _viewModel.SetSalesperson(null);
        }

        /// <summary>
        /// Clicking the user area and the view model's request share ChangeUser.
        /// </summary>
        private void Select_user(object sender, MouseButtonEventArgs e)
        {
            ChangeUser();
        }

        private void _viewModel_ChangeUserRequest(object sender, EventArgs e)
        {
            ChangeUser();
        }

        /// <summary>
        /// Saves the current widths before switching so they stay with the outgoing user. After the
        /// switch the window is re-shown and the balance rebound. A different user gets their saved
        /// layout, or empty settings that fall back to the original widths.
        /// </summary>
        private void ChangeUser()
        {
            int userId = SystemSettings.CurrentUser.Id;

            SaveGridControlLayoutSettings();
            _configProvider.Save(_salesGridLayoutSettings);

            _mainWindow.ChangeUser();

            _viewModel.OnShowWindow();

            uiCustomerBalance.SetValue(SensitiveDataXaml.EntityValueProperty, null);
            uiCustomerBalance.SetBinding(SensitiveDataXaml.EntityValueProperty, new Binding("Customer") { Source = ViewModel, Mode = BindingMode.OneWay });

            // Verify the user, load the layout grids
            if (userId != SystemSettings.CurrentUser.Id)
            {
                if (!_configProvider.Get(_salesGridLayoutSettings))
                {
                    _salesGridLayoutSettings = new SalesGridLayoutSettings();
                }

                LoadGridControlLayoutSettings();
            }

            UpdateBalancePanelVisibility();
        }

        /// <summary>
        /// The shortcut list dialog fills itself from the event args, with true as its second
        /// argument.
        /// </summary>
        private void _viewModel_RequestShortcutKeysPOS(object sender, RequestShortcutKeysEventArgs e)
        {
            ShortcutKeysView shortcutKeysView = new ShortcutKeysView(e, true);
            shortcutKeysView.ShowDialog();
        }

        /// <summary>
        /// Clicking the customer area starts the view model's customer info flow.
        /// </summary>
        private void Select_customer(object sender, MouseButtonEventArgs e)
        {
            _viewModel.ChangeCustomerInfo();
        }

        private void _viewModel_ChangeCustomerInfoRequest(object sender, DocumentEntityArgs e)
        {
            CustomerInfo customerInfo = new CustomerInfo(e);
            customerInfo.ShowDialog();
        }

        private void _viewModel_NumericDataRequest(object sender, NumericRequestEventArgs e)
        {
            NumericValueRequestView numericValueRequestView = new NumericValueRequestView(e);
            numericValueRequestView.ShowDialog();
        }

        /// <summary>
        /// Needs the xdRetail_setDocument permission before document selection is offered.
        /// </summary>
        private void Select_document(object sender, MouseButtonEventArgs e)
        {
            if (SystemSettings.CurrentUser.CheckActionPermission("xdRetail_setDocument"))
            {
                _viewModel.SetDocument(null);
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Information, RalnoRa.Utils.Localization.Language.Translate(32302), RalnoRa.Utils.Localization.Language.Translate(32417));
            }
        }

        /// <summary>
        /// The filter view forwards the chosen initial and final dates to the view model's
        /// ClosureSlip.
        /// </summary>
        private void _viewModel_DateFilterRequest(object sender, EventArgs e)
        {
            DateFilterView dateFilter = new DateFilterView(App.ContextWindow(), true);
            dateFilter.OnDateFilterRequest += (initialDate, finaldate) =>
            {
                _viewModel.ClosureSlip(initialDate, finaldate);
            };
        }

        /// <summary>
        /// Opens the item window non-modally for the item in the event args.
        /// </summary>
        private void _viewModel_EditCurrentItemModePos(object sender, EditCurrentItemEventArgs e)
        {
            ItemWindowView cw = new ItemWindowView(new ItemViewModel(false, true));

            cw.Show(e.Item);
        }

        /// <summary>
        /// Writes the current widths into the settings and persists them at once.
        /// </summary>
        private void _viewModel_SaveLayoutGridControlRequest(object sender, EventArgs e)
        {
            SaveGridControlLayoutSettings();
            _configProvider.Save(_salesGridLayoutSettings);
        }

        private void _viewModel_ProfitFunctionRequest(object sender, RequestProfitFunctionEventArgs e)
        {
            SalesDocumentProfitFunctionView SDPF = new SalesDocumentProfitFunctionView(e);
            SDPF.ShowDialog();
        }

        // Request the Ingenico Payment Communication
        private void _presenter_DocumentTPAPaymentDetailsRequest(object sender, DocumentTPAPaymentDetailsRequestEventArgs e)
        {
            // Card terminal dialog for the sales payment detail and the terminal identification
            // from the args. Only a true result returns the terminal detail.
            TPAIngenicoCommunicationViewModel viewModel = new TPAIngenicoCommunicationViewModel(_viewModel.PaymentDetailsPresenter.PaymentDetail, e.TPAPaymentIdentification);
            var view = new TPAIngenicoCommunicationView(viewModel);

            if (view.ShowDialog() == true)
            {
                e.Handled = true;
                e.TPAPaymentDetail = viewModel.TPAPaymentDetail;
            }

            view.Close();
        }

        // Request the Ingenico Payment Communication on document receipt
        private void _presenter_ReceiptDocumentTPAPaymentDetailsRequest(object sender, DocumentTPAPaymentDetailsRequestEventArgs e)
        {
            // Receipt variant of the terminal dialog, using the receipt payment presenter's
            // detail.
            TPAIngenicoCommunicationViewModel viewModel = new TPAIngenicoCommunicationViewModel(_viewModel.ReceiptDocumentViewModel.PaymentDetailsPresenter.PaymentDetail, e.TPAPaymentIdentification);
            var view = new TPAIngenicoCommunicationView(viewModel);

            if (view.ShowDialog() == true)
            {
                e.Handled = true;
                e.TPAPaymentDetail = viewModel.TPAPaymentDetail;
            }

            view.Close();
        }

        /// <summary>
        /// Null args, or args without a presenter, are ignored. Otherwise that presenter's terminal
        /// request is wired to the delete handler below.
        /// </summary>
        private void _viewModel_DeleteWithTPARequest(object sender, DeleteWithTPAEventArgs e)
        {
            if (e != null && e.SalesDocumentPresenter != null)
            {
                e.SalesDocumentPresenter.PaymentDetailsPresenter.DocumentTPAPaymentDetailsRequest += _presenter_DeleteDocumentTPAPaymentDetailsRequest;
            }
        }

        // Request the Ingenico Payment Communication To Document Delete
        private void _presenter_DeleteDocumentTPAPaymentDetailsRequest(object sender, DocumentTPAPaymentDetailsRequestEventArgs e)
        {
            // The payment detail comes from the event args, not from a view model, because it
            // belongs to the document being deleted.
            TPAIngenicoCommunicationViewModel viewModel = new TPAIngenicoCommunicationViewModel(e.PaymentDetail, e.TPAPaymentIdentification);
            var view = new TPAIngenicoCommunicationView(viewModel);

            if (view.ShowDialog() == true)
            {
                e.Handled = true;
                e.TPAPaymentDetail = viewModel.TPAPaymentDetail;
            }

            view.Close();
        }

        /// <summary>
        /// Update SalesGridLayoutSettings with configurations presents in GC
        /// </summary>
        private void SaveGridControlLayoutSettings()
        {
            // Captures the visible columns' widths under PresenterRetail.LoadedColumnsDocId,
            // replacing an existing entry or adding a new one.
            Dictionary<string, double> dicConfiguration = this.GetConfSalesGrid();

            if (_salesGridLayoutSettings != null &&
                _salesGridLayoutSettings.DicConfiguration != null &&
                _salesGridLayoutSettings.DicConfiguration.ContainsKey(_viewModel.PresenterRetail.LoadedColumnsDocId))
            {
                _salesGridLayoutSettings.DicConfiguration[_viewModel.PresenterRetail.LoadedColumnsDocId] = dicConfiguration;
            }
            else
            {
                _salesGridLayoutSettings.DicConfiguration.Add(_viewModel.PresenterRetail.LoadedColumnsDocId, dicConfiguration);
            }
        }

        /// <summary>
        /// Apply the SalesGridLayoutSettings of the current document type to the grid
        /// </summary>
        private void LoadGridControlLayoutSettings()
        {
            // Looks up widths by Model.Type, which is a different key from the one
            // SaveGridControlLayoutSettings writes, and falls back to the widths captured on load.
            Dictionary<string, double> dicConfiguration = new Dictionary<string, double>();

            if (_salesGridLayoutSettings != null && _salesGridLayoutSettings.DicConfiguration != null && _salesGridLayoutSettings.DicConfiguration.ContainsKey(_viewModel.Model.Type))
            {
                dicConfiguration = _salesGridLayoutSettings.DicConfiguration[_viewModel.Model.Type];
            }
            else
            {
                dicConfiguration = _dicOriginalConfiguration;
            }

            SetConfSalesGrid(dicConfiguration);
        }

        /// <summary>
        /// Records ActualWidth, the rendered width, for visible columns only. Hidden columns are
        /// absent, so applying this dictionary later leaves their widths untouched.
        /// </summary>
        private Dictionary<string, double> GetConfSalesGrid()
        {
            Dictionary<string, double> dicConfiguration = new Dictionary<string, double>();

            foreach (GridColumn column in DetailsGrid.Columns)
            {
                if (column.Visible)
                {
                    dicConfiguration.Add(column.FieldName, column.ActualWidth);
                }
            }

            return dicConfiguration;
        }

        /// <summary>
        /// BeginInit and EndInit batch the width changes. Columns without an entry keep their
        /// current width.
        /// </summary>
        private void SetConfSalesGrid(Dictionary<string, double> dicConfiguration)
        {
            DetailsGrid.BeginInit();

            foreach (GridColumn column in DetailsGrid.Columns)
            {
                if (dicConfiguration.ContainsKey(column.FieldName))
                {
                    column.Width = dicConfiguration[column.FieldName];
                }
            }

            DetailsGrid.EndInit();
        }

        /// <summary>
        /// The view model is switched to receipt mode first. The sales grid, footer, sales total,
        /// taxes label and item count are then hidden and the receipt grid and receipt total shown.
        /// </summary>
        private void _viewModel_ReceiptDocumentRequest(object sender, EventArgs e)
        {
            _viewModel.SetDocumentToReceipt();

            DetailsGrid.Visibility = Visibility.Collapsed;
            FooterDetailsGrid.Visibility = Visibility.Collapsed;
            TotalAmountSale.Visibility = Visibility.Collapsed;

            ReceiptGrid.Visibility = Visibility.Visible;
            TotalAmountReceipt.Visibility = Visibility.Visible;

            LabelTaxes.Visibility = Visibility.Collapsed;
            InfoNumberItems.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// The exact reverse of the receipt switch, after which the sales grid gets focus back.
        /// </summary>
        private void _viewModel_SalesDocumentRequest(object sender, EventArgs e)
        {
            _viewModel.SetDocumentToSales();

            DetailsGrid.Visibility = Visibility.Visible;
            FooterDetailsGrid.Visibility = Visibility.Visible;
            TotalAmountSale.Visibility = Visibility.Visible;

            ReceiptGrid.Visibility = Visibility.Collapsed;
            TotalAmountReceipt.Visibility = Visibility.Collapsed;

            LabelTaxes.Visibility = Visibility.Visible;
            InfoNumberItems.Visibility = Visibility.Visible;

            DetailsGrid.Focus();
        }

        /// <summary>
        /// Payment details for a receipt are edited on ReceiptModel. A confirmed dialog returns
        /// both the details list and the dialog's view model.
        /// </summary>
        private void _viewModel_ReceiptDocumentViewModel_ReceiptPresenter_DocumentPaymentDetailsRequest(object sender, DocumentPaymentDetailsRequestEventArgs e)
        {
            PaymentDetailsViewModel viewModel = new PaymentDetailsViewModel(_viewModel.ReceiptModel);
            PaymentDetailsView view = new PaymentDetailsView(viewModel);

            if (view.ShowDialog() == true)
            {
                e.Handled = true;
                e.PaymentDetails = viewModel.PaymentDetailsList;
                e.ViewModel = viewModel;
            }
        }

        /// <summary>
        /// Applies a MarkedForPayment checkbox change only when the sender is a TableView with at
        /// least one selected row. The changed row becomes the current receipt detail, and
        /// CloseEditor commits the checkbox at once.
        /// </summary>
        private void TBReceiptDocument_CellValueChanging(object sender, CellValueChangedEventArgs e)
        {
            if (e.Value != null && e.Column.FieldName == "MarkedForPayment")
            {
                if (sender != null && sender is TableView)
                {
                    if (TBReceiptDocument.SelectedRows != null && TBReceiptDocument.SelectedRows.Count > 0)
                    {
                        _viewModel.ReceiptDocumentViewModel.CurrentReceiptDocumentDetail = (ReceiptDocumentDetail)e.Row;
                        _viewModel.ReceiptDocumentViewModel.ReceiptPresenter.ReceiptManager.SetOtherValues(0);
                        _viewModel.ReceiptDocumentViewModel.ReceiptPresenter.ReceiptManager.SetMarkedForPaymentFlag((bool)e.Value);
                        ((TableView)sender).CloseEditor();
                    }
                }
            }
        }

        /// <summary>
        /// After a mark or paid-amount change, the header totals and receipt properties are
        /// recalculated. A PaidAmount that does not parse is applied as 0. Null values are ignored.
        /// </summary>
        private void TBReceiptDocument_CellValueChanged(object sender, CellValueChangedEventArgs e)
        {
            if (e.Value != null)
            {
                if (e.Column.FieldName == "MarkedForPayment")
                {
                    _viewModel.ReceiptDocumentViewModel.UpdateMarkedForPaymentHeader();
                    _viewModel.RaisePropertyChanged(() => _viewModel.MarkedForPaymentHeader);
                }
                else if (e.Column.FieldName == "PaidAmount")
                {
                    _viewModel.ReceiptDocumentViewModel.ReceiptPresenter.ReceiptManager.SetOtherValues(0);
                    decimal.TryParse(e.Value.ToString(), out decimal amount);
                    _viewModel.ReceiptDocumentViewModel.ReceiptPresenter.ReceiptManager.SetDetailAmountToPay(amount);
                    _viewModel.ReceiptDocumentViewModel.UpdateMarkedForPaymentHeader();
                    _viewModel.RaisePropertyChanged(() => _viewModel.MarkedForPaymentHeader);
                }

                _viewModel.ReceiptDocumentRaiseProperties();

                DetailsReceiptDocumentGrid.RefreshData();
            }
        }

        #region ISubscriber

        /// <summary>
        /// Returns the per-instance GUID key created in the constructor.
        /// </summary>
        string ISubscriber.SubscriberKey
        {
            get
            {
                return _subscriberKey;
            }
        }

        /// <summary>
        /// Only created or updated currencies matter, and deletions are ignored. The column
        /// generator style is reloaded from GridTemplates.xaml, bindings are rebuilt via
        /// SetBinding(false), and totals and customer balance are raised.
        /// </summary>
        void ISubscriber.Update(Type notifyingType, object entity, NotifyingAction action)
        {
            if (notifyingType == typeof(DocumentCurrencyBE))
            {
                // Update = 2; New = 4 ; Delete = 8

                if (action == NotifyingAction.Update || action == NotifyingAction.Create)
                {
                    DetailsGrid.ColumnGeneratorStyle = new ResourceDictionary
                    {
                        Source = new Uri("/RalnoRa.GC;component/DataTemplates/GridTemplates.xaml", UriKind.RelativeOrAbsolute)
                    }["columnGeneratorStyleForDocuments"] as Style;

                    SetBinding(false);
                    _viewModel.RaisePropertyChanged(() => _viewModel.VirtualTotalAmount);
                    _viewModel.RaisePropertyChanged(() => _viewModel.VirtualTotalAmountReceipt);
                    _viewModel.RaisePropertyChanged(nameof(_viewModel.CustomerBalance));
                }
            }
        }

        /// <summary>
        /// Returns the list built in the constructor, which holds DocumentCurrencyBE only.
        /// </summary>
        IEnumerable<Type> ISubscriber.SubscribingTypes
        {
            get
            {
                return _subscribingTypes;
            }
        }

        #endregion

        /// <summary>
        /// Blocks editors for receipt columns the receipt presenter marks as not editable.
        /// </summary>
        private void ReceiptBeforeShowingEditor(object sender, ShowingEditorEventArgs e)
        {
            if (!_viewModel.ReceiptDocumentViewModel.ReceiptPresenter.CanEditField(e.Column.FieldName))
            {
                e.Cancel = true;
            }
        }

        //Commit grid edition to recalculate totals in next event for payments method
        private void _viewModel_ForceGridCommit(object sender, EventArgs e)
        {
            // Same commit as SaveRequest, but any exception is logged instead of escaping to the
            // caller.
            try
            {
                var detail = _presenter.SalesManager.DetailManager.CurrentDetail;
                if (detail != null && detail.State == DetailStateType.New)
                {
                    if (_presenter.SalesManager.DetailManager.ValidateDetail(false))
                    {
                        DetailsGrid.View.CommitEditing();
                        _viewModel.RaisePropertyChanged(nameof(_viewModel.Model));
                        _viewModel.RaisePropertyChanged(nameof(_viewModel.IsHeaderDiscountEnable));
                        _viewModel.RaisePropertyChanged(nameof(_viewModel.CanChangeAccount));
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }

        /// <summary>
        /// Explicit IView.Show calls the window's own Show, skipping the command setup done in
        /// ShowView.
        /// </summary>
        void Framework.IView.Show()
        {
            this.Show();
        }

        Framework.ViewModelBase Framework.IView.ViewModel
        {
            get
            {
                return _viewModel;
            }
        }

        public object Ribbon => null;

        /// <summary>
        /// Forwards the view model's ViewId. CellValueValidate also passes it when looking up
        /// function codes.
        /// </summary>
        public string ViewId => _viewModel.ViewId;

        void Framework.IView.Close() 
        {
            this.Close();
        }

        public void Show(object Entity)
        {
        }

        public WindowTypes Type => WindowTypes.Sale;

        #region Second Screen

        /// <summary>
        /// Shows the second screen only when its configuration is active and a view factory for its
        /// model type exists and is a dialog. Otherwise nothing happens.
        /// </summary>
        private void ShowPointOfSaleSecondScreen()
        {
            if (_secondScreenViewModel.SecondScreenConfig.Active)
            {
                var viewFactory = ViewFactoryService.GetService(_secondScreenViewModel.ModelType);
                if (viewFactory != null)
                {
                    if (viewFactory.IsDialog)
                    {
                        viewFactory.ShowDialog(_secondScreenViewModel);
                    }
                }
            }
        }

        /// <summary>
        /// Declared here but assigned in the constructor before the first
        /// ShowPointOfSaleSecondScreen call.
        /// </summary>
        private SecondScreenViewModel _secondScreenViewModel;

        #endregion
    }
}
