/*
 * Exposes an item-transaction document (sales, purchase or stock) to a view by wrapping a
 * SalesDocumentPresenter, whose CurrentDocument serves as the model rather than any copy held
 * here. The presenter's document type decides which entity type is reported and, with the document
 * nature and the configured document types, which title is shown. Command availability goes
 * through CanExecute: the user's action permission is checked first, then the document action
 * permission, then a rule for each action based on the document's state (new, closed, deleted,
 * fiscal, stock flow). The menu is built on first access, and many public events and delegate
 * fields let the view supply dialogs, printing, imports and other requests.
 */
#define CODE_ANALYSIS
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Linq;
using System.Web;
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.Entities.IAInvoiceImporter;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Reports;
using RalnoRa.License;
using RalnoRa.Plugins.Manager;
using RalnoRa.Presenter;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Utils.Printing;
using RalnoRa.GC.Printing;
using RalnoRa.PosDevices;
using Newtonsoft.Json;
using System.Threading;
using RalnoRa.GC.Core.Model;
using System.Collections.ObjectModel;

namespace RalnoRa.GC.Core.ViewModel
{
    public partial class SalesDocumentViewModel : RalnoRa.Framework.ViewModelBase<RalnoRa.Entities.ItemTransactionDocument>, IDataErrorInfo, ISubscriber, ICachedViewModel
    {
        RalnoRa.GC.Core.Presenter.UserPresenter _userPresenter = new RalnoRa.GC.Core.Presenter.UserPresenter();
        EntityExtensionManager<RalnoRa.Entities.ItemTransactionDocument> _extensionManager = new EntityExtensionManager<RalnoRa.Entities.ItemTransactionDocument>();
        /// <summary>
        /// The cloned database object is handed to the presenter created by the parameterless
        /// constructor.
        /// </summary>
        RalnoRa.Data.DbUniversal _context = RalnoRa.Data.Db.CurrentDatabase.Clone();
        ObservableCollection<RalnoRa.Framework.Column> _tableResumeTaxColumns;
        RalnoRa.Entities.DocumentNature _nature;
        List<RalnoRa.Entities.XConfigDocumentsTypesBE> _documentsTypesList;
        Dictionary<string, string> _documentsTypesKeyIdList;
        List<string> _completeDocumentsTypesKeyIdList;
        List<RalnoRa.Entities.XConfigDocumentsSeriesBE> _documentsSeriesList;
        List<string> _documentsSeriesIdList;
        ObservableCollection<RalnoRa.Framework.DetailDescriptor> _detailDescriptors = new ObservableCollection<RalnoRa.Framework.DetailDescriptor>();
        private int _currentDetailDescriptors = 0;
        Dictionary<string, RalnoRa.Entities.ExtraTablesAndFieldsSettings> _selectedDetailRelatedExtraTables = new Dictionary<string, RalnoRa.Entities.ExtraTablesAndFieldsSettings>();
        Dictionary<string, RalnoRa.Entities.ExtraFieldsRegistry> _selectedDetailRelatedRegistries = new Dictionary<string, RalnoRa.Entities.ExtraFieldsRegistry>();
        Dictionary<string, string> _countries = null;
        bool _accountIsVisible = true;
        List<TempTicket> _tempTickets = new List<TempTicket>();
        RalnoRa.Presenter.PaymentDetailsPresenter _paymentDetailsPresenter;
        RalnoRa.Entities.InvoicePaymentDetailsBE _paymenDetail;

        bool _resetDoc = true;

        DelegateCommand<CommandParameter> _editItem, _deleteRow, _addressIdUp, _addressIdDown, _findAddress;
        DelegateCommand<CommandParameter> _loadPlaceAddressIdUp, _loadPlaceAddressIdDown, _findLoadPlaceAddress;
        DelegateCommand<CommandParameter> _unLoadPlaceAddressIdUp, _unLoadPlaceAddressIdDown, _findUnLoadPlaceAddress;
        DelegateCommand<CommandParameter> _refDocCommand, _loadSuspended, _loadAdvancement, _submitInvoice, _editBatchesCommand, _editSerialNumbersCommand;
        DelegateCommand<CommandParameter> _ccReader;
        DelegateCommand<CommandParameter> _geoVatLocalizer;

        public event System.EventHandler<RequestDocumentEventArgs> RequestDocument;
        public event System.EventHandler<DetailUpdatedEventArgs> NewDetailInitialized;
        public event System.EventHandler BeforeSave;
        public event System.EventHandler BeforeApplyToCovenant;
        public event System.EventHandler AfterSave;
        public event System.EventHandler AfterPrint;
        public event System.EventHandler DocumentFinished;
        public event System.EventHandler<DocumentInitializeEventArgs<ItemTransactionDocument>> DocumentInitialized;
        public event System.EventHandler EntityChange;
        public event System.EventHandler UpdateSourceBindings;
        public event System.EventHandler<ImportRequestEventArgs> ImportItemsRequest;
        public event System.EventHandler<ProgressBarEventArgs> ProgressBarImportRequest;
        public event System.EventHandler<EventArgs> ProgressBarImportCloseRequest;
        /// <summary>
        /// A plain public delegate field rather than an event, so outside code can replace every
        /// handler with a single assignment and can invoke it directly; the same holds for the
        /// other public delegate fields in this class.
        /// </summary>
        public System.EventHandler ShowTabOrderSetup;
        public event System.EventHandler<EditCurrentItemEventArgs> EditCurrentItemModePos;
        public event System.EventHandler<EventArgs> ShowSwiftImportRequest;
        public System.EventHandler<OfferTicketPrintArgs> PrintOfferTicketRequest;
        public System.EventHandler<RalnoRa.Business.EntityWarningMessageEventArgs> SendCustomEmailRequest;
        public event System.EventHandler<ShowScannerRequestEventArgs> ShowScannerRequest;
        public System.EventHandler<CashMachineReturnArgs> CashDroRequest;
        public event System.EventHandler<EditCurrentItemEventArgs> OnRequestCancelRowEdit;
        public System.EventHandler<RequestProfitFunctionEventArgs> ProfitFunctionRequest;
        public System.EventHandler<RalnoRa.Entities.IAInvoiceImporter.Response<ItemRequestEventArgs>> OnRequestIaDocumentImport;
        public event System.EventHandler RefreshExtraTablesPanelVisibility;

        CovenantsAgreement _agreement;
        ObservableCollection<ExtraTablesAndFieldsSettings> _extraHeaderTablesSettings;
        ObservableCollection<ExtraTablesAndFieldsSettings> _extraDetailTablesSettings;
        ExtraTablesAndFieldsSettings _selectedHeaderRelatedExtraTable;
        ExtraFieldsRegistry _selectedHeaderRelatedRegistry;
        int _selectedHeaderRegistryId;
        SalesDocumentExtraFieldsData _headerExtraFields;
        SalesDocumentDetailExtraFieldsData _detailExtraFields;
        Dictionary<string, ExtraFieldsViewModel> _headerExtraFieldsViewModels;
        Dictionary<string, ExtraFieldsViewModel> _detailsExtraFieldsViewModels;

        ExtraTablesAndFieldsSettings _selectedDetailRelatedExtraTable;
        ExtraFieldsRegistry _selectedDetailRelatedRegistry;
        int _selectedDetailRegistryId;

        bool _forCovenantEdition = false;
        bool _isReplacementDocument = false;
        bool _stockFieldsIsVisible = false;
        bool _saved;
        bool _showDestinationWarehouse;

        public System.EventHandler<RequestEventArgsViewModel> RequestPDTDocumentDefinition;
        public System.EventHandler<RequestSelectPDTFileEventArgs> RequestSelectPDTFile;
        public System.EventHandler ManageEntityFilterRulesRequest;
        public System.EventHandler ApplyEntityFilterRulesRequest;
        public System.EventHandler<EventArgs> DateFilterRequest;
        public System.EventHandler<UIElementVisibleRequestEventArgs> IsUIElementVisibleRequest;
        public System.EventHandler<NumericRequestEventArgs> NumericDataRequest;
        public System.EventHandler<EditCurrentItemEventArgs> OnRequestReference;
        string _settingsViewId;
        bool _cached;

        ObservableCollection<ItemPricesInfo> _currentDetailPriceInfo = new ObservableCollection<ItemPricesInfo>();

        /// <summary>
        /// These field initializers run once for each instance, so the translated texts are fixed
        /// in the language active when the view model is constructed.
        /// </summary>
        protected string print_message = Language.Translate(30388);
        protected string print_message_caption = Language.Translate(30389);
        protected string print_message_layout = Language.Translate(38133);

        public bool SuppressWaitingDialog
        {
            get;
            set;
        }

        /// <summary>
        /// A new Guid for each instance, so no two view models share the same subscriber key.
        /// </summary>
        string _subscriberKey = Guid.NewGuid().ToString();

        /// <summary>
        /// Built as an array literal and turned into a List, so the set of subscribed types can
        /// still be changed at run time.
        /// </summary>
        List<System.Type> _subscribingTypes = new System.Type[] {
                typeof(Layout),
                typeof(RalnoRa.Entities.ExtraTablesAndFieldsSettings),
                typeof(RalnoRa.Entities.TaxFreeSettings),
                typeof(RalnoRa.Entities.XConfigDocumentsTypesBE),
                typeof(ObservableCollection<ItemSupplier>)
            }.ToList();

        /// <summary>
        /// Type.Name gives the short class name without its namespace, so this set holds plain
        /// names such as "ItemBE".
        /// </summary>
        HashSet<string> _extraTableTypes = new HashSet<string> {
                typeof(ItemBE).Name,
                typeof(Entity).Name,
            };

        /// <summary>
        /// No document is stored here; the model is always whatever document the presenter
        /// currently holds, so it changes as soon as the presenter loads another one.
        /// </summary>
        public override RalnoRa.Entities.ItemTransactionDocument Model
        {
            get { return _presenter.CurrentDocument; }
        }

        public DigitalArchiveEntity ModelDigitalArchive
        {
            // A new DigitalArchiveEntity is built on every read and is never cached. Its KeyId is
            // the document Guid as a string and its Description is the DocumentIdentifier.
            get
            {
                DigitalArchiveEntity entity = new DigitalArchiveEntity();
                entity.KeyId = _presenter.CurrentDocument.Guid.ToString();
                entity.Description = _presenter.CurrentDocument.DocumentIdentifier;
                return entity;
            }
        }

        SalesDocumentPresenter _presenter;
        public override RalnoRa.Framework.PresenterBase<RalnoRa.Entities.ItemTransactionDocument> Presenter
        {
            get
            {
                return this._presenter;
            }
        }

        /// <summary>
        /// Returns the same presenter instance as Presenter and BasePresenter, typed as
        /// SalesDocumentPresenter so callers can reach its members without casting.
        /// </summary>
        public SalesDocumentPresenter PresenterRetail
        {
            get
            {
                return this._presenter;
            }
        }

        public override System.Type ModelType
        {
            get
            {
                // A missing presenter falls back to the base entity type, and so does any document
                // type other than the three tested below, such as NotDefined from the
                // parameterless constructor.
                if (this._presenter == null) return typeof(RalnoRa.Entities.ItemTransactionDocument);
                if (this._presenter.DocumentType == EDocumentType.Sales) return typeof(RalnoRa.Entities.SalesDocument);
                if (this._presenter.DocumentType == EDocumentType.Purchase) return typeof(RalnoRa.Entities.PurchaseDocument);
                if (this._presenter.DocumentType == EDocumentType.Stock) return typeof(RalnoRa.Entities.StockDocument);
                return typeof(RalnoRa.Entities.ItemTransactionDocument);
            }
        }

        public override string Title
        {
            get
            {
                // When no nature is set, Sales gets a fixed translated title. A Stock document
                // with a type entity gets a generic translated title when more than one document
                // type is configured, and otherwise the description of its own type. Every other
                // case gets another translated title. The Stock branch reads _documentsTypesList,
                // so that list has to be set before Title is read.
                if (this._nature == null)
                {
                    if (_presenter.DocumentType == EDocumentType.Sales)
                        return Language.Translate(31110);
                    else if (_presenter.DocumentType == EDocumentType.Stock
                        && _presenter.CurrentDocument != null
                        && _presenter.CurrentDocument.TypeEntity != null)
                    {
                        if (_documentsTypesList.Count > 1)
                            return Language.Translate(32142);
                        return _presenter.CurrentDocument.TypeEntity.Description;

                    }
                    else
                        return Language.Translate(35597);
                }
                else
                {
                    // With a nature set, stock documents use their type description. Other
                    // documents search the natures of their document type in the global list for
                    // one whose KeyId equals the document's InvoiceType, and fall back to the
                    // nature's short description when none matches.
                    if (_presenter.DocumentType == EDocumentType.Stock)
                        return _presenter.CurrentDocument.TypeEntity.Description;
                    foreach (var n in RalnoRa.Utils.GlobalVars.GlobalListDocumentTypes2[_presenter.CurrentDocument.TypeEntity.DocumentType].DocumentNatures.ToList())
                        if (n.KeyId == _presenter.CurrentDocument.InvoiceType)
                            return n.Description;

                    return this._nature.ShortDescription;
                }
            }
        }

        MenuGroups _menu;
        MenuGroup _lockUnlockGroup;
        MenuButton _lockButton;
        MenuButton _unlockButton;
        MenuGroup _printGroup;
        MenuButton _distributeCostsMB;
        MenuButton _reverseDistributeCostsMB;
        public override MenuGroups Menu
        {
            get
            {
                // The menu is built lazily, so CreateMenu has to assign _menu; otherwise it runs
                // again on each read.
                if (_menu == null)
                    CreateMenu();

                return _menu;
            }
        }

        /// <summary>
        /// Checks run in a fixed order. A null parameter always enables the command, a missing
        /// presenter disables it, and both permission checks must pass before the switch is
        /// reached. Actions not listed below are enabled by default.
        /// </summary>
        protected override bool CanExecute(CommandParameter param)
        {
            if (param == null) return true;
            if (_presenter == null) return false;
            if (!SystemSettings.CurrentUser.CheckActionPermission(param.Action)) return false;
            if (!CheckDocumentActionPermission(param.Action)) return false;

            switch (param.Action)
            {

                case "savecredit":
                case "save":
                    // Both save actions depend only on the Success flag of the presenter's save
                    // check.
                    return _presenter.CanSaveDocument().Success;
                case "distributeCosts":
                    return !this.IsNew && !this.CurrentDocument.Deleted;
                case "print":
                    return CanPrintDocument();
                case "delete":
                    return _presenter.ValidateDeletion(false);
                case "duplicate":
                    return !_presenter.CurrentDocument.IsNew;
                case "profitFunction":
                    return CanViewCostPrice;
                case "origin":
                    return DocumentEditionEnabled && _presenter.CanAskForOrigins();
                case "conversion":
                    return DocumentEditionEnabled && _presenter.CanAskForConversion();
                case "convertTo":
                    // Conversion needs a type that allows it and a document that is already saved,
                    // and it is refused as soon as any payment document exists. A null or empty
                    // payment list counts as none.
                    return CurrentDocument.TypeEntity.CanBeConverted() && !_presenter.CurrentDocument.IsNew && (_presenter.PaymentDocuments == null || _presenter.PaymentDocuments.Count == 0);
                case "returnGoods":
                    // Returning goods is offered only while a fiscal sale document is still
                    // unsaved.
                    return _presenter.CurrentDocument.IsNew && _presenter.CurrentDocument.IsFiscalSaleDocument(false);
                case "refundTo":
                    return CurrentDocument.TypeEntity.CanBeConverted() && !_presenter.CurrentDocument.IsNew;
                case "copy":
                case "importPDT":
                    return DocumentEditionEnabled;
                case "automaticConversion":
                    return DocumentEditionEnabled && _presenter.CanAskForConversion();
                case "email":
                    return CanPrintDocument();
                case "saveSuspended":
                    // Suspending needs a document that could be saved and that has not been saved
                    // yet.
                    return _presenter.CanSaveDocument().Success && _presenter.CurrentDocument.IsNew;
                case "printTickets":
                    return (CurrentDocument.TypeEntity.IsFiscalSaleDocument(false));
                case "lock":
                    // Lock and unlock mirror each other. Both need a saved, non-deleted document:
                    // an open one can be locked, and a closed one can be unlocked.
                    return ((!_presenter.CurrentDocument.Closed) && (!_presenter.CurrentDocument.IsNew) && (!_presenter.CurrentDocument.Deleted));
                case "unlock":
                    return ((_presenter.CurrentDocument.Closed) && (!_presenter.CurrentDocument.IsNew) && (!_presenter.CurrentDocument.Deleted));
                case "addressIdUp":
                    return CanChangeAddressIdUp(null);
                case "addressIdDown":
                    return CanChangeAddressIdDown(null);
                case "findAddress":
                    return CanFindAddress(null);
                case "ImportInventoryCount":
                    // Importing an inventory count needs an editable document whose stock flow is
                    // not Loss and protection that has not expired.
                    return DocumentEditionEnabled
                        && CurrentDocument.TypeEntity.StockFlow != (int)RalnoRa.Entities.StockFlow.Loss
                        && !SolroMex.IsActiveProtectionExpired;
                case "setTaxFree":
                    return TaxFreeCanBeSet;
                case "showStockDeviation":
                    // Stock deviation applies only to the Inventory and Loss stock flows.
                    return CurrentDocument.TypeEntity.StockFlow == (int)StockFlow.Inventory || CurrentDocument.TypeEntity.StockFlow == (int)StockFlow.Loss;
                case "ExportCiusPT":
                    return !this._presenter.CurrentDocument.IsNew && !this._presenter.CurrentDocument.Deleted;
                case "ExportGroup":
                case "InsertStockableItemsWizard":
                case "xml":
                case "csv":
                case "XLS":
                case "ImportFromReport":
                    return DocumentEditionEnabled;
                default:
                    return true;
            }
        }

        public override bool IsDirty()
        {
            try
            {
                // The document counts as dirty only when it has details. Any exception, for
                // example a null manager or document, is treated as not dirty.
                return _presenter.SalesManager.CurrentDocument.HasDetails(_forCovenantEdition);
            }
            catch
            {
                return false;
            }
        }

        public bool HeaderFieldsEnabled
        {
            // Header fields are read-only while the document is edited for a covenant.
            get { return !_forCovenantEdition; }
        }

        public bool AccountIsVisible
        {
            get { return _accountIsVisible; }
        }

        public bool StockFieldsIsVisible
        {
            get { return _stockFieldsIsVisible; }
        }

        public bool IsStockTransfer
        {
            get
            {
                // Reading this property has a side effect: for a stock document whose flow is not
                // Transfer, it sets DestinationWarehouseId back to 0 on every read and returns
                // false. Every non-stock document returns true.
                if ((this._presenter.DocumentType == EDocumentType.Stock) && (this._presenter.CurrentDocument.TypeEntity.StockFlow != (int)StockFlow.Transfer))
                {
                    DestinationWarehouseId = 0;
                    return false;
                }
                else
                    return true;
            }
        }

        public bool HasAtDocCode
        {
            // True when the document has a non-empty ATDocCodeId; null and "" both give false.
            get { return !string.IsNullOrEmpty(_presenter.CurrentDocument.ATDocCodeId); }
        }

        private bool CanPrintDocument()
        {
            // Printing is refused, in this order, for a series billed from the UrsusScoobot
            // source, for an unsaved document and when there are no layouts. A null or empty
            // layout list blocks printing.
            if (_presenter.CurrentDocument.SeriesEntity != null && CurrentDocument.SeriesEntity.SourceBilling == (int)SourceBilling.UrsusScoobot)
                return false;
            if (this._presenter.CurrentDocument.IsNew) return false;
            if (_layouts == null || _layouts.Count == 0) return false;
            return true;
        }

        public bool CanChangePaymentType
        {
            get
            {
                // The payment type is locked only when the document is already saved and
                // certification mode is on; in every other case it can be changed.
                if(!_presenter.CurrentDocument.IsNew && RalnoRa.Utils.GlobalVars.XDRetailCertificationMode)
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// For each detail with references, this adds up the quantities of references that have the
        /// given relation type and point back to that detail's Guid. The detail is pending while
        /// that sum is below its own quantity. For example, a detail of 10 with matching references
        /// of 4 and 2 gives 6 &lt; 10, so it is pending. Details with null references are skipped,
        /// and once one detail is pending the || skips the Sum for the remaining ones.
        /// </summary>
        private bool HasPendingConvertions(DocumentRelationType relationType)
        {
            bool result = false;
            foreach (var detail in _presenter.CurrentDocument.Details)
                if (detail.DetailReferences != null)
                    result = result || (detail.DetailReferences.Sum(x => (x.RelationType == relationType && x.OriginBodyGuid == detail.Guid) ? x.Quantity : 0)) < detail.Quantity;

            return result;
        }

        #region Layout
        List<Layout> _layouts;
        #endregion Layout

        /// <summary>
        /// Verifica se está a ser editado o documento com o Guid
        /// passado por parâmetro
        /// </summary>
        /// <param name="KeyId">Guid do documento</param>
        /// <returns>Verdadeiro se estiver a ser editado ou falso caso o contrário</returns>
        public override bool EntityIsBeingEdited(object KeyId)
        {
            try
            {
                // A KeyId that is not a string throws InvalidCastException here, which the catch
                // turns into false.
                string entityKeyId = (string)KeyId;
                // Guid.ToString() gives the lowercase hyphenated form, so a KeyId written in
                // uppercase or with braces will not match. A null CurrentDocument throws at this
                // line and also ends up as false.
                string documentGuid = this._presenter.CurrentDocument.Guid.ToString();
                return _presenter.CurrentDocument != null && documentGuid == entityKeyId;
            }
            catch
            {
                return false;
            }
        }


        public override RalnoRa.Framework.PresenterBase BasePresenter
        {
            get
            {
                return _presenter;
            }
        }

        public override object BaseModel
        {
            get
            {
                return _presenter.CurrentDocument;
            }
        }

        public PaymentDetailsPresenter PaymentDetailsPresenter
        {
            get
            {
                return _paymentDetailsPresenter;
            }
            set
            {
                _paymentDetailsPresenter = value;
            }
        }

        public SalesDocumentViewModel()
        {
            // With no arguments the presenter starts with the NotDefined type and an empty
            // DocumentNature on the cloned context, so ModelType reports the base entity type.
            _presenter = new SalesDocumentPresenter(_context, EDocumentType.NotDefined, new DocumentNature());
            _paymentDetailsPresenter = new PaymentDetailsPresenter();
        }

        /// <summary>
        /// Delegates to the full constructor with a Neutral stock flow and no view id.
        /// </summary>
        public SalesDocumentViewModel(EDocumentType DocType, string NatureKeyId) : this(DocType, NatureKeyId, RalnoRa.Entities.StockFlow.Neutral, false, null, true)
        {
        }

        public SalesDocumentViewModel(EDocumentType DocType, string NatureKeyId, string viewId) : this(DocType, NatureKeyId, RalnoRa.Entities.StockFlow.Neutral, false, viewId, true)
        {
            // Runs after the chained constructor has finished, so this setting overrides any value
            // that constructor assigned.
            base.AllowMultipleInstances = false;
        }

        #region Extra Fields
        private bool _headerPresenter = false;
        private bool _detailPresenter = false;

        #endregion

        RalnoRa.Entities.ItemTransactionDocument _previousDocument;

        private bool _POSModeActive = false;
        /// <summary>
        /// The previous total, the paid amount and the change amount all start at zero.
        /// </summary>
        decimal _previousTotalAmount = 0, _paidAmount = 0, _changeAmount = 0;
        private bool _hasTaxIncludedPricesInfo;

        RalnoRa.Business.DocumentImporterManager _documentImporterManager;
        /// <summary>
        /// Being readonly, this manager can be assigned only here or in a constructor, and it keeps
        /// that instance for the object's lifetime.
        /// </summary>
        readonly RalnoRa.Business.ZENSALIAManager _zensaLiaManager;
        CancellationTokenSource _cancelTokenReverseDistributeCosts;
    }
}
