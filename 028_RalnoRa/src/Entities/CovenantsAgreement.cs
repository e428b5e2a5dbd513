/*
 * Describes a recurring agreement with an entity: which document type and series to issue and
 * which type to convert to, the periodicity, the date range and next date, price, tax and discount
 * options, the items covered, and direct-debit settings. Attributes on each property set how it
 * appears in lists and editors (visibility flags, column width, localized caption, cell template),
 * and the class attribute names CustomerCovenantAgreementId as the unique key. Most properties
 * only store a field. NextDate also captures its first date into NextDateOriginal, and Entity
 * resolves EntityKeyId against the global entity dictionary.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    [UniqueKeyId(new string[] { "CustomerCovenantAgreementId" })]
    [ClassTranslation(31835)]
    public partial class CovenantsAgreement : ExtendableObject
    {
        private Guid _id;
        private string _name;
        private string _description;
        private bool _descriptionInDocument;
        private int _documentSerie;
        private int _documentType;
        private int _documentTypeToConvert;
        private int _periodicityType;
        private int _periodicityValue;
        private int _paymentMode;
        private DateTime _initialDate;
        private DateTime _finalDate;
        private DateTime _nextDate;
        private CovenantAgreementPrices _priceType;
        private bool _withTax;
        private bool _ignoreCustomerDiscount;       
        private bool _inactive;
        private string _extraReference;
        private string _extraReference2;
        private bool _isGlobal;
        
        // _entityKeyId is the key that Entity looks up; _entityName is stored separately and is
        // not derived from it.
        private string _entityKeyId;
        private string _entityName;

        private int _address;
        private Guid _customerCovenantAgreementId;

        private List<CovenantAgreementItem> _itemList;
        private DateTime _lastProcessDate;

        private bool _issueDirectDebit;
        private string _debitDirectAccount;

        // Starts true, so an agreement counts as valid until something sets IsValid to false.
        private bool _isValid = true;
        // MinValue marks that no next date has been captured yet, and the NextDate setter tests
        // for it.
        private DateTime _nextDateOriginal = DateTime.MinValue;

        public CovenantsAgreement()
        {
        }

        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public bool IsChecked { get; set; }

        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public bool IsValid
        {
            get { return _isValid; }
            set { _isValid = value; }
        }
        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public string Validate { get; set; }

        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public Guid Id
        {
            get { return _id; }
            set { _id = value; }
        }

        // Carries DBField("Id") and is the key named by UniqueKeyId, while the separate Id
        // property above has neither attribute. The two Guids are stored apart and neither setter
        // updates the other.
        [DBField("Id")]
        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public Guid CustomerCovenantAgreementId
        {
            get { return _customerCovenantAgreementId; }
            set { _customerCovenantAgreementId = value; }
        }

        [BrowsableFlags(BrowsableFlagTypes.List | BrowsableFlagTypes.Modify | BrowsableFlagTypes.Required)]
        [ColumnWidth(150)]
        [DisplayNameLocalized(31836)]
        public string Name
        {
            get { return _name; }
            set {
                _name = value;
            }
        }

        [DisplayNameLocalized(31837)]
        [ColumnWidth(250)]
        [BrowsableFlags(BrowsableFlagTypes.List | BrowsableFlagTypes.Modify | BrowsableFlagTypes.Required)]
        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public bool DescriptionInDocument
        {
            get { return _descriptionInDocument; }
            set { _descriptionInDocument = value; }
        }

        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        [DisplayNameLocalized(31845)]
        [ColumnWidth(100)]
        public string EntityKeyId
        {
            get { return _entityKeyId; }
            set { _entityKeyId = value; }
        }

        [DisplayNameLocalized(31846)]
        [ColumnWidth(100)]
        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public string EntityName
        {
            get { return _entityName; }
            set { _entityName = value; }
        }

        [DisplayNameLocalized(31839)]
        [DocumentTypesCellTemplate(false)]
        [ColumnWidth(150)]
        [BrowsableFlags(BrowsableFlagTypes.List | BrowsableFlagTypes.Modify | BrowsableFlagTypes.Required)]
        public int DocumentType
        {
            get { return _documentType; }
            set { _documentType = value; }
        }

        [BrowsableFlags(BrowsableFlagTypes.List | BrowsableFlagTypes.Modify | BrowsableFlagTypes.Required)]
        [ColumnWidth(150)]
        [DocumentSeriesCellTemplate]
        [DisplayNameLocalized(31838)]
        public int DocumentSerie
        {
            get { return _documentSerie; }
            set { _documentSerie = value; }
        }

        [BrowsableFlags(BrowsableFlagTypes.List | BrowsableFlagTypes.Modify | BrowsableFlagTypes.Required)]
        [ColumnWidth(200)]
        [DisplayNameLocalized(31839)]
        [DocumentTypesCellTemplate(false)]
        public int DocumentTypeToConvert
        {
            get { return _documentTypeToConvert; }
            set { _documentTypeToConvert = value; }
        }

        // Stored as an int but edited through an EnumCellTemplate over the PeriodicityType enum;
        // PeriodicityValueHolder compares it with that enum's Daily value.
        [ColumnWidth(150)]
        [DisplayNameLocalized(31840)]
        [EnumCellTemplate(typeof(PeriodicityType), false, true)]
        [BrowsableFlags(BrowsableFlagTypes.List | BrowsableFlagTypes.Modify | BrowsableFlagTypes.Required)]
        public int PeriodicityType
        {
            get { return _periodicityType; }
            set
            {
                _periodicityType = value;
            }
        }

        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public int PeriodicityValue
        {
            get { return _periodicityValue; }
            set
            {
                _periodicityValue = value;
            }
        }

        // Gives PeriodicityValue as display text: empty for the Daily type, and the number as text
        // for any other type (a value of 3 gives "3").
        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public string PeriodicityValueHolder
        {
            get
            {
                if (_periodicityType == (int)RalnoRa.Utils.PeriodicityType.Daily)
                    return "";
                return _periodicityValue.ToString();
            }
        }

        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        [DisplayNameLocalized(31841)]
        [ColumnWidth(130)]
        [CustomCellTemplate("cell_paymentModes", false)]
        public int PaymentMode
        {
            get { return _paymentMode; }
            set{
                _paymentMode = value;                
            }
        }

        [ColumnWidth(100)]
        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        [DisplayNameLocalized(31842)]
        public DateTime InitialDate
        {
            get { return _initialDate; }
            set { _initialDate = value; }
        }

        [ColumnWidth(100)]
        [DisplayNameLocalized(31843)]
        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public DateTime FinalDate
        {
            get { return _finalDate; }
            set { _finalDate = value; }
        }

        [ColumnWidth(130)]
        [DisplayNameLocalized(31844)]
        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public DateTime NextDate
        {
            get { return _nextDate; }
            set {
                _nextDate = value;
                // Only the first assignment of a date other than MinValue is captured: setting
                // date A and then date B leaves NextDateOriginal at A. Assigning MinValue captures
                // nothing, and resetting NextDateOriginal to MinValue makes the next assignment
                // capture again.
                if (_nextDateOriginal == DateTime.MinValue)
                    _nextDateOriginal = _nextDate;
            }
        }


        // Hidden from property grids by Browsable(false). Its setter writes the captured value
        // directly, bypassing the rule in NextDate.
        [Browsable(false)]
        public DateTime NextDateOriginal
        {
            get { return _nextDateOriginal; }
            set { _nextDateOriginal = value; }
        }


        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public CovenantAgreementPrices PriceType
        {
            get { return _priceType; }
            set { _priceType = value; }
        }

        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public bool WithTax
        {
            get { return _withTax; }
            set { _withTax = value; }
        }

        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public bool IgnoreCustomerDiscount
        {
            get { return _ignoreCustomerDiscount; }
            set { _ignoreCustomerDiscount = value; }
        }

        [DisplayNameLocalized(38845)]
        [BrowsableFlags(BrowsableFlagTypes.List | BrowsableFlagTypes.Modify | BrowsableFlagTypes.Required)]
        public bool Inactive
        {
            get { return _inactive; }
            set { _inactive = value; }
        }

        [BrowsableFlags(BrowsableFlagTypes.List | BrowsableFlagTypes.Modify | BrowsableFlagTypes.Required)]
        [DisplayNameLocalized(33977)]
        public string ExtraReference
        {
            get { return _extraReference; }
            set { _extraReference = value; }
        }

        [BrowsableFlags(BrowsableFlagTypes.List | BrowsableFlagTypes.Modify | BrowsableFlagTypes.Required)]
        [DisplayNameLocalized(39354)]
        public string ExtraReference2
        {
            get { return _extraReference2; }
            set { _extraReference2 = value; }
        }

        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public bool IsGlobal
        {
            get { return _isGlobal; }
            set { _isGlobal = value; }
        }

        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public int Address
        {
            get { return _address; }
            set { _address = value; }
        }

        // Stores the list reference as given. It stays null until assigned, since nothing here
        // creates it.
        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public List<CovenantAgreementItem> ItemList
        {
            get { return _itemList; }
            set { _itemList = value; }
        }

        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public DateTime LastProcessDate
        {
            get { return _lastProcessDate; }
            set { _lastProcessDate = value; }
        }

        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public ItemTransactionDocument Document { get; set; }    

        // The setter only stores the flag, and nothing here requires DebitDirectAccount to be set
        // when the flag is true.
        [BrowsableFlags(BrowsableFlagTypes.List | BrowsableFlagTypes.Modify | BrowsableFlagTypes.Required)]
        [DisplayNameLocalized(38417)]
        [ColumnWidth(200)]
        public bool IssueDirectDebit
        {
            get { return _issueDirectDebit; }
            set
            {
                _issueDirectDebit = value;
            }
        }

        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public string DebitDirectAccount
        {
            get { return _debitDirectAccount; }
            set
            {
                _debitDirectAccount = value;
            }
        }

		// Newtonsoft's JsonIgnore leaves it out of JSON, and it has no setter. Each read looks
		// EntityKeyId up in GlobalVars.GlobalDictionaryEntities and returns null when the key is
		// absent, so it reflects the dictionary's current contents rather than a stored object.
		[Newtonsoft.Json.JsonIgnore]
        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public Entity Entity
        {
            get { return GlobalVars.GlobalDictionaryEntities.ContainsKey(_entityKeyId) ? GlobalVars.GlobalDictionaryEntities[_entityKeyId] : null; }
        }

        // A shallow copy: value fields and strings are independent, but ItemList, Document and
        // state inherited from ExtendableObject are shared, so adding an item to the clone's list
        // also changes the original's. _nextDateOriginal is copied as it is.
        public CovenantsAgreement Clone()
        {
            return (CovenantsAgreement)this.MemberwiseClone();
        }
    }
}
