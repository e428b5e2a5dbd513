/*
 * Hosts a receipt document editor: a grid of document lines that can be marked for payment and
 * given amounts, inside a docked layout whose settings can be saved and restored. The constructor
 * records the layout defined in XAML as default settings, then wires view model and presenter
 * request events to handlers that open modal dialogs and hand the result back through the event
 * arguments. Grid edits to MarkedForPayment and PaidAmount are pushed into the presenter's
 * ReceiptManager, after which the view model re-raises its properties and the grid refreshes.
 * Close detaches the cash machine and theme handlers, marks the hosting panel closed and raises
 * ViewClosed.
 */
using DevExpress.Mvvm.UI;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.Themes;
using DevExpress.Xpf.Editors;
using System;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using DevExpress.Xpf.Core;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Utils;
using RalnoRa.ViewModel;
using RalnoRa.Utils;
using RalnoRa.Entities;
using RalnoRa.PosDevices;
using RalnoRa.UI;
using static RalnoRa.Utils.Localization;
using Key = System.Windows.Input.Key;
using RalnoRa.Presenter;
using System.ComponentModel;
using RalnoRa.GC.Reports.Model;
using RalnoRa.GC.Reports.Utils;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for ReceiptDocumentView.xaml
    /// </summary>
    public partial class ReceiptDocumentView : UserControl, IView<ReceiptDocumentViewModel>, IViewConfig
    {
        /// <summary>
        /// One theme key instance is kept and its ThemeName is rewritten on every theme change, so
        /// row styles are always resolved against the current application theme.
        /// </summary>
        GridRowThemeKeyExtension _gridRowThemeKey = new GridRowThemeKeyExtension() { ResourceKey = GridRowThemeKeys.RowStyle };
        ReceiptDocumentViewModel _viewModel;
        ReceiptDocumentPresenter _presenter;

        public event EventHandler<ViewClosedEventArgs> ViewClosed;

        /// <summary>
        /// Layout captured straight after InitializeComponent, before any saved settings are
        /// applied; LoadSettings passes it to RestoreLayout as the fallback.
        /// </summary>
        readonly EntityModelSettings _defaultSettings;

        public ReceiptDocumentView(ReceiptDocumentViewModel viewModel)
        {
            InitializeComponent();

            //Default Settings
            MemoryStream ms = new MemoryStream();
            // This must run before View_Loaded calls LoadSettings, otherwise the defaults would
            // hold a restored user layout instead of the XAML one.
            uiLayoutManager.SaveLayoutToStream(ms);
            // The serialized layout is stored as Base64 text together with the panel names and
            // panel count.
            _defaultSettings = EntityModelSettings.SaveDefaultSettings(Convert.ToBase64String(ms.ToArray()), uiLayoutManager.GetPanelsName(), uiLayoutManager.GetPanelsCount());

            _viewModel = viewModel;
            // The cast assumes the view model's presenter is a ReceiptDocumentPresenter; its
            // events and ReceiptManager are used throughout the view.
            _presenter = ((ReceiptDocumentPresenter)(_viewModel.Presenter));
            // Each request event below is answered by a handler that shows a dialog and, only on
            // confirmation, sets Handled and fills the result into the event arguments.
            _presenter.DocumentPaymentDetailsRequest += _presenter_DocumentPaymentDetailsRequest;
            _viewModel.CashDroRequest += _presenter_CashDroRequest;
            _viewModel.PaymentDetailsPresenter.DocumentPaymentBankDetailsRequest += _presenter_DocumentPaymentBankDetailsRequest;
            _viewModel.PaymentDetailsPresenter.DocumentVoucherPaymentRequest += _presenter_DocumentVoucherPaymentRequest;
            _presenter.DocumentStatusReasonRequest += _presenter_DocumentStatusReasonRequest;
            _viewModel.PropertyChanged += _viewModel_PropertyChanged;
            _viewModel.PaymentDetailsPresenter.DocumentTPAPaymentDetailsRequest += _presenter_DocumentTPAPaymentDetailsRequest;
            _viewModel.PaymentDetailsPresenter.DocumentPaymentMBWayDetailsRequest += _presenter_DocumentMBWayPaymentDetailsRequest;
            _viewModel.PaymentDetailsPresenter.DocumentPaymentGuitaDetailsRequest += PresenterDocumentGuitaPaymentDetailsRequest;

            DataContext = _viewModel;
            this.Loaded += View_Loaded;

            DevExpress.Xpf.Core.ThemeManager.ApplicationThemeChanged += ThemeManager_ApplicationThemeChanged;
            // Invoked once by hand so the row style and indicator template exist before the first
            // theme change is ever raised.
            ThemeManager_ApplicationThemeChanged(this, new ThemeChangedRoutedEventArgs(ApplicationThemeHelper.ApplicationThemeName));
        }

        private void _viewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // When the view model rebuilds its column set, the MarkedForPayment column is new and
            // must get the checkbox header and its options again, as View_Loaded does for the
            // first set.
            if (e.PropertyName.Equals("TableViewColumnsEx"))
            {
                if (DetailsGrid != null)
                {
                    var column = DetailsGrid.Columns.GetColumnByFieldName("MarkedForPayment");

                    if (column != null)
                    {
                        column.HeaderTemplate = CreateCheckBoxHeaderTemplate();
                        column.AllowSorting = DevExpress.Utils.DefaultBoolean.True;
                        column.AllowColumnFiltering = DevExpress.Utils.DefaultBoolean.True;
                        column.AllowGrouping = DevExpress.Utils.DefaultBoolean.True;
                        column.AllowMoving = DevExpress.Utils.DefaultBoolean.True;
                        column.AllowResizing = DevExpress.Utils.DefaultBoolean.True;
                        column.HorizontalHeaderContentAlignment = System.Windows.HorizontalAlignment.Center;
                    }
                }
            }
        }

        private void ThemeManager_ApplicationThemeChanged(DependencyObject sender, ThemeChangedRoutedEventArgs e)
        {
            // The DeepBlue theme is mapped to a null theme name; every other theme name is passed
            // through unchanged.
            _gridRowThemeKey.ThemeName = ApplicationThemeHelper.ApplicationThemeName == "DeepBlue" ? null : ApplicationThemeHelper.ApplicationThemeName;
            // The new style is based on the theme's own row style, so the triggers added next
            // extend it rather than replace it.
            Style rootStyle = new Style(typeof(GridRowContent), TryFindResource(_gridRowThemeKey) as Style);

            // Both triggers come from resources by key; they are added to every rebuilt style so
            // row colouring and blinking survive a theme switch.
            rootStyle.Triggers.Add(TryFindResource("ObjectStatusColorsTrigger") as MultiDataTrigger);
            rootStyle.Triggers.Add(TryFindResource("RowBlinkTrigger") as DataTrigger);

            TableView tableView = (TableView)DetailsGrid.View;
            tableView.RowStyle = rootStyle;
            // The row indicator template depends on the theme name, so it is rebuilt together with
            // the row style.
            tableView.RowIndicatorContentTemplate = RowIndicatorContent.ContentTemplate(DetailsGrid, _gridRowThemeKey.ThemeName);
        }

        /// <summary>
        /// Builds the header checkbox for MarkedForPayment in code, bound to the view model as its
        /// source.
        /// </summary>
        DataTemplate CreateCheckBoxHeaderTemplate()
        {
            var factory = new FrameworkElementFactory(typeof(CheckEdit));

            // PropertyChanged trigger pushes each toggle of the header checkbox to
            // MarkedForPaymentHeader at once, without waiting for focus to leave.
            factory.SetBinding(CheckEdit.IsCheckedProperty,
                new Binding("MarkedForPaymentHeader")
                {
                    Source = _viewModel,
                    UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged
                });

            // The header is read-only exactly when CanEditDocument is false, through the inverse
            // converter.
            factory.SetBinding(BaseEdit.IsReadOnlyProperty,
                new Binding("CanEditDocument")
                {
                    Source = _viewModel,
                    Converter = new InverseBooleanConverter(),
                    UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged
                });

            var template = new DataTemplate();
            template.VisualTree = factory;

            return template;
        }

        ~ReceiptDocumentView()
        {
            // Skips the unsubscribing when construction never reached the view model assignment.
            if (_viewModel == null) return;
            _presenter.DocumentPaymentDetailsRequest -= _presenter_DocumentPaymentDetailsRequest;

            _viewModel.CashDroRequest -= _presenter_CashDroRequest;
            _viewModel.PaymentDetailsPresenter.DocumentPaymentBankDetailsRequest -= _presenter_DocumentPaymentBankDetailsRequest;
            _viewModel.PaymentDetailsPresenter.DocumentVoucherPaymentRequest -= _presenter_DocumentVoucherPaymentRequest;

            _presenter.DocumentStatusReasonRequest -= _presenter_DocumentStatusReasonRequest;
            _viewModel.PaymentDetailsPresenter.DocumentTPAPaymentDetailsRequest -= _presenter_DocumentTPAPaymentDetailsRequest;
            _viewModel.PaymentDetailsPresenter.DocumentPaymentMBWayDetailsRequest -= _presenter_DocumentMBWayPaymentDetailsRequest;
            _viewModel.PaymentDetailsPresenter.DocumentPaymentGuitaDetailsRequest -= PresenterDocumentGuitaPaymentDetailsRequest;
        }

        /// <summary>
        /// Asks for a status reason in a text dialog limited to e.TextMaxLength characters; the
        /// reason is returned only when the dialog is confirmed.
        /// </summary>
        void _presenter_DocumentStatusReasonRequest(object sender, GC.Core.Presenter.DocumentStatusReasonRequestEventArgs e)
        {
            string defaultText = null;
            TextRequestView view = new TextRequestView(RalnoRa.Utils.Localization.Language.Translate(33968), RalnoRa.Utils.Localization.Language.Translate(33969), defaultText, e.TextMaxLength);

            // ShowDialog returns a nullable bool; Convert.ToBoolean turns both null and false into
            // false, so only an explicit confirmation counts. The same rule holds in every dialog
            // handler here.
            if (Convert.ToBoolean(view.ShowDialog()))
            {
                e.Handled = true;
                e.StatusReason = view.Text;
            }
        }

        void _presenter_DocumentTPAPaymentDetailsRequest(object sender, DocumentTPAPaymentDetailsRequestEventArgs e)
        {
            // The communication dialog works on the presenter's current payment detail and the
            // payment identification carried by the event.
            TPAIngenicoCommunicationViewModel viewModel = new TPAIngenicoCommunicationViewModel(_viewModel.PaymentDetailsPresenter.PaymentDetail, e.TPAPaymentIdentification);
            Window win = new TPAIngenicoCommunicationView(viewModel);

            if (Convert.ToBoolean(win.ShowDialog()))
            {
                e.Handled = true;
                e.TPAPaymentDetail = viewModel.TPAPaymentDetail;
            }

            win.Close();
        }

        void _presenter_DocumentVoucherPaymentRequest(object sender, DocumentVoucherPaymentRequestEventArgs e)
        {
            // The voucher dialog gets the current document, the amount still being paid, the
            // existing payment details and whether this is a single payment.
            VoucherPaymentViewModel viewModel = new VoucherPaymentViewModel(_presenter.CurrentDocument, e.CurrentPaymentAmount, _viewModel.PaymentDetails, e.SinglePayment);
            Window win = new VoucherPaymentDialog(viewModel);

            if (Convert.ToBoolean(win.ShowDialog()))
            {
                e.Handled = true;
                e.VoucherPaymentDetail = viewModel.VoucherPaymentDetail;
            }
        }

        void View_Loaded(object sender, RoutedEventArgs e)
        {
            // Detached at the start so the column setup and settings restore happen only on the
            // first load, even if the control is loaded again.
            this.Loaded -= View_Loaded;

            var column = DetailsGrid.Columns.GetColumnByFieldName("MarkedForPayment");

            if (column != null)
            {
                column.HeaderTemplate = CreateCheckBoxHeaderTemplate();
                column.AllowSorting = DevExpress.Utils.DefaultBoolean.True;
                column.AllowColumnFiltering = DevExpress.Utils.DefaultBoolean.True;
                column.AllowGrouping = DevExpress.Utils.DefaultBoolean.True;
                column.AllowMoving = DevExpress.Utils.DefaultBoolean.True;
                column.AllowResizing = DevExpress.Utils.DefaultBoolean.True;
                column.HorizontalHeaderContentAlignment = System.Windows.HorizontalAlignment.Center;
            }

            // The view model is told about the load before the saved layout is restored.
            _viewModel.OnViewLoaded();

            LoadSettings(LoadSettingsMode.All);
        }

        void _presenter_DocumentPaymentBankDetailsRequest(object sender, Presenter.DocumentPaymentBankDetailsRequestEventArgs e)
        {
            // Bank details are opened for the current payment detail with the document's paid
            // amount as the amount.
            PaymentBankDetailsViewModel viewModel = new PaymentBankDetailsViewModel(_viewModel.PaymentDetail, _presenter.CurrentDocument.PaidAmount);
            Window win = new PaymentBankDetailsView(viewModel);

            if (Convert.ToBoolean(win.ShowDialog()))
            {
                e.Handled = true;
                e.PaymentBankDetail = viewModel.PaymentBankDetail;
            }

            win.Close();
        }

        void _presenter_DocumentMBWayPaymentDetailsRequest(object sender, DocumentPaymentMBWayDetailsRequestEventArgs e)
        {
            // Besides the paid amount, this dialog receives the document identifier and the
            // customer's first mobile phone.
            PaymentMBWayDetailsViewModel viewModel = new PaymentMBWayDetailsViewModel(_viewModel.PaymentDetail, _presenter.CurrentDocument.PaidAmount, _presenter.CurrentDocument.DocumentIdentifier, _presenter.CurrentDocument.Entity.MobilePhone1);
            Window win = new PaymentMBWayDetailsView(viewModel);

            if (Convert.ToBoolean(win.ShowDialog()))
            {
                e.Handled = true;
                e.PaymentMBWayDetail = viewModel.PaymentMBWayDetail;
            }

            win.Close();
        }

        void PresenterDocumentGuitaPaymentDetailsRequest(object sender, DocumentPaymentGuitaDetailsRequestEventArgs e)
        {
            PaymentGuitaDetailsViewModel viewModel = new PaymentGuitaDetailsViewModel(_viewModel.PaymentDetail, _presenter.CurrentDocument.PaidAmount);
            Window win = new PaymentGuitaView(viewModel);

            if (Convert.ToBoolean(win.ShowDialog()))
            {
                e.Handled = true;
                e.PaymentGuitaDetail = viewModel.PaymentGuitaDetail;
            }

            win.Close();
        }


        /// <summary>
        /// Opens the full payment details dialog for the document model, prefilled with the
        /// customer's first mobile phone; on confirmation both the detail list and the dialog's
        /// view model are handed back.
        /// </summary>
        void _presenter_DocumentPaymentDetailsRequest(object sender, GC.Core.Presenter.DocumentPaymentDetailsRequestEventArgs e)
        {
            PaymentDetailsViewModel viewModel = new PaymentDetailsViewModel(_viewModel.Model);
            viewModel.PhoneNumber = _viewModel.Model.Entity.MobilePhone1;
            PaymentDetailsView view = new PaymentDetailsView(viewModel);

            if (Convert.ToBoolean(view.ShowDialog()))
            {
                e.Handled = true;
                e.PaymentDetails = viewModel.PaymentDetailsList;
                e.ViewModel = viewModel;
            }
        }

        public ReceiptDocumentViewModel ViewModel
        {
            get { return _viewModel; }
        }

        public object Ribbon
        {
            get { return MenuRibbon; }
        }

        public string ViewId
        {
            get { return _viewModel.ViewId; }
        }

        public void Show()
        {
            // Properties are re-raised before the grid refresh so the grid reads the updated
            // values.
            _viewModel.RaiseProperties();
            DetailsGrid.RefreshData();
        }

        public void Show(object Entity)
        {
            ShowEntity(Entity);
        }

        /// <summary>
        /// Accepts either a receipt document to load by type, series and number, or a receipt view
        /// model whose customer becomes the account of a fresh document; any other object closes
        /// the view.
        /// </summary>
        public void ShowEntity(object document)
        {
            if (document is ReceiptDocument)
            {
                ReceiptDocument doc = (ReceiptDocument)document;
                // Without view permission for the document's type, a warning is shown and the view
                // stays as it was.
                if (!SystemSettings.CurrentUser.CheckActionPermission(doc.TypeEntity, RalnoRa.Utils.DocAction.View))
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, RalnoRa.Utils.Localization.Language.Translate(32275), RalnoRa.Utils.Localization.Language.Translate(40880));
                    return;
                }

                XConfigDocumentsSeriesBE currentSerie = GlobalVars.GlobalListXConfigDocumentsSeries.FirstOrDefault(x => x.Id == doc.Series);

                // The document's series is added to the selectable list when absent, so a document
                // from a series not already listed can still be shown.
                if (!_viewModel.DocumentSeriesList.Contains(currentSerie))
                {
                    _viewModel.DocumentSeriesList.Add(currentSerie);
                    _viewModel.RaisePropertyChanged("DocumentSeriesList");
                }

                // A number of zero or less means there is no stored document to load, so the view
                // closes.
                if (doc.Number > 0)
                {
                    _presenter.SetType(doc.Type);

                    _presenter.SetSeries(doc.Series);

                    // Short-circuit: when the view model already holds this number, SetNumber is
                    // not called. Example: a view showing number 12 asked for number 12 only
                    // refreshes; asked for 13 it calls SetNumber(13) and closes if that returns
                    // false.
                    if (_viewModel.Number == doc.Number || _presenter.SetNumber(doc.Number))
                    {
                        _viewModel.CheckModelEdition(doc.Number);
                        _viewModel.RaiseProperties();
                    }
                    else
                    {
                        Close();
                    }
                }
                else
                {
                    Close();
                }
            }
            else if (document is GC.Core.ViewModel.ReceiptDocumentViewModel)
            {
                // The document is reset first so the account id is set on the new, empty document.
                _viewModel.ResetDocument(null);
                _viewModel.AccountId = (document.GetPropertyValue("Model") as ReceiptDocument).EntityId;
            }
            else
            {
                Close();
            }
        }

        /// <summary>
        /// Only the cash machine handler and the theme handler are detached here; the other request
        /// handlers are detached in the finalizer.
        /// </summary>
        public void Close()
        {
            _viewModel.CashDroRequest -= _presenter_CashDroRequest;
            ThemeManager.ApplicationThemeChanged -= ThemeManager_ApplicationThemeChanged;

            // Any exception while walking the parent chain is discarded so the view model is still
            // notified and ViewClosed still raised.
            try
            {
                var presenter = this.Parent as ContentPresenter;
                if (presenter != null)
                {
                    // The panel is marked closed only when the view sits in a ContentPresenter
                    // whose parent is a DocumentPanel.
                    var documentPanel = presenter.Parent as DevExpress.Xpf.Docking.DocumentPanel;
                    if (documentPanel != null)
                        documentPanel.Closed = true;
                }
            }
            catch (Exception)
            {
            }

            _viewModel.OnViewClosed();

            if (ViewClosed != null)
                ViewClosed(this, new ViewClosedEventArgs(_viewModel.ViewId));
        }

        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F10)
            {
                // F10 saves the current document from anywhere inside the control.
                ViewModel.SaveDocument(null);
            }
        }

        private void DetailsGrid_ItemsSourceChanged(object sender, DevExpress.Xpf.Grid.ItemsSourceChangedEventArgs e)
        {
            SetBinding();
        }

        /// <summary>
        /// Hooks validation on every column of the details grid; called whenever the items source
        /// changes.
        /// </summary>
        public void SetBinding()
        {
            foreach (GridColumn c in DetailsGrid.Columns)
            {
                // Removing before adding keeps exactly one validation handler per column, however
                // often the items source is replaced.
                c.Validate -= CellValueValidate;
                c.Validate += CellValueValidate;
            }
        }

        private void CellValueValidate(object sender, DevExpress.Xpf.Grid.GridCellValidationEventArgs e)
        {
            // Previne valores nulos.
            if (e.Value == null)
            {
                // A null value is rejected before the switch, so the casts and parsing below never
                // see null.
                e.IsValid = false;
                return;
            }

            switch (e.Column.FieldName)
            {
                case "MarkedForPayment":
                    // Other values are reset to zero before the new flag or amount is applied, in
                    // both cases.
                    _presenter.ReceiptManager.SetOtherValues(decimal.Zero);
                    _presenter.ReceiptManager.SetMarkedForPaymentFlag((bool)e.Value);
                    break;
                case "PaidAmount":
                    _presenter.ReceiptManager.SetOtherValues(decimal.Zero);
                    decimal value;
                    // If the text does not parse, value stays zero and the line's amount to pay is
                    // set to zero.
                    decimal.TryParse(e.Value.ToString(), out value);
                    _presenter.ReceiptManager.SetDetailAmountToPay(value);
                    break;
            }

            // Runs for every column that passed the null check, including columns the switch
            // ignores.
            _viewModel.RaiseProperties();
            DetailsGrid.RefreshData();
        }

        private void DocumentList_CellValueChanging(object sender, DevExpress.Xpf.Grid.CellValueChangedEventArgs e)
        {
            // This runs while the checkbox is still being edited, so the change goes to the edited
            // row at once and the editor is closed to commit it.
            if (e.Value != null && e.Column.FieldName.Equals("MarkedForPayment"))
            {
                TableView view = sender as TableView;
                if (view != null)
                {
                    // Nothing is applied when no row is selected, even though the value is
                    // changing.
                    if (DocumentList.SelectedRows != null && DocumentList.SelectedRows.Count > 0)
                    {
                        // Only the edited row is updated, even when several rows are
                        // selected.
                        _viewModel.CurrentReceiptDocumentDetail = (RalnoRa.Entities.ReceiptDocumentDetail)e.Row;
                        _presenter.ReceiptManager.SetOtherValues(decimal.Zero);
                        _presenter.ReceiptManager.SetMarkedForPaymentFlag((bool)e.Value);

                        // Closing the editor commits the checkbox value to the row immediately
                        // instead of when focus leaves the cell.
                        view.CloseEditor();
                    }
                }
            }
        }

        private void DocumentList_CellValueChanged(object sender, DevExpress.Xpf.Grid.CellValueChangedEventArgs e)
        {
            if (e.Value != null)
            {
                if (e.Column.FieldName.Equals("MarkedForPayment"))
                {
                    // The header checkbox is recomputed from the lines after each mark or unmark.
                    _viewModel.UpdateMarkedForPaymentHeader();
                }
                else if (e.Column.FieldName.Equals("PaidAmount"))
                {
                    // The amount path repeats the reset-then-apply order used in validation, then
                    // refreshes the header state.
                    _presenter.ReceiptManager.SetOtherValues(decimal.Zero);
                    decimal value;
                    decimal.TryParse(e.Value.ToString(), out value);
                    _presenter.ReceiptManager.SetDetailAmountToPay(value);
                    _viewModel.UpdateMarkedForPaymentHeader();
                }

                // Skipped when the new value is null.
                _viewModel.RaiseProperties();
                DetailsGrid.RefreshData();
            }
        }

        ViewModelBase IView.ViewModel
        {
            get { return (ViewModelBase)_viewModel; }
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            if (_viewModel.AccountId != "")
            {
                _viewModel.EditCustomerInfo();
            }
        }

        void _presenter_CashDroRequest(object sender, CashMachineReturnArgs e)
        {
            // Passes the request to the shared cash machine handler together with the receipt
            // manager's current document.
            RalnoRa.Utils.CashMachineHandlers.CashMachineTransactionRequest(sender, e, _presenter.ReceiptManager.CurrentDocument);
        }

        public WindowTypes Type
        {
            get { return WindowTypes.Receipt; }
        }

        #region each instance connections to private functions
        private void CheckImageBox_MouseDoubleClick(object sender, RoutedEventArgs e)
        {
            // Both null checks guard the nested access; the viewer opens as a non-modal window.
            if (_viewModel.PaymentDetail != null && _viewModel.PaymentDetail.PaymentBankDetail != null)
            {
                if (_viewModel.PaymentDetail.PaymentBankDetail.ImageGuid != Guid.Empty)
                {
                    PictureViewer picViewer = new PictureViewer(_viewModel.PaymentDetail.PaymentBankDetail.ImageGuid);
                    picViewer.Show();
                }
            }
        }
        #endregion

        #region IView
        public IView Iview
        {
            get { return this; }
        }

        public EntityModelSettings DefaultSettings
        {
            get { return _defaultSettings; }
        }

        public bool AllowIncludeReports
        {
            get { return false; }
        }

        public ViewModelBase ViewModelBase
        {
            get { return _viewModel; }
        }

        public object DockLayoutManager
        {
            get { return uiLayoutManager; }
        }

        public object RootGroup
        {
            get { return uiRootGroup; }
        }

        public object ExtraFieldsPanel
        {
            get
            {
                // The extra fields panel is looked up by name inside the layout manager, not held
                // as a field.
                return DevExpress.Xpf.Docking.DockLayoutManagerExtension.GetItem(uiLayoutManager, Utils.Utils.ExtraFieldsPanelName);
            }
        }

        /// <summary>
        /// Serializes the current layout to Base64 and hands it with the view model to the shared
        /// settings store; any exception is discarded so a failed save never interrupts the caller.
        /// </summary>
        public void SaveSettings()
        {
            try
            {
                MemoryStream ms = new MemoryStream();
                uiLayoutManager.SaveLayoutToStream(ms);
                Utils.Utils.SaveViewSettings(uiLayoutManager, _viewModel, Convert.ToBase64String(ms.ToArray()));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Restores the saved layout for the given mode, falling back to the defaults captured in
        /// the constructor; failures are only written to the console.
        /// </summary>
        public void LoadSettings(LoadSettingsMode loadMode = LoadSettingsMode.All)
        {
            try
            {
                Utils.Utils.RestoreLayout(uiLayoutManager, _viewModel, loadMode, _defaultSettings);
            }
            catch (Exception e)
            {
                Console.Write(e.Message);
            }
        }

        public string GetSettingsId()
        {
            return string.Empty;
        }

        public bool UseViewId
        {
            get { return false; }
        }

        /// <summary>
        /// Opens the customer account report for the document's customer, provided it has a
        /// positive Id and a KeyId.
        /// </summary>
        private void ExtractReportLink(object sender, RoutedEventArgs e)
        {
            if (_viewModel.Model.Entity != null && _viewModel.Model.Entity.Id > 0 && !string.IsNullOrEmpty(_viewModel.Model.Entity.KeyId))
            {
                // Without the permission a warning is shown; without a registered view factory for
                // report view models nothing happens.
                if (SystemSettings.CurrentUser.CheckActionPermission("CustomerCheckingAccount"))
                {
                    ViewFactory viewFactory = Services.ViewFactoryService.GetService<ReportViewModel>();

                    if (viewFactory != null)
                    {
                        ReportViewModel viewModel = new ReportViewModel(typeof(CustomerAccountReport));
                        CustomerAccountReport report = (CustomerAccountReport)viewModel.BaseModel;

                        ReportParameterFactory parameterFactory = new ReportParameterFactory(report, _viewModel);
                        // Parameters are built from this view model first; Customer is set
                        // afterwards, so the KeyId is the value in place when the report
                        // refreshes.
                        parameterFactory.CreateParameters();

                        report.Customer.Value = _viewModel.Model.Entity.KeyId;

                        IView view = viewFactory.CreateOrAppendView(viewModel);
                        view.Show();
                        // Refresh runs after the view is shown so the report fills the visible
                        // view.
                        viewModel.Refresh(null);
                    }
                }
                else
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, RalnoRa.Utils.Localization.Language.Translate(41402), RalnoRa.Utils.Localization.Language.Translate(41465));
                }
            }
        }

        private void BeforeShowingEditor(object sender, DevExpress.Xpf.Grid.ShowingEditorEventArgs e)
        {
            // The presenter decides per field name whether the cell may be edited; a refusal
            // cancels the editor before it opens.
            if (!_presenter.CanEditField(e.Column.FieldName))
            {
                e.Cancel = true;
            }
        }
        #endregion
    }
}
