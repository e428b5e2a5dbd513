/*
 * Drives the bank remittance screen, which collects bank receipts into one document that can be
 * saved, deleted, exported as a SEPA direct debit XML file and printed. The constructor creates
 * the presenters, works out a default due-date window and loads the "RBC" document types. It then
 * builds the grid columns, starts a blank remittance through Init(true) and loads the print
 * layouts. Changing Type, Series or Number runs through SetType, SetSerie and SetNumber, which
 * either load a stored remittance or prepare a new one. Init(true) and SetNumber replace
 * _bankRemittance outright, so anything holding the old object goes stale. Export and print ask
 * the view for input through the public event handlers and read the values it sets back right
 * after raising them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Framework;
using RalnoRa.Entities;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.Utils;
using static RalnoRa.Entities.CommonStructures;
using System.Collections.ObjectModel;
using RalnoRa.GC.Core.Utils;
using System.IO;
using System.ComponentModel;
using XDSepa.DirectDebitImplementation;
using static RalnoRa.Utils.Localization;
using RalnoRa.Utils.Printing;
using RalnoRa.Data;
using RalnoRa.Business;
using RalnoRa.GC.Printing;
using System.Drawing;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// View model for one remittance at a time; the Model, BaseModel and bound properties all read
    /// through to the current _bankRemittance object.
    /// </summary>
    public class BankRemittanceViewModel : RalnoRa.Framework.ViewModelBase<BankRemittance>
    {
        #region Fields...
        /// <summary>
        /// Built lazily by the Menu getter through CreateMenu.
        /// </summary>
        private MenuGroups _menu;
        /// <summary>
        /// Current remittance; replaced by a new object in Init(true) and by the presenter result
        /// in SetNumber, so code must reread it after those calls.
        /// </summary>
        private BankRemittance _bankRemittance;
        private BankRemittancePresenter _presenter;
        /// <summary>
        /// Start of the due-date window passed to GetAllReceiptsToRemittance; SetNumber overwrites
        /// it with the earliest receipt due date of a loaded remittance.
        /// </summary>
        private DateTime _initialDate;
        /// <summary>
        /// End of the same window; SetNumber sets it to the latest due date of a loaded
        /// remittance's receipts.
        /// </summary>
        private DateTime _finalDate;
        /// <summary>
        /// Bank account record for _bankRemittance.BankId, reloaded by the BankId setter,
        /// Init(true) and SetNumber; ExportDocument needs it to find the issuing business account.
        /// </summary>
        private BankAccount _bank;
        private BankReceipt _selectedBankReceipt;
        private BusinessAccount _businessAccount;
        /// <summary>
        /// Document types for "RBC"; Init(true) takes the first entry to ask the presenter for the
        /// default type, series and number.
        /// </summary>
        private List<XConfigDocumentsTypesBE> _docTypes;
        private ObservableCollection<Column> _columns;
        /// <summary>
        /// Tri-state value for the grid's select-all box: true when all receipts are checked, false
        /// when none are or the list is empty, null when mixed.
        /// </summary>
        private bool? _gridHeaderIsChecked = false;
        /// <summary>
        /// Raised by AddReceipt after a receipt is appended so the view can redraw the grid.
        /// </summary>
        public EventHandler<EventArgs> RefreshListRequest;
        private bool _allowEditColumn = true;
        private BankAccountPresenter _bankAccountPresenter;
        /// <summary>
        /// Raised synchronously by ExportDocument; the handler must set ExportPath and Export
        /// before returning, because _export is read right after the call.
        /// </summary>
        public EventHandler<EventArgs> ShowExportDialogRequest;
        private bool _export = false;
        /// <summary>
        /// Folder chosen for export; ExportDocument appends the file name to it, so during a write
        /// it holds the full file path that bw_DoWork uses.
        /// </summary>
        private string _exportPath;
        /// <summary>
        /// Raised just before the background write starts, so the view can show a waiting dialog.
        /// </summary>
        public EventHandler<EventArgs> ShowExportWaitingDialog;
        /// <summary>
        /// Raised by bw_RunWorkerCompleted whether the write succeeded or failed.
        /// </summary>
        public EventHandler<EventArgs> CloseExportWaitingDialog;
        /// <summary>
        /// Raised by OnPrintLayoutOptsRequest; the handler fills PrintLayoutOpts and sets Handled,
        /// or PrintReceipt prints nothing.
        /// </summary>
        public EventHandler<PrintLayoutOptsRequestEventArgs> PrintLayoutOptsRequest;
        private bool _groupByDueDate;
        /// <summary>
        /// Cache filled on the first read of BankAccountList and never reloaded by this class.
        /// </summary>
        public List<BankAccount> _bankAccounts = null;
        /// <summary>
        /// Layouts for this model's layout path, loaded once in the constructor; they feed the
        /// preview submenu and CanExecuteOption.
        /// </summary>
        private List<Layout> _layouts;
        private LocalInstrumentCode _selectedInstrumentCode;
        private bool _excludeChars;
        /// <summary>
        /// Defaults to two days after the view model is created and is passed only to the non-Spain
        /// export builder.
        /// </summary>
        private DateTime _paymentDate = DateTime.Now.AddDays(2);

        #endregion

        #region Constructor/Destructor...

        /// <summary>
        /// Constructor
        /// </summary>
        public BankRemittanceViewModel()
            : base()
        {
            // Only one remittance view may be open at a time.
            AllowMultipleInstances = false;

            _presenter = new BankRemittancePresenter();
            _bankAccountPresenter = new BankAccountPresenter(BankAccountType.Account);
            // First day of the previous month; AddMonths handles the year change, so in January
            // the window starts on the first of the previous December.
            _initialDate = new DateTime(DateTime.Now.AddMonths(-1).Year, DateTime.Now.AddMonths(-1).Month, 1);
            // Last day of the next month through DaysInMonth; in January the window ends on the
            // 28th or 29th of February.
            _finalDate = new DateTime(DateTime.Now.AddMonths(1).Year, DateTime.Now.AddMonths(1).Month,
                DateTime.DaysInMonth(DateTime.Now.AddMonths(1).Year, DateTime.Now.AddMonths(1).Month));

            DocumentTypeProvider dp = new DocumentTypeProvider();
            // Must be filled before Init(true), which reads _docTypes.Count and _docTypes[0].
            _docTypes = dp.GetAll("RBC");

            FillColumns();

            // Needs both presenters and _docTypes in place, because it asks for the default key
            // and reads BankAccountList.
            Init(true);

            // Loaded after Init; the Menu getter is lazy, so CreatePreviewLayoutMenu sees this
            // list when the view first asks for the menu.
            _layouts = GetDefinedLayouts();
        }

        /// <summary>
        /// Finalizer that drops every event handler delegate the view attached.
        /// </summary>
        ~BankRemittanceViewModel()
        {
            RefreshListRequest = null;
            ShowExportDialogRequest = null;
            ShowExportWaitingDialog = null;
            CloseExportWaitingDialog = null;
            PrintLayoutOptsRequest = null;
        }

        /// <summary>
        /// Returns the layouts stored under the layout path derived from ModelType.
        /// </summary>
        private List<Layout> GetDefinedLayouts()
        {
            LayoutProvider capturer = new LayoutProvider();
            return capturer.GetLayoutsForPath(Utils.Extensions.GetLayoutPath(ModelType), false, true);
        }

        #endregion

        #region Properties...

        public BankRemittance BankRemittance
        {
            get { return _bankRemittance; }
            set { _bankRemittance = value; }
        }

        public BankReceipt SelectedBankReceipt
        {
            get { return _selectedBankReceipt; }
            set { _selectedBankReceipt = value; }
        }

        /// <summary>
        /// True when a receipt with the same Document.Guid is in OriginalListBankReceipt; matching
        /// goes by document identity, not by receipt object.
        /// </summary>
        public bool IsOriginalReceiptExported(BankReceipt bankReceipt)
        {
            return _bankRemittance.OriginalListBankReceipt.Find(x => x.Document.Guid.Equals(bankReceipt.Document.Guid)) != null;
        }

        /// <summary>
        /// The setter swaps the list without raising a change or refreshing the header box; callers
        /// such as VerifyReceipts do that themselves.
        /// </summary>
        public List<BankReceipt> ListBankReceipt
        {
            get { return _bankRemittance.ListBankReceipt; }
            set { _bankRemittance.ListBankReceipt = value; }
        }

        /// <summary>
        /// Setting the type goes through SetType, which also fetches the next number and may load
        /// or reset the whole remittance.
        /// </summary>
        public int Type
        {
            get { return _bankRemittance.Type; }
            set { SetType(value); }
        }

        /// <summary>
        /// Same flow as Type but through SetSerie.
        /// </summary>
        public int Series
        {
            get { return _bankRemittance.Serie; }
            set { SetSerie(value); }
        }

        /// <summary>
        /// Setting the number goes through SetNumber, which may load a stored remittance or start a
        /// new one.
        /// </summary>
        public int Number
        {
            get { return _bankRemittance.Number; }
            set { SetNumber(value); }
        }

        /// <summary>
        /// Column set built once by FillColumns; there is no setter.
        /// </summary>
        public ObservableCollection<Column> Columns
        {
            get { return _columns; }
        }

        public DateTime DocDate
        {
            get { return _bankRemittance.Date; }
            set
            {
                _bankRemittance.Date = value;
                RaisePropertyChanged("DocDate");
            }
        }

        /// <summary>
        /// Rebuilt on every read: keeps only global business accounts of bank type whose Id, as a
        /// string, equals the EntityKeyId of a cached account flagged RemittanceAccount. Example:
        /// business account 7 is listed only if a remittance bank account has EntityKeyId "7".
        /// </summary>
        public List<BusinessAccount> BankAccountList
        {
            get
            {
                if (_bankAccounts == null)
                {
                    _bankAccounts = (List<BankAccount>)_bankAccountPresenter.GetAll(BankAccountType.Account);
                }

                return GlobalVars.GlobalListBusinessAccount.FindAll(x => x.Type == (int)BusinessAccountType.Bank && _bankAccounts.FindIndex(
                    y => y.RemittanceAccount && y.EntityKeyId == x.Id.ToString()) >= 0);
            }
        }

        public DateTime InitialDate
        {
            get { return _initialDate; }
            set { _initialDate = value; }
        }

        public DateTime FinalDate
        {
            get { return _finalDate; }
            set { _finalDate = value; }
        }

        /// <summary>
        /// Receipts are fetched per bank, so any change clears the list and reloads _bank; it runs
        /// even if the same id is set again.
        /// </summary>
        public int BankId
        {
            get { return _bankRemittance.BankId; }
            set
            {
                _bankRemittance.BankId = value;

                _bankRemittance.ListBankReceipt = new List<BankReceipt>();
                _bank = _bankAccountPresenter.Get(_bankRemittance.BankId.ToString(), BankAccountType.Account);
                RaisePropertyChanged("Bank");
                RaisePropertyChanged("ListBankReceipt");

                // The list was just emptied, so this sets the header box to false.
                RefreshGridHeaderIsChecked();
            }
        }

        public BankAccount Bank
        {
            get { return _bank; }
        }

        public List<XConfigDocumentsTypesBE> DocTypes
        {
            get { return _docTypes; }
        }

        public List<XConfigDocumentsSeriesBE> DocumentSeriesList
        {
            get { return GlobalVars.GlobalListXConfigDocumentsSeries; }
        }

        public string MaskCurrency
        {
            get { return GlobalVars.GlobalCurrency.MaskCurrency(false, true); }
        }

        /// <summary>
        /// Kept as the inverse of AllowEditColumn by that property's setter.
        /// </summary>
        public bool IsReadOnlyColumn { get; set; }

        /// <summary>
        /// Setting this also flips IsReadOnlyColumn and notifies both, so bindings on either stay
        /// in step.
        /// </summary>
        public bool AllowEditColumn
        {
            get { return _allowEditColumn; }
            set
            {
                _allowEditColumn = value;
                IsReadOnlyColumn = !_allowEditColumn;
                RaisePropertyChanged("AllowEditColumn");
                RaisePropertyChanged("IsReadOnlyColumn");
            }
        }

        public bool? GridHeaderIsChecked
        {
            get { return _gridHeaderIsChecked; }
            set
            {
                _gridHeaderIsChecked = value;
                RaisePropertyChanged("GridHeaderIsChecked");
            }
        }

        /// <summary>
        /// Passed only to the non-Spain export builder.
        /// </summary>
        public bool ExcludeChars
        {
            get { return _excludeChars; }
            set { _excludeChars = value; }
        }

        public string ExportPath
        {
            get { return _exportPath; }
            set
            {
                _exportPath = value;
                RaisePropertyChanged("ExportPath");
            }
        }

        /// <summary>
        /// Passed to both export builders.
        /// </summary>
        public bool GroupByDueDate
        {
            get { return _groupByDueDate; }
            set { _groupByDueDate = value; }
        }

        /// <summary>
        /// Set by the export dialog handler; true means the user confirmed and ExportDocument goes
        /// on to write the file.
        /// </summary>
        public bool Export
        {
            get { return _export; }
            set { _export = value; }
        }

        public DateTime PaymentDate
        {
            get { return _paymentDate; }
            set { _paymentDate = value; }
        }

        /// <summary>
        /// Filter for VerifyReceipts, copied into the remittance on save, used in the non-Spain
        /// export file name and builder, and restored from a loaded remittance in SetNumber.
        /// </summary>
        public LocalInstrumentCode SelectedInstrumentCode
        {
            get { return _selectedInstrumentCode; }
            set { _selectedInstrumentCode = value; }
        }

        #endregion

        #region Public methods...

        /// <summary>
        /// With true it builds a blank new remittance with the default key and first remittance
        /// bank, and notifies all bound properties. With false it keeps the current object and its
        /// type, series and number. It always returns true.
        /// </summary>
        private bool Init(bool ResetDocIdentifier)
        {
            DocumentPrimaryKey key = new DocumentPrimaryKey();

            if (!ResetDocIdentifier)
            {
                key.Series = _bankRemittance.Serie;
                key.Type = _bankRemittance.Type;
                key.Number = _bankRemittance.Number;

                _bankRemittance.Serie = key.Series;
                _bankRemittance.Type = key.Type;
                _bankRemittance.Number = key.Number;
            }
            else
            {
                // Fresh identity and state flags; IsNew later decides whether VerifyReceipts may
                // fetch receipts and whether SaveDocument or ExportDocument treat it as unsaved.
                _bankRemittance = new BankRemittance();
                _bankRemittance.ListBankReceipt = new List<BankReceipt>();
                _bankRemittance.Date = DateTime.Now;
                _bankRemittance.Guid = Guid.NewGuid();
                _bankRemittance.IsNew = true;
                _bankRemittance.Deleted = false;
                _bankRemittance.Exported = false;

                DateTime nextDate = DateTime.Now;
                // With no document types the key fields keep the BankRemittance defaults.
                if (_docTypes.Count > 0)
                {
                    key = _presenter.GetDefaultDocumentKey(_docTypes[0].Id, out nextDate);
                    DocumentIdentifier docId = new DocumentIdentifier(key.Type, key.Series, key.Number);
                    _bankRemittance.Type = key.Type;
                    _bankRemittance.Serie = key.Series;
                    _bankRemittance.Number = key.Number;
                }
                _bankRemittance.Observations = string.Empty;

                // The first remittance bank is preselected; with none, BankId keeps its default
                // and VerifyReceipts refuses to run while it is 0.
                if (BankAccountList.Count > 0)
                {
                    _bankRemittance.BankId = BankAccountList[0].Id;
                    _bank = _bankAccountPresenter.Get(_bankRemittance.BankId.ToString(), BankAccountType.Account);
                }

                // The whole object changed, so every property that reads through it is notified.
                RaisePropertyChanged("Type");
                RaisePropertyChanged("Series");
                RaisePropertyChanged("Number");
                RaisePropertyChanged("BankRemittance");
                RaisePropertyChanged("ListBankReceipt");
                RaisePropertyChanged("Bank");
                RaisePropertyChanged("BankId");
            }

            return true;
        }

        /// <summary>
        /// SetProperty on a local copy detects the change and raises "Type"; the value is then
        /// written back. A new type means a new numbering sequence, so the next number is fetched
        /// and pushed through SetNumber.
        /// </summary>
        private bool SetType(int type)
        {
            int valueToSet = _bankRemittance.Type;
            if (SetProperty(ref valueToSet, type, "Type"))
            {
                _bankRemittance.Type = valueToSet;

                DateTime dt;
                // SetNumber may replace _bankRemittance, so the date on the next line lands on
                // whatever object SetNumber left in place.
                SetNumber(_presenter.GetNextNumber(_bankRemittance.Type, _bankRemittance.Serie, out dt));
                _bankRemittance.Date = dt;

                RaisePropertyChanged("Serie");
                RaisePropertyChanged("BankRemittance");

                return true;
            }

            return false;
        }

        /// <summary>
        /// Same flow as SetType for the series: detect the change, write it back, fetch the next
        /// number for the type and series pair, then apply the presenter's date.
        /// </summary>
        private bool SetSerie(int series)
        {
            int valueToSet = _bankRemittance.Serie;
            if (SetProperty(ref valueToSet, series, "Serie"))
            {
                _bankRemittance.Serie = valueToSet;

                DateTime dt;
                int nextNumber = _presenter.GetNextNumber(_bankRemittance.Type, _bankRemittance.Serie, out dt);
                SetNumber(nextNumber);
                _bankRemittance.Date = dt;

                RaisePropertyChanged("Serie");
                RaisePropertyChanged("BankRemittance");

                return true;
            }
            return false;
        }

        /// <summary>
        /// Does nothing and returns false when the number is unchanged. Otherwise it compares the
        /// number with the stored counter for the type and series: numbers up to the counter are
        /// loaded as existing remittances, and higher ones become the next free number.
        /// </summary>
        private bool SetNumber(int number)
        {
            if (_bankRemittance.Number != number)
            {
                _bankRemittance.Number = number;

                DocumentCounterProvider dcp = new DocumentCounterProvider();
                XConfigDocumentsCountersBE docCounter = dcp.Get(_bankRemittance.Type, _bankRemittance.Serie);
                if (docCounter == null)
                {
                    // With no counter row for this type and series, a fresh counter object is used
                    // so the comparison below always has a value to test.
                    docCounter = new XConfigDocumentsCountersBE();
                }
                // Example: with Counter 15, number 12 loads remittance 12 from storage, while
                // number 16 takes the else branch and becomes a new document.
                if (number <= docCounter.Counter)
                {
                    // The waiting dialog stays open until the token source is cancelled, which
                    // both the success path and the catch block do.
                    System.Threading.CancellationTokenSource cts = MessageDispatcher.ShowWaitingDialog(Language.Translate(39005), true);
                    try
                    {
                        // Replaces the current remittance with the stored one, or with null when
                        // none exists.
                        _bankRemittance = _presenter.Get(_bankRemittance.Type, _bankRemittance.Serie, number);
                        
                        // No stored remittance for this key, so the screen falls back to a blank
                        // new document with the default key instead of keeping the requested
                        // number.
                        if (_bankRemittance == null)
                        {
                            _bankRemittance = new BankRemittance();
                            Init(true);
                            RaisePropertyChanged("Number");
                        }
                        else if (_bankRemittance.ListBankReceipt != null && _bankRemittance.ListBankReceipt.Count > 0)
                        {
                            // Example: receipts due on the 5th and the 20th of a month narrow the
                            // window to those two dates.
                            _initialDate = _bankRemittance.ListBankReceipt.Min(x => x.DueDateHolder);
                            _finalDate = _bankRemittance.ListBankReceipt.Max(x => x.DueDateHolder);
                            _selectedInstrumentCode = _bankRemittance.LocalInstrumentCode;                            
                        }
                        // Reloads the bank record for the loaded remittance's BankId, so export
                        // and the Bank binding follow it.
                        _bank = _bankAccountPresenter.Get(_bankRemittance.BankId.ToString(), BankAccountType.Account);
                        cts.Cancel();
                    }
                    catch (Exception ex)
                    {
                        // The dialog is closed before the warning so it doesn't stay on top of the
                        // message.
                        cts.Cancel();
                        MessageDispatcher.ViewMessage(
                            ViewMessageImage.Warning,
                            Language.Translate(36014),
                            Language.Translate(38350) + ex.Message);
                    }
                }
                else
                {
                    // A number above the counter isn't kept; the presenter's next number replaces
                    // it. Example: with Counter 15, typing 40 yields whatever GetNextNumber
                    // returns for that type and series.
                    DateTime dt;
                    _bankRemittance.Number = _presenter.GetNextNumber(_bankRemittance.Type, _bankRemittance.Serie, out dt);
                    // A new document keeps its object and receipts through Init(false); a loaded
                    // one is dropped for a blank new remittance through Init(true).
                    if (_bankRemittance.IsNew)
                    {
                        Init(false);
                    }
                    else
                    {
                        Init(true);
                    }

                    RaisePropertyChanged("Number");
                    // Set after Init, so the presenter's date wins over the DateTime.Now that
                    // Init(true) assigns.
                    _bankRemittance.Date = dt;
                }

                // Both branches may have swapped the object, so all dependent bindings and the
                // header box are refreshed.
                RaisePropertyChanged("ListBankReceipt");
                RaisePropertyChanged("BankRemittance");
                RaisePropertyChanged("BankId");
                RaisePropertyChanged("Bank");
                RaisePropertyChanged("InitialDate");
                RaisePropertyChanged("FinalDate");
                RaisePropertyChanged("SequenceType");
                RaisePropertyChanged("SelectedInstrumentCode");
                RefreshGridHeaderIsChecked();

                return true;
            }
            return false;
        }

        /// <summary>
        /// Counts checked and unchecked receipts to set the tri-state header. Example: three
        /// receipts with one checked gives null; all three checked gives true; an empty list gives
        /// false.
        /// </summary>
        public void RefreshGridHeaderIsChecked()
        {
            int checkHasChecked = 0, checkHasNoChecked = 0;
            bool? header = false;

            foreach (BankReceipt br in _bankRemittance.ListBankReceipt)
            {
                if (br.IsChecked)
                {
                    checkHasChecked++;
                }
                else
                {
                    checkHasNoChecked++;
                }
            }

            if (checkHasChecked == 0 && checkHasNoChecked > 0)
            {
                header = false;
            }
            else if (checkHasChecked > 0 && checkHasNoChecked == 0)
            {
                header = true;
            }
            else if (checkHasChecked == 0 && checkHasNoChecked == 0)
            {
                header = false;
            }
            else
            {
                header = null;
            }
            GridHeaderIsChecked = header;
            RaisePropertyChanged("GridHeaderIsChecked");
        }

        /// <summary>
        /// Binding paths are read against each BankReceipt, so they must match its Document and
        /// Entity properties. Only the first column, bound to IsChecked, is built through the
        /// positional constructor without a translated caption. The amount column uses
        /// AmountCellTemplateAttribute for currency formatting.
        /// </summary>
        private void FillColumns()
        {
            _columns = new ObservableCollection<Column>
            {
                new Column("IsChecked", "IsChecked", false, null, 0, true, true) { Width = 30 },

                new Column("Document.Series", 
                    Language.Translate(36020), 
                    width:50,
                    readOnly:true), 
                new Column("Document.DocumentIdentifier",
                    Language.Translate(36021), 
                    width:130,
                    readOnly:true), 
                new Column("Document.CreateDate", 
                    Language.Translate(36022), 
                    width:130,
                    readOnly:true), 
                new Column ("Document.DueDate",
                    Language.Translate(36023), 
                    width:130,
                    readOnly:true), 
                new Column("Document.Entity.KeyId", 
                    Language.Translate(36024), 
                    width:130,
                    readOnly:true), 
                new Column("Document.Entity.Name",
                    Language.Translate(36025), 
                    width:350,
                    readOnly:true),
                new Column("Document.TotalAmount", 
                    Language.Translate(36026), 
                    true,
                    new AmountCellTemplateAttribute(), 
                    200, 
                    true,
                    false), 
            };
        }

        /// <summary>
        /// Resets the total and adds the TotalAmount of each checked receipt. Example: checked
        /// 100.00 and 50.50 with an unchecked 20.00 gives 150.50. An empty list gives 0.
        /// </summary>
        public void CalcTotalRemittance()
        {
            _bankRemittance.Total = 0.0m;
            foreach (BankReceipt br in _bankRemittance.ListBankReceipt)
            {
                if (br.IsChecked)
                {
                    _bankRemittance.Total += br.Document.TotalAmount;
                }
            }

            RaisePropertyChanged("BankRemittance");
        }

        /// <summary>
        /// Returns true at the first checked receipt; SaveDocument refuses to save when this is
        /// false.
        /// </summary>
        public bool VerifyExistenceReceipts()
        {
            foreach (BankReceipt br in _bankRemittance.ListBankReceipt)
            {
                if (br.IsChecked)
                {
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region Overrides...

        /// <summary>
        /// Exposes the current remittance object, so it changes whenever Init or SetNumber replaces
        /// it.
        /// </summary>
        public override BankRemittance Model
        {
            get { return _bankRemittance; }
        }

        public override PresenterBase<BankRemittance> Presenter
        {
            get { return _presenter; }
        }

        public override Type ModelType
        {
            get { return typeof(BankRemittance); }
        }

        public override string Title
        {
            get { return Language.Translate(36027); }
        }

        /// <summary>
        /// First read builds the menu; by then the constructor has already loaded _layouts for the
        /// preview submenu.
        /// </summary>
        public override MenuGroups Menu
        {
            get
            {
                if (_menu == null)
                {
                    CreateMenu();
                }

                return _menu;
            }
        }

        /// <summary>
        /// Builds one "Receipt" group holding Options, Print, Configurations and Close subgroups,
        /// each button wired to a handler in this class. The manual add-receipt button appears only
        /// when the client country code is Spain.
        /// </summary>
        private void CreateMenu()
        {
            _menu = new MenuGroups();
            _menu.Caption = Language.Translate(36752);

            MenuGroup grpHeader = new MenuGroup("Receipt", Language.Translate(36752));

            MenuGroup grpOptions = new MenuGroup("Options", Language.Translate(31100));
            grpOptions.Items.Add(CreateMenuButton("Verify", Language.Translate(36028), "Verify", "16x16/execute.png", "32x32/execute.png", VerifyReceipts));
            grpOptions.Items.Add(CreateMenuButton("cancel", Language.Translate(31101), "cancel", "16x16/cancel.png", "32x32/cancel.png", ResetDocument));
            grpOptions.Items.Add(CreateMenuButton("save", Language.Translate(31102), "save", "16x16/save.png", "32x32/save.png", SaveDocument));
            grpOptions.Items.Add(CreateMenuButton("delete", Language.Translate(31103), "delete", "16x16/delete.png", "32x32/delete.png", DeleteDocument));

            if (SolroMex.ClientCountryCode == (int)CountryCode.Spain)
            {
                grpOptions.Items.Add(CreateMenuButton("addReceipt", Language.Translate(36029), "addReceipt", "16x16/document-add.png", "32x32/document-add.png", AddReceipt));
            }

            grpOptions.Items.Add(CreateMenuButton("export", Language.Translate(36030), "export", "16x16/document_text-export.png", "32x32/document_text-export.png", ExportDocument));

            MenuGroup grpPrint = new MenuGroup("Print", Language.Translate(31104));
            grpPrint.Items.Add(CreateMenuButton("print", Language.Translate(31105), "print", "16x16/print.png", "32x32/print.png", PrintReceipt));
            grpPrint.Items.Add(CreatePreviewLayoutMenu("preview", Language.Translate(31106)));

            MenuGroup grpConfig = new MenuGroup("Configurations", Language.Translate(30102));
            // ViewId rides in ExtraData; ShowPanelsConfiguration ignores the command without it.
            grpConfig.Items.Add(CreateMenuButton("PanelConfig", Language.Translate(30413), new CommandParameter("PanelConfig") { ExtraData = ViewId }, "16x16/window_gear.png", "32x32/panel_config.png", ShowPanelsConfiguration));

            MenuGroup grpClose = new MenuGroup("Close", Language.Translate(31108));
            grpClose.Items.Add(CreateMenuButton("close", "", "close", "16x16/close_window.png", "32x32/close_window.png", CloseView));

            grpHeader.Items.Add(grpOptions);
            grpHeader.Items.Add(grpPrint);
            grpHeader.Items.Add(grpConfig);
            grpHeader.Items.Add(grpClose);

            _menu.Items.Add(grpHeader);
        }

        /// <summary>
        /// The main button and a separate "PreviewLayout" command both go to PreviewDefaultLayout,
        /// and both stay disabled while there are no layouts. Each submenu item passes the layout
        /// Guid as its action string, which PreviewLayout parses.
        /// </summary>
        private SplitMenuButton CreatePreviewLayoutMenu(string key, string caption)
        {
            SplitMenuButton smb = new SplitMenuButton(key, caption + Utils.Utils.GetCommandShortcutCaption(WindowTypes.None, key));
            smb.HaveMainButton = true;
            smb.CommandID = key;
            smb.SmallIcon = Resources.ResourceManager.GetImage("16x16/print_preview.png");
            smb.Icon = Resources.ResourceManager.GetImage("32x32/print_preview.png");
            smb.CommandParameter = new CommandParameter(key, "Print");
            CommandBroker.RegisterViewCommand(ViewId, new RalnoRa.Framework.DelegateCommand<CommandParameter>(key, PreviewDefaultLayout, CanExecuteOption));
            CommandBroker.RegisterViewCommand(ViewId, new RalnoRa.Framework.DelegateCommand<CommandParameter>("PreviewLayout", PreviewDefaultLayout, CanExecuteOption));

            // The index only keeps the submenu command keys unique.
            int i = 0;
            foreach (Layout layout in _layouts)
            {
                smb.Items.Add(CreateMenuButton("PreviewLayout" + i.ToString(), layout.Name, layout.Guid.ToString(), "", "", PreviewLayout));
                ++i;
            }

            return smb;
        }

        /// <summary>
        /// Needs the "&lt;model name&gt;.layoutPrint" permission, here
        /// "BankRemittance.layoutPrint". It previews the layout marked default for this model's
        /// path and loads its content on first use. With no layouts, or none marked default, it
        /// shows the same warning.
        /// </summary>
        private void PreviewDefaultLayout(CommandParameter param)
        {
            if (SystemSettings.CurrentUser.CheckActionPermission(ModelType.Name + ".layoutPrint"))
            {
                if (_layouts.Count > 0)
                {
                    Layout layout = _layouts.FirstOrDefault(x => x.IsDefault && x.Path == Utils.Extensions.GetLayoutPath(ModelType));
                    if (layout == null)
                    {
                        MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(33114), Language.Translate(33115));
                        return;
                    }
                    if (layout.EntityType == null)
                    {
                        layout.EntityType = this.ModelType.GetType();
                    }

                    if (layout.Content == null)
                    {
                        LayoutProvider lp = new LayoutProvider();
                        // FillContent takes the layout by ref, so the cached entry in _layouts
                        // keeps its content for later previews.
                        lp.FillContent(ref layout);
                    }

                    try
                    {
                        PrintEngine.Print<BankRemittance>(_bankRemittance, layout, new PrintingSetting { PrintMode = PrintingMode.Preview });
                    }
                    catch (Exception ex)
                    {
                        MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(30393), ex.Message);
                    }
                }
                else
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(33114), Language.Translate(33115));
                    return;
                }
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(33103), Language.Translate(33113));
            }
        }

        /// <summary>
        /// Previews the layout chosen from the submenu; param.Action holds the Guid string set in
        /// CreatePreviewLayoutMenu, and the same permission is required.
        /// </summary>
        private void PreviewLayout(RalnoRa.Framework.CommandParameter param)
        {
            if (SystemSettings.CurrentUser.CheckActionPermission(ModelType.Name + ".layoutPrint"))
            {
                LayoutProvider lp = new LayoutProvider();
                Layout layout = lp.Select(new Guid(param.Action));
                if (layout.EntityType == null)
                {
                    layout.EntityType = this.ModelType.GetType();
                }

                try
                {
                    PrintEngine.Print<BankRemittance>(_bankRemittance, layout, new PrintingSetting { PrintMode = PrintingMode.Preview });
                }
                catch (Exception ex)
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(30393), ex.Message);
                }
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(33103), Language.Translate(33113));
            }
        }

        /// <summary>
        /// Enables both preview commands only when at least one layout exists.
        /// </summary>
        private bool CanExecuteOption(CommandParameter arg)
        {
            return _layouts.Count > 0;
        }

        /// <summary>
        /// Export runs in order: save a new remittance, refuse a deleted one, load the last folder
        /// and ask the view for options. It then builds the file name and finds the issuing
        /// business account. Finally it builds the SEPA document for the country and writes it on a
        /// background worker. Any exception before the worker starts is shown as a warning.
        /// </summary>
        private void ExportDocument(CommandParameter obj)
        {
            try
            {
                if (_bankRemittance.IsNew)
                {
                    MessageResult response = MessageDispatcher.Show(Language.Translate(36991) + Language.Translate(39339), Language.Translate(37735), MessageButton.YesNo, MessageImage.Question, MessageResult.Yes);

                    // SaveDocument(false) keeps the saved object instead of resetting the screen,
                    // so export continues with the same remittance.
                    if (response != MessageResult.Yes || !SaveDocument(false))
                    {
                        return;
                    }
                }

                if (_bankRemittance.Deleted)
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(36335), Language.Translate(34078));
                    return;
                }

                _exportPath = string.Empty;
                try
                {
                    // Failures while reading the saved folder are ignored and leave the path empty
                    // for the dialog.
                    _exportPath = ConfigHelper.Load<string>("BankRemittance", "ExportPath", true);
                }
                catch (Exception ex)
                {
                }

                ShowExportDialogRequest?.Invoke(this, EventArgs.Empty);
                if (_export)
                {
                    try
                    {
                        // The chosen folder is remembered for the next export; save failures are
                        // ignored.
                        ConfigHelper.Save("BankRemittance", _exportPath, "ExportPath", true);
                    }
                    catch (Exception ex)
                    {
                    }

                    if (SolroMex.ClientCountryCode == (int)CountryCode.Spain)
                    {
                        // Example: type key "RM", series 1 and number 23 give "RM123.xml" in the
                        // chosen folder; outside Spain the instrument code and an underscore come
                        // first.
                        _exportPath += "\\" + _bankRemittance.TypeEntity.KeyId + _bankRemittance.Serie + _bankRemittance.Number + ".xml";
                    }
                    else
                    {
                        _exportPath += "\\" + _selectedInstrumentCode.ToString() + "_" + _bankRemittance.TypeEntity.KeyId + _bankRemittance.Serie + _bankRemittance.Number + ".xml";
                    }

                    if (_bank != null)
                    {
                        int id;
                        // The bank's EntityKeyId must be an integer id to find the issuing
                        // business account.
                        if (!Int32.TryParse(_bank.EntityKeyId, out id))
                        {
                            // Não foi possível exportar. Contacte o administrador do sistema.
                            MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(37735), Language.Translate(39340));
                            return;
                        }

                        _businessAccount = new BusinessAccountPresenter().GetFromGlobalVars(id);

                        if (_businessAccount != null)
                        {
                            DirecDebitDocument doc = null;
                            SEPADocManager manager = new SEPADocManager();

                            // The Spain builder needs only the remittance, bank and grouping; the
                            // other builder also needs the business account, its CreditorSchemeId
                            // and the extra options.
                            if (SolroMex.ClientCountryCode == (int)CountryCode.Spain)
                            {
                                doc = manager.GetDirectDebitDocES(_bankRemittance, _bank, _groupByDueDate);
                            }
                            else
                            {
                                if (string.IsNullOrWhiteSpace(_businessAccount.CreditorSchemeId))
                                {
                                    // A empresa emitente da remessa não tem o campo 'CreditorSchemeId' preenchido
                                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(37735), Language.Translate(41766));
                                    return;
                                }
                                doc = manager.GetDirectDebitDocPT(_bankRemittance, _businessAccount, _bank, _groupByDueDate, _excludeChars, _selectedInstrumentCode, _paymentDate);
                            }

                            // Conversion to the SEPA transaction document runs on the calling
                            // thread; only the file write moves to the worker.
                            XDSepa.DirectDebitTransaction.Document document = doc.ConvertToSepa();

                            ShowExportWaitingDialog?.Invoke(this, EventArgs.Empty);

                            // In a UI application RunWorkerCompleted is raised back on the thread
                            // that started the worker, so the completion handler can show messages
                            // and save.
                            BackgroundWorker bw = new BackgroundWorker();
                            bw.DoWork += new DoWorkEventHandler(bw_DoWork);
                            bw.RunWorkerCompleted += bw_RunWorkerCompleted;
                            bw.RunWorkerAsync(document);
                        }
                        else
                        {
                            // Não foi possível exportar. Entidade da contraparte não existente.
                            MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(36335), Language.Translate(39341) + _bank.EntityKeyId);
                        }
                    }
                    else
                    {
                        // Não foi possível exportar. Conta bancária não existente.
                        MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(36335), Language.Translate(39342) + _bankRemittance.BankId.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                // Exportação da Remessa.
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(36014), Language.Translate(38350) + ex.Message);
            }
        }

        /// <summary>
        /// Always closes the waiting dialog. On error it shows and logs the message and leaves
        /// Exported unchanged. On success it flags the remittance as exported and saves it again.
        /// </summary>
        private void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            CloseExportWaitingDialog?.Invoke(this, EventArgs.Empty);

            if (e.Error != null)
            {
                MessageDispatcher.ViewMessage(string.Empty, e.Error.Message);
                Log.Write(e.Error);

                return;
            }

            MessageDispatcher.ViewMessage(Language.Translate(37843), Language.Translate(38427));
            _bankRemittance.Exported = true;
            _presenter.Save(_bankRemittance);
        }

        /// <summary>
        /// Reads _exportPath when it runs, so the field must not change while a write is in
        /// progress.
        /// </summary>
        private void bw_DoWork(object sender, DoWorkEventArgs e)
        {
            XMLStringSerializer.XmlSerializeToString(e.Argument, _exportPath);
        }

        /// <summary>
        /// Lets the user pick one receipt through the search dialog and appends it unless a receipt
        /// for the same Document.Guid is already listed.
        /// </summary>
        private void AddReceipt(RalnoRa.Framework.CommandParameter obj)
        {
            if (_bankRemittance.Deleted)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(36335), Language.Translate(34078));
                return;
            }

            BankReceiptPresenter brp = new BankReceiptPresenter(EDocumentType.Invoice);
            brp.GetAllReceiptsToRemittance();
            BankReceipt doc = (BankReceipt)Search.FindEntity(brp);

            if (doc != null)
            {
                if (_bankRemittance.ListBankReceipt.Find(x => x.Document.Guid.Equals(doc.Document.Guid)) == null)
                {
                    _bankRemittance.ListBankReceipt.Add(doc);
                    RaisePropertyChanged("ListBankReceipt");
                    RefreshListRequest?.Invoke(this, new EventArgs());
                    RefreshGridHeaderIsChecked();
                }
                else
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(36335), Language.Translate(36337));
                }
            }
        }

        /// <summary>
        /// New and deleted remittances can't be deleted. An exported one needs an extra Yes before
        /// the usual confirmation, so it takes two Yes answers. After a successful delete the
        /// screen starts a new remittance.
        /// </summary>
        private void DeleteDocument(RalnoRa.Framework.CommandParameter obj)
        {
            MessageResult messageResult = MessageResult.Yes;

            if (_bankRemittance.IsNew)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(36335), Language.Translate(36338));
                return;
            }

            if (_bankRemittance.Deleted)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(36335), Language.Translate(34078));
                return;
            }

            if (_bankRemittance.Exported)
            {
                messageResult = MessageDispatcher.Show(Language.Translate(39343), Language.Translate(37735), MessageButton.YesNo, MessageImage.Exclamation);
            }

            if (messageResult == MessageResult.Yes && MessageDispatcher.Show(Language.Translate(36339), string.Empty, MessageButton.YesNo, MessageImage.Question, MessageResult.Yes) == MessageResult.Yes)
            {
                try
                {
                    if (_presenter.Delete(_bankRemittance))
                    {
                        Init(true);
                    }
                }
                catch (Exception ex)
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(34080), ex.Message);
                }
            }
        }

        /// <summary>
        /// Menu entry; saving from the menu resets the screen to a new remittance afterwards.
        /// </summary>
        private void SaveDocument(RalnoRa.Framework.CommandParameter obj)
        {
            SaveDocument(saveAndInit: true);
        }

        /// <summary>
        /// Refuses deleted remittances and those without a checked receipt, and copies the selected
        /// instrument code in before saving. On success, saveAndInit true starts a new remittance
        /// while false keeps the saved one for the caller. Returns whether the save succeeded.
        /// </summary>
        private bool SaveDocument(bool saveAndInit)
        {
            if (_bankRemittance.Deleted)
            {
                MessageDispatcher.ViewMessage(
                    ViewMessageImage.Warning,
                    Language.Translate(36335),
                    Language.Translate(34078));
                return false;
            }

            if (!VerifyExistenceReceipts())
            {
                // O documento tem que ter pelo menos um recibo.
                MessageDispatcher.ViewMessage(
                    ViewMessageImage.Warning,
                    Language.Translate(36335),
                    Language.Translate(36340));
                return false;
            }

            _bankRemittance.LocalInstrumentCode = _selectedInstrumentCode;
            if (_presenter.Save(_bankRemittance))
            {
                MessageDispatcher.ViewMessage(
                    Language.Translate(36341),
                    Language.Translate(36342));

                if (saveAndInit)
                {
                    Init(true);
                }
                return true;
            }
            else
            {
                MessageDispatcher.ViewMessage(
                    ViewMessageImage.Warning,
                    Language.Translate(36343),
                    Language.Translate(36344));

                return false;
            }
        }

        /// <summary>
        /// Drops any unsaved changes by starting a blank new remittance.
        /// </summary>
        private void ResetDocument(RalnoRa.Framework.CommandParameter obj)
        {
            Init(true);
        }

        /// <summary>
        /// Fetches candidate receipts only for a new remittance with a bank selected, filtered by
        /// the due-date window, bank and instrument code. The fetched list replaces the current
        /// one, so receipts added by hand are lost.
        /// </summary>
        private void VerifyReceipts(RalnoRa.Framework.CommandParameter obj)
        {
            if (_bankRemittance.Deleted)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(36335), Language.Translate(34078));
                return;
            }

            if (BankId == 0)
            {
                // Deve seleccionar uma conta Bancária.
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(36335), Language.Translate(39344));
                return;
            }

            if (_bankRemittance.IsNew)
            {
                _bankRemittance.ListBankReceipt = _presenter.GetAllReceiptsToRemittance(_initialDate, _finalDate, _bankRemittance.BankId, _selectedInstrumentCode);
                RaisePropertyChanged("ListBankReceipt");
                RefreshGridHeaderIsChecked();

                if (_bankRemittance.ListBankReceipt.Count == 0)
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Information, Language.Translate(36012), Language.Translate(36013));
                    return;
                }
            }
            else
            {
                // A remessa já se encontra gravada.
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(36335), Language.Translate(36345));
            }
        }

        /// <summary>
        /// An action of "print" prints a saved remittance with options from the view; any other
        /// action previews one layout chosen from the type entity. ReportLayout is parsed as a
        /// Guid; a non-empty Guid picks that layout, and an empty or unparsable value falls back to
        /// the default layout for BankRemittance.
        /// </summary>
        private void PrintReceipt(RalnoRa.Framework.CommandParameter param)
        {
            PrintLayoutOptsRequestEventArgs args = null;
            LayoutPresenter layPres = new LayoutPresenter();
            if (param.Action == "print")
            {
                if (_bankRemittance.IsNew)
                {
                    // A remessa ainda não está gravada.
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(36335), Language.Translate(36346));
                    return;
                }

                // Impressão.                
                args = OnPrintLayoutOptsRequest();
            }
            else
            {
                // Previsa. Não necessita saber quais as instâncias/Layouts a imprimir
                args = new PrintLayoutOptsRequestEventArgs(Utils.Extensions.GetLayoutPath(this.ModelType));
                args.Handled = true;
                args.PrintLayoutOpts = new List<PrintLayoutOpt>();
                Guid myLayoutGuid;
                PrintLayoutOpt printLayoutOpt = new PrintLayoutOpt(_bankRemittance.TypeEntity.Instances, null, null, true);
                if (Guid.TryParse(_bankRemittance.TypeEntity.ReportLayout, out myLayoutGuid))
                {
                    if (myLayoutGuid != Guid.Empty)
                    {
                        printLayoutOpt.Layout = layPres.GetLayout(myLayoutGuid);
                    }
                    else
                    {
                        printLayoutOpt.Layout = layPres.GetLayout(typeof(BankRemittance));
                    }
                }
                else
                {
                    printLayoutOpt.Layout = layPres.GetLayout(typeof(BankRemittance));
                }
                args.PrintLayoutOpts.Add(printLayoutOpt);
            }


            // For printing, Handled comes from the PrintLayoutOptsRequest handler; when it isn't
            // set nothing is printed.
            if (!args.Handled) return;

            try
            {
                // Each option can print to the printer and export to PDF at once; NumCopies is set
                // from the option's Instances before either.
                for (int i = 0; i < args.PrintLayoutOpts.Count; i++)
                {
                    Layout layout = args.PrintLayoutOpts[i].Layout;

                    PrintingSetting pst = Utils.Extensions.ToSettings(args.PrintLayoutOpts[i]);
                    if (param.Action == "print")
                    {
                        _bankRemittance.NumCopies = args.PrintLayoutOpts[i].Instances;
                        if (layout.Content == null)
                        {
                            layPres.FillContent(ref layout);
                        }

                        if (args.PrintLayoutOpts[i].PrintToPrinter)
                        {
                            pst.PrintMode = PrintingMode.Direct;
                            PrintEngine.Print<BankRemittance>(_bankRemittance, layout, pst);
                        }

                        if (args.PrintLayoutOpts[i].PrintToPdf)
                        {
                            FileChooserEventArgs fileArgs = new FileChooserEventArgs(FileChooserEventArgs.FileChooserAction.Save);
                            fileArgs.Filter = string.Format("{0} (.pdf)|*.pdf|All Files (*.*)|*.*", Language.Translate(31817));
                            // Example: identifier "RM 1/23" suggests the file name "RM_1-23.pdf".
                            fileArgs.Filename = _bankRemittance.DocumentIdentifier.Replace('/', '-').Replace(' ', '_') + ".pdf";
                            fileArgs.Title = Language.Translate(31818);
                            MainWindowViewModel.ShowFileChooserDialog(this, fileArgs);
                            if (fileArgs.Handled)
                            {
                                PrintingSetting psExport = new PrintingSetting
                                {
                                    PrintMode = PrintingMode.PdfExport,
                                    LayoutName = fileArgs.Filename,
                                    CopyNumber = _bankRemittance.NumCopies
                                };
                                PrintEngine.Export<BankRemittance>(_bankRemittance, layout, psExport);
                            }
                        }
                    }
                    else
                    {
                        // Previews always run as a single copy.
                        _bankRemittance.NumCopies = 1;
                        pst.PrintMode = PrintingMode.Preview;
                        PrintEngine.Print<BankRemittance>(_bankRemittance, layout, pst);
                    }

                }
            }
            catch (Exception ex)
            {
                string caption = Language.Translate(30393);
                MessageDispatcher.Show(caption + ": " + ex.Message, caption, MessageButton.OK, MessageImage.Error, MessageResult.OK);
            }
        }

        /// <summary>
        /// With no subscriber it returns a message holding only the layout path. Otherwise it
        /// pre-fills the default layout, instance count, e-mail and PDF flags from the type entity,
        /// raises the event and returns the same object.
        /// </summary>
        private PrintLayoutOptsRequestEventArgs OnPrintLayoutOptsRequest()
        {
            PrintLayoutOptsRequestEventArgs message = new PrintLayoutOptsRequestEventArgs(Utils.Extensions.GetLayoutPath(this.ModelType));
            if (PrintLayoutOptsRequest != null)
            {
                LayoutPresenter lp = new LayoutPresenter();
                Guid myLayoutGuid;
                if (Guid.TryParse(_bankRemittance.TypeEntity.ReportLayout, out myLayoutGuid))
                {
                    if (myLayoutGuid != Guid.Empty)
                    {
                        message.DefaultLayout = lp.GetLayout(myLayoutGuid);
                    }
                    else
                    {
                        message.DefaultLayout = lp.GetLayout(typeof(BankRemittance));
                    }
                }
                else
                {
                    message.DefaultLayout = lp.GetLayout(typeof(BankRemittance));
                }

                message.Instances = _bankRemittance.TypeEntity.Instances;
                message.SendToMail = _bankRemittance.TypeEntity.SendEmail;
                message.PrintToPdf = _bankRemittance.TypeEntity.KeepPDF;

                PrintLayoutOptsRequest(this, message);
            }

            return message;
        }

        /// <summary>
        /// Opens panel settings for the view id that CreateMenu put in ExtraData.
        /// </summary>
        private void ShowPanelsConfiguration(RalnoRa.Framework.CommandParameter parameter)
        {
            if (parameter != null && parameter.ExtraData != null)
            {
                MainWindowViewModel.ShowPanelConfiguration(this, parameter.ExtraData);
            }
        }

        private void CloseView(RalnoRa.Framework.CommandParameter obj)
        {
            RaiseViewClosureRequest(false);
        }

        /// <summary>
        /// Appends the "PreviewLayout" shortcut text to the given button's caption and returns that
        /// same instance.
        /// </summary>
        private MenuButton CreatePrintPreviewButton(MenuButton button)
        {
            MenuButton mb = button;
            mb.Caption = mb.Caption + Utils.Utils.GetCommandShortcutCaption(WindowTypes.None, "PreviewLayout");
            return mb;
        }

        /// <summary>
        /// Every menu command registered through the base class is always enabled; only the preview
        /// commands use CanExecuteOption.
        /// </summary>
        protected override bool CanExecute(CommandParameter param)
        {
            return true;
        }

        public override PresenterBase BasePresenter
        {
            get { return _presenter; }
        }

        public override object BaseModel
        {
            get { return this.Model; }
        }

        #endregion
    }
}
