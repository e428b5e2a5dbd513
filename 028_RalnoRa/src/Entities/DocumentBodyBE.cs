/*
 * Holds one line of a sales document: identifiers, quantity, prices, tax and discount values,
 * totals, currency and warehouse data, plus two lists of child lines (ChildList and ChildrenMenu)
 * and a Parent link. Most properties just wrap a field, while the Holder and String properties
 * turn values into display text or look up descriptions in GlobalVars lists, a BO singleton or
 * Localization on every read. Change tracking hashes every instance field by reflection: the
 * constructor and Clone store that hash, and HasChanges recomputes it and compares. Clone makes a
 * shallow copy with empty child lists, and its two-flag overload also copies the child lines
 * recursively under the new line.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using RalnoRa.Business;
using RalnoRa.Utils;
using System.Xml.Serialization;

namespace RalnoRa.Entities
{
    /// <summary>
    /// Detalhe de documento de venda de entidade
    /// </summary>
    public partial class DocumentBodyBE
    {
        /// <summary>
        /// Snapshot used by HasChanges. Clone captures it again for the copy.
        /// </summary>
        private int _initialHashCode;
		/// <summary>
		/// Every instance field declared here, as well as the compiler-made backing fields of the
		/// auto-properties, is read by ComputeStateHash, so a new field joins the HasChanges
		/// comparison without further code.
		/// </summary>
		private int _id ;
		private int _session ;
		private int _shift ;
		private int _saleZoneAreaObjectId ;
		private int _serieId ;
		private int _terminal ;
		private int _numDocCX ;
		private int _number ;
		private int _orderNumber ;
		private DateTime _sessionDate ;
		private int _creationUserId ;
		private DateTime _creationDate ;
		private int _closeUserId ;
		private DateTime _closedDate ;
		private int _sortNumber ;
		private int _sortLevel ;
		private string _entityKeyId ;
		private string _itemKeyId;
        private int _itemGroupId ;
        private string _itemDescription ;
		private int _itemType ;
		private decimal _quantity;
		private decimal _retailPrice;
		private int _taxId ;
		private decimal _taxValue ;
		private string _discount ;
		private decimal _discountValue ;
		private decimal _totalIncome ;
		private decimal _totalTaxes ;
		private decimal _totalDiscounts ;
		private decimal _total ;
		private int _paymentType ;
		private bool _deleted ;
		private DateTime _deletedDate ;
		private int _bar ;
		private int _documentTypeId ;
		private int _idShop ;
		private int _reasonsCancellation ;
		private string _observation ;
        private OfferMethod _isOffer;
        private string _taxDocDescriptionHolder;
		private int _sortKey;
		private decimal _holdingTaxValue;
		private decimal _totalHoldingTaxes;
		private int _currencyId;
		private decimal _currencyRate;

        /// <summary>
        /// Child lines copied by Clone(bool, bool); unlike the ChildrenMenu copies, these copies
        /// keep the Parent and ParentGuid taken from the source line.
        /// </summary>
        private List<DocumentBodyBE> _childList;
		private DocumentBodyBE _parent;
		private Guid _documentGuid;
		private Guid _parentGuid;
        private Guid _guid;

		private decimal _netPrice;
		private int _originWarehouse;
		private int _destinationWarehouse;
		private decimal _discountPercent1;
		private decimal _discountPercent2;
		private decimal _discountPercent3;
		private decimal _totalNetAmount;
		private decimal _totalTaxAmount;
		private decimal _totalAmount;
		private DateTime _taxPointDate;
		private decimal _headerDiscountAmount;
		private decimal _commission;

		private string _itemUnitDescriptionHolder;
		private string _itemUnitHolder;
		private string _userNameHolder;
		private int _lineNumber;
		private decimal _paymentDivisionDiscount;
		private decimal _serviceTaxValue;
		private int _serviceTaxUserId;

		/// <summary>
		/// Menu child lines: StringTotal adds their Total values, and BrowsableChilds lists their
		/// descriptions for item types 4 and 6.
		/// </summary>
		private List<DocumentBodyBE> _childrenMenu;
		private int _secondTaxId;
		private decimal _secondTaxValue;
		private decimal _taxAmount;
		private decimal _secondTaxAmount;
		private decimal _volumeCount;
		private decimal _measure1;
		private decimal _measure2;
		private decimal _measure3;

        /// <summary>
        /// Sets the defaults before the hash snapshot is taken: currency id and rate 1, entity key
        /// "0", empty child lists, a new Guid, and -1 for the auxiliary price so that
        /// AmAuxPriceHolder falls back to RetailPrice.
        /// </summary>
        public DocumentBodyBE()
        {
            _currencyId = 1;
            _currencyRate = 1;
            _entityKeyId = "0";
            _childList = new List<DocumentBodyBE>();
            // Each instance gets its own Guid. CanChange looks the line up by it, and menu copies
            // write it into ParentGuid.
            _guid = Guid.NewGuid();
            _childrenMenu = new List<DocumentBodyBE>();
			_amAuxPriceHolder = -1;
            // Captured after the defaults above are set, so this is the baseline HasChanges
            // compares against.
            _initialHashCode = this.ComputeStateHash();
        }

        /// <summary>The fields whose values make the state hash: every instance field but the snapshot itself.</summary>
        private static readonly FieldInfo[] StateFields = typeof(DocumentBodyBE).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Where(field => field.Name != "_initialHashCode").ToArray();

        /// <summary>
        /// Folds the hash of each field in StateFields into one int with the 17/31 scheme. The
        /// unchecked context lets the multiplication wrap instead of throwing on overflow, and a
        /// null field counts as 0. Reference fields hash through their own GetHashCode, which for
        /// List&lt;T&gt; is identity, so adding lines to ChildList changes nothing while assigning
        /// a new list does. Example with two fields hashing to 5 and null: 17*31+5 = 532, then
        /// 532*31+0 = 16492.
        /// </summary>
        private int ComputeStateHash()
        {
            int hash = 17;
            foreach (FieldInfo field in StateFields)
            {
                object value = field.GetValue(this);
                hash = unchecked(hash * 31 + (value != null ? value.GetHashCode() : 0));
            }
            return hash;
        }

		#region public fields
		public int Id
		{
			get { return _id; }
			set { _id = value; }
		}

		public int Session
		{
			get { return _session; }
			set { _session = value; }
		}

		public int Shift
		{
			get { return _shift; }
			set { _shift = value; }
		}

		public int SaleZoneAreaObjectId
		{
			get { return _saleZoneAreaObjectId; }
			set { _saleZoneAreaObjectId = value; }
		}

		public int SerieId
		{
			get { return _serieId; }
			set { _serieId = value; }
		}

		public int Number
		{
			get { return _number; }
			set { _number = value; }
		}

		public int OrderNumber
		{
			get { return _orderNumber; }
			set { _orderNumber = value; }
		}

		public DateTime SessionDate
		{
			get { return _sessionDate; }
			set { _sessionDate = value; }
		}

		public int CreationUserId
		{
			get { return _creationUserId; }
			set { _creationUserId = value; }
		}

		public int CloseUserId
		{
			get { return _closeUserId; }
			set { _closeUserId = value; }
		}

		public int SortNumber
		{
			get { return _sortNumber; }
			set { _sortNumber = value; }
		}

		public int SortLevel
		{
			get { return _sortLevel; }
			set { _sortLevel = value; }
		}

		/// <summary>
		/// Never returns null: a null field reads as an empty string, while a new instance starts
		/// at "0".
		/// </summary>
		public string EntityKeyId
		{
			get { return _entityKeyId ?? ""; }
			set { _entityKeyId = value; }
		}

		public string ItemKeyId
		{
			get { return _itemKeyId; }
			set { _itemKeyId = value; }
		}

        public int ItemGroupId
		{
            get { return _itemGroupId; }
            set { _itemGroupId = value; }
		}

		public string ItemDescription
		{
			get { return _itemDescription; }
			set { _itemDescription = value; }
		}

		public int ItemType
		{
			get { return _itemType; }
			set { _itemType = value; }
		}

		public decimal Quantity
		{
			get { return _quantity; }
			set { _quantity = value; }
		}

		/// <summary>
		/// N2 and N3 use the current culture's group and decimal separators; for example, 1234.5
		/// reads as 1,234.50 under en-US.
		/// </summary>
		public string QuantityString
		{
			get { return Quantity.ToString("N2"); }
		}

		public string QuantityStringN3
		{
			get { return Quantity.ToString("N3"); }
		}

		public decimal RetailPrice
		{
			get { return _retailPrice; }
			set { _retailPrice = value; }
		}

		/// <summary>
		/// Uses a fixed two decimals and no group separators, so 1234.5 reads as 1234.50, with the
		/// decimal separator taken from the current culture.
		/// </summary>
		public string RetailPriceHolder
		{
			get { return _retailPrice.ToString("0.00");}
		}

		public int TaxId
		{
			get { return _taxId; }
			set { _taxId = value; }
		}

		public decimal TaxValue
		{
			get { return _taxValue; }
            set { _taxValue = value; }
		}



		public string Discount
		{
			get { return _discount; }
			set { _discount = value; }
		}

		/// <summary>
		/// Built from DiscountPercent1, not from the Discount string.
		/// </summary>
		public string DiscountHolder
		{
            get
            {
                // A percent that rounds to zero at six decimals shows as empty. A whole number
                // shows without decimals (10 gives "10"), and anything else gets two decimals
                // (12.5 gives "12.50"). The whole-number test uses the unrounded value, so
                // 5.0000001 gives "5.00".
                if (Math.Round(_discountPercent1, 6) == 0)
                    return "";

                else if ((_discountPercent1 % 1) == 0)
                    return this._discountPercent1.ToString("0");
                else
                    return this._discountPercent1.ToString("0.00");
            }
		}

		public decimal DiscountValue
		{
			get { return _discountValue; }
			set { _discountValue = value; }
		}

		public decimal TotalIncome
		{
			get { return _totalIncome; }
			set { _totalIncome = value; }
		}

		public decimal TotalTaxes
		{
			get { return _totalTaxes; }
			set { _totalTaxes = value; }
		}

		public decimal TotalDiscounts
		{
			get { return _totalDiscounts; }
			set { _totalDiscounts = value; }
		}

		public decimal Total
		{
			get { return _total; }
			set { _total = value; }
		}

		public string TotalStringN3
		{
			get { return _total.ToString("N3"); }
		}

		public string StringTotal
		{
			get
			{
				// Adds the Total of each direct ChildrenMenu line to this line's total, then
				// formats the sum with the mask of the current global currency. For example, 10
				// plus children of 2 and 3 formats 15. Grandchildren are not summed here.
				return string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, false) + "}", _total + ChildrenMenu.Sum(o => o.Total));
			}
		}

		public int PaymentType
		{
			get { return _paymentType; }
			set { _paymentType = value; }
		}

		public bool Deleted
		{
			get { return _deleted; }
			set { _deleted = value; }
		}

		public DateTime CreationDate
		{
			get { return _creationDate; }
			set { _creationDate = value; }
		}

		public string CreationDateHolder
		{
			// These date texts use a fixed year-month-day order and a 24-hour clock.
			get { return _creationDate.ToString("yyyy-MM-dd HH:mm:ss"); }
		}

		public string CreationDateDate
		{
			get { return _creationDate.ToString("yyyy-MM-dd"); }
		}

		public DateTime ClosedDate
		{
			get { return _closedDate; }
			set { _closedDate = value; }
		}

		public DateTime DeletedDate
		{
			get { return _deletedDate; }
			set { _deletedDate = value; }
		}

		public string CreationDateHour
		{
			get { return _creationDate.ToString("HH:mm:ss"); }
		}

		public int Terminal
		{
			get { return _terminal; }
			set { _terminal = value; }
		}

		public int NumDocCX
		{
			get { return _numDocCX; }
			set { _numDocCX = value; }
		}

		public int Bar
		{
			get { return _bar; }
			set { _bar = value; }
		}

		public int DocumentTypeId
		{
			get { return _documentTypeId; }
			set { _documentTypeId = value; }
		}

		public int IdShop
		{
			get { return _idShop; }
			set { _idShop = value; }
		}

		public int ReasonsCancellation
		{
			get { return _reasonsCancellation; }
			set { _reasonsCancellation = value ; }
		}

		public string ReasonsCancellationHolder
		{
			// Asks the cancellation-reason BO singleton on every read; nothing is cached.
			get { return ReasonsCancellationBO.GetInstance().GetReasonCancellationDescription(this._reasonsCancellation); }
		}

        public string Observation
        {
            get { return _observation; }
            set { _observation = value; }
        }

		public string UnitIncome
		{
			get
			{ 
				// Strips the percentage tax out of the tax-inclusive RetailPrice: 12.30 with
				// TaxValue 23 gives 12.30 / 1.23 = 10.00, and TaxValue 0 leaves the price
				// unchanged.
				return (this.RetailPrice/(1+TaxValue/100)).ToString("0.00");
			}
		}

		public OfferMethod IsOffer
		{
			get { return _isOffer; }
			set { _isOffer = value; }
		}

		public string QuantityHolder
		{
			get
			{
                // A quantity that rounds to zero at six decimals shows as "0". Whole quantities
                // drop their decimals (2 gives "2"), and fractions get three (1.5 gives "1.500").
                if (Math.Round(_quantity,6) == 0)
                    return "0";

                else if ((_quantity % 1) == 0)
                    return this._quantity.ToString("0");
                else
                    return this._quantity.ToString("0.000");
			}
		}

		public string TaxDocDescriptionHolder
		{
			get { return _taxDocDescriptionHolder; }
			set { _taxDocDescriptionHolder = value; }
		}

		public int SortKey
		{
			get { return _sortKey; }
			set { _sortKey = value; }
		}

		public decimal HoldingTaxValue
		{
			get { return _holdingTaxValue; }
			set { _holdingTaxValue = value; }
		}

		public decimal TotalHoldingTaxes
		{
			get { return _totalHoldingTaxes; }
			set { _totalHoldingTaxes = value; }
		}
		public int CurrencyId
		{
			get { return _currencyId; }
			set { _currencyId = value; }
		}

		public decimal CurrencyRate
		{
			get { return _currencyRate; }
			set { _currencyRate = value; }
		}

		public string ActualCurrencyTotal
		{
			// Converts the stored amount with this line's CurrencyRate through Localization and
			// formats it with two decimals; the two properties below do the same for TotalIncome
			// and TotalTaxes.
			get { return Localization.GetActualConvertionValue(this._total, this._currencyRate).ToString("0.00"); }
		}

		public string ActualCurrencyTotalIncome
		{
			get { return Localization.GetActualConvertionValue(this._totalIncome, this._currencyRate).ToString("0.00"); }
		}

		public string ActualCurrencyTotalTaxes
		{
			get { return Localization.GetActualConvertionValue(this._totalTaxes, this._currencyRate).ToString("0.00"); }
		}

		/// <summary>
		/// Searches the global currency list on every read for the first entry whose Id equals
		/// CurrencyId. With no match it returns a new, empty DocumentCurrencyBE, so the symbol and
		/// key properties below read that object's defaults.
		/// </summary>
		public DocumentCurrencyBE OriginalCurrency
		{
			get
			{
				for (int i = 0; i < GlobalVars.GlobalCurrencyList.Count; i++)
				{
					if (this.CurrencyId == GlobalVars.GlobalCurrencyList[i].Id)
						return GlobalVars.GlobalCurrencyList[i];
				}
				return new DocumentCurrencyBE();
			}
		}

		public string OriginalCurrencySymbol
		{
			get { return this.OriginalCurrency.Symbol; }
		}

		public string OriginalCurrencyKeyId
		{
			get { return this.OriginalCurrency.KeyId; }
		}

		/// <summary>
		/// Unlike OriginalCurrency, these ignore the line's CurrencyId and report the global
		/// current currency.
		/// </summary>
		public DocumentCurrencyBE ActualCurrency
		{
			get { return GlobalVars.GlobalActualCurrency; }
		}

		public string ActualCurrencySymbol
		{
			get { return GlobalVars.GlobalActualCurrency.Symbol; }
		}

		public string ActualCurrencyKeyId
		{
			get { return GlobalVars.GlobalActualCurrency.KeyId; }
		}

		public string UnitOfMeasure
		{
			get;
			set;
		}

		public string TaxCode
		{
			get;
			set;
		}

		public string TaxType
		{
			get;
			set;
		}

		public string ProductDescription
		{
			get;
			set;
		}

		public string DocumentTypeShortDescriptionHolder
		{
			get;
			set;
		}

		public string ItemUnitDescriptionHolder
		{
			get { return _itemUnitDescriptionHolder; }
			set { _itemUnitDescriptionHolder = value; }
		}

		public string ItemUnitHolder
		{
			get { return _itemUnitHolder; }
			set { _itemUnitHolder = value; }
		}

		public string UsernameHolder
		{
			get { return _userNameHolder; }
			set { _userNameHolder = value; }
		}

		public int LineNumber
		{
			get { return _lineNumber; }
			set { _lineNumber = value; }
		}

		public decimal PaymentDivisionDiscount
		{
			get { return _paymentDivisionDiscount; }
			set { _paymentDivisionDiscount = value; }
		}

		public decimal ServiceTaxValue
		{
			get { return _serviceTaxValue; }
			set { _serviceTaxValue = value; }
		}

		public int ServiceTaxUserId
		{
			get { return _serviceTaxUserId; }
			set { _serviceTaxUserId = value; }
		}

		/// <summary>
		/// Clone(bool, bool) treats a null list here as empty.
		/// </summary>
		public List<DocumentBodyBE> ChildList
		{
			get { return _childList; }
			set { _childList = value; }
		}

		/// <summary>
		/// Skipped by XmlSerializer. Clone copies the reference, so a copy shares this list with
		/// its source.
		/// </summary>
		[XmlIgnore]
		public List<SalesDocumentDetailComponent> Components
		{
			get;
			set;
		}

		public DocumentBodyBE Parent
		{
			get { return _parent; }
			set { _parent = value; }
		}

		public Guid DocumentGuid
		{
			get { return _documentGuid; }
			set { _documentGuid = value; }
		}

		/// <summary>
		/// Identifies the line: CanChange looks it up in the global references dictionary, and
		/// Clone(bool, bool) writes it into the ParentGuid of each menu child copy.
		/// </summary>
		public Guid Guid
		{
			get { return _guid; }
			set { _guid = value; }
		}

		public Guid ParentGuid
		{
			get { return _parentGuid; }
			set { _parentGuid = value; }
		}

		public decimal NetPrice
		{
			get { return _netPrice; }
			set { _netPrice = value; }
		}

		public int OriginWarehouse
		{
			get { return _originWarehouse; }
			set { _originWarehouse = value; }
		}

		public int DestinationWarehouse
		{
			get { return _destinationWarehouse; }
			set { _destinationWarehouse = value; }
		}

		public decimal DiscountPercent1
		{
			get { return _discountPercent1; }
			set { _discountPercent1 = value; }
		}

		public decimal DiscountPercent2
		{
			get { return _discountPercent2; }
			set { _discountPercent2 = value; }
		}

		public decimal DiscountPercent3
		{
			get { return _discountPercent3; }
			set { _discountPercent3 = value; }
		}

		public decimal TotalNetAmount
		{
			get { return _totalNetAmount; }
			set { _totalNetAmount = value; }
		}

		public decimal TotalTaxAmount
		{
			get { return _totalTaxAmount; }
			set { _totalTaxAmount = value; }
		}

		public decimal TotalAmount
		{
			get { return _totalAmount; }
			set { _totalAmount = value; }
		}

		public DateTime TaxPointDate
		{
			get { return _taxPointDate; }
			set { _taxPointDate = value; }
		}

		public decimal HeaderDiscountAmount
		{
			get { return _headerDiscountAmount; }
			set { _headerDiscountAmount = value; }
		}

		public string OriginatingON
		{
			get;
			set;
		}

		public DateTime OrderDate
		{
			get;
			set;
		}

		public decimal Commission
		{
			get { return _commission; }
			set { _commission = value; }
		}

		public int StockFlow
		{
			get;
			set;
		}

		public int StockBehavior
		{
			get;
			set;
		}

		public decimal LastCostPrice
		{
			get;
			set;
		}

		public decimal AverageCostPrice
		{
			get;
			set;
		}

		public List<DocumentBodyBE> ChildrenMenu
		{
			get { return _childrenMenu; }
			set { _childrenMenu = value; }
		}

		public string PaymentTypeHolder
		{
			get
			{
				// The first payment type in the global list with a matching Id supplies the
				// description; no match gives an empty string.
				PaymentTypeBE payment = GlobalVars.GlobalListPaymentType.FirstOrDefault(o => o.Id == _paymentType);
				return payment != null ? payment.Description : "";
			}
		}

		public int SecondTaxId
		{
			get { return _secondTaxId; }
			set { _secondTaxId = value; }
		}

		public decimal SecondTaxValue
		{
			get { return _secondTaxValue; }
			set { _secondTaxValue = value; }
		}

		public decimal TaxAmount
		{
			get { return _taxAmount; }
			set { _taxAmount = value; }
		}

		public decimal SecondTaxAmount
		{
			get { return _secondTaxAmount; }
			set { _secondTaxAmount = value; }
		}

		public decimal VolumeCount
		{
			get { return _volumeCount; }
			set { _volumeCount = value; }
		}

		public bool CanChange
		{
			get
			{
				// False only when the global dictionary exists and holds this line's Guid as a
				// key; a null dictionary allows changes.
				return GlobalVars.GlobalDictionaryDocumentReferences == null
				       || GlobalVars.GlobalDictionaryDocumentReferences.ContainsKey(this.Guid) == false;
			}
		}

		public decimal Measure1
		{
			get { return _measure1; }
			set { _measure1 = value; }
		}

		public decimal Measure2
		{
			get { return _measure2; }
			set { _measure2 = value; }
		}

		public decimal Measure3
		{
			get { return _measure3; }
			set { _measure3 = value; }
		}
		public bool Signed { get; set; }
		public decimal TotalMenuHolder { get; set; }
		public decimal TotalUnitMenuHolder { get; set; }
		/// <summary>
		/// Starts at -1 from the constructor; any value not above zero means unset.
		/// </summary>
		private decimal _amAuxPriceHolder;

		public decimal AmAuxPriceHolder
		{
			// Returns the stored price only when it is positive, otherwise RetailPrice. With the
			// default -1 and RetailPrice 4.5 it gives 4.5, and setting 0 also falls back.
			get { return _amAuxPriceHolder > 0 ? _amAuxPriceHolder : _retailPrice; }
			set { _amAuxPriceHolder = value; }
		}

		public string TaxMenuHolder { get; set; }

		/// <summary>
		/// Like Components, these are left out of XML output and shared by reference between a line
		/// and its clones.
		/// </summary>
		[XmlIgnore]
		public List<ItemSerialNumber> ListItemSerialNumber { get; set; }

		[XmlIgnore]
		public ItemBatch ItemBatch { get; set; }

		[XmlIgnore]
		public ItemDocAttributeInfo AttributesInfo { get; set; }

        [XmlIgnore]
        public string AttributesHolder
        {
            get
            {
                // Joins each attribute as "Name: Value " with a trailing space; the result is
                // empty when there is no info or no attribute list.
                var batch = String.Empty;
                if (this.AttributesInfo != null && this.AttributesInfo.Attributes != null)
                    this.AttributesInfo.Attributes.ForEach(x => batch += x.AttributeName + ": " + x.AttributeValue + " ");

                return batch;
            }
        }

		[XmlIgnore]
		public string BatchHolder
		{
			// Combines a translated label with the batch KeyId; empty when no batch is set.
			get { return this.ItemBatch != null ? string.Format("{0}: {1}", Localization.Language.Translate(39615), ItemBatch.KeyId) : String.Empty; }
		}

		[XmlIgnore]
		public string SerialNumberHolder
		{
			get
			{
				// For every serial number, appends each non-empty identifier with its label from
				// the entry's SerialNumberType. Only the first identifier goes in without a
				// leading space, and the entries follow one another directly.
				var serialnumber = String.Empty;
				if (ListItemSerialNumber != null)
					foreach (var e in ListItemSerialNumber)
					{
						if (!string.IsNullOrEmpty(e.Identifier1))
							serialnumber += string.Format("{0}: {1}", e.SerialNumberType.Identifier1, e.Identifier1);

						if (!string.IsNullOrEmpty(e.Identifier2))
							serialnumber += string.Format(" {0}: {1}", e.SerialNumberType.Identifier2, e.Identifier2);

						if (!string.IsNullOrEmpty(e.Identifier3))
							serialnumber += string.Format(" {0}: {1}", e.SerialNumberType.Identifier3, e.Identifier3);

					}
				return serialnumber;
			}
		}

		[XmlIgnore]
		public string[] BrowsableChilds
		{
			get
			{
				// For item types 4 and 6 with a non-null ChildrenMenu, returns the menu
				// descriptions, even when that array is empty. Otherwise it gathers attribute,
				// batch and serial-number texts in that order, one entry per identifier.
				if (this._itemType == 4 || this._itemType == 6)
				{
					if (this._childrenMenu != null)
						return _childrenMenu.Select(x => x.ItemDescription).ToArray();
				}

				ArrayList itemList = new ArrayList();
				if (this.AttributesInfo != null && this.AttributesInfo.Attributes != null)
					itemList.AddRange(this.AttributesInfo.Attributes.Select(x => x.AttributeName + ": " + x.AttributeValue).ToArray());

				if (this.ItemBatch != null && !string.IsNullOrEmpty(this.ItemBatch.KeyId) && !string.IsNullOrEmpty(this.ItemBatch.KeyId))
					itemList.Add(string.Format("{0}: {1}", Localization.Language.Translate(39615), ItemBatch.KeyId));

				if (ListItemSerialNumber != null && ListItemSerialNumber.Count > 0)
				{
					foreach (ItemSerialNumber e in ListItemSerialNumber)
					{
						if (!string.IsNullOrEmpty(e.Identifier1))
							itemList.Add(string.Format("{0}: {1}", e.SerialNumberType.Identifier1, e.Identifier1));

						if (!string.IsNullOrEmpty(e.Identifier2))
							itemList.Add(string.Format("{0}: {1}", e.SerialNumberType.Identifier2, e.Identifier2));

						if (!string.IsNullOrEmpty(e.Identifier3))
							itemList.Add(string.Format("{0}: {1}", e.SerialNumberType.Identifier3, e.Identifier3));
					}
				}
				// ToArray(typeof(string)) makes a typed string[] from the ArrayList. When nothing
				// was gathered the result is null, not an empty array.
				return itemList.Count > 0 ? (string[])itemList.ToArray(typeof(string)) : null;
			}
		}

		public bool DiscontWasEvaluated { get; set; }

		#endregion

		/// <summary>
		/// Clona a classe atual.
		/// </summary>
		/// <returns>Um novo objecto identico com todos os apontadores, apenas os objectos filhos não passam!</returns>
		public DocumentBodyBE Clone()
		{
			// Keeps the source's Guid.
			return this.Clone ( false );
		}

		/// <summary>
		/// Makes a shallow copy; the returned line owns new, empty child lists.
		/// </summary>
		public DocumentBodyBE Clone(bool generateNewGuid)
		{
			var newClass = new DocumentBodyBE();
			// MemberwiseClone copies every field value, so references such as Parent, Components,
			// ItemBatch, AttributesInfo and ListItemSerialNumber point to the same objects as in
			// the source.
			newClass = (DocumentBodyBE)this.MemberwiseClone();

			// Fresh lists keep the copy from sharing children with the source; child lines are not
			// carried over.
			newClass.ChildList = new List<DocumentBodyBE>();
			newClass.ChildrenMenu = new List<DocumentBodyBE>();

			// Without a new Guid the copy keeps the source's Guid, so CanChange and the ParentGuid
			// links treat both lines alike.
			if (generateNewGuid)
				newClass.Guid = Guid.NewGuid();

			// The copied snapshot belongs to the source, and the new lists change the hash, so the
			// snapshot is taken again here; otherwise the copy could report HasChanges right away.
			newClass._initialHashCode = newClass.ComputeStateHash();

			return newClass;
		}

		/// <summary>
		/// As Clone(generateNewGuid); with cloneChildrenMenu the menu lines (ChildrenMenu and
		/// ChildList) are cloned too and hang under the copy.
		/// </summary>
		public DocumentBodyBE Clone(bool generateNewGuid, bool cloneChildrenMenu)
		{
			// Starts from the shallow copy, whose lists are empty, and then fills them.
			DocumentBodyBE newClass = Clone(generateNewGuid);
			if (!cloneChildrenMenu)
				return newClass;

			foreach (DocumentBodyBE child in ChildrenMenu ?? new List<DocumentBodyBE>())
			{
				// The recursion copies the whole menu tree. Each copy then points to the new
				// parent both by reference and by Guid.
				DocumentBodyBE childClone = child.Clone(generateNewGuid, true);
				childClone.Parent = newClass;
				childClone.ParentGuid = newClass.Guid;
				newClass.ChildrenMenu.Add(childClone);
			}

			// ChildList copies are added without resetting their Parent or ParentGuid.
			foreach (DocumentBodyBE child in ChildList ?? new List<DocumentBodyBE>())
				newClass.ChildList.Add(child.Clone(generateNewGuid, true));

			return newClass;
		}

		/// <summary>
		/// Shallow-clones each menu line, keeping its Guid and giving it no children of its own.
		/// ChildrenMenu must not be null here.
		/// </summary>
		public List<DocumentBodyBE> CloneChildrenMenu()
		{
			var newList = new List<DocumentBodyBE>();
			
			foreach (var o in this._childrenMenu)
			{
				newList.Add(o.Clone());
			}

			return newList;
		}

		/// <summary>
		/// True when any field value differs from the snapshot. Going back to the old value
		/// (Quantity 0 to 2 and back to 0) gives false again. Changes inside a referenced list or
		/// object count only when its GetHashCode reflects them.
		/// </summary>
		public bool HasChanges()
		{
			// Compares the current state hash with the one captured in the constructor or Clone,
			// so the result depends on the field values of this instance at each point.
			if (this._initialHashCode != this.ComputeStateHash())
				return true;

			return false;
		}
    }
}
