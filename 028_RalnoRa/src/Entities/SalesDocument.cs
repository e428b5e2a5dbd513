using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using RalnoRa.CommonStructures;
using RalnoRa.Entities.SAFT;
using RalnoRa.Localization;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    [ClassTranslation(32091)]
    public abstract class ItemTransactionDocument
       : Document
    {
        public ItemTransactionDocument()
        {
            Details = new ObservableCollection<SalesDocumentDetail>();
            PaymentDetails = new List<InvoicePaymentDetailsBE>();
            DocumentReferences = new List<DocumentReferenceBE>();
            OriginReference = new DocumentIdentifier();
            this._account = new Account();
        }

        #region "Propriedades"

        #region "Criação"
        [DBField(false)]
        [DisplayNameLocalized(31912)]
        [BrowsableFlags(BrowsableFlagTypes.InQuicksearchesNotDefault)]
        public DocumentIdentifier OriginReference { get; set; }
        [DisplayNameLocalized(32043)]
        [BrowsableFlags(BrowsableFlagTypes.InQuicksearchesNotDefault)]
        [DBField(false)]
        public Address Address { get; set; }
        
        [BrowsableFlags(BrowsableFlagTypes.InQuicksearches)]
        [DBField("CreationUserId")]
        [DisplayNameLocalized(32044)]
        public int SalesManId { get; set; }
        bool _isnew = true;
        [DBField(false)]
        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public bool IsNew { get => _isnew; set => _isnew = value; }
        #endregion

        #region "Descontos"

        [DisplayNameLocalized(32045)]
        [DBField(false)]
        public decimal HeaderDiscountAmount { get; set; }
        bool _hasReceipts = false;
        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        [DBField(false)]
        public bool HasReceipts { get => _hasReceipts; set => _hasReceipts = value; }
        bool _hasTaxIncludedPrices = false;
        [DisplayNameLocalized(32046)]
        public bool HasTaxIncludedPrices
        {
            get => _hasTaxIncludedPrices;
            set
            {
                // Details are updated only on a real change, so setting the same value again never
                // overwrites a line-level IsTaxIncluded flag.
                if (_hasTaxIncludedPrices != value)
                {
                    _hasTaxIncludedPrices = value;
                    foreach (var item in Details)
                    {
                        item.IsTaxIncluded = value;
                    }
                }
            }
        }
        public override int Number
        {
            get => base.Number; set
            {
                base.Number = value;
                // A voucher issued from this document carries the document number and is
                // renumbered together with it. When no voucher is set, only the base number
                // changes.
                if (_issuedVoucher != null)
                    _issuedVoucher.DocNumber = value;
            }
        }
        [DisplayNameLocalized(32047)]
        [DBField(false)]
        public DiscountPercentage HeaderDiscountPercentage { get; set; }
        [DisplayNameLocalized(32048)]
        public decimal LineDiscountAmount { get; set; }
        [DisplayNameLocalized(32049)]
        [DBField("TotalDiscounts")]
        public decimal TotalDiscountAmount => LineDiscountAmount + HeaderDiscountAmount;
        #endregion

        [DisplayNameLocalized(32050)]
        public decimal TotalIncome { get; set; }
        [DisplayNameLocalized(32051)]
        public decimal TotalTaxes { get; set; }
        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        [DBField(false)]
        public List<TaxValue> Taxes { get; set; }

        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        [DBField(false)]
        public ObservableCollection<SalesDocumentDetail> Details { get; set; }
        #region "Adiantamento"
        [DisplayNameLocalized(32052)]
        public decimal AdvancementAmount
        {
            get
            {
                // Returns the tax-included or net advance, whichever matches the document's price
                // mode. GrossTotal follows the same rule.
                if (_hasTaxIncludedPrices)
                    return AdvancementTaxIncludedAmount;
                else
                    return AdvancementNetAmount;
            }
        }
        public decimal AdvancementNetAmount { get; set; }
        public decimal AdvancementTaxIncludedAmount { get; set; }
        #endregion
        [DisplayNameLocalized(32053)]
        [DBField(false)]
        public decimal ShipmentCosts { get; set; }
        #region Assinatura
        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public string SignatureHashPT { get; set; }
        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public int SignatureVersionPT { get; set; }
        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public string SignatureStampPT { get; set; }
        #endregion

        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        [DBField(false)]
        public Entity Entity
        {
            get
            {
                return _entity;
            }
            set
            {
                _entity = value;
                // The entity becomes the account only while no account is set. The constructor
                // always creates an Account, so this assignment runs only after Account has been
                // set to null.
                if (_account == null)
                    _account = value;
            }
        }

        [DBField(false)]
        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public bool HasLoadPlace { get; set; }

        [DBField(false)]
        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public bool HasUnloadPlace { get; set; }

        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        [DBField(false)]
        public Address LoadPlace { get; set; }

        [DBField(false)]
        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public Address UnloadPlace { get; set; }

        [DisplayNameLocalized(32054)]
        public DateTime DueDate { get; set; }
        decimal _points;
        DateTime _loadPlaceDate;

        [DisplayNameLocalized(32055)]
        public decimal DueValue { get; set; }

        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public DateTime LoadPlaceDate { get => _loadPlaceDate; set => _loadPlaceDate = value; }
        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public DateTime UnloadPlaceDate { get; set; }
        [DisplayNameLocalized(32056)]
        public string CarrierDescription { get; set; }
        [DisplayNameLocalized(32057)]
        [DBField(false)]
        [BrowsableFlags(BrowsableFlagTypes.InQuicksearchesNotDefault)]
        public PaymentTypeBE PaymentType { get; set; }
        [DisplayNameLocalized(32058)]
        [DBField(false)]
        [BrowsableFlags(BrowsableFlagTypes.InQuicksearchesNotDefault)]
        public PaymentModeBE PaymentMode { get; set; }
        [DisplayNameLocalized(32059)]
        [DBField("Obs")]
        public string Observation { get; set; }

        [DBField(false)]
        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public UserBE SalesMan { get; set; }

        [DisplayNameLocalized(32060)]
        [DBField(false)]
        [BrowsableFlags(BrowsableFlagTypes.InQuicksearchesNotDefault)]        
        public XConfigRegionBE TaxRegion { get; set; }

        [DisplayNameLocalized(32061)]
        public string EmissionReason { get; set; }
        [DisplayNameLocalized(32062)]
        public string StatusReason { get; set; }

        [DisplayNameLocalized(32063)]
        public string ATDocCodeId { get; set; }

        [DisplayNameLocalized(32064)]
        public bool Deleted { get; set; }

        [DisplayNameLocalized(32065)]
        public int EntityAddressId { get; set; }

        [DBField(false)]
        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public bool DoAsInvoice => TypeEntity == null ? false : TypeEntity.IsFiscalSaleDocument(true);

        [DBField(false)]
        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public bool IsCertified
        {
            get
            {
                if (TypeEntity == null)
                    return false;
                // Only these invoice types count as certified. Any other type, or a missing
                // TypeEntity, returns false.
                switch (TypeEntity.InvoiceType)
                {
                    case "FT":
                    case "FS":
                    case "FR":
                    case "NC":
                    case "ND":
                        return true;
                }
                return false;
            }
        }

        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        [DBField(false)]
        public List<InvoicePaymentDetailsBE> PaymentDetails { get; set; }

        [DBField(false)]
        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public List<DocumentReferenceBE> DocumentReferences { get; set; }

        [DBField(false)]
        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public CommonStructures.ExternalDocumentPrimaryKey ExternalDocumentPrimaryKey { get; set; }

        [DBField(false)]
        [DisplayNameLocalized(32066)]
        public decimal GrossTotal
        {
            get
            {
                if (HasTaxIncludedPrices)
                    return GrossTotalAmount;
                else
                    return GrossTotalNetAmount;
            }
        }

        [DBField(false)]
        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public DateTime MinTaxPointEntryDate
        {
            get
            {
                // With no details, or when Details is null, the tax point falls back to the
                // document creation date.
                if (Details != null && Details.Count > 0)
                {
                    DateTime finalDate = new DateTime(2000, 1, 1);
                    // Each detail whose tax point date is after 2000-01-01 contributes its own
                    // date, and any other detail contributes CreateDate, so the result is the
                    // smallest of those. For example, details dated 1999-05-01 and 2024-03-10 with
                    // CreateDate 2024-03-15 give 2024-03-10.
                    finalDate = Details.Min<SalesDocumentDetail, DateTime>(x => x.TaxPointDate.Date > finalDate ? x.TaxPointDate.Date : CreateDate);
                    return finalDate;
                }
                else
                    return CreateDate;
            }
        }
        [DBField(false)]
        [AmountWithCurrencyFieldCellTemplate("Currency")]
        [DisplayNameLocalized(32067)]
        [BrowsableFlags(BrowsableFlagTypes.InQuicksearches)]
        public decimal VirtualTotalAmount => TotalAmount - HoldingTaxAmount + ValuesAdditions - ValueDeductions + RoundValue;

        [DisplayNameLocalized(32068)]
        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList | BrowsableFlagTypes.InQuicksearches)]
        [DBField(false)]
        public override Account Account
        {
            get
            {
                return _account;
            }
            set
            {
                _account = value;
                // Setting an Account that is an Entity also updates Entity, which keeps the two
                // fields in step. An Account that is not an Entity leaves the previous Entity as
                // it was.
                if (value is Entity)
                    _entity = (Entity)_account;
            }
        }

        [DisplayNameLocalized(32069)]
        public string DocumentKeyId { get; set; }

        [DisplayNameLocalized(32070)]
        public string InvoiceType { get; set; }
        Account _account;
        Entity _entity;        

        [DBField(false)]
        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        [DisplayNameLocalized(32073)]
        public override XConfigDocumentsTypesBE TypeEntity { get => base.TypeEntity; set
            {
                base.TypeEntity = value;
                // Setting null only clears the base type. DocumentKeyId, InvoiceType and the
                // cashier and checking account flows keep the values copied from the previous
                // type.
                if(value != null)
                {
                    DocumentKeyId = value.KeyId;
                    InvoiceType = value.InvoiceType;
                    CashierFlow = value.CashierFlow;
                    CheckingAccountFlow = value.CheckingAccountFlow;
                }
            }
        }

        [DisplayNameLocalized(32071)]
        public string ExtraDocReference { get; set; }

        [DisplayNameLocalized(32072)]
        public int CashierFlow { get; set; }
        [DisplayNameLocalized(31790)]
        public int CheckingAccountFlow { get; set; }
        public decimal RoundValue { get; set; }
        [System.ComponentModel.Browsable(false)]
        public int CashierAccountSessionId { get; set; }
        SalesDocumentExtraInfo _extraInfo = new SalesDocumentExtraInfo();
        #endregion
        #region Methods

        public ItemTransactionDocument Clone(bool withDetails = false, bool generateNewGuids = false)
        {
            // MemberwiseClone is shallow, so the clone shares Taxes, PaymentDetails,
            // DocumentReferences, ExtraInfo, Account and, unless withDetails is true, the Details
            // collection with the original.
            ItemTransactionDocument clone = (ItemTransactionDocument)this.MemberwiseClone();

            if (generateNewGuids)
                clone.Guid = Guid.NewGuid();

            //Clonar Detalhes
            if (withDetails)
            {
                // Details get a new collection so that adding or removing lines on the clone does
                // not touch the original's list.
                clone.Details = new ObservableCollection<SalesDocumentDetail>();
                foreach (var detail in Details)
                {
                    var copyDetail = detail.Clone(generateNewGuids);
                    clone.Details.Add(copyDetail);
                }
            }

            return clone;
        }
        public void ClearValues()
        {
            TotalAmount = 0;
            TotalTaxAmount = 0;
            TotalNetAmount = 0;
            GrossTotalNetAmount = 0;
            GrossTotalAmount = 0;
            HoldingTaxAmount = 0;
            HoldingTaxPercentage = 0;
            PaidAmount = 0;
            HeaderDiscountAmount = 0;
            LineDiscountAmount = 0;

            TotalIncome = 0;
            TotalTaxes = 0;

            AdvancementNetAmount = 0;
            AdvancementTaxIncludedAmount = 0;

            ShipmentCosts = 0;
            DueValue = 0;

            RoundValue = 0;

            ValueDeductions = 0;
            ValuesAdditions = 0;

            TotalServiceTax = 0;

            // Taxes has no initializer in this class, so this throws unless a Taxes list has been
            // assigned first.
            Taxes.Clear();
            PaymentDetails.Clear();
            // Each line clears its own values. The lines stay in the document, and only the totals
            // held on them are reset.
            for (int i = 0; i < Details.Count; i++)
            {
                Details[i].ClearValues();
            }
        }
        #endregion
        #region Properties
        [ColumnVisibleIndex(100)]
        [BrowsableFlags(BrowsableFlagTypes.InQuicksearches)]
        [DBField(false)]
        [DisplayNameLocalized(32085)]
        public string EntityId => this.Account.KeyId;

        [BrowsableFlags(BrowsableFlagTypes.InQuicksearches)]
        [DBField(false)]
        [DisplayNameLocalized(32086)]
        [ColumnVisibleIndex(101)]
        public string EntityName => this.Account.Name;

        [System.ComponentModel.Browsable(false)]
        [DBField(false)]
        public bool IsSuspended { get; set; }

        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public decimal Points { get => _points; set => _points = value; }

        [DBField(false)]
        public decimal TotalVolumes
        {
            get
            {
                if (Details != null && Details.Count > 0)
                {
                    // Volumes are summed only over lines with an item that is neither a document
                    // nor a service.
                    return Details.Where(x => x.Item != null && x.Item.ItemType != XComponents.Commons.ItemType.Documents && x.Item.ItemType != XComponents.Commons.ItemType.Service).Sum(x => x.VolumeCount);
                }
                return 0;
            }
        }

        /// <summary>
        /// Counts item lines other than the given one, leaving out lines still in the New state, so
        /// the line being edited is not counted.
        /// </summary>
        [DBField(false)]
        internal int ItemLineCount(Guid currentDetailGuid) => Details.Count(x => x.Item != null && x.Item.ItemType != XComponents.Commons.ItemType.Documents && x.Item.ItemType != XComponents.Commons.ItemType.Service && x.Guid != currentDetailGuid && x.State != DetailStateType.New);

        /// <summary>
        /// Unitary items count as 1 each, whatever their quantity, and every other counted item
        /// adds its quantity. Lines without an item, non-stock item types and New lines are
        /// skipped.
        /// </summary>
        [DBField(false)]
        public decimal TotalItemCount => Details.Where(x => x.Item != null && x.Item.ItemType != XComponents.Commons.ItemType.Documents && x.Item.ItemType != XComponents.Commons.ItemType.Costs && 
        x.Item.ItemType != XComponents.Commons.ItemType.Discount && x.Item.ItemType != XComponents.Commons.ItemType.Service && x.Item.ItemType != XComponents.Commons.ItemType.Reduction && x.Item.ItemType != XComponents.Commons.ItemType.Expenses && x.Item.ItemType != XComponents.Commons.ItemType.Addition && x.State != DetailStateType.New).Sum(x=> x.Item.ItemType == XComponents.Commons.ItemType.Unitary ? (decimal)1 : x.Quantity);
        [DBField(false)]
        [System.ComponentModel.Browsable(false)]
        public SalesDocumentExtraInfo ExtraInfo { get => _extraInfo; set => _extraInfo = value; }
        [DBField(false)]
        public decimal ValueDeductions { get; set; }
        [DBField(false)]
        public decimal ValuesAdditions { get; set; }
        [System.ComponentModel.Browsable(false)]
        [DBField(false)]
        public int Table { get; set; }

        [BrowsableFlags(BrowsableFlagTypes.DefaultNotVisible)]
        [DBField(true)]
        public bool Closed { get; set; }
        [System.ComponentModel.Browsable(false)]
        public string ClientVat { get => _clientVat; set => _clientVat = value; }
        [System.ComponentModel.Browsable(false)]
        public string CheckSum { get => _checkSum; set => _checkSum = value; }
        string _clientVat;
        string _checkSum;
        Voucher _issuedVoucher;
        public Voucher IssuedVoucher { get => _issuedVoucher; set => _issuedVoucher = value; }
        public bool HasIssuedVoucher => _issuedVoucher != null;
        public decimal TotalServiceTax { get; set; }
        public WarehouseBE OriginWarehouse
        {
            get
            {
                if(Details != null && Details.Count > 0)
                    return GlobalVars.GlobalListWarehouses.FirstOrDefault(x => x.Id == Details[0].OriginWarehouse);
                return null;
            }
        }
        public WarehouseBE DestinationWarehouse
        {
            get
            {
                if (Details != null && Details.Count > 0)
                    return GlobalVars.GlobalListWarehouses.FirstOrDefault(x => x.Id == Details[0].DestinationWarehouse);
                return null;
            }
        }
        #endregion
    }
    [ClassTranslation(37378)]
    public class PurchaseDocument : ItemTransactionDocument
    {
    }
}
