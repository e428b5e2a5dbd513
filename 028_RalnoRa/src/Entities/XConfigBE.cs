/*
 * Holds one set of application-wide settings as a mutable object: session and document counters,
 * numbered printer, sale-point and language slots, weekday closing flags, tax and service-tax
 * options, update and integration user and password strings, and references to nested
 * configuration objects. Most properties read and write their backing field directly. The
 * exceptions are UpdateNetworkTag, which expands a path placeholder; OnlineStock, which is forced
 * on for MySQL; SearchByGlassButton, which always reads false; and AutoCloseTime, which keeps only
 * hour and minute. The constructor records a GetHashCode snapshot that HasChanges later compares
 * against. Clone produces a shallow copy that shares the nested objects and lists with the
 * original.
 */
using System;
using System.Collections.Generic;

namespace RalnoRa.Entities
{
    public class XConfigBE
    {
        /// <summary>
        /// Result of GetHashCode captured once in the constructor and compared by HasChanges. Clone
        /// copies it unchanged, so a clone is measured against the original's snapshot, not against
        /// its own creation.
        /// </summary>
        private int _initialHashCode;
        private int _id;
        private int _session;
        /// <summary>
        /// Shift starts at 1, not 0, so a fresh instance already reports the first shift before
        /// anything is loaded into it.
        /// </summary>
        private int _shift = 1;
        private DateTime _sessionDate;
        private DateTime _osDate;
        private int _invoiceCounter;
        private int _subtotalCounter;
        private int _orderCounter;
        /// <summary>
        /// LastSessionClose and AutoCloseTime start at DateTime.MinValue. AutoCloseTime keeps that
        /// value until its setter runs, because this field initializer bypasses the setter's
        /// fixed-day normalization.
        /// </summary>
        private DateTime _lastSessionClose = DateTime.MinValue;
        private DateTime _autoCloseTime = DateTime.MinValue;
        private string _signatureHashPT;
        private int _signatureVersionPT;
        private int _defaultSerie;
        private int _defaultPaymentType;
        private int _defaultCurrency;
        private string _salePoint1;
        private string _salePoint2;
        private string _salePoint3;
        private string _salePoint4;
        private string _salePoint5;
        /// <summary>
        /// Twenty numbered printer slots here, plus Printer21 to Printer23 declared further down,
        /// make 23 string slots in all. Each is null until assigned, and nothing in this class ties
        /// a slot number to a device.
        /// </summary>
        private string _printer1;
        private string _printer2;
        private string _printer3;
        private string _printer4;
        private string _printer5;
        private string _printer6;
        private string _printer7;
        private string _printer8;
        private string _printer9;
        private string _printer10;
        private string _printer11;
        private string _printer12;
        private string _printer13;
        private string _printer14;
        private string _printer15;
        private string _printer16;
        private string _printer17;
        private string _printer18;
        private string _printer19;
        private string _printer20;
        /// <summary>
        /// Five language name and icon pairs, each string null until assigned. Nothing here checks
        /// that a language has a matching icon.
        /// </summary>
        private string _language1;
        private string _languageIcon1;
        private string _language2;
        private string _languageIcon2;
        private string _language3;
        private string _languageIcon3;
        private string _language4;
        private string _languageIcon4;
        private string _language5;
        private string _languageIcon5;
        private int _updateScript;
        /// <summary>
        /// The stored default is true, but OnlineStock's getter ignores this field entirely when
        /// the configured database type is MySQL.
        /// </summary>
        private bool _onlineStock = true;
        private string _signatureHashSubPT;
        private bool _closedMondays;
        private bool _closedTuesdays;
        private bool _closedWednesdays;
        private bool _closedThursdays;
        private bool _closedFridays;
        private bool _closedSaturdays;
        private bool _closedSundays;
        private bool _closeDayCashier;
        private bool _closeDaySendEmail;
        private string _signatureHashManualPT;
        private int _manualInvoiceCounter;
        private bool _autoCloseSession;
        private bool _famixAlphaSort;
        private bool _customerFields;
        private string _businessDataGlobal;
        private bool _userPasswordRequired;
        private bool _changeCustomerData;
        private decimal _serviceTxtTax;
        private bool _salesManLine;
        private string _cardPrefix;
        private string _itemPrefix;
        private bool _transactionHistory;
        private bool _serieCardsOnly;
        private bool _customerLineDiscount;
        private decimal _fixOffer;
        private int _maxOfferQty;
        private int _deliveryTaxesGroupId;
        private string _taxCountryRegion;
        private Utils.BusinessModel _businessModel;
        private bool _resetOrderCounter;
        private bool _askNumberPersons;
        private bool _holdingTax;
        private bool _ordersById;
        private decimal _version;
        private bool _exclusiveBoards;
        private DateTime _syncStamp;
        private int _airmenuTerminal;
        private string _usernameAT;
        private string _passwordAT;
        private bool _useTransportationWS;
        private bool _lockAfterSCONTA;
        private string _companyID;
        private string _updateLocation;
        private string _updateUser;
        private string _updatePass;
        private int _cloakIni;
        private int _cloakEnd;
        private bool _cloakIsExtra;
        private bool _airMenuConfirmation;
        private bool _cancelRequestByBar;
        private bool _searchByGlass;
        private int _serviceTxTaxesId;
        private bool _cashVatRegime;
        private bool _deliveryServiceTax;
        private int _regionId;
        private bool _serviceTaxAfterDiscount;
        private bool _usingServiceTax;
        private bool _serviceTaxType;
        private int _serviceTaxRule;

        private int _icDocumentTypeId;
        private int _icPriceLine;
        private int _icPaymentTypeId;

        private string _updateNetwork;

        /// <summary>
        /// Both lists stay null until assigned, because nothing here creates them, so callers must
        /// null-check before enumerating or adding.
        /// </summary>
        private List<EmailConfigurationBE> _emailConfigs;
        private List<BarcodeMaskBE> _barcodeMasks;
        private string _printer21;
        private string _printer22;
        private string _printer23;

        /// <summary>
        /// The only nested object created up front; _dbresources, _sortConfig and _otherConfigs all
        /// start null.
        /// </summary>
        private CompanyInfo _companyInfo = new CompanyInfo();
        private DatabaseResourcesConfig _dbresources;
        private int _OrderCounterDelivery;

        private SortConfig _sortConfig;
        private XConfigMisc _otherConfigs;

        private AmJSONEnterprise _airMenuEnterpriseData;
        private AmJSONLogin _airMenuLoginData;

        private Utils.ExportModes _exportMode;

        private string _airMenuEnterpriseId;

        private bool _printByFiles;

        private bool _printFreePass;

        private Guid _databaseIdentifier;

        private bool _manualMovementsCashier;

        private int _secoundDefaultCurrency;

        public Utils.ExportModes ExportMode
        {
            get { return _exportMode; }
            set { _exportMode = value; }
        }

        /// <summary>
        /// New instances get the field defaults above, a hash snapshot for HasChanges, and a
        /// creation-time SyncStamp.
        /// </summary>
        public XConfigBE()
        {
            // The snapshot is taken before _syncStamp is filled, so it reflects the object as the
            // field initializers left it.
            _initialHashCode = GetHashCode();
            // Local DateTime.Now, kept until a caller overwrites SyncStamp, so an instance that is
            // never loaded still carries its creation time.
            _syncStamp = DateTime.Now;
        }

        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public string UpdateNetwork
        {
            get { return _updateNetwork; }
            set { _updateNetwork = value; }
        }
        /// <summary>
        /// Read-only view of UpdateNetwork with the &lt;&lt;PATHTAG&gt;&gt; placeholder expanded;
        /// the stored UpdateNetwork value is left untouched.
        /// </summary>
        public string UpdateNetworkTag
        {
            get
            {
                // Null or empty is returned as is, which avoids calling Replace on null; a
                // non-empty value without the placeholder comes back unchanged.
                if(!string.IsNullOrEmpty(_updateNetwork))
                {
                    // Every occurrence is replaced with an ordinal, case-sensitive match. For
                    // example, a<<PATHTAG>>b becomes a, then the IniFile.PathTAG value, then b; a
                    // lower-case <<pathtag>> would be left as it is.
                    return (_updateNetwork).Replace("<<PATHTAG>>", RalnoRa.Utils.IniFile.PathTAG);
                }
                return _updateNetwork;
            }
        }

        public int Session
        {
            get { return _session; }
            set { _session = value; }
        }

        public DateTime SessionDate
        {
            get { return _sessionDate; }
            set { _sessionDate = value; }
        }

        public DateTime OsDate
        {
            get { return _osDate; }
            set { _osDate = value; }
        }

        /// <summary>
        /// The invoice, subtotal, order and manual invoice counters are plain storage. Nothing in
        /// this class increments, resets or range-checks them, and ResetOrderCounter is only a
        /// stored flag.
        /// </summary>
        public int InvoiceCounter
        {
            get { return _invoiceCounter; }
            set { _invoiceCounter = value; }
        }

        public int SubTotalCounter
        {
            get { return _subtotalCounter; }
            set { _subtotalCounter = value; }
        }

        public int OrderCounter
        {
            get { return _orderCounter; }
            set { _orderCounter = value; }
        }


        /// <summary>
        /// Writes go to _searchByGlass, but reads return the constant false, so a value assigned
        /// here is never seen through this property.
        /// </summary>
        public bool SearchByGlassButton
        {
            get { return false; }
            set { _searchByGlass = value; }
        }

        public int DefaultSerie
        {
            get { return _defaultSerie; }
            set { _defaultSerie = value; }
        }

        public int DefaultPaymentType
        {
            get { return _defaultPaymentType; }
            set { _defaultPaymentType = value; }
        }

        public int DefaultCurrency
        {
            get { return _defaultCurrency; }
            set { _defaultCurrency = value; }
        }

        public string SalePoint1
        {
            get { return _salePoint1; }
            set { _salePoint1 = value; }
        }

        public string SalePoint2
        {
            get { return _salePoint2; }
            set { _salePoint2 = value; }
        }

        public int DeliveryTaxesGroupId
        {
            get { return _deliveryTaxesGroupId; }
            set { _deliveryTaxesGroupId = value; }
        }

        public string SalePoint3
        {
            get { return _salePoint3; }
            set { _salePoint3 = value; }
        }

        public string SalePoint4
        {
            get { return _salePoint4; }
            set { _salePoint4 = value; }
        }

        public string SalePoint5
        {
            get { return _salePoint5; }
            set { _salePoint5 = value; }
        }

        public string Printer1
        {
            get { return _printer1; }
            set { _printer1 = value; }
        }

        public string Printer2
        {
            get { return _printer2; }
            set { _printer2 = value; }
        }

        public string Printer3
        {
            get { return _printer3; }
            set { _printer3 = value; }
        }

        public string Printer4
        {
            get { return _printer4; }
            set { _printer4 = value; }
        }

        public string Printer5
        {
            get { return _printer5; }
            set { _printer5 = value; }
        }

        public string Printer6
        {
            get { return _printer6; }
            set { _printer6 = value; }
        }

        public string Printer7
        {
            get { return _printer7; }
            set { _printer7 = value; }
        }

        public string Printer8
        {
            get { return _printer8; }
            set { _printer8 = value; }
        }

        public string Printer9
        {
            get { return _printer9; }
            set { _printer9 = value; }
        }

        public string Printer10
        {
            get { return _printer10; }
            set { _printer10 = value; }
        }

        public string Printer11
        {
            get { return _printer11; }
            set { _printer11 = value; }
        }

        public string Printer12
        {
            get { return _printer12; }
            set { _printer12 = value; }
        }

        public string Printer13
        {
            get { return _printer13; }
            set { _printer13 = value; }
        }

        public string Printer14
        {
            get { return _printer14; }
            set { _printer14 = value; }
        }

        public string Printer15
        {
            get { return _printer15; }
            set { _printer15 = value; }
        }

        public string Printer16
        {
            get { return _printer16; }
            set { _printer16 = value; }
        }

        public string Printer17
        {
            get { return _printer17; }
            set { _printer17 = value; }
        }

        public string Printer18
        {
            get { return _printer18; }
            set { _printer18 = value; }
        }

        public string Printer19
        {
            get { return _printer19; }
            set { _printer19 = value; }
        }

        public string Printer20
        {
            get { return _printer20; }
            set { _printer20 = value; }
        }

        public string Language1
        {
            get { return _language1; }
            set { _language1 = value; }
        }

        public string LanguageIcon1
        {
            get { return _languageIcon1; }
            set { _languageIcon1 = value; }
        }

        public string Language2
        {
            get { return _language2; }
            set { _language2 = value; }
        }

        public string LanguageIcon2
        {
            get { return _languageIcon2; }
            set { _languageIcon2 = value; }
        }

        public string Language3
        {
            get { return _language3; }
            set { _language3 = value; }
        }

        public string LanguageIcon3
        {
            get { return _languageIcon3; }
            set { _languageIcon3 = value; }
        }

        public string Language4
        {
            get { return _language4; }
            set { _language4 = value; }
        }

        public string LanguageIcon4
        {
            get { return _languageIcon4; }
            set { _languageIcon4 = value; }
        }

        public string Language5
        {
            get { return _language5; }
            set { _language5 = value; }
        }

        public string LanguageIcon5
        {
            get { return _languageIcon5; }
            set { _languageIcon5 = value; }
        }

        public string SignatureHashPT
        {
            get { return _signatureHashPT; }
            set { _signatureHashPT = value; }
        }

        public int SignatureVersionPT
        {
            get { return _signatureVersionPT; }
            set { _signatureVersionPT = value; }
        }

        public int UpdateScript
        {
            get { return _updateScript; }
            set { _updateScript = value; }
        }

        public string SignatureHashSubPT
        {
            get { return _signatureHashSubPT; }
            set { _signatureHashSubPT = value; }
        }

        public int Shift
        {
            get { return _shift; }
            set { _shift = value; }
        }

        /// <summary>
        /// The seven Closed weekday flags are independent booleans, all false by default. Nothing
        /// in this class keeps them consistent with each other or with AutoCloseSession.
        /// </summary>
        public bool ClosedMondays
        {
            get { return _closedMondays; }
            set { _closedMondays = value; }
        }

        public bool ClosedTuesdays
        {
            get { return _closedTuesdays; }
            set { _closedTuesdays = value; }
        }

        public bool ClosedWednesdays
        {
            get { return _closedWednesdays; }
            set { _closedWednesdays = value; }
        }

        public bool ClosedThursdays
        {
            get { return _closedThursdays; }
            set { _closedThursdays = value; }
        }

        public bool ClosedFridays
        {
            get { return _closedFridays; }
            set { _closedFridays = value; }
        }

        public bool ClosedSaturdays
        {
            get { return _closedSaturdays; }
            set { _closedSaturdays = value; }
        }

        public bool ClosedSundays
        {
            get { return _closedSundays; }
            set { _closedSundays = value; }
        }

        public bool CloseDayCashier
        {
            get { return _closeDayCashier; }
            set { _closeDayCashier = value; }
        }

        public bool FamixAlphaSort
        {
            get { return _famixAlphaSort; }
            set { _famixAlphaSort = value; }
        }

        public bool CloseDaySendEmail
        {
            get { return _closeDaySendEmail; }
            set { _closeDaySendEmail = value; }
        }

        public string SignatureHashManualPT
        {
            get { return _signatureHashManualPT; }
            set { _signatureHashManualPT = value; }
        }

        public int ManualInvoiceCounter
        {
            get { return _manualInvoiceCounter; }
            set { _manualInvoiceCounter = value; }
        }

        public DateTime LastSessionClose
        {
            get { return _lastSessionClose; }
            set { _lastSessionClose = value; }
        }

        public bool AutoCloseSession
        {
            get { return _autoCloseSession; }
            set { _autoCloseSession = value; }
        }

        /// <summary>
        /// Treated as a time of day: the setter discards the date, the seconds and anything finer
        /// from whatever is assigned.
        /// </summary>
        public DateTime AutoCloseTime
        {
            get { return _autoCloseTime; }
            // Assigning 22:45:30 on any day stores 22:45:00 on the fixed 1900 day with an
            // unspecified Kind. Comparisons against it must therefore use hour and minute, not
            // full DateTime values.
            set { _autoCloseTime = new DateTime(1900, 1, 1, value.Hour, value.Minute, 0); }
        }

        public bool CustomerFields
        {
            get { return _customerFields; }
            set { _customerFields = value; }
        }

        public string BusinessDataGlobal
        {
            get { return _businessDataGlobal; }
            set { _businessDataGlobal = value; }
        }

        public bool UserPasswordRequired
        {
            get { return _userPasswordRequired; }
            set { _userPasswordRequired = value; }
        }

        public bool ChangeCustomerData
        {
            get { return _changeCustomerData; }
            set { _changeCustomerData = value; }
        }

        public decimal ServiceTxtTax
        {
            get { return _serviceTxtTax; }
            set { _serviceTxtTax = value; }
        }
        public int ServiceTxTaxesId
        {
            get { return _serviceTxTaxesId; }
            set { _serviceTxTaxesId = value; }
        }

        public bool SalesManLine
        {
            get { return _salesManLine; }
            set { _salesManLine = value; }
        }

        public string CardPrefix
        {
            get { return _cardPrefix; }
            set { _cardPrefix = value; }
        }

        public string ItemPrefix
        {
            get { return _itemPrefix; }
            set { _itemPrefix = value; }
        }

        public bool TransactionHistory
        {
            get { return _transactionHistory; }
            set { _transactionHistory = value; }
        }

        public bool SerieCardsOnly
        {
            get { return _serieCardsOnly; }
            set { _serieCardsOnly = value; }
        }

        public bool CustomerLineDiscount
        {
            get { return _customerLineDiscount; }
            set { _customerLineDiscount = value; }
        }

        public decimal FixOffer
        {
            get { return _fixOffer; }
            set { _fixOffer = value; }
        }

        public int MaxOfferQty
        {
            get { return _maxOfferQty; }
            set { _maxOfferQty = value; }
        }

        public string TaxCountryRegion
        {
            get { return _taxCountryRegion; }
            set { _taxCountryRegion = value; }
        }

        public Utils.BusinessModel BizModel
        {
            get { return _businessModel; }
            set { _businessModel = value; }
        }

        public bool ResetOrderCounter
        {
            get { return _resetOrderCounter; }
            set { _resetOrderCounter = value; }
        }

        public bool AskNumberPersons
        {
            get { return _askNumberPersons; }
            set { _askNumberPersons = value; }
        }

        public bool HoldingTax
        {
            get { return _holdingTax; }
            set { _holdingTax = value; }
        }

        public bool OrdersById
        {
            get { return _ordersById; }
            set { _ordersById = value; }
        }

        public decimal Version
        {
            get { return _version; }
            set { _version = value; }
        }

        public bool ExclusiveBoards
        {
            get { return _exclusiveBoards; }
            set { _exclusiveBoards = value; }
        }

        public DateTime SyncStamp
        {
            get { return _syncStamp; }
            set { _syncStamp = value; }
        }

        public string UsernameAT
        {
            get { return _usernameAT; }
            set { _usernameAT = value; }
        }

        public string PasswordAT
        {
            get { return _passwordAT; }
            set { _passwordAT = value; }
        }

        public bool UseTransportationWS
        {
            get { return _useTransportationWS; }
            set { _useTransportationWS = value; }
        }

        public bool LockAfterSCONTA
        {
            get { return _lockAfterSCONTA; }
            set { _lockAfterSCONTA = value; }
        }

        public string CompanyID
        {
            get { return _companyID; }
            set { _companyID = value; }
        }

        public string UpdateLocation
        {
            get { return _updateLocation; }
            set { _updateLocation = value; }
        }

        public string UpdateUser
        {
            get { return _updateUser; }
            set { _updateUser = value; }
        }

        public string UpdatePass
        {
            get { return _updatePass; }
            set { _updatePass = value; }
        }

        public int CloakIni
        {
            get { return _cloakIni; }
            set { _cloakIni = value; }
        }

        public int CloakEnd
        {
            get { return _cloakEnd; }
            set { _cloakEnd = value; }
        }

        public bool CloakIsExtra
        {
            get { return _cloakIsExtra; }
            set { _cloakIsExtra = value; }
        }

        public bool CancelRequestByBar
        {
            get { return _cancelRequestByBar; }
            set { _cancelRequestByBar = value; }
        }

        /// <summary>
        /// Effective online-stock switch: under MySQL it always reads true, whatever was assigned.
        /// For any other database type it returns the stored value, which defaults to true.
        /// </summary>
        public bool OnlineStock
        {
            get
            {
                // IniFile.DbType is read on every get, so the answer follows the current database
                // setting rather than the one in place at construction.
                if (RalnoRa.Utils.IniFile.DbType == RalnoRa.Utils.DbTypes.MYSQL)
                {
                    return true;
                }
                else
                {
                    return _onlineStock;
                }
            }
            // The setter always stores, so a value assigned while MySQL is active takes effect
            // once DbType reads as another type.
            set { _onlineStock = value; }
        }

        public bool CashVatRegime
        {
            get { return _cashVatRegime; }
            set { _cashVatRegime = value; }
        }

        public bool DeliveryServiceTax
        {
            get { return _deliveryServiceTax; }
            set { _deliveryServiceTax = value; }
        }

        public int RegionId
        {
            get { return _regionId; }
            set { _regionId = value; }
        }
        public bool ServiceTaxAfterDiscount
        {
            get { return _serviceTaxAfterDiscount; }
            set { _serviceTaxAfterDiscount = value; }
        }

        public bool UsingServiceTax
        {
            get { return _usingServiceTax; }
            set { _usingServiceTax = value; }
        }

        public bool ServiceTaxType
        {
            get { return _serviceTaxType; }
            set { _serviceTaxType = value; }
        }

        public int ServiceTaxRule
        {
            get { return _serviceTaxRule; }
            set { _serviceTaxRule = value; }
        }

        public int ICDocumentTypeId
        {
            get { return _icDocumentTypeId; }
            set { _icDocumentTypeId = value; }
        }

        public int ICPriceLine
        {
            get { return _icPriceLine; }
            set { _icPriceLine = value; }
        }

        public int ICPaymentTypeId
        {
            get { return _icPaymentTypeId; }
            set { _icPaymentTypeId = value; }
        }

        /// <summary>
        /// The list instance is exposed directly: adding to or removing from it changes this
        /// configuration, and after Clone the copy shares the same list.
        /// </summary>
        public List<EmailConfigurationBE> EmailConfigs
        {
            get { return _emailConfigs; }
            set { _emailConfigs = value; }
        }

        public List<BarcodeMaskBE> BarcodeMasks
        {
            get { return _barcodeMasks; }
            set { _barcodeMasks = value; }
        }

        public string Printer21
        {
            get { return _printer21; }
            set { _printer21 = value; }
        }

        public string Printer22
        {
            get { return _printer22; }
            set { _printer22 = value; }
        }

        public string Printer23
        {
            get { return _printer23; }
            set { _printer23 = value; }
        }

        /// <summary>
        /// Non-null on a fresh instance, but the setter accepts null, so code that replaces it can
        /// leave it empty.
        /// </summary>
        public Entities.CompanyInfo CompanyInformation
        {
            get { return _companyInfo; }
            set { _companyInfo = value; }
        }

        public Entities.DatabaseResourcesConfig DbResourceConfig
        {
            get { return _dbresources; }
            set { _dbresources = value; }
        }

        public Entities.SortConfig SortConfiguration
        {
            get { return _sortConfig; }
            set { _sortConfig = value; }
        }

        /// <summary>
        /// Angola: the VAT regime line printed on the documents, on a line of its own.
        /// </summary>
        public string TaxRegimePrintMessage()
        {
            // The ?. operator makes a null OtherConfigurations behave like an empty message
            // instead of throwing.
            string message = OtherConfigurations?.TaxRegimePrintMessage;
            // Non-empty text gets a leading newline, so ABC comes back as a line break followed by
            // ABC. Null or empty yields string.Empty, so callers can append the result without
            // checks.
            return string.IsNullOrEmpty(message) ? string.Empty : "\n" + message;
        }

        public Entities.XConfigMisc OtherConfigurations
        {
            get { return _otherConfigs; }
            set { _otherConfigs = value; }
        }

        public int OrderCounterDelivery
        {
            get { return _OrderCounterDelivery; }
            set { _OrderCounterDelivery = value; }
        }

        public bool PrintByFiles
        {
            get { return _printByFiles; }
            set { _printByFiles = value; }
        }

        public bool ManualMovementsCashier
        {
            get { return _manualMovementsCashier; }
            set { _manualMovementsCashier = value; }
        }

        public int SecoundDefaultCurrency
        {
            get { return _secoundDefaultCurrency; }
            set { _secoundDefaultCurrency = value; }
        }

        public bool PrintFreePass
        {
            get { return _printFreePass; }
            set { _printFreePass = value; }
        }

        public Guid DatabaseIdentifier
        {
            get { return _databaseIdentifier; }
            set { _databaseIdentifier = value; }
        }

        #region Fnc's

        /// <summary>
        /// Shallow copy via MemberwiseClone. Value fields are copied, but the lists, CompanyInfo,
        /// DatabaseResourcesConfig, SortConfig, XConfigMisc and other reference fields point to the
        /// same instances as in the original.
        /// </summary>
        public XConfigBE Clone()
        {
            return (XConfigBE)MemberwiseClone();
        }

        public bool HasChanges()
        {
            // Compares the current GetHashCode result with the constructor snapshot. It reports a
            // change only when those two integers differ, so anything GetHashCode does not reflect
            // goes unnoticed.
            if (_initialHashCode != GetHashCode()) return true;
            return false;

        }
        #endregion
    }
}
