using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Newtonsoft.Json;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Model;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.Presenter;
using RalnoRa.Utils;
using RalnoRa.Utils.BackgroundProcess;
using RalnoRa.Utils.Printing;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// The bank receipts screen (ribbon "BankReceipt" for sales, "SupplierBankReceipt" for
    /// purchases; 022 BankReceiptView): the bank receipts (direct debits) due in the period, of the
    /// customers (or suppliers) in the key range; the selected receipt's company and entity bank
    /// accounts changed while it is not yet remitted (ModifyReceipt); its history; and the bank's
    /// payment status report (SEPA pain.002, read by the view) applied in the background: each
    /// rejected transaction returns its receipts (ProcessCustomerPaymentStatusReport).
    /// </summary>
    public class BankReceiptViewModel : ViewModelBase, ILayoutViewData, IFilterData
    {
        private readonly EDocumentType _documentType;
        private readonly BankReceiptProvider _provider;
        private readonly ObservableCollection<Column> _columns = new ObservableCollection<Column>(typeof(BankReceipt).GetColumns(BrowsableFlagTypes.List));
        private List<BankReceipt> _bankReceipts = new List<BankReceipt>();
        private BankReceipt _bankReceipt;
        private ObservableCollection<LayoutView> _views = new ObservableCollection<LayoutView>();
        private string _appliedView;
        private string _appliedFilter;
        private string _gridFilter;
        private List<Layout> _layouts;
        private MenuGroups _menu;

        public event EventHandler ViewBankReceiptHistory;
        public event EventHandler<PrintLayoutOptsRequestEventArgs> PrintLayoutOptsRequest;
        public event EventHandler<RequestMailSelectionEventArgs> RequestMailSelection;
        /// <summary>The sender is the path of the payment status report file the user picked.</summary>
        public event EventHandler ShowCustomerPaymentStatusReport;
        public event EventHandler ShowPaymentStatusNotificationConfigView;
        public event EventHandler QuickFilterRequest;
        public event EventHandler ManageFiltersRequest;
        public event Func<object, EventArgs, List<BankReceipt>> GetVisibleDataRequest;
        public event EventHandler SaveActualFilterRequest;
        public event EventHandler SetGridSettings;
        public event EventHandler UpdateViewRequest;
        public event Func<object, EventArgs, string> GetLayoutSettings;
        public event EventHandler ManageViewsRequest;
        public event EventHandler SaveActualViewRequest;
        public event Func<object, EventArgs, string> GetOriginalGridSettings;
        public event EventHandler<NewPrintLayoutEventArgs> NewPrintLayoutRequest;

        public BankReceiptViewModel(EDocumentType documentType)
        {
            AllowMultipleInstances = false;
            _documentType = documentType;
            _provider = new BankReceiptProvider(documentType);
            ViewId = "BankReceipt." + documentType;
            Filters = new ObservableCollection<Filter>();
            InitialDate = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            FinalDate = InitialDate.AddMonths(1).AddDays(-1);
            CustomerInitial = CustomerFinal = string.Empty;
            BankAccounts = new BankAccountPresenter(BankAccountType.Account).GetAll(BankAccountType.Account);
            LoadReceipts();
        }

        #region Receipts

        public DateTime InitialDate { get; set; }

        public DateTime FinalDate { get; set; }

        /// <summary>The first and last key of the customers (or suppliers); empty for all.</summary>
        public string CustomerInitial { get; set; }

        public string CustomerFinal { get; set; }

        public List<BankReceipt> BankReceipts
        {
            get { return _bankReceipts; }
            private set { _bankReceipts = value; RaisePropertyChanged("BankReceipts"); }
        }

        /// <summary>The selected receipt, with the bank accounts the change panel offers for it.</summary>
        public BankReceipt BankReceipt
        {
            get { return _bankReceipt; }
            set
            {
                _bankReceipt = value;
                EntityBankAccounts = value?.Document?.Entity?.AccountList ?? new List<BankAccount>();
                BankAccountValue = value?.BankAccount ?? 0;
                EntityBankAccountValue = value?.EntityBankAccount?.Id ?? 0;
                RaisePropertyChanged("BankReceipt");
                RaisePropertyChanged("EntityBankAccounts");
                RaisePropertyChanged("BankAccountValue");
                RaisePropertyChanged("EntityBankAccountValue");
            }
        }

        /// <summary>The company's bank accounts.</summary>
        public List<BankAccount> BankAccounts { get; }

        /// <summary>The bank accounts of the selected receipt's customer (or supplier).</summary>
        public List<BankAccount> EntityBankAccounts { get; private set; } = new List<BankAccount>();

        public int BankAccountValue { get; set; }

        public int EntityBankAccountValue { get; set; }

        public void LoadReceipts()
        {
            BankReceipts = _provider.GetAll(InitialDate, FinalDate, CustomerInitial ?? string.Empty, string.IsNullOrEmpty(CustomerFinal) ? "\uffff" : CustomerFinal);
        }

        /// <summary>
        /// The selected receipt takes the bank accounts chosen; only a receipt not yet remitted
        /// (issued) is changed.
        /// </summary>
        public bool ModifyReceipt()
        {
            if (_bankReceipt == null)
                return false;
            if (_bankReceipt.Status != BankReceiptStatus.Issued)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(33772), Language.Translate(33890));
                return false;
            }
            _bankReceipt.BankAccount = BankAccountValue;
            _bankReceipt.EntityBankAccount = EntityBankAccounts.FirstOrDefault(a => a.Id == EntityBankAccountValue) ?? _bankReceipt.EntityBankAccount;
            _bankReceipt.NewStatus = _bankReceipt.Status;
            bool saved = _provider.Save(_bankReceipt, false, Language.Translate(33772));
            LoadReceipts();
            return saved;
        }

        #endregion

        #region Payment status report

        /// <summary>Whether the customers of the returned receipts are told (asked by the view before the import).</summary>
        public bool SendNotifications { get; set; }

        public List<Layout> LayoutList => _layouts ?? (_layouts = new LayoutProvider().GetAll(typeof(BankReceipt)));

        public List<Layout> EmailLayoutList => LayoutList.FindAll(x => x.LayoutType == LayoutTypes.Html);

        public List<Layout> SMSLayoutList => LayoutList.FindAll(x => x.LayoutType == LayoutTypes.SMS);

        /// <summary>
        /// The background work of the import: the argument is the report (as the view reads it: its
        /// GroupHeader's OriginalPaymentInformationAndStatus, each with its
        /// TransactionInformationAndStatus, read by their ISO 20022 names OriginalEndToEndIdentification
        /// and TransactionStatus) and the notification flag. A rejected transaction ("RJCT") returns
        /// the receipts of its end-to-end id.
        /// </summary>
        public void ProcessCustomerPaymentStatusReport(object sender, ProcessEventArgs e)
        {
            var process = sender as BackgroundProcess;
            dynamic argument = e.Argument;
            int done = 0;
            foreach (dynamic payment in argument.Item1.GroupHeader.OriginalPaymentInformationAndStatus)
            {
                foreach (dynamic transaction in payment.TransactionInformationAndStatus)
                {
                    if (e.CancellationPending)
                        return;
                    if ((string)transaction.TransactionStatus == "RJCT")
                    {
                        foreach (BankReceipt receipt in _provider.GetFromEndtoEndId((string)transaction.OriginalEndToEndIdentification))
                        {
                            receipt.NewStatus = BankReceiptStatus.Returned;
                            if (!_provider.Save(receipt, false, (string)transaction.TransactionStatus))
                            {
                                e.HasErrors = true;
                                process?.AddLog(BackgroundProcess.DetailLogType.Error, receipt.DocumentIdentifierHolder);
                            }
                        }
                    }
                    process?.UpdateCurrentProcessValue(++done);
                }
            }
        }

        public void ImportStopped(object sender, ProcessCompletedEventArgs e)
        {
            LoadReceipts();
        }

        #endregion

        #region Filters

        public string GridFilter
        {
            get { return _gridFilter; }
            set { _gridFilter = value; RaisePropertyChanged("GridFilter"); }
        }

        public ObservableCollection<Filter> Filters { get; set; }

        public string AppliedFilter
        {
            get { return _appliedFilter; }
            set
            {
                _appliedFilter = value;
                GridFilter = Filters.FirstOrDefault(x => x.FilterID.Equals(value))?.FilterString;
            }
        }

        public ObservableCollection<Column> GetColumnsToFilter() => _columns;

        public Type GetColumnsModelType() => ModelType;

        public string SaveId => ModelType.Name;

        /// <summary>The receipts the grid shows (filtered as the user sees them).</summary>
        public List<BankReceipt> VisibleReceipts => GetVisibleDataRequest?.Invoke(this, EventArgs.Empty) ?? BankReceipts;

        #endregion

        #region Views

        public ObservableCollection<Column> ModelColumns => _columns;

        public string GridSettings { get; set; }

        public string IntialViewId { get; set; }

        public string AppliedView
        {
            get { return _appliedView; }
            set
            {
                _appliedView = value;
                if (value != null)
                    UpdateViewRequest?.Invoke(this, EventArgs.Empty);
                RaisePropertyChanged("AppliedView");
                RaisePropertyChanged("AppliedViewDescription");
            }
        }

        public string AppliedViewDescription => Views.FirstOrDefault(v => v.ViewID == _appliedView)?.Description ?? Language.Translate(33098);

        public string DefaultGridSettings => GetLayoutSettings?.Invoke(this, EventArgs.Empty) ?? GetOriginalGridSettings?.Invoke(this, EventArgs.Empty) ?? string.Empty;

        public ObservableCollection<LayoutView> Views
        {
            get { return _views; }
            set { _views = value; RaisePropertyChanged("Views"); }
        }

        /// <summary>The default view (stored as the view saves it, made from the grid the first time), the stored views and the initial one.</summary>
        public void LoadViews()
        {
            LayoutView defaultView = null;
            DefaultViewConfig stored = new DefaultViewConfigPresenter().Get(ModelType.Name + ".DefaultView");
            if (stored != null && !string.IsNullOrEmpty(stored.ViewData))
                defaultView = JsonConvert.DeserializeObject<LayoutView>(stored.ViewData);
            if (defaultView == null)
            {
                SetGridSettings?.Invoke(this, EventArgs.Empty);
                defaultView = LayoutView.CreateDefault();
                defaultView.LayoutSettings = GridSettings;
                defaultView.Details = new Dictionary<string, GridDetailDescriptorSettings> { { ModelType.FullName, new GridDetailDescriptorSettings { VisibleColumns = _columns.Where(c => c.Visible).Select(c => c.FieldName).ToList() } } };
                new DefaultViewConfigPresenter().Save(new DefaultViewConfig(ModelType.Name + ".DefaultView") { ViewData = JsonConvert.SerializeObject(defaultView) });
            }
            var views = new ObservableCollection<LayoutView> { defaultView };
            foreach (FilterAndViewSettings view in new FilterAndViewSettingsPresenter().GetAll(ModelType.Name, AssetsType.View))
            {
                LayoutView layoutView = JsonConvert.DeserializeObject<LayoutView>(view.FilterAndViewData);
                layoutView.PermissionType = view.PermissionType;
                layoutView.UserCreation = view.UserId;
                views.Add(layoutView);
            }
            Views = views;
            IntialViewId = new InitialViewConfigPresenter().Get(ModelType.Name + ".InitialView")?.InitialViewId ?? LayoutView.DefaultViewId;
            if (Views.Any(v => v.ViewID == IntialViewId))
                AppliedView = IntialViewId;
        }

        #endregion

        #region ViewModelBase

        public override Type ModelType => typeof(BankReceipt);

        public override string Title => Language.Translate(33772);

        public override PresenterBase BasePresenter => null;

        public override object BaseModel => _bankReceipt;

        protected override bool CanExecute(CommandParameter param) => true;

        public override MenuGroups Menu
        {
            get
            {
                if (_menu != null)
                    return _menu;
                var receipts = new MenuGroup("BankReceiptGroup", Language.Translate(33772));
                receipts.Items.Add(CreateMenuButton("Load", Language.Translate(30057), "load", "16x16/refresh.png", "32x32/refresh.png", a => LoadReceipts()));
                receipts.Items.Add(CreateMenuButton("History", Language.Translate(33772), "history", "16x16/history.png", "32x32/history.png", a => { if (_bankReceipt != null) ViewBankReceiptHistory?.Invoke(this, EventArgs.Empty); }));
                receipts.Items.Add(CreateMenuButton("PaymentStatusReport", Language.Translate(41052), "paymentStatusReport", "16x16/document-import.png", "32x32/document-import.png", a => ImportPaymentStatusReport()));
                receipts.Items.Add(CreateMenuButton("PaymentStatusNotifications", Language.Translate(41047), "paymentStatusNotifications", "16x16/settings.png", "32x32/settings.png", a => ShowPaymentStatusNotificationConfigView?.Invoke(this, EventArgs.Empty)));
                var filters = new MenuGroup("FiltersGroup", Language.Translate(31021));
                filters.Items.Add(CreateMenuButton("QuickFilter", Language.Translate(31020), "quickFilter", "16x16/filter.png", "32x32/filter.png", a => QuickFilterRequest?.Invoke(this, EventArgs.Empty)));
                filters.Items.Add(CreateMenuButton("ManageFilters", Language.Translate(31021), "manageFilters", "16x16/filter_edit.png", "32x32/filter_edit.png", a => ManageFiltersRequest?.Invoke(this, EventArgs.Empty)));
                filters.Items.Add(CreateMenuButton("SaveFilter", Language.Translate(31022), "saveFilter", "16x16/filter_save.png", "32x32/filter_save.png", a => SaveActualFilterRequest?.Invoke(this, EventArgs.Empty)));
                var views = new MenuGroup("ViewsGroup", Language.Translate(30378));
                views.Items.Add(CreateMenuButton("ManageViews", Language.Translate(30378), "manageViews", "16x16/view.png", "32x32/view.png", a => ManageViewsRequest?.Invoke(this, EventArgs.Empty)));
                views.Items.Add(CreateMenuButton("SaveActualView", Language.Translate(30377), "saveActualView", "16x16/view-save.png", "32x32/view-save.png", a => SaveActualViewRequest?.Invoke(this, EventArgs.Empty)));
                _menu = new MenuGroups();
                _menu.Items.Add(receipts);
                _menu.Items.Add(filters);
                _menu.Items.Add(views);
                return _menu;
            }
        }

        /// <summary>Asks for the report file and hands it to the view, which reads and shows it.</summary>
        private void ImportPaymentStatusReport()
        {
            var args = new FileChooserEventArgs(FileChooserEventArgs.FileChooserAction.Open) { Filter = "XML (*.xml)|*.xml", Title = Language.Translate(41052) };
            MainWindowViewModel.ShowFileChooserDialog(null, args);
            if (args.Handled && !string.IsNullOrEmpty(args.Filename))
                ShowCustomerPaymentStatusReport?.Invoke(args.Filename, EventArgs.Empty);
        }

        #endregion
    }
}
