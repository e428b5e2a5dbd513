using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.License;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// The document header the sales document screen binds: each field reads the document being
    /// edited and is written through the sales manager, so its rules (defaults, recalculation,
    /// validation) apply as they do for every document the back office makes.
    /// </summary>
    public partial class SalesDocumentViewModel
    {
        #region Edition

        /// <summary>
        /// The document may be edited: it is not deleted nor locked (Closed), and a saved signed
        /// (fiscal) document may only be edited by the user allowed to change issued documents.
        /// </summary>
        public bool DocumentEditionEnabled
        {
            get
            {
                ItemTransactionDocument document = _presenter?.CurrentDocument;
                if (document == null || document.Deleted || document.Closed)
                    return false;
                if (document.IsNew)
                    return true;
                if (document.TypeEntity == null)
                    return true;
                return !document.TypeEntity.IsSignedDocument() || SystemSettings.CurrentUser.CheckActionPermission(ModelType.Name + ".editSigned");
            }
        }

        /// <summary>
        /// The fiscal content (lines, prices, taxes, customer) may be changed: a new document, or a
        /// saved one that is not signed (working documents, stock documents...).
        /// </summary>
        public bool FiscalDocumentEditionEnabled
        {
            get
            {
                ItemTransactionDocument document = _presenter?.CurrentDocument;
                if (!DocumentEditionEnabled)
                    return false;
                return document.IsNew || document.TypeEntity == null || !document.TypeEntity.IsSignedDocument();
            }
        }

        /// <summary>The fields of documents not made by this program (external origin) may be edited.</summary>
        public bool NonGcDocumentEditionEnabled => DocumentEditionEnabled && ExternalInvoiceTypeEnabled;

        /// <summary>The customer may be changed: while the fiscal content may, and outside covenant edition.</summary>
        public bool CustomerDocumentEditEnable => FiscalDocumentEditionEnabled && !_forCovenantEdition;

        public bool IsCustomerVatEnabled => CustomerDocumentEditEnable && _presenter.CurrentDocument.Entity != null
            && (_presenter.CurrentDocument.Entity.IsNew || _presenter.CurrentDocument.EntityId == "0");

        public bool MultipleRowSelectionEnabled => !_POSModeActive;

        public bool POSModeActive => _POSModeActive;

        /// <summary>The document type comes from an external (non-program) source billing: the external key fields apply.</summary>
        public bool ExternalInvoiceTypeEnabled
        {
            get
            {
                var series = _presenter?.CurrentDocument?.SeriesEntity;
                return series != null && (series.SourceBilling == (int)SourceBilling.I || series.SourceBilling == (int)SourceBilling.M);
            }
        }

        public bool CanChangeTaxCalculationType => FiscalDocumentEditionEnabled && _presenter.SalesManager.CanChangeTaxCalculationType();

        /// <summary>The lines can be shown grouped by their master line (composites, menus).</summary>
        public bool AllowMasterDetail => _presenter?.CurrentDocument?.Details != null && _presenter.CurrentDocument.Details.Any(x => x.Item != null && x.Item.ItemType == (int)ItemType.Composite);

        #endregion

        #region Document identification

        public int Type
        {
            get => _presenter.CurrentDocument.Type;
            set
            {
                if (_presenter.CurrentDocument.Type == value)
                    return;
                if (_presenter.SalesManager.SetType(value))
                {
                    DocumentSeriesList = _presenter.GetDocumentsSeriesListForNew();
                    _presenter.OnDocumentInitialized(_presenter.CurrentDocument.IsNew);
                }
                RaiseProperties();
            }
        }

        public int Series
        {
            get => _presenter.CurrentDocument.Series;
            set
            {
                if (_presenter.CurrentDocument.Series == value)
                    return;
                _presenter.SalesManager.SetSeries(value);
                RaiseProperties();
            }
        }

        /// <summary>
        /// The document number: typing the number of a document of the same type and series that
        /// exists loads it (after asking about unsaved changes).
        /// </summary>
        public int Number
        {
            get => _presenter.CurrentDocument.Number;
            set
            {
                if (_presenter.CurrentDocument.Number == value)
                    return;
                if (_presenter.SaleTransactionExists(Type, Series, value))
                {
                    if (CanInitializeNewDocument(null, false))
                        _presenter.LoadSalesDocument(Type, Series, value);
                }
                else
                {
                    _presenter.SalesManager.SetNumber(value);
                }
                RaiseProperties();
            }
        }

        public DateTime CreateDate
        {
            get => _presenter.CurrentDocument.CreateDate;
            set
            {
                if (_presenter.SalesManager.SetCreateDate(value))
                    RaisePropertyChanged(nameof(CreateDate));
                RaisePropertyChanged(nameof(DueDate));
            }
        }

        public DateTime DueDate
        {
            get => _presenter.CurrentDocument.DueDate;
            set
            {
                if (_presenter.SalesManager.SetDueDate(value))
                    RaisePropertyChanged(nameof(DueDate));
            }
        }

        /// <summary>The tax point date new lines get (and the document's, when it has no lines).</summary>
        public DateTime TaxPointDate
        {
            get => _presenter.SalesManager.DefaultTaxPointDate;
            set
            {
                _presenter.SalesManager.SetTaxPointDate(value);
                RaisePropertyChanged(nameof(TaxPointDate));
            }
        }

        public List<XConfigDocumentsSeriesBE> DocumentSeriesList
        {
            get => _documentsSeriesList;
            set
            {
                _documentsSeriesList = value ?? new List<XConfigDocumentsSeriesBE>();
                _documentsSeriesIdList = _documentsSeriesList.Select(x => x.Id.ToString()).ToList();
                RaisePropertyChanged(nameof(DocumentSeriesList));
                RaisePropertyChanged("DocumentsSeriesList");
            }
        }

        public List<string> DocumentsSeriesIdList => _documentsSeriesIdList;

        public string ExtraDocReference
        {
            get => _presenter.CurrentDocument.ExtraDocReference;
            set
            {
                _presenter.CurrentDocument.ExtraDocReference = value;
                RaisePropertyChanged(nameof(ExtraDocReference));
            }
        }

        /// <summary>The document as an extendable object (its extra fields).</summary>
        public ExtendableObject ExtObj => _presenter.CurrentDocument;

        public string EntityCaption
        {
            get
            {
                bool supplier = _presenter.CurrentDocument?.TypeEntity != null && _presenter.CurrentDocument.TypeEntity.DefaultEntityType == EntityTypes.SUPPLIER;
                return supplier ? Language.Translate(30160) : Language.Translate(30159);
            }
        }

        #endregion

        #region Customer

        /// <summary>
        /// The customer (supplier) of the document by its code: setting it reads the entity and
        /// hands it to the sales manager (prices, discounts, taxes and addresses follow).
        /// </summary>
        public string AccountId
        {
            get => _presenter.CurrentDocument?.Account?.KeyId;
            set
            {
                if (string.Equals(value, AccountId, StringComparison.OrdinalIgnoreCase))
                    return;
                if (string.IsNullOrEmpty(value))
                {
                    RaisePropertyChanged(nameof(AccountId));
                    return;
                }

                Entity entity = GlobalVars.GlobalListEntity?.OfType<Entity>().FirstOrDefault(x => string.Equals(x.KeyId, value, StringComparison.OrdinalIgnoreCase))
                    ?? new EntityProvider(_context).Get(value);
                if (entity == null)
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32275), Language.Translate(33792));
                    RaisePropertyChanged(nameof(AccountId));
                    return;
                }

                _presenter.SalesManager.SetEntity(entity);
                EntityChange?.Invoke(this, EventArgs.Empty);
                RaiseProperties();
            }
        }

        public Account Account => _presenter.CurrentDocument?.Account;

        public string CustomerVat
        {
            get => !string.IsNullOrEmpty(_presenter.CurrentDocument?.ClientVat) ? _presenter.CurrentDocument.ClientVat : _presenter.CurrentDocument?.Entity?.Vat;
            set
            {
                if (_presenter.CurrentDocument == null)
                    return;
                _presenter.CurrentDocument.ClientVat = value;
                if (_presenter.CurrentDocument.Entity != null && (_presenter.CurrentDocument.Entity.IsNew || _presenter.CurrentDocument.EntityId == "0"))
                    _presenter.CurrentDocument.Entity.Vat = value;
                RaisePropertyChanged(nameof(CustomerVat));
            }
        }

        /// <summary>Country code to country name, the list the customer's country is picked from.</summary>
        public Dictionary<string, string> Countries => _countries ??= Localization.GetISO31661Alpha2();

        public int SalesmanId
        {
            get => _presenter.CurrentDocument.SalesManId;
            set
            {
                if (_presenter.SalesManager.SetSalesmanId(value))
                    _presenter.SalesManager.UpdateDetailsSalesmanId();
                RaisePropertyChanged(nameof(SalesmanId));
                RaisePropertyChanged(nameof(SalesmanName));
            }
        }

        public string SalesmanName => _presenter.CurrentDocument.SalesMan?.Name;

        public ObservableCollection<SalesDocumentDetail> Details => _presenter.CurrentDocument.Details;

        #endregion

        #region Payment

        public List<PaymentTypeBE> PaymentTypeList => _presenter.SalesManager.PaymentTypeList ?? GlobalVars.GlobalListPaymentType;

        public List<PaymentModeBE> PaymentModeList => GlobalVars.GlobalListPaymentMode ?? new List<PaymentModeBE>();

        public int PaymentTypeId
        {
            get => _presenter.CurrentDocument.PaymentType?.Id ?? 0;
            set
            {
                PaymentTypeBE paymentType = PaymentTypeList?.FirstOrDefault(x => x.Id == value);
                if (paymentType != null)
                    _presenter.SalesManager.SetPaymentType(paymentType);
                RaisePropertyChanged(nameof(PaymentTypeId));
                RaisePropertyChanged(nameof(PaymentDetails));
                RaisePropertyChanged(nameof(IsPaymentDetailVisible));
            }
        }

        /// <summary>The position of the document's payment mode in PaymentModeList (-1 when none).</summary>
        public int PaymentModeId
        {
            get
            {
                int id = _presenter.CurrentDocument.PaymentMode?.Id ?? 0;
                return PaymentModeList.FindIndex(x => x.Id == id);
            }
            set
            {
                if (value >= 0 && value < PaymentModeList.Count)
                {
                    _presenter.SalesManager.SetPaymentMode(PaymentModeList[value]);
                    RaisePropertyChanged(nameof(DueDate));
                }
                RaisePropertyChanged(nameof(PaymentModeId));
            }
        }

        public decimal HeaderDiscountAmount
        {
            get => _presenter.CurrentDocument.HeaderDiscountAmount;
            set
            {
                _presenter.SalesManager.SetHeaderDiscountAmount(value);
                RaisePropertyChanged(nameof(HeaderDiscountAmount));
            }
        }

        public string Observations
        {
            get => _presenter.CurrentDocument.Observation;
            set
            {
                _presenter.SalesManager.SetObservation(value);
                RaisePropertyChanged(nameof(Observations));
            }
        }

        public bool HasTaxIncludedPrices
        {
            get => _presenter.CurrentDocument.HasTaxIncludedPrices;
            set
            {
                if (_presenter.CurrentDocument.HasTaxIncludedPrices == value)
                    return;
                _presenter.CurrentDocument.HasTaxIncludedPrices = value;
                _presenter.Calculate();
                RaisePropertyChanged(nameof(HasTaxIncludedPrices));
                RaisePropertyChanged(nameof(TaxCalculationTypeHolder));
            }
        }

        /// <summary>How the prices are read: tax included, or net.</summary>
        public string TaxCalculationTypeHolder => HasTaxIncludedPrices ? Language.Translate(32174) : Language.Translate(32175);

        public decimal VirtualTotalAmount => _presenter.CurrentDocument.VirtualTotalAmount;

        /// <summary>What the customer pays now: the document's total less what goes to the account and the returned goods.</summary>
        public decimal TotalToPay
        {
            get
            {
                ItemTransactionDocument document = _presenter.CurrentDocument;
                return Math.Max(0m, document.TotalAmount - document.TotalReturnedGoods);
            }
        }

        public decimal RoundValue
        {
            get => _presenter.CurrentDocument.RoundValue;
            set
            {
                _presenter.CurrentDocument.RoundValue = Math.Min(MaximumRoundValue, Math.Max(MinimumRoundValue, value));
                _presenter.Calculate();
                RaisePropertyChanged(nameof(RoundValue));
            }
        }

        public XConfigRegionBE TaxRegion
        {
            get => _presenter.CurrentDocument.TaxRegion;
            set
            {
                if (value != null)
                    _presenter.SalesManager.SetTaxRegion(value);
                RaisePropertyChanged(nameof(TaxRegion));
            }
        }

        /// <summary>Tax free (VAT refund to travellers) may be set: the tax free setting is active and the document is a new sale.</summary>
        public bool TaxFreeCanBeSet => _presenter.SalesManager.IsTaxFreeActive() && _presenter.SalesManager.IsSale && _presenter.CurrentDocument.IsNew;

        public bool CanViewCostPrice => SystemSettings.CurrentUser.CheckActionPermission(ModelType.Name + ".viewCostPrice");

        #endregion

        #region Warehouses

        public int DefaultWarehouseId
        {
            get => _presenter.SalesManager.DefaultWarehouseId;
            set
            {
                _presenter.SalesManager.DefaultWarehouseId = value;
                RaisePropertyChanged(nameof(DefaultWarehouseId));
            }
        }

        public int DestinationWarehouseId
        {
            get => _presenter.SalesManager.DestinationWarehouseId;
            set
            {
                _presenter.SalesManager.DestinationWarehouseId = value;
                RaisePropertyChanged(nameof(DestinationWarehouseId));
            }
        }

        #endregion

        #region Load and unload places

        public string ModelCarrierDescription
        {
            get => _presenter.CurrentDocument.CarrierDescription;
            set
            {
                _presenter.SalesManager.SetCarrierDescription(value);
                RaisePropertyChanged(nameof(ModelCarrierDescription));
            }
        }

        public bool HasLoadPlace => _presenter.CurrentDocument?.TypeEntity != null && _presenter.CurrentDocument.TypeEntity.HasLoadPlace();

        public bool HasUnloadPlace => _presenter.CurrentDocument?.TypeEntity != null && _presenter.CurrentDocument.TypeEntity.HasUnloadPlace();

        public DateTime LoadPlaceDate
        {
            get => _presenter.CurrentDocument.LoadPlaceDate;
            set
            {
                _presenter.SalesManager.SetLoadPlaceDate(value);
                RaisePropertyChanged(nameof(LoadPlaceDate));
            }
        }

        public DateTime UnloadPlaceDate
        {
            get => _presenter.CurrentDocument.UnloadPlaceDate;
            set
            {
                _presenter.SalesManager.SetUnloadPlaceDate(value);
                RaisePropertyChanged(nameof(UnloadPlaceDate));
            }
        }

        public string LoadPlaceCountry
        {
            get => _presenter.CurrentDocument.LoadPlace?.Country;
            set
            {
                Address address = _presenter.CurrentDocument.LoadPlace?.Clone() ?? new Address();
                address.Country = value;
                _presenter.SalesManager.SetLoadPlace(address);
                RaisePropertyChanged(nameof(LoadPlaceCountry));
            }
        }

        public string UnLoadPlaceCountry
        {
            get => _presenter.CurrentDocument.UnloadPlace?.Country;
            set
            {
                Address address = _presenter.CurrentDocument.UnloadPlace?.Clone() ?? new Address();
                address.Country = value;
                _presenter.SalesManager.SetUnloadPlace(address);
                RaisePropertyChanged(nameof(UnLoadPlaceCountry));
            }
        }

        /// <summary>The address a load place left empty stands for: the company's own address.</summary>
        public Address LoadPlaceNullAddress => new Address
        {
            Line1 = SolroMex.ClientAddress,
            City = SolroMex.ClientCity,
            PostalCode = SolroMex.ClientPostalCode,
            Country = Localization.GetCountryCode(SolroMex.ClientCountryCode)
        };

        /// <summary>The address an unload place left empty stands for: the customer's address on the document.</summary>
        public Address UnloadPlaceNullAddress => _presenter.CurrentDocument?.Address;

        public string LoadPlaceNullCountry => LoadPlaceNullAddress?.Country;

        public string UnLoadPlaceNullCountry => UnloadPlaceNullAddress?.Country;

        #endregion

        #region External documents

        public string ExternalDocumentInvoiceType
        {
            get => _presenter.CurrentDocument.ExternalDocumentPrimaryKey.InvoiceType;
            set
            {
                _presenter.SalesManager.SetExternalDocumentInvoiceType(value);
                RaisePropertyChanged(nameof(ExternalDocumentInvoiceType));
            }
        }

        public string ExternalDocumentKeyId
        {
            get => _presenter.CurrentDocument.ExternalDocumentPrimaryKey.KeyId;
            set
            {
                _presenter.SalesManager.SetExternalDocumentKeyId(value);
                RaisePropertyChanged(nameof(ExternalDocumentKeyId));
            }
        }

        public string ExternalDocumentSeries
        {
            get => _presenter.CurrentDocument.ExternalDocumentPrimaryKey.Series;
            set
            {
                _presenter.SalesManager.SetExternalDocumentSeries(value);
                RaisePropertyChanged(nameof(ExternalDocumentSeries));
            }
        }

        public int ExternalDocumentNumber
        {
            get => _presenter.CurrentDocument.ExternalDocumentPrimaryKey.Number;
            set
            {
                _presenter.SalesManager.SetExternalDocumentNumber(value);
                RaisePropertyChanged(nameof(ExternalDocumentNumber));
            }
        }

        /// <summary>The emission reason is asked (credit notes and other rectifying documents).</summary>
        public bool RequestEmissionReason => _presenter.SalesManager.RequestEmissionReason;

        public bool RequestOriginVisibility => _presenter.CurrentDocument?.TypeEntity != null && _presenter.CurrentDocument.TypeEntity.IsRectifyingFiscalDocument();

        public bool RequestOriginExternalVisibility => RequestOriginVisibility && ExternalInvoiceTypeEnabled;

        #endregion

        #region Panels and warnings

        /// <summary>The warning the screen shows over the document (costs to distribute, a locked document...); empty when none.</summary>
        public string WarningText
        {
            get
            {
                ItemTransactionDocument document = _presenter?.CurrentDocument;
                if (document == null)
                    return string.Empty;
                if (document.Deleted)
                    return Language.Translate(33789);
                if (document.Closed)
                    return Language.Translate(39129);
                if (ShowDistributeCosts && !document.IsNew && _presenter.SalesManager.DocumentHasDistributeCosts)
                    return Language.Translate(40960);
                return string.Empty;
            }
        }

        public bool ShowWarningText => !string.IsNullOrEmpty(WarningText);

        public List<DocumentReferenceBE> RelatedDocuments => _presenter.CurrentDocument?.DocumentReferences?.Where(x => x.RelationType != DocumentRelationType.YellowPinOperation).ToList() ?? new List<DocumentReferenceBE>();

        public bool HasRelatedDocuments => RelatedDocuments.Count > 0;

        public bool HasSuspendedDocuments
        {
            get
            {
                var document = _presenter?.CurrentDocument;
                if (document?.TypeEntity == null)
                    return false;
                try
                {
                    return new SalesDocumentProvider(_context).GetSuspendedDocumentsCount(document.Type, document.Series, null) > 0;
                }
                catch (Exception ex)
                {
                    Log.Write(ex);
                    return false;
                }
            }
        }

        /// <summary>Advancements of the customer may be used: the advancement item exists and the document is a new sale to an identified customer.</summary>
        public bool HasAdvancementDocuments => _presenter.SalesManager.IsSale && _presenter.CurrentDocument.IsNew
            && !string.IsNullOrEmpty(AccountId) && AccountId != "0"
            && GlobalVars.GlobalListItemBE != null && GlobalVars.GlobalListItemBE.Any(x => x.ItemType == (int)ItemType.Advance && !x.Discontinued);

        /// <summary>The document refers to a vehicle (the free table XDfree01 of the automotive area).</summary>
        public bool HasAssociatedVehicle => SelectedVehicle != null;

        /// <summary>The vehicle recorded on the document's header extra table reference, or null.</summary>
        public Vehicle SelectedVehicle
        {
            get
            {
                if (_selectedHeaderRelatedRegistry == null || !_selectedHeaderRelatedRegistry.IsXDfree || _selectedHeaderRelatedRegistry.FieldName != "XDfree01")
                    return null;
                XDfreeBE record = new XDfreeProvider("XDfree01").Select(_selectedHeaderRelatedRegistry.Id);
                return record is XDfree01 vehicle ? new Vehicle(vehicle) : null;
            }
        }

        public bool ShowDeductions => _presenter.CurrentDocument != null && (_presenter.CurrentDocument.ValueDeductions != 0 || _presenter.CurrentDocument.ValuesAdditions != 0);

        public bool ShowReturns => _presenter.CurrentDocument != null && _presenter.CurrentDocument.TotalReturnedGoods != 0;

        public bool HasAttributesColumn => _presenter.CurrentDocument?.Details != null && _presenter.CurrentDocument.Details.Any(x => x.HasAttributes());

        public bool ShowLoyaltyDiscount => _presenter.CurrentDocument != null && _presenter.CurrentDocument.LoyaltyDiscountAmount != 0;

        public bool ShowCashierItemsTotal => _presenter.CurrentDocument != null && _presenter.CurrentDocument.HasAnyCashierItem;

        /// <summary>MB references can be generated for the document: a saved sale on the customer's account.</summary>
        public bool ShowGenerateMBReference => SolroMex.ClientCountryCode == 351 && _presenter.SalesManager.IsSale && !_presenter.CurrentDocument.IsNew
            && _presenter.CurrentDocument.PaymentType != null && _presenter.CurrentDocument.PaymentType.SendToCheckingAccount
            && !(_presenter.CurrentDocument is SalesDocument sale && sale.MBReference != null);

        public bool ShowViewMBReference => _presenter.CurrentDocument is SalesDocument sale && sale.MBReference != null;

        public bool EnableAnyMBReference => ShowGenerateMBReference || ShowViewMBReference;

        /// <summary>The customer is a public entity (its documents go to the public invoicing platform).</summary>
        public bool HandlePublicEntity => _presenter.CurrentDocument?.Entity != null && _presenter.CurrentDocument.ExtraInfo.IsPublicEntity;

        /// <summary>A saved invoice of a public entity not yet submitted to the public platform.</summary>
        public bool MustSubmitInvoiceToPublicPlatform => HandlePublicEntity && !_presenter.CurrentDocument.IsNew
            && _presenter.CurrentDocument.TypeEntity != null && _presenter.CurrentDocument.TypeEntity.IsFiscalSaleDocument() && !WasSubmitInvoiceToPublicPlatform;

        public bool WasSubmitInvoiceToPublicPlatform => _presenter.CurrentDocument?.DocumentReferences != null
            && _presenter.CurrentDocument.DocumentReferences.Any(x => x.RelationType == DocumentRelationType.OnlinePlatform);

        public bool Saved => _saved;

        public ItemTransactionDocument PreviousDocument
        {
            get => _previousDocument;
            set => _previousDocument = value;
        }

        #endregion

        #region Lines

        /// <summary>The price lines of the current line's item (the prices panel); the selected one is edited.</summary>
        public ItemPricesInfo SelectedItemPricesInfo { get; set; }

        public ObservableCollection<Column> TableResumeTaxColumns => _tableResumeTaxColumns;

        public bool DocumentHasReferences() => _presenter.CurrentDocument?.Details != null && _presenter.CurrentDocument.Details.Any(x => x.DetailReferences != null && x.DetailReferences.Count > 0);

        public bool DocumentHasBatches() => _presenter.CurrentDocument?.Details != null && _presenter.CurrentDocument.Details.Any(x => x.Batches != null && x.Batches.Count > 0);

        public bool DocumentHasSerialNumbers() => _presenter.CurrentDocument?.Details != null && _presenter.CurrentDocument.Details.Any(x => x.ListItemSerialNumber != null && x.ListItemSerialNumber.Count > 0);

        public bool DocumentHasCompositeDetails() => _presenter.CurrentDocument?.Details != null && _presenter.CurrentDocument.Details.Any(x => x.Item != null && (x.Item.ItemType == (int)ItemType.Composite || x.Item.ItemType == (int)ItemType.Menu));

        public bool DocumentHasItemIssues() => _presenter.CurrentDocument?.Details != null && _presenter.CurrentDocument.Details.Any(x => x.ItemIssues != null && x.ItemIssues.Count > 0);

        /// <summary>
        /// Which line descriptors the document needs, as bits: 1 references, 2 batches, 4 serial
        /// numbers, 8 composites, 16 issues (PrepareDetailDescriptors rebuilds them when it changes).
        /// </summary>
        private int DetailDescriptorsNeeded()
        {
            int needed = 0;
            if (DocumentHasReferences()) needed |= 1;
            if (SolroMex.IsModuleActive(LicenseModules.GC_EXPIRE_DATE) && DocumentHasBatches()) needed |= 2;
            if (SolroMex.IsModuleActive(LicenseModules.GC_PRODUCT_SERIE) && DocumentHasSerialNumbers()) needed |= 4;
            if (SolroMex.IsModuleActive(LicenseModules.GC_COMPOSITE_ITEMS) && DocumentHasCompositeDetails()) needed |= 8;
            if (SolroMex.IsModuleActive(LicenseModules.GC_SHOPFLOOR_MODULE) && DocumentHasItemIssues()) needed |= 16;
            return needed;
        }

        /// <summary>Takes the line out of the document and totals it again.</summary>
        public void RemoveDetail(SalesDocumentDetail detail)
        {
            if (detail == null || _presenter.CurrentDocument.Details == null)
                return;
            _presenter.CurrentDocument.Details.Remove(detail);
            _presenter.Calculate();
            RaisePropertyChanged(nameof(Details));
            RaisePropertyChanged(nameof(CurrentDetail));
        }

        #endregion
    }
}
