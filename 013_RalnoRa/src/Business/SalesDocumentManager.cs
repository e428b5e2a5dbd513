/*
 * Holds the state of one sales, purchase or stock document being edited. This part of the class
 * covers the current document, its type, series and number, its payment types and the grid columns
 * used for entry. Assigning CurrentDocument refreshes the cached state in a fixed order:
 * warehouses, pending counts, payment types, reference flags, bank receipt status, supplier data,
 * contracts, original dates, customer discount and, for saved documents, a snapshot of the
 * original. SetType and SetSeries resolve their entities from the global caches and fall back to
 * the database. Both then fetch the next number, which resets counts and tax-inclusion flags
 * through SetNumber. Most methods read _document directly, so a document must be assigned before
 * they are called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.License;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Business
{
    public partial class SalesDocumentManager : DocumentManager, IDisposable
    {
        /// <summary>
        /// Static, so once EnableExternalSourceBilling sets it, it applies to every instance in the
        /// process, not only the one that called it.
        /// </summary>
        private static bool _allowExternalSourceBilling;

        /// <summary>
        /// The placeholder payment type with Id 0 and the NA mechanism. BuildPaymentTypeList puts
        /// it first, so the list always has an entry for "no payment" even when the global list is
        /// empty.
        /// </summary>
        private RalnoRa.Entities.PaymentTypeBE _nullPayment = new RalnoRa.Entities.PaymentTypeBE { Id = 0, Description = Language.Translate(34139), PaymentMechanism = PaymentMechanism.NA.ToString() };
        public event EventHandler<ProgressBarEventArgs> ImportAuditFileProgress;
        /// <summary>
        /// Static event, so subscribers receive requests raised by any manager instance, not one
        /// particular document.
        /// </summary>
        public static event EventHandler<RetailSecondScreenEventArgs> SecondScreenDetailsAndTotalsRequest;

        public EventHandler<EntityWarningMessageEventArgs> ShowEntityWarningMessage;
        public EventHandler<NotifyRepeatedItemStockEventArgs> RequestNotifyRepeatedItemStock;
        public EventHandler<ItemBatchInfoEventArgs> RequestItemBatchInfo;
        public EventHandler<ItemSerialNumberInfoEventArgs> RequestItemSerialNumberInfo;
        public EventHandler<ItemContractDetailsSelectionEventArgs> RequestItemContractDetailsSelection;
        private SalesDocumentDetailManager _detailManager;
        private RalnoRa.Entities.ItemTransactionDocument _document;
        private RalnoRa.Entities.ItemBE _defaultItem;
        /// <summary>
        /// The customer's discount that new lines receive. The CurrentDocument setter sets it to 0
        /// unless the global CustomerLineDiscount option is on and the document has an entity.
        /// </summary>
        private decimal _customerLineDiscount;
        private RalnoRa.Entities.DocumentNature _saleNature;
        /// <summary>
        /// Cached results of CheckDocumentDestinations and CheckDocumentDistributeCost. They are
        /// recomputed only when CurrentDocument is assigned.
        /// </summary>
        private bool _docHasDestinations = false;
        private bool _docHasDistributeCosts = false;
        /// <summary>
        /// Set by CheckDocumentBankReceipts; Issued when no bank receipt is stored for the
        /// document.
        /// </summary>
        private RalnoRa.Utils.BankReceiptStatus _docReceiptStatus;
        private readonly RalnoRa.Entities.StockFlow _stockFlow;
        /// <summary>
        /// Taken from the terminal in the constructor, then replaced by the origin warehouse of the
        /// first detail when a document with details is assigned.
        /// </summary>
        private int _defaultWarehouseId;
        private DateTime _defaultTaxPointDate;
        private int _destinationWarehouseId;
        private PointSystemManager _pointsManager = new PointSystemManager();
        private List<RalnoRa.Entities.PaymentTypeBE> _paymentTypeList;
        private List<RalnoRa.Entities.ItemSupplier> _itemSupplierData;
        private OptionRepeatItemStock _repeatedStockOption;
        private bool _forExternalDocsIntegration;
        private bool _usePosMode = false;
        /// <summary>
        /// Pending-document counts for the entity. They are filled only for new documents and
        /// zeroed by SetNumber and by assigning an existing document.
        /// </summary>
        private int _suspendedDocumentCount = 0;
        private int _advancementDocumentCount = 0;
        /// <summary>
        /// Batch quantities of the saved version of the document, keyed with BatchStockKeyComparer.
        /// They are rebuilt from _originalDocument for documents that are not new.
        /// </summary>
        private Dictionary<BatchStockKey, decimal> _originalBatches = new Dictionary<BatchStockKey, decimal>(new BatchStockKeyComparer());
        /// <summary>
        /// Records a type applied through SetTempDefaultType, only when that call changed the type.
        /// </summary>
        private int _tempDefaultType = 0;
        /// <summary>
        /// Deep copy taken when an existing document is assigned, so later edits can be compared
        /// with what was loaded.
        /// </summary>
        private RalnoRa.Entities.ItemTransactionDocument _originalDocument;
        private bool _taxFreeActive;
        private TaxFreeSettings _taxFreeSettings;
        /// <summary>
        /// Dates captured when the document is assigned: the load place date, and the tax point
        /// date of the first detail when there is one.
        /// </summary>
        private DateTime _originalLoadPlaceDate;
        private DateTime _originalTaxPointDate;

        public EventHandler RefreshDetails;

        /// <summary>
        /// Switches on the static flag for all managers; nothing in this class switches it off.
        /// </summary>
        public static void EnableExternalSourceBilling()
        {
            _allowExternalSourceBilling = true;
        }

        public RalnoRa.Entities.ItemBE DefaultItem
        {
            get
            {
                return _defaultItem;
            }
        }

        public bool UsePosMode
        {
            get { return _usePosMode; }
            set { _usePosMode = value; }
        }

        /// <summary>
        /// Setting this property is the main entry point for loading a document; each step below
        /// reads the newly assigned _document.
        /// </summary>
        public RalnoRa.Entities.ItemTransactionDocument CurrentDocument
        {
            get
            {
                return _document;
            }
            set
            {
                _document = value;
                if (_document != null && _document.Details != null && _document.Details.Count > 0)
                {
                    // Origin and destination warehouses come from the first detail only; documents
                    // without details keep the previous values.
                    _defaultWarehouseId = _document.Details[0].OriginWarehouse;
                    _destinationWarehouseId = _document.Details[0].DestinationWarehouse;
                }

                // Pending counts matter only while creating a document. Advancement documents are
                // counted only for sales, and suspended documents for any type except stock.
                if (_document.IsNew)
                {
                    if (IsSale)
                    {
                        GetAdvancementDocumentCount(_document.EntityId);
                    }
                    else { _advancementDocumentCount = 0; }


                    if (!IsStock)
                    {
                        GetSuspendedDocumentCount(_document.EntityId);
                    }
                }
                else
                {
                    _advancementDocumentCount = 0;
                    _suspendedDocumentCount = 0;
                }

                TaxFreeDisable();

                // Rebuilt here because the allowed payment types depend on the new document's type
                // entity.
                BuildPaymentTypeList(true);

                CheckDocumentDestinations();

                CheckDocumentDistributeCost();

                CheckDocumentBankReceipts();

                LoadItemSupplierInfo(true);

                ApplyEntityContracts();

                // Kept so later date changes can be compared against the values the document was
                // loaded with.
                _originalLoadPlaceDate = _document.LoadPlaceDate;
                if (_document.Details?.Count > 0)
                {
                    _originalTaxPointDate = _document.Details[0].TaxPointDate;
                }

                if (RalnoRa.Utils.GlobalVars.GlobalXConfigBE.CustomerLineDiscount && _document.Entity != null)
                {
                    // An entity with KeyId "0" on a stock or purchase document gets no line
                    // discount; in every other case the entity's own Discount is used.
                    if (_document.Entity.KeyId == "0" && IsStockOrPurchaseDocument())
                    {
                        _customerLineDiscount = 0;
                    }
                    else
                    {
                        _customerLineDiscount = _document.Entity.Discount;
                    }
                }
                else { _customerLineDiscount = 0; }


                // Only saved documents get an original snapshot and batch quantities; a new
                // document keeps whatever these fields held before.
                if (!_document.IsNew)
                {
                    _originalDocument = _document.Clone(true, false, true);
                    _originalBatches = ItemTransactionValidator.GetOriginalDocumentBatches(_originalDocument);
                }

                HandleDiscountsTarget(_document.Entity);
                // Passes whether the document already has lines, so the detail manager can reset
                // its advanced discount settings accordingly.
                _detailManager.ResetAdvancedDiscountDetailSettings(_document.Details.Count > 0);
            }
        }

        /// <summary>
        /// Recomputes the original batch quantities from the stored snapshot. It does nothing for
        /// new documents or when no snapshot was taken.
        /// </summary>
        public void FillOriginalBatches()
        {
            if(!_document.IsNew && _originalDocument != null)
            {
                _originalBatches = ItemTransactionValidator.GetOriginalDocumentBatches(_originalDocument);
            }
        }

        public RalnoRa.Entities.ItemTransactionDocument OriginalDocument
        {
            get { return _originalDocument; }
        }

        public SalesDocumentDetailManager DetailManager
        {
            get
            {
                return _detailManager;
            }
            set
            {
                _detailManager = value;
            }
        }

        /// <summary>
        /// Builds a detail manager bound to this document manager with no data context, unlike the
        /// one the constructor creates with _context.
        /// </summary>
        public SalesDocumentDetailManager GetNewDetailManager(bool assign = false)
        {
            return new SalesDocumentDetailManager(this, assign, null);
        }

        public List<RalnoRa.Entities.ItemSupplier> ItemSupplierData
        {
            get { return _itemSupplierData; }
        }

        /// <summary>
        /// Returns 0 when there is no document or no salesman object, even if SalesManId holds a
        /// value.
        /// </summary>
        public int SalesmanId
        {
            get
            {
                if (_document != null && _document.SalesMan != null)
                {
                    return _document.SalesManId;
                }
                return 0;
            }
        }

        public string SalesmanName
        {
            get
            {
                if (_document != null && _document.SalesMan != null)
                {
                    return _document.SalesMan.Name;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// The salesman the point of sale shows: the document's, or else the logged-in user, who
        /// becomes the salesman when the document is validated.
        /// </summary>
        public int SalesmanIdPos
        {
            get
            {
                // Falls back to the logged-in user only when the document has no salesman; with no
                // logged-in user the result stays 0.
                if (SalesmanId != 0 || RalnoRa.Framework.SystemSettings.CurrentUser == null)
                {
                    return SalesmanId;
                }
                return RalnoRa.Framework.SystemSettings.CurrentUser.Id;
            }
        }

        /// <summary>
        /// Same fallback as SalesmanIdPos for the name: document salesman, then current user, then
        /// an empty string.
        /// </summary>
        public string SalesmanNamePos
        {
            get
            {
                if (_document != null && _document.SalesMan != null)
                {
                    return _document.SalesMan.Name;
                }
                return RalnoRa.Framework.SystemSettings.CurrentUser?.Name ?? string.Empty;
            }
        }

        public System.Drawing.Bitmap SalesmanPhoto
        {
            get { return _document?.SalesMan?.Picture; }
        }

        public System.Drawing.Bitmap CustomerPhoto
        {
            get { return _document?.Entity?.Picture; }
        }

        /// <summary>
        /// Order of preference: the document's close user, then the logged-in user, then 0.
        /// </summary>
        public int CloseUserId
        {
            get
            {
                if (_document != null && _document.CloseUserId != 0)
                {
                    return _document.CloseUserId;
                }
                if (RalnoRa.Framework.SystemSettings.CurrentUser != null && RalnoRa.Framework.SystemSettings.CurrentUser.Id != 0)
                {
                    return RalnoRa.Framework.SystemSettings.CurrentUser.Id;
                }
                return 0;
            }
        }

        public int SuspendedDocumentCount
        {
            get
            {
                return _suspendedDocumentCount;
            }
        }

        public int AdvancementDocumentCount
        {
            get
            {
                return _advancementDocumentCount;
            }
        }

        /// <summary>
        /// Returns the terminal read from the configuration, or a fresh terminal whose default
        /// warehouse is 0.
        /// </summary>
        public RalnoRa.Entities.TerminalBE CurrentTerminal
        {
            get
            {
                if (IniFile.TerminalConfiguration != null)
                {
                    return IniFile.TerminalConfiguration;
                }
                else
                {
                    //Nunca deve entrar aqui
                    return new TerminalBE { DefaultWarehouseId = 0 };
                }
            }
        }

        public int DefaultWarehouseId
        {
            get
            {
                return _defaultWarehouseId;
            }
            set
            {
                _defaultWarehouseId = value;
            }
        }

        public DateTime DefaultTaxPointDate
        {
            get { return _defaultTaxPointDate; }
            set { _defaultTaxPointDate = value; }
        }

        public int DestinationWarehouseId
        {
            get
            {
                return _destinationWarehouseId;
            }
            set
            {
                _destinationWarehouseId = value;
            }
        }

        public CustomerDisplayManager DisplayManager
        {
            get
            {
                return displayManager;
            }
        }

        public ItemContractManager ItemContractManager
        {
            get { return _itemContractManager; }
        }

        /// <summary>
        /// Chains to the two-argument constructor, so the full initialisation runs before the
        /// integration flag is set.
        /// </summary>
        public SalesDocumentManager(RalnoRa.Data.DbUniversal DataContext, RalnoRa.Entities.EDocumentType docType, bool forExternalDocsIntegration)
            : this(DataContext, docType)
        {
            _forExternalDocsIntegration = forExternalDocsIntegration;
        }

        private CustomerDisplayManager displayManager = new CustomerDisplayManager();
        private RalnoRa.Data.DbUniversal _context;
        private bool _allowPrintDocument = true;
        private System.Collections.ObjectModel.ObservableCollection<RalnoRa.Framework.Column> _columns;
        private AdvancedDiscountManager _discountsManager;
        private ItemContractManager _itemContractManager;
        private EInvoicingManager _invoicingManager;
        private bool _showChange;
        private ItemInsertionSettings.AllowDiscontinuedSetting _allowDiscontinuedItemSetting;

        /// <summary>
        /// Uses no sale nature and StockFlow.none, so SetType falls back to the first type of this
        /// DocType when a type id cannot be resolved.
        /// </summary>
        public SalesDocumentManager(RalnoRa.Data.DbUniversal DataContext, RalnoRa.Entities.EDocumentType docType)
            : this(DataContext, docType, null, RalnoRa.Entities.StockFlow.none)
        {
        }

        /// <summary>
        /// A sales manager whose document type comes later from Init (type and series ids).
        /// </summary>
        public SalesDocumentManager(RalnoRa.Data.DbUniversal DataContext)
            : this(DataContext, RalnoRa.Entities.EDocumentType.Sales)
        {
        }
        public SalesDocumentManager(RalnoRa.Data.DbUniversal DataContext, RalnoRa.Entities.EDocumentType docType, RalnoRa.Entities.DocumentNature SaleNature)
            : this(DataContext, docType, SaleNature, RalnoRa.Entities.StockFlow.none)
        {

        }
        /// <summary>
        /// Every other constructor ends up here; it runs after the field initialisers, such as the
        /// customer display manager and points manager.
        /// </summary>
        public SalesDocumentManager(RalnoRa.Data.DbUniversal DataContext, RalnoRa.Entities.EDocumentType docType, RalnoRa.Entities.DocumentNature SaleNature, RalnoRa.Entities.StockFlow stockFlow)
            : base(docType)
        {
            // The advanced discount manager exists only when the selective-discount module or the
            // loyalty system is active and the database is MySQL. Elsewhere DiscountsManager is
            // null and HandleDiscountsTarget skips its work.
            if (SolroMex.IsModuleActive(LicenseModules.DescontosSeletivosBackOffice) || GlobalVars.IsLoyaltySystemActive)
            {
                if (IniFile.DbType == DbTypes.MYSQL)
                {
                    _discountsManager = new AdvancedDiscountManager();
                }
            } 

            _saleNature = SaleNature;
            _stockFlow = stockFlow;
            _context = DataContext;
            // A new manager starts with the terminal's default warehouse and no destination
            // warehouse.
            _defaultWarehouseId = this.CurrentTerminal.DefaultWarehouseId;
            _destinationWarehouseId = 0;

            // The detail manager is created before the payment list and the default item, and gets
            // this manager and the data context.
            _detailManager = new SalesDocumentDetailManager(this, true, _context);
            if (SolroMex.IsModuleActive(LicenseModules.ContratosFornecedores))
            {
                _itemContractManager = new ItemContractManager(_context);
            }
            
            // No document is assigned yet, so the move setting stays Both and the list holds the
            // placeholder plus every active global payment type; no change notification is raised.
            BuildPaymentTypeList(false);
            CreateNewDefaultItem();
            _invoicingManager = new EInvoicingManager(_context);
        }

        /// <summary>
        /// Rebuilds the payment type list from scratch on each call, with the placeholder always at
        /// index 0.
        /// </summary>
        private void BuildPaymentTypeList(bool notify)
        {
            _paymentTypeList = new List<RalnoRa.Entities.PaymentTypeBE>();

            _paymentTypeList.Add(this._nullPayment);

            DocMoveSetting docMove = DocMoveSetting.Both;
            if (_document != null && _document.TypeEntity != null)
            {
                // Invoice type "FR" forces the cashier list even when the move setting of the type
                // says otherwise.
                if (_document.TypeEntity.InvoiceType == "FR" || _document.TypeEntity.MoveSetting == (int)DocMoveSetting.Cashier)
                {
                    docMove = DocMoveSetting.Cashier;
                }
                else if (_document.TypeEntity != null && _document.TypeEntity.MoveSetting == (int)DocMoveSetting.CheckingAccount)
                {
                    docMove = DocMoveSetting.CheckingAccount;
                }
            }

            if (RalnoRa.Utils.GlobalVars.GlobalListPaymentType != null)
            {
                if (docMove == DocMoveSetting.Both)
                {
                    // Both: every active type. Cashier: active types that are not sent to the
                    // checking account. CheckingAccount: active types that are sent to the
                    // checking account or whose mechanism is RB, compared without case. For
                    // example, an active type with SendToCheckingAccount set appears under Both
                    // and CheckingAccount but not under Cashier.
                    _paymentTypeList.AddRange(RalnoRa.Utils.GlobalVars.GlobalListPaymentType.Where(x => !x.Inactive));
                }
                else if (docMove == DocMoveSetting.Cashier)
                {
                    _paymentTypeList.AddRange(RalnoRa.Utils.GlobalVars.GlobalListPaymentType.Where(x => !x.Inactive && !x.SendToCheckingAccount));
                }
                else if (docMove == DocMoveSetting.CheckingAccount)
                {
                    _paymentTypeList.AddRange(RalnoRa.Utils.GlobalVars.GlobalListPaymentType.Where(x => (x.SendToCheckingAccount || x.PaymentMechanism.Equals(PaymentMechanism.RB.ToString(), StringComparison.InvariantCultureIgnoreCase)) && !x.Inactive));
                }
            }
            // The constructor passes false; later rebuilds notify so bindings to PaymentTypeList
            // refresh.
            if (notify)
            {
                RaisePropertyChanged("PaymentTypeList");
            }
        }

        public List<RalnoRa.Entities.PaymentTypeBE> PaymentTypeList
        {
            get
            {
                return _paymentTypeList;
            }
        }

        public bool DocumentHasDestinations
        {
            get
            {
                return _docHasDestinations;
            }
        }

        /// <summary>
        /// True as soon as one reference starts from this document, ignoring loyalty-point origin
        /// links. Stops at the first match; an empty reference list gives false.
        /// </summary>
        private void CheckDocumentDestinations()
        {
            foreach (RalnoRa.Entities.DocumentReferenceBE item in _document.DocumentReferences)
            {
                if (item.OriginDocumentGuid == _document.Guid && item.RelationType != DocumentRelationType.LoyaltyPointsOrigin)
                {
                    _docHasDestinations = true;
                    return;
                }
            }
            _docHasDestinations = false;
        }

        public bool DocumentHasDistributeCosts
        {
            get
            {
                return _docHasDistributeCosts;
            }
        }

        /// <summary>
        /// True when any cost-distribution reference has this document as origin or destination, in
        /// either direction; otherwise false.
        /// </summary>
        public void CheckDocumentDistributeCost()
        {
            foreach (RalnoRa.Entities.DocumentReferenceBE item in _document.DocumentReferences)
            {
                if (item.OriginDocumentGuid == _document.Guid || item.DestinationDocumentGuid == _document.Guid)
                {
                    if (item.RelationType == DocumentRelationType.CostDistribution)
                    {
                        _docHasDistributeCosts = true;
                        return;
                    }
                }
            }
            _docHasDistributeCosts = false;
        }

        /// <summary>
        /// Looks up the stored bank receipt for the document's Guid through a provider built for
        /// this manager's document type.
        /// </summary>
        private void CheckDocumentBankReceipts()
        {
            BankReceiptProvider _bankReceiptProvider = new BankReceiptProvider(DocType, _context);
            BankReceipt bankReceipt = _bankReceiptProvider.Get(_document.Guid);
            _docReceiptStatus = BankReceiptStatus.Issued; // Para validar que tem o atributo preenchido caso não exista nada na base de dados
            if (bankReceipt != null)
            {
                _docReceiptStatus = bankReceipt.Status;
            }
        }

        public bool IsSale
        {
            get
            {
                return DocType == RalnoRa.Entities.EDocumentType.Sales;
            }
        }

        public bool IsPurchase
        {
            get
            {
                return DocType == RalnoRa.Entities.EDocumentType.Purchase;
            }
        }

        /// <summary>
        /// Unknown item codes on purchase documents become new items, built from the configured
        /// entity model, when item auto-creation is switched on.
        /// </summary>
        public bool AllowItemAutoCreation
        {
            get
            {
                return IsPurchase && GlobalVars.GlobalXConfigBE.OtherConfigurations.ItemAutoCreationSettings.Active;
            }
        }

        public bool IsStock
        {
            get
            {
                return DocType == RalnoRa.Entities.EDocumentType.Stock;
            }
        }

        /// <summary>
        /// Picks the quantity decimal places configured for sales, purchase or stock documents, and
        /// the general setting for any other type.
        /// </summary>
        public int DefaultQuantityDecimalPlaces()
        {
            if (IsSale)
            {
                return RalnoRa.Utils.GlobalVars.GlobalXConfigBE.OtherConfigurations.SalesQuantityDecimalsPlaces;
            }
            else if (IsPurchase)
            {
                return RalnoRa.Utils.GlobalVars.GlobalXConfigBE.OtherConfigurations.PurchaseQuantityDecimalsPlaces;
            }
            else if (IsStock)
            {
                return RalnoRa.Utils.GlobalVars.GlobalXConfigBE.OtherConfigurations.StockQuantityDecimalsPlaces;
            }

            return RalnoRa.Utils.GlobalVars.GlobalXConfigBE.OtherConfigurations.QuantityDecimalsPlaces;
        }

        public override bool SetType(int type)
        {
            return this.SetType(type, true);
        }

        /// <summary>
        /// Does nothing and returns false unless SetProperty returns true for the new type value.
        /// The type entity is resolved from the global cache first and then from the database.
        /// </summary>
        private bool SetType(int type, bool changeNumber)
        {
            int typeValue = _document.Type;
            if (SetProperty(ref typeValue, type))
            {
                RalnoRa.Entities.XConfigDocumentsTypesBE oldTypeEntity = _document.TypeEntity;

                _document.Type = typeValue;

                _document.TypeEntity = RalnoRa.Utils.GlobalVars.GlobalListXConfigDocumentsTypes.FirstOrDefault(x => x.Id == _document.Type);
                if (_document.TypeEntity == null)
                {
                    RalnoRa.Data.DocumentTypeProvider _documentTypeProvider = new RalnoRa.Data.DocumentTypeProvider(_context);
                    _document.TypeEntity = _documentTypeProvider.Get(_document.Type);
                }
                if (_document.TypeEntity == null)
                {
                    // Last resort when the id matches no type: the first type of this DocType
                    // whose invoice type equals the sale nature's KeyId, or the first type of this
                    // DocType. The document's Type is then replaced by that entity's Id, so it can
                    // differ from the requested one.
                    if (_saleNature != null)
                    {
                        _document.TypeEntity = RalnoRa.Utils.GlobalVars.GlobalListXConfigDocumentsTypes.FirstOrDefault(x => x.InvoiceType == _saleNature.KeyId && x.DocumentType == (int)DocType);
                    }
                    else
                    {
                        _document.TypeEntity = RalnoRa.Utils.GlobalVars.GlobalListXConfigDocumentsTypes.FirstOrDefault(x => x.DocumentType == (int)DocType);
                    }
                    _document.Type = _document.TypeEntity.Id;
                }

                // Payment mode and type are re-derived from the entity only when one is set and
                // its id is not "0".
                if (!string.IsNullOrWhiteSpace(_document.EntityId) && _document.EntityId != "0")
                {
                    SetPaymentModeAndType(_document.Entity, _document.TypeEntity.InvoiceType);
                }

                // The new type may change the move setting, which changes the allowed payment
                // types.
                BuildPaymentTypeList(true);

                //Se um documento for alterado de tipo, e houver alteração do stock flow ou do comportamento, os detalhes sem stock control ganham por diante essa alteração
                if (oldTypeEntity != null)
                {
                    if (oldTypeEntity.StockFlow != _document.TypeEntity.StockFlow || oldTypeEntity.StockBehaviour != _document.TypeEntity.StockBehaviour)
                    {
                        // Only a real change of stock flow or stock behaviour triggers this, and
                        // never on the first assignment, when there is no previous type entity.
                        UpdateDetailsStockControl();
                    }
                }

                if (changeNumber)
                {
                    DateTime createDate;
                    // A new type restarts numbering: the next number and its creation date come
                    // from the type and series pair.
                    SetNumber(GetNextNumber(_document.Type, _document.Series, out createDate));
                    SetCreateDate(createDate);
                    RaisePropertyChanged("CurrentDocument.CreateDate");
                }

                if (_document.TypeEntity.HasLoadPlace())
                {
                    // se tem load place, e o documento é new e não se encontra preenchido o load place preencher com a morada do cliente
                    if (_document.IsNew && _document.Address != null && (string.IsNullOrEmpty(_document.LoadPlace.Line1) || string.IsNullOrEmpty(_document.LoadPlace.City)))
                    {
                        // Only new documents with an address get a default place, and only when
                        // Line1 or City of the load place is empty. Depending on
                        // SwapLoadAndUnloadAddress the default fills the unload place instead.
                        if (SwapLoadAndUnloadAddress)
                        {
                            SetUnloadPlace(GetDefaultLoadPlaceAddress());
                        }
                        else
                        {
                            SetLoadPlace(GetDefaultLoadPlaceAddress());
                        }

                        // The load and unload dates are derived from the creation date plus the
                        // configured minutes; the third value returned is not applied here.
                        var (loadPlaceDate, unloadPlaceDate, loadDate) = CalculateLoadAndUnloadDates(_document.CreateDate, GlobalVars.GlobalXConfigBE.OtherConfigurations.LoadDateAdditionMinutes);
                        SetOriginalLoadPlaceDate(loadPlaceDate);
                        SetUnloadPlaceDate(unloadPlaceDate);
                    }
                }
                else
                {
                    // Types without a load place clear both addresses.
                    SetLoadPlace(new Address());
                    SetUnloadPlace(new Address());
                }

                RaisePropertyChanged("CurrentDocument.DocumentIdentifier");
                return true;
            }

            return false;
        }

        /// <summary>
        /// Re-applies the stock settings of the type to every line after a type change. Lines with
        /// components update only their components and keep their own settings.
        /// </summary>
        private void UpdateDetailsStockControl()
        {
            for (int i = 0; i < _document.Details.Count; i++)
            {
                var detail = _document.Details[i];

                if (detail.HasComponents && detail.Components?.Count > 0)
                {
                    foreach (var component in detail.Components)
                    {
                        // Only stock-controlled items that are not services take the type's flow
                        // and behaviour; the others get no flow and lose their stock data.
                        if (component.Item.StockControl && component.Item.ItemType != (int)ItemType.Service)
                        {
                            component.StockFlow = (StockFlow)_document.TypeEntity.StockFlow;
                            component.StockBehavior = (StockBehaviour)_document.TypeEntity.StockBehaviour;
                        }
                        else
                        {
                            component.StockFlow = StockFlow.none;
                            component.CurrentStock = null;
                            component.StockData = null;
                        }
                    }
                    continue;
                }

                if (detail.Item.StockControl && detail.Item.ItemType != (int)ItemType.Service)
                {
                    detail.StockFlow = (StockFlow)_document.TypeEntity.StockFlow;
                    detail.StockBehavior = (StockBehaviour)_document.TypeEntity.StockBehaviour;
                    detail.StockWasValidated = false; // garantir que é revalidado posteriormente
                }
                else
                {
                    detail.StockFlow = StockFlow.none;
                    detail.CurrentStock = null;
                    detail.StockData = null;
                    detail.StockWasValidated = true; // garantir que NÃO é revalidado posteriormente
                }
            }
        }

        /// <summary>
        /// The type applied is tempType. It is stored in _tempDefaultType only when that call
        /// reports a change.
        /// </summary>
        public void SetTempDefaultType(int tempType)
        {
            if (this.SetType(tempType))
            {
                _tempDefaultType = tempType;
            }
        }

        /// <summary>
        /// The public overload always renumbers; the two-argument version lets callers keep the
        /// current number.
        /// </summary>
        public override bool SetSeries(int series)
        {
            return this.SetSeries(series, true);
        }

        /// <summary>
        /// Same pattern as SetType: returns false unless SetProperty returns true. The series
        /// entity comes from the global cache, then from the database.
        /// </summary>
        public bool SetSeries(int series, bool changeNumber)
        {
            int typeValue = _document.Series;
            if (SetProperty(ref typeValue, series))
            {
                _document.Series = typeValue;

                _document.SeriesEntity = RalnoRa.Utils.GlobalVars.GlobalListXConfigDocumentsSeries.FirstOrDefault(x => x.Id == _document.Series);
                if (_document.SeriesEntity == null)
                {
                    RalnoRa.Data.DocumentSeriesProvider _documentSeriesProvider = new RalnoRa.Data.DocumentSeriesProvider(_context);
                    _document.SeriesEntity = _documentSeriesProvider.Get(_document.Series);
                }
                RaisePropertyChanged("CurrentDocument.Series");

                if (changeNumber)
                {
                    DateTime createDate;
                    SetNumber(GetNextNumber(_document.Type, _document.Series, out createDate));
                    SetCreateDate(createDate);
                    RaisePropertyChanged("CurrentDocument.CreateDate");
                    RaisePropertyChanged("CurrentDocument.Number");
                }
                RaisePropertyChanged("CurrentDocument.DocumentIdentifier");

                // Runs only after a real series change, once the number and identifier
                // notifications have been raised.
                SetExternalDocumentSourceBilling();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Always returns true. Changing the number also zeroes both pending counts and disables
        /// tax-free mode.
        /// </summary>
        public override bool SetNumber(int number)
        {
            _document.Number = number;
            _suspendedDocumentCount = 0;
            _advancementDocumentCount = 0;

            TaxFreeDisable();

            if (_document.TypeEntity != null)
            {
                // Document type 0 in POS mode uses tax-included prices unless the terminal is set
                // to follow the document type. Every other case mirrors IsTaxIncluded of the type.
                if (_document.TypeEntity.DocumentType == 0 && _usePosMode)
                {
                    if (IniFile.TerminalConfiguration.TerminalMisc.UseDocumentTaxConfigurationInPosMode)
                    {
                        _document.HasTaxIncludedPrices = _document.TypeEntity.IsTaxIncluded;
                    }
                    else
                    {
                        _document.HasTaxIncludedPrices = true;
                    }
                }
                else
                {
                    if (_document.HasTaxIncludedPrices != _document.TypeEntity.IsTaxIncluded)
                    {
                        _document.HasTaxIncludedPrices = _document.TypeEntity.IsTaxIncluded;
                    }
                }
            }

            RaisePropertyChanged("CurrentDocument.Number");
            return true;
        }

        /// <summary>
        /// Returns false for a null account or key, an unchanged account, or a key that matches no
        /// entity. Otherwise it returns the result of SetEntity.
        /// </summary>
        public override bool SetAccount(RalnoRa.Entities.Account account)
        {
            if (account == null || account.KeyId == null)
            {
                return false;
            }

            var accChanged = _document.Account;
            if (this.SetProperty<RalnoRa.Entities.Account>(ref accChanged, account))
            {
                RalnoRa.Entities.Entity entity = null;
                // The account key is tried first as an entity key. Only when it is absent is it
                // compared, without case, against the customer card of each entity in the global
                // list.
                if (RalnoRa.Utils.GlobalVars.GlobalDictionaryEntities.ContainsKey(account.KeyId))
                {
                    entity = RalnoRa.Utils.GlobalVars.GlobalDictionaryEntities[account.KeyId];
                    return this.SetEntity(entity, false);
                }
                else
                {
                    entity = RalnoRa.Utils.GlobalVars.GlobalListEntity.FirstOrDefault(x => !string.IsNullOrEmpty(x.CustomerCard) && x.CustomerCard.Equals(account.KeyId, StringComparison.InvariantCultureIgnoreCase));
                    if (entity != null)
                    {
                        return this.SetEntity(entity, false);
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Loads advanced discounts for the customer only on sales, with the module active and a
        /// discount manager that has discounts.
        /// </summary>
        private void HandleDiscountsTarget(RalnoRa.Entities.Entity customer)
        {
            if (IsSale && SolroMex.IsModuleActive(LicenseModules.DescontosSeletivosBackOffice) && DiscountsManager != null && DiscountsManager.HasDiscounts)
            {
                AdvancedDiscountTarget target = new AdvancedDiscountTarget(customer);
                DiscountsManager.LoadDiscountsForTarget(target);
            }
        }

        public AdvancedDiscountManager DiscountsManager { get { return _discountsManager; } }

        /// <summary>
        /// Delegates to SetEntity with false and ignores its result, so callers cannot tell whether
        /// the entity changed.
        /// </summary>
        public void SetEntityForLoyaltySystem(RalnoRa.Entities.Entity entity, RalnoRa.Data.DbUniversal dbContext)
        {
            var result = this.SetEntity(entity, false);
        }

        public bool ShowChange
        {
            get
            {
                return _showChange;
            }
            set
            {
                _showChange = value;
                RaisePropertyChanged("ShowChange");
            }
        }

        public EInvoicingManager InvoicingManager { get { return _invoicingManager; } }

        public System.Collections.ObjectModel.ObservableCollection<RalnoRa.Framework.Column> Columns
        {
            get
            {
                return _columns;
            }
            set
            {
                _columns = value;
            }
        }

        /// <summary>
        /// Column ids are compared without case; a missing column or list gives false.
        /// </summary>
        public bool IsColumnVisible(string columnId)
        {
            var col = _columns?.FirstOrDefault(x => x.FieldName.Equals(columnId, StringComparison.InvariantCultureIgnoreCase));
            return col != null ? col.Visible : false;
        }

        public bool IsColumnEditable(string columnId)
        {
            if (_columns != null)
            {
                var col = _columns.FirstOrDefault(x => x.FieldName.Equals(columnId, StringComparison.InvariantCultureIgnoreCase));
                // A column counts as editable only when it is both visible and editable.
                return col != null ? col.Visible && col.Editable : false;
            }
            return false;
        }

        /// <summary>
        /// Walks the visible columns in VisibleIndex order to find where the Enter key moves focus
        /// next.
        /// </summary>
        public RalnoRa.Framework.Column GetNextEditableColumn(string FieldName)
        {
            var colsList = _columns.Where(x => x.Visible).ToList();

            colsList.Sort(delegate (RalnoRa.Framework.Column X, RalnoRa.Framework.Column Y) { return X.VisibleIndex.CompareTo(Y.VisibleIndex); });

            // With no field name it returns the first visible column that is editable,
            // Enter-focusable and allowed by the detail manager. When none qualifies it returns
            // the ItemKeyId column, or null when that column is not visible.
            if (string.IsNullOrEmpty(FieldName))
            {
                RalnoRa.Framework.Column firstKeyEditable = null;
                foreach (var item in colsList)
                {
                    if (item.FieldName == "ItemKeyId")
                    {
                        firstKeyEditable = item;
                    }
                    if (item.Editable && item.Visible && item.EnterKeyFocusable && _detailManager.CanEditField(item.FieldName))
                    {
                        return item;
                    }
                }
                return firstKeyEditable;
            }
            else
            {
                var col = colsList.FirstOrDefault(x => x.FieldName.Equals(FieldName, StringComparison.InvariantCultureIgnoreCase));
                RalnoRa.Framework.Column nextCol = null;
                if (col != null)
                {
                    // Searches only after the current column and does not wrap. For example, with
                    // visible columns ItemKeyId (0), Description (1, read only) and Quantity (2,
                    // editable), moving from ItemKeyId gives Quantity, and moving from Quantity
                    // gives null.
                    for (int i = colsList.IndexOf(col) + 1; i < colsList.Count; i++)
                    {
                        if (colsList[i].EnterKeyFocusable && colsList[i].Editable && _detailManager.CanEditField(colsList[i].FieldName))
                        {
                            nextCol = colsList[i];
                            break;
                        }
                    }
                }
                return nextCol;
            }
        }

        public bool AllowPrintDocument
        {
            get
            {
                return _allowPrintDocument;
            }
        }

        /// <summary>
        /// Each call gets its own copy of the default item, or null when none was created.
        /// </summary>
        public RalnoRa.Entities.ItemBE NewDefaultItem()
        {
            return _defaultItem?.Clone();
        }
    }
}
