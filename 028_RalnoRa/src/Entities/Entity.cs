/*
 * Holds one party record that extends Account, as plain backing fields exposed through properties
 * whose attributes drive list columns, filters, localized labels and import. Most string setters
 * pass the value through StringUtils.ValidateStringLength with a per-field limit before storing
 * it. A few properties compute their value instead of storing it: TypeHolder renders the Types
 * dictionary as comma-separated text and parses it back, and Age derives from DateOfBirth unless a
 * value has been set. DefaultPaymentModeName, SalesZoneDescription and RelatedEntity look values
 * up in shared GlobalVars collections. The constructor gives the lists and Types non-null starting
 * values, which TypeHolder, IsCustomer and IsSuplier read without a null check, and Clone returns
 * a shallow copy that shares those same collections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Newtonsoft.Json;
using System.Drawing;
using RalnoRa.Utils;
using RalnoRa.Business;
using RalnoRa.Data;

namespace RalnoRa.Entities
{
    [UniqueKeyId(new string[] { "KeyId" }, null)]
    [ClassTranslation(31910, 32019)]
    [DescriptionField("Name")]
    [HasSensitiveData()]
    public partial class Entity : Account, IEntityGeoLocalize
    {
        #region Constructor

        // Fields not set here keep their language defaults: zero for numbers, null for most
        // strings, false for flags, Guid.Empty for ids and DateTime.MinValue for dates. The fields
        // set here are the ones other members read without checking them first, plus a few
        // defaults for new records.
        public Entity()
        {
            // Seeded with local time from DateTime.Now, not UTC. Any later comparison against this
            // stamp has to use the same clock.
            this._syncStamp = System.DateTime.Now;
            // CustomerCard is the only plain string field given an empty value here. Every other
            // text field starts as null until its setter runs.
            this._customerCard = "";
            // Contacts, addresses and bank accounts all start as empty lists, not null. Callers
            // can then add to them straight away, and loops over them see zero items instead of
            // failing.
            this._contactList = new List<EntityContactsBE>();
            this._addressList = new List<EntityAddress>();
            this._accountList = new List<BankAccount>();
            // Types must not be null when it is enumerated. The TypeHolder getter and the
            // IsCustomer and IsSuplier checks all read it directly.
            this._types = new Dictionary<int, EntityTypes>();
            // Written to the field directly, so the 20-character ValidateStringLength check in the
            // Country setter does not run for this initial value.
            this._country = Localization.GetCountryCode(SolroMex.ClientCountryCode);
            // Each instance gets its own random Guid. When the record is loaded or deserialized,
            // assigning the Guid property replaces this generated value.
            _guid = Guid.NewGuid();
        }

        #endregion

        #region Fields

        private int _id;
        private string _keyId;
        private string _name;
        private string _businessName;
        // Explicitly starts at CreditLimitTypes.none, so a new record carries that credit-limit
        // mode until LimitCreditType is assigned.
        private CreditLimitTypes _limitCreditType = CreditLimitTypes.none;
        private string _address;
        private string _postalCode;
        private string _city;
        private string _state;
        private string _country;
        private string _vat;
        private string _bankName;
        private string _bankIdentifierCode;
        private string _bankIBAN;
        private string _bankCardNumber;
        private string _phone1;
        private string _phone2;
        private string _phone3;
        private string _phone4;
        private string _mobilePhone1;
        private string _mobilePhone2;
        private string _fax1;
        private string _fax2;
        private string _email1;
        private string _email2;
        private string _contactName;
        private string _contactPhone;
        private string _contactEmail;
        private string _obs;
        private string _warningMessage;
        // Stored as an int and hidden from browsing; nothing in this class interprets the value.
        private int _defaultRetailPrice;
        private int _defaultPaymentType;
        private decimal _limitCredit;
        private int _limitDays;
        private System.DateTime _lastPurchase;
        private decimal _balance;
        // Kept separately from _balance. Nothing in this class keeps the two in step.
        private EntityBalance _balanceData;
        private decimal _discount;
        private DateTime _dateOfBirth;
        // Zero acts as "not set". The Age getter then computes the age from _dateOfBirth instead
        // of returning this field.
        private int _age;
        private string _password;
        private string _latitude;
        private string _longitude;
        private decimal _alertCredit;
        private int _deliveryTaxItemId;
        private bool _holdingTax;
        private decimal _holdingTaxAmount;
        private int _holdingTaxType;
        private string _picturePath;
        private bool _alertMessage;
        private bool _forbiddenDocuments;
        private int _defaultPaymentMode;
        // Initialised in the constructor, so a new record already carries its creation time as its
        // sync stamp.
        private DateTime _syncStamp;
        private int _salesMan;

        private bool _gender;
        private int _customerCardNumber;
        private DateTime _customerCardExpirationDate;
        private int _customerCardDays;
        private string _carrierDescription;
        private string _webSite;
        private string _faceBook;
        private string _linkedIn;
        private string _skype;
        private int _cashRegime;
        // The constructor sets this to an empty string. Unlike the card number and expiry date, it
        // is free text and has no length check.
        private string _customerCard;
        private int _regionId;
        private int _priceLine;
        private string _identificationNumber;
        private string _grouping;
        private bool _inactive;
        private Guid _pictureId;
        private Guid _thumbId;
        private List<EntityContactsBE> _contactList;
        private List<EntityAddress> _addressList;
        private List<BankAccount> _accountList;
        // Stays Guid.Empty until the SchedulerResource setter runs. That setter never stores
        // Guid.Empty.
        private Guid _schedulerResource;
        private string _deliveryOccurrence;
        private string _bioGuid;

        private int _salesZoneId;
        // A cached lookup result. The SalesZoneId setter resets it to null so that the next read
        // of SalesZoneDescription looks it up again.
        private string _salesZoneDescription = null;
        // The type id that TypeHolder places first in its text. The TypeHolder setter overwrites
        // it only when exactly one type is parsed.
        private int _entityType;
        // Keyed by EntityTypes.Id. The TypeHolder setter builds it that way and rejects duplicate
        // ids, and IsCustomer and IsSuplier test for specific keys.
        private Dictionary<int, EntityTypes> _types;

        // Starts false, and nothing in this class sets it to true; callers set it through IsNew.
        private bool _isNew = false;
        private bool _isSchedulerResource;

        private int _bankAccount;
        private DateTime _dateOfSignature;

        private int _entityGroupId;
        private int _warehouseId;
        private bool _applyEcoTaxOnSale;
        private string _insurance;
        private string _webPassword;

        private string _relatedEntityKeyId;
        private DateTime _creationDate;
        private decimal _commission;

        // Assigned a new random value in the constructor. Clone copies it, so a clone and its
        // source share the same Guid.
        private Guid _guid;

        #endregion

        #region Properties

        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public int Id
        {
            get { return this._id; }
            set { this._id = value; }
        }

        // The class-level UniqueKeyId attribute names this property as the unique key. The setter
        // applies ValidateStringLength with a limit of 25, and that helper decides what happens to
        // longer input.
        [SensitiveDataCellTemplate(typeof(Entity), "KeyId", true)]
        [BrowsableFlags(BrowsableFlagTypes.VisibleInList | BrowsableFlagTypes.DefaultVisibleInObject | BrowsableFlagTypes.VisibleInFilter | BrowsableFlagTypes.AllowGroupByInFilter)]
        [ColumnWidth(75)]
        [ColumnCustomSort(ColumnCustomSort.ColumnCustomSortMode.StringNumber)]
        [DisplayNameLocalized(31912)]
        [SwiftImportField(true)]
        public override string KeyId
        {
            get { return this._keyId; }
            set{ this._keyId = StringUtils.ValidateStringLength(value,25); }
        }

        // The class-level DescriptionField attribute points at this property. The setter applies
        // ValidateStringLength with a limit of 100.
        [DisplayNameLocalized(31254)]
        [BrowsableFlags(BrowsableFlagTypes.VisibleInList | BrowsableFlagTypes.DefaultVisibleInObject | BrowsableFlagTypes.VisibleInFilter | BrowsableFlagTypes.AllowGroupByInFilter)]
        [ColumnWidth(200)]
        [SwiftImportField(false)]
        public override string Name
        {
            get { return this._name; }
            set { this._name = StringUtils.ValidateStringLength(value,100); }
        }

        // Like Name, the value passes through ValidateStringLength with a limit of 100 before it
        // is stored.
        [DisplayNameLocalized(38806)]
        [BrowsableFlags(BrowsableFlagTypes.VisibleInList | BrowsableFlagTypes.DefaultVisibleInObject | BrowsableFlagTypes.VisibleInFilter | BrowsableFlagTypes.AllowGroupByInFilter)]
        [ColumnWidth(200)]
        public string BusinessName
        {
            get { return this._businessName; }
            set { this._businessName = StringUtils.ValidateStringLength(value,100); }
        }

        // Presents Types as editable text, and JsonIgnore keeps it out of JSON, so Types carries
        // the data when the record is serialized that way.
        [JsonIgnore]
        [DisplayNameLocalized(31911)]
        [BrowsableFlags(BrowsableFlagTypes.VisibleInList | BrowsableFlagTypes.DefaultVisibleInObject | BrowsableFlagTypes.VisibleInFilter | BrowsableFlagTypes.AllowGroupByInFilter | BrowsableFlagTypes.DefaultNotVisibleInList)]
        [ColumnWidth(200)]
        public string TypeHolder
        {
            // Builds a ", "-joined list of type descriptions in the order the dictionary
            // enumerates them, except that the entry whose key equals EntityType is moved to the
            // front. For example, with Types {0:"A", 1:"B"} and EntityType 1, the text goes "A, "
            // then "B, A, ", and ends as "B, A".
            get
            {
                string types = "";
                foreach(KeyValuePair<int,EntityTypes> item in this.Types)
                {
                    // Insert(0, ...) is what moves the entry matching EntityType to the front. If
                    // EntityType matches no key, every entry is simply appended in enumeration
                    // order.
                    if (item.Key == EntityType) {
                        types = types.Insert(0, item.Value.Description + ", ");
                    }
                    else
                    {
                        types += item.Value.Description + ", ";
                    }
                }
                // Every entry adds a trailing ", ", so the last two characters are cut off. An
                // empty Types dictionary leaves "", which this check skips, and the getter returns
                // "".
                if (types.Length > 2)
                {
                    types = types.Substring(0, types.Length - 2);
                }
                return types;
            }
            // Accepts a comma-separated list whose pieces are either numeric ids or descriptions,
            // so the getter's own "B, A" output can be assigned back. Null or whitespace input is
            // ignored and leaves Types unchanged.
            set
            {
                if (!string.IsNullOrWhiteSpace(value))
                {
                    // Each piece is resolved through this provider, so the result depends on the
                    // entity types the provider can find.
                    EntityTypesProvider provider = new EntityTypesProvider();
                    Dictionary<int, EntityTypes> newTypes = new Dictionary<int, EntityTypes>();
                    // RemoveEmptyEntries drops pieces such as the one between ",,", but a piece
                    // made only of spaces is kept and is looked up as a description after
                    // trimming.
                    string[] amount = value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    int id = 0;
                    for (int i = 0; i < amount.Length; i++)
                    {
                        EntityTypes newType = null;
                        // int.TryParse accepts leading and trailing spaces, so " 3" is read as id
                        // 3. When parsing fails, it sets id to 0 before the description lookup.
                        if (int.TryParse(amount[i],out id))
                        {
                            newType = provider.Get(id);
                        }
                        else
                        {
                            // The piece is trimmed because the getter separates items with ", ".
                            // Without the trim, every piece after the first would start with a
                            // space.
                            newType = provider.GetByDescription(amount[i].Trim());
                        }
                        // Each piece must resolve to a type whose Id is not already collected. On
                        // the first unknown or repeated piece the setter throws, for example "1,
                        // 1" fails on the second "1".
                        if(newType != null && !newTypes.ContainsKey(newType.Id))
                        {
                            // Keeps the last resolved Id in id, which the single-type check below
                            // uses.
                            id = newType.Id;
                            newTypes.Add(newType.Id, newType);
                        }
                        else
                        {
                            // The exception is thrown before _types is replaced, so a failed
                            // assignment leaves the previous Types and EntityType as they were.
                            throw new Exception("Invalid Entity Type");
                        }
                    }
                    // The whole dictionary is swapped in only after every piece has resolved.
                    // Types therefore never holds a partial result.
                    this._types = newTypes;
                    // EntityType follows the parsed value only when exactly one type results. For
                    // example, "4" sets EntityType to 4, while "4, 7" leaves EntityType at its
                    // previous value, even if that id is no longer in Types.
                    if (_types != null && _types.Count == 1)
                    {
                        this._entityType = id;
                    }
                }
            }
        }

        // Plain storage. TypeHolder reads it to decide which type to list first, and the
        // TypeHolder setter writes it when a single type is assigned.
        [BrowsableFlags(BrowsableFlagTypes.DefaultNotVisibleInObject | BrowsableFlagTypes.DefaultNotVisibleInList)]
        [SwiftImportField(false)]
        public int EntityType
        {
            get { return this._entityType; }
            set { this._entityType = value; }
        }

        // Assigning here replaces the dictionary without any checks. TypeHolder, IsCustomer and
        // IsSuplier read it directly, so it must hold a dictionary when they are used.
        [System.ComponentModel.Browsable(false)]
        public Dictionary<int,EntityTypes> Types
        {
            get { return this._types; }
            set { this._types = value; }
        }

        // The setter applies ValidateStringLength with a limit of 200, the largest of the address
        // fields. PostalCode and Country use 20, and City and State use 50.
        [DisplayNameLocalized(31255)]
        [BrowsableFlags(BrowsableFlagTypes.VisibleInList | BrowsableFlagTypes.DefaultVisibleInObject | BrowsableFlagTypes.VisibleInFilter | BrowsableFlagTypes.DefaultNotVisibleInList)]
        [ColumnWidth(200)]
        public string Address
        {
            get { return this._address; }
            set { this._address = StringUtils.ValidateStringLength(value,200); }
        }

        [DisplayNameLocalized(31262)]
        [BrowsableFlags(BrowsableFlagTypes.VisibleInList | BrowsableFlagTypes.DefaultVisibleInObject | BrowsableFlagTypes.VisibleInFilter | BrowsableFlagTypes.DefaultNotVisibleInList)]
        public string PostalCode
        {
            get { return this._postalCode; }
            set { this._postalCode = StringUtils.ValidateStringLength(value,20); }
        }

        [DisplayNameLocalized(31263)]
        [BrowsableFlags(BrowsableFlagTypes.VisibleInList | BrowsableFlagTypes.DefaultVisibleInObject | BrowsableFlagTypes.VisibleInFilter | BrowsableFlagTypes.DefaultNotVisibleInList)]
        [ColumnWidth(120)]
        public string City
        {
            get { return this._city; }
            set { this._city = StringUtils.ValidateStringLength(value,50); }
        }

        [DisplayNameLocalized(31264)]
        [BrowsableFlags(BrowsableFlagTypes.VisibleInList | BrowsableFlagTypes.DefaultVisibleInObject | BrowsableFlagTypes.DefaultNotVisibleInList)]
        [ColumnWidth(120)]
        public string State
        {
            get { return this._state; }
            set { this._state = StringUtils.ValidateStringLength(value,50); }
        }

        // Shown through CountriesCellTemplate. The constructor fills the backing field directly
        // from Localization.GetCountryCode, so only later assignments go through this setter's
        // 20-character check.
        [CountriesCellTemplate]
        [DisplayNameLocalized(31265)]
        [BrowsableFlags(BrowsableFlagTypes.VisibleInList | BrowsableFlagTypes.DefaultVisibleInObject | BrowsableFlagTypes.DefaultNotVisibleInList)]
        public string Country
        {
            get { return this._country; }
            set { this._country = StringUtils.ValidateStringLength(value,20); }
        }

        // The setter applies ValidateStringLength with a limit of 20. Filters can group by this
        // property, as they can by KeyId, Name and BusinessName.
        [DisplayNameLocalized(31256)]
        [BrowsableFlags(BrowsableFlagTypes.VisibleInList | BrowsableFlagTypes.DefaultVisibleInObject | BrowsableFlagTypes.VisibleInFilter | BrowsableFlagTypes.AllowGroupByInFilter)]
        [ColumnWidth(75)]
        public string Vat
        {
            get { return this._vat; }
            set { this._vat = StringUtils.ValidateStringLength(value,20); }
        }

        // The setter uses a limit of 40. The other bank text fields below use 50.
        [DisplayNameLocalized(31266)]
        [BrowsableFlags(BrowsableFlagTypes.VisibleInList | BrowsableFlagTypes.DefaultNotVisibleInList)]
        public string BankName
        {
            get { return this._bankName; }
            set { this._bankName = StringUtils.ValidateStringLength(value,40); }
        }

        [DisplayNameLocalized(31267)]
        [BrowsableFlags(BrowsableFlagTypes.VisibleInList | BrowsableFlagTypes.DefaultNotVisibleInList)]
        public string BankIdentifierCode
        {
            get { return this._bankIdentifierCode; }
            set { this._bankIdentifierCode = StringUtils.ValidateStringLength(value,50); }
        }

        [DisplayNameLocalized(31268)]
        [BrowsableFlags(BrowsableFlagTypes.VisibleInList | BrowsableFlagTypes.DefaultNotVisibleInList)]
        public string BankIBAN
        {
            get { return this._bankIBAN; }
            set { this._bankIBAN = StringUtils.ValidateStringLength(value,50); }
        }

        [DisplayNameLocalized(31269)]
        [BrowsableFlags(BrowsableFlagTypes.VisibleInList | BrowsableFlagTypes.DefaultNotVisibleInList)]
        public string BankCardNumber
        {
            get { return this._bankCardNumber; }
            set { this._bankCardNumber = StringUtils.ValidateStringLength(value,50); }
        }

        [DisplayNameLocalized(31270)]
        [BrowsableFlags(BrowsableFlagTypes.VisibleInList | BrowsableFlagTypes.DefaultVisibleInObject | BrowsableFlagTypes.DefaultNotVisibleInList)]
        public string Phone1
        {
            get { return this._phone1; }
            set { this._phone1 = StringUtils.ValidateStringLength(value,20); }
        }

        [DisplayNameLocalized(31271)]
        [BrowsableFlags(BrowsableFlagTypes.VisibleInList | BrowsableFlagTypes.DefaultVisibleInObject | BrowsableFlagTypes.DefaultNotVisibleInList)]
        public string Phone2
        {
            get { return this._phone2; }
            set { this._phone2 = StringUtils.ValidateStringLength(value,20); }
        }

        // Phone3 and Phone4 share localized text 31324 and pass the arguments "1" and "2", so
        // their labels come from the same entry and differ only by that argument.
        [DisplayNameLocalized(31324, new string[] { "1" })]
        [BrowsableFlags(BrowsableFlagTypes.VisibleInList | BrowsableFlagTypes.DefaultVisibleInObject | BrowsableFlagTypes.DefaultNotVisibleInList)]
        public string Phone3
        {
            get { return this._phone3; }
            set { this._phone3 = StringUtils.ValidateStringLength(value,20); }
        }

        [DisplayNameLocalized(31324, new string[] { "2" })]
        [BrowsableFlags(BrowsableFlagTypes.VisibleInList | BrowsableFlagTypes.DefaultVisibleInObject | BrowsableFlagTypes.DefaultNotVisibleInList)]
        public string Phone4
        {
            get { return this._phone4; }
            set { this._phone4 = StringUtils.ValidateStringLength(value,20); }
        }

        // Carries the PhoneNumber attribute, as MobilePhone2 and ContactPhone do. The plain Phone
        // and Fax fields do not, though all of them share the 20-character setter limit.
        [DisplayNameLocalized(31272)]
        [BrowsableFlags(BrowsableFlagTypes.VisibleInList | BrowsableFlagTypes.DefaultVisibleInObject | BrowsableFlagTypes.DefaultNotVisibleInList)]
        [PhoneNumber()]
        public string MobilePhone1
        {
            get { return this._mobilePhone1; }
            set { this._mobilePhone1 = StringUtils.ValidateStringLength(value,20); }
        }

        [DisplayNameLocalized(31273)]
        [BrowsableFlags(BrowsableFlagTypes.VisibleInList | BrowsableFlagTypes.DefaultVisibleInObject | BrowsableFlagTypes.DefaultNotVisibleInList)]
        [PhoneNumber()]
        public string MobilePhone2
        {
            get { return this._mobilePhone2; }
            set { this._mobilePhone2 = StringUtils.ValidateStringLength(value,20); }
        }

        [DisplayNameLocalized(31274)]
        [BrowsableFlags(BrowsableFlagTypes.VisibleInList | BrowsableFlagTypes.DefaultVisibleInObject | BrowsableFlagTypes.DefaultNotVisibleInList)]
        public string Fax1
        {
            get { return this._fax1; }
            set { this._fax1 = StringUtils.ValidateStringLength(value,20); }
        }

        [DisplayNameLocalized(31275)]
        [BrowsableFlags(BrowsableFlagTypes.VisibleInList | BrowsableFlagTypes.DefaultVisibleInObject | BrowsableFlagTypes.DefaultNotVisibleInList)]
        public string Fax2
        {
            get { return this._fax2; }
            set { this._fax2 = StringUtils.ValidateStringLength(value,20); }
        }

        [DisplayNameLocalized(31278)]
        [BrowsableFlags(BrowsableFlagTypes.VisibleInList | BrowsableFlagTypes.DefaultVisibleInObject | BrowsableFlagTypes.DefaultNotVisibleInList)]
        [ColumnWidth(200)]
        public string ContactName
        {
            get { return this._contactName; }
            set { this._contactName = StringUtils.ValidateStringLength(value,40); }
        }

        // Overrides the Account member. The setter applies a limit of 150, while Email1 and Email2
        // use 255.
        [MailToCellTemplate]
        [DisplayNameLocalized(31257)]
        [BrowsableFlags(BrowsableFlagTypes.VisibleInList | BrowsableFlagTypes.DefaultVisibleInObject | BrowsableFlagTypes.DefaultNotVisibleInList)]
        [ColumnWidth(200)]
        [EmailAddress()]
        public override string ContactEmail
        {
            get { return this._contactEmail; }
            set { this._contactEmail = StringUtils.ValidateStringLength(value,150); }
        }

        [MailToCellTemplate]
        [DisplayNameLocalized(31276)]
        [BrowsableFlags(BrowsableFlagTypes.VisibleInList | BrowsableFlagTypes.DefaultVisibleInObject | BrowsableFlagTypes.DefaultNotVisibleInList)]
        [ColumnWidth(200)]
        [EmailAddress()]
        public string Email1
        {
            get { return this._email1; }
            set { this._email1 = StringUtils.ValidateStringLength(value,255); }
        }

        [MailToCellTemplate]
        [DisplayNameLocalized(31277)]
        [BrowsableFlags(BrowsableFlagTypes.VisibleInList | BrowsableFlagTypes.DefaultVisibleInObject | BrowsableFlagTypes.DefaultNotVisibleInList)]
        [ColumnWidth(200)]
        [EmailAddress()]
        public string Email2
        {
            get { return this._email2; }
            set { this._email2 = StringUtils.ValidateStringLength(value,255); }
        }

        [DisplayNameLocalized(31258)]
        [BrowsableFlags(BrowsableFlagTypes.VisibleInList | BrowsableFlagTypes.DefaultVisibleInObject | BrowsableFlagTypes.DefaultNotVisibleInList)]
        [PhoneNumber()]
        public string ContactPhone
        {
            get { return this._contactPhone; }
            set { this._contactPhone = StringUtils.ValidateStringLength(value,20); }
        }

        // Free-text notes. The setter uses a limit of 4000, the largest limit in this class.
        [DisplayNameLocalized(31279)]
        [BrowsableFlags(BrowsableFlagTypes.VisibleInList | BrowsableFlagTypes.DefaultVisibleInObject | BrowsableFlagTypes.DefaultNotVisibleInList)]
        public string Obs
        {
            get { return this._obs; }
            set { this._obs = StringUtils.ValidateStringLength(value,4000); }
        }

        [DisplayNameLocalized(36459)]
        [BrowsableFlags(BrowsableFlagTypes.DefaultVisibleInObject | BrowsableFlagTypes.DefaultNotVisibleInList)]
        public string WarningMessage
        {
            get { return this._warningMessage; }
            set { this._warningMessage = StringUtils.ValidateStringLength(value,255); }
        }

        // Hidden from browsing through Browsable(false), although it has a localized label.
        [DisplayNameLocalized(31280)]
        [System.ComponentModel.Browsable(false)]
        public int DefaultRetailPrice
        {
            get { return this._defaultRetailPrice; }
            set { this._defaultRetailPrice = value; }
        }

        [DisplayNameLocalized(31281)]
        [PaymentTypesCellTemplate()]
        [BrowsableFlags(BrowsableFlagTypes.VisibleInList | BrowsableFlagTypes.DefaultVisibleInObject | BrowsableFlagTypes.DefaultNotVisibleInList)]
        public int DefaultPaymentType
        {
            get { return this._defaultPaymentType; }
            set { this._defaultPaymentType = value; }
        }

        // Starts at CreditLimitTypes.none from the field initializer and is shown through an
        // EnumCellTemplate of CreditLimitTypes.
        [DisplayNameLocalized(31282)]
        [EnumCellTemplate(typeof(CreditLimitTypes), false, false)]
        [BrowsableFlags(BrowsableFlagTypes.VisibleInList | BrowsableFlagTypes.DefaultVisibleInObject | BrowsableFlagTypes.DefaultNotVisibleInList)]
        public CreditLimitTypes LimitCreditType
        {
            get { return this._limitCreditType; }
            set { this._limitCreditType = value; }
        }

        [DisplayNameLocalized(36681)]
        [BrowsableFlags(BrowsableFlagTypes.VisibleInList | BrowsableFlagTypes.DefaultNotVisibleInList)]
        [AmountCellTemplate()]
        public decimal LimitCredit
        {
            get { return this._limitCredit; }
            set { this._limitCredit = value; }
        }

        [DisplayNameLocalized(36468)]
        [BrowsableFlags(BrowsableFlagTypes.VisibleInList | BrowsableFlagTypes.DefaultVisibleInObject | BrowsableFlagTypes.DefaultNotVisibleInList)]
        public int LimitDays
        {
            get { return this._limitDays; }
            set { this._limitDays = value; }
        }

        [DisplayNameLocalized(31283)]
        [BrowsableFlags(BrowsableFlagTypes.VisibleInList | BrowsableFlagTypes.DefaultVisibleInObject | BrowsableFlagTypes.DefaultNotVisibleInList)]
        [DateCellTemplate(false, false)]
        public System.DateTime LastPurchase
        {
            get { return this._lastPurchase; }
            set { this._lastPurchase = value; }
        }

        // Overrides the Account member with plain storage. It has no link to BalanceData.
        [DisplayNameLocalized(31284)]
        [BrowsableFlags(BrowsableFlagTypes.VisibleInList | BrowsableFlagTypes.DefaultNotVisibleInList)]
        [AmountCellTemplate()]
        public override decimal Balance
        {
            get { return this._balance; }
            set { this._balance = value; }
        }

        // A separate EntityBalance object excluded from lists. Clone shares this object between
        // the copy and the source.
        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public EntityBalance BalanceData
        {
            get { return this._balanceData; }
            set { this._balanceData = value; }
        }

        [DisplayNameLocalized(31285)]
        [BrowsableFlags(BrowsableFlagTypes.VisibleInList | BrowsableFlagTypes.DefaultVisibleInObject | BrowsableFlagTypes.DefaultNotVisibleInList)]
        [PercentageCellTemplate()]
        public decimal Discount
        {
            get { return this._discount; }
            set { this._discount = value; }
        }

        [DisplayNameLocalized(39877)]
        [BrowsableFlags(BrowsableFlagTypes.VisibleInList | BrowsableFlagTypes.DefaultVisibleInObject | BrowsableFlagTypes.DefaultNotVisibleInList)]
        [PercentageCellTemplate()]
        public decimal Commission
        {
            get { return this._commission; }
            set { this._commission = value; }
        }

        // Hidden from browsing and marked with SensitiveDataCellTemplate. The setter applies a
        // 50-character limit.
        [DisplayNameLocalized(31286)]
        [System.ComponentModel.Browsable(false)]
        [SensitiveDataCellTemplate()]
        public string Password
        {
            get { return this._password; }
            set { this._password = StringUtils.ValidateStringLength(value,50); }
        }

        [DisplayNameLocalized(31287)]
        [BrowsableFlags(BrowsableFlagTypes.VisibleInList | BrowsableFlagTypes.DefaultVisibleInObject | BrowsableFlagTypes.DefaultNotVisibleInList)]
        [DateCellTemplate(false, false)]
        public DateTime DateOfBirth
        {
            get { return this._dateOfBirth; }
            set { this._dateOfBirth = value; }
        }

        // Returns the stored _age when it is non-zero. Otherwise it computes the age from
        // DateOfBirth on every read, without caching it, and assigning 0 switches back to
        // computing.
        [BrowsableFlags(BrowsableFlagTypes.DefaultNotVisibleInObject)]
        public int Age
        {
            get
            {
                if (this._age == 0)
                {
                    // Whole years between the birth year and the current year, taken from local
                    // time.
                    int age = DateTime.Now.Year - this._dateOfBirth.Year;
                    // Subtracts a year when this year's birthday has not arrived yet. For example,
                    // for a birth month 6, day 15, checked in month 6, day 14, thirty years later,
                    // the result is 30 - 1 = 29. With DateOfBirth left at DateTime.MinValue (year
                    // 1, month 1, day 1), no subtraction happens and the result is the current
                    // year minus 1.
                    if (DateTime.Now.Month < this._dateOfBirth.Month || (DateTime.Now.Month == this._dateOfBirth.Month && DateTime.Now.Day < this._dateOfBirth.Day))
                        age--;

                    return age;
                }
                return this._age;
            }
            set { this._age = value; }
        }

        // Coordinates are stored as text with a 20-character limit and marked with the Latitude
        // and Longitude attributes, so nothing here converts them to numbers.
        [DisplayNameLocalized(31288)]
        [BrowsableFlags(BrowsableFlagTypes.VisibleInList | BrowsableFlagTypes.DefaultVisibleInObject | BrowsableFlagTypes.DefaultNotVisibleInList)]
        [Latitude()]
        public string Latitude
        {
            get { return this._latitude; }
            set { this._latitude = StringUtils.ValidateStringLength(value,20); }
        }

        [DisplayNameLocalized(31289)]
        [BrowsableFlags(BrowsableFlagTypes.VisibleInList | BrowsableFlagTypes.DefaultVisibleInObject | BrowsableFlagTypes.DefaultNotVisibleInList)]
        [Longitude()]
        public string Longitude
        {
            get { return this._longitude; }
            set { this._longitude = StringUtils.ValidateStringLength(value,20); }
        }

        [DisplayNameLocalized(31290)]
        [BrowsableFlags(BrowsableFlagTypes.VisibleInList | BrowsableFlagTypes.DefaultVisibleInObject | BrowsableFlagTypes.DefaultNotVisibleInList)]
        [AmountCellTemplate()]
        public decimal AlertCredit
        {
            get { return this._alertCredit; }
            set { this._alertCredit = value; }
        }

        [DisplayNameLocalized(31291)]
        [BrowsableFlags(BrowsableFlagTypes.VisibleInList | BrowsableFlagTypes.DefaultNotVisibleInList)]
        public int DeliveryTaxItemId
        {
            get { return this._deliveryTaxItemId; }
            set { this._deliveryTaxItemId = value; }
        }

        [DisplayNameLocalized(31292)]
        [BrowsableFlags(BrowsableFlagTypes.VisibleInList | BrowsableFlagTypes.DefaultVisibleInObject | BrowsableFlagTypes.DefaultNotVisibleInList)]
        public bool HoldingTax
        {
            get { return this._holdingTax; }
            set { this._holdingTax = value; }
        }

        [DisplayNameLocalized(31293)]
        [BrowsableFlags(BrowsableFlagTypes.VisibleInList | BrowsableFlagTypes.DefaultVisibleInObject | BrowsableFlagTypes.DefaultNotVisibleInList)]
        [PercentageCellTemplate()]
        public decimal HoldingTaxAmount
        {
            get { return this._holdingTaxAmount; }
            set { this._holdingTaxAmount = value; }
        }

        // Stored as an int but shown through an EnumCellTemplate over HoldingTaxTypes.
        [DisplayNameLocalized(31294)]
        [BrowsableFlags(BrowsableFlagTypes.VisibleInList | BrowsableFlagTypes.DefaultNotVisibleInList)]
        [EnumCellTemplate(typeof(HoldingTaxTypes),false,true)]
        public int HoldingTaxType
        {
            get { return this._holdingTaxType; }
            set { this._holdingTaxType = value; }
        }

        [System.ComponentModel.Browsable(false)]
        public string PicturePath
        {
            get { return this._picturePath; }
            set { this._picturePath = value; }
        }

        [DisplayNameLocalized(31295)]
        [BrowsableFlags(BrowsableFlagTypes.VisibleInList | BrowsableFlagTypes.DefaultNotVisibleInList)]
        public bool AlertMessage
        {
            get { return this._alertMessage; }
            set { this._alertMessage = value; }
        }

        [DisplayNameLocalized(37817)]
        [BrowsableFlags(BrowsableFlagTypes.VisibleInList | BrowsableFlagTypes.DefaultNotVisibleInList)]
        public bool ForbiddenDocuments
        {
            get { return this._forbiddenDocuments; }
            set { this._forbiddenDocuments = value; }
        }

        [DisplayNameLocalized(31297)]
        [BrowsableFlags(BrowsableFlagTypes.VisibleInList | BrowsableFlagTypes.DefaultNotVisibleInList)]
        [PaymentModesCellTemplate()]
        [ColumnWidth(200)]
        public int DefaultPaymentMode
        {
            get { return this._defaultPaymentMode; }
            set { this._defaultPaymentMode = value; }
        }

        // Read-only; it resolves DefaultPaymentMode to its description in
        // GlobalVars.GlobalListPaymentMode. It returns an empty string when no mode has that Id,
        // and also when the lookup throws, because the empty catch swallows the exception.
        [BrowsableFlags(BrowsableFlagTypes.DefaultVisibleInObject | BrowsableFlagTypes.DefaultNotVisibleInFilter | BrowsableFlagTypes.DefaultNotVisibleInList)]
        public string DefaultPaymentModeName
        {
            get
            {
                string defaultPaymentmode = string.Empty;
                try
                {
                    // FindIndex returns -1 when no entry matches, which the index check below
                    // turns into the empty result.
                    int index = GlobalVars.GlobalListPaymentMode.FindIndex(x => x.Id == this._defaultPaymentMode);
                    if (index >= 0)
                    {
                        defaultPaymentmode = GlobalVars.GlobalListPaymentMode[index].Description;
                    }
                }
                catch { }
                return defaultPaymentmode;
            }
        }

        // Hidden from browsing. The constructor seeds it with the local time at creation.
        [System.ComponentModel.Browsable(false)]
        public DateTime SyncStamp
        {
            get { return this._syncStamp; }
            set { this._syncStamp = value; }
        }

        [DisplayNameLocalized(31298)]
        [BrowsableFlags(BrowsableFlagTypes.VisibleInList | BrowsableFlagTypes.DefaultVisibleInObject | BrowsableFlagTypes.DefaultNotVisibleInList)]
        [SalesmansCellTemplate()]
        public int SalesMan
        {
            get { return this._salesMan; }
            set { this._salesMan = value; }
        }

        // A bool shown through an EnumCellTemplate over Sex, so the enum supplies the labels for
        // true and false.
        [DisplayNameLocalized(31299)]
        [BrowsableFlags(BrowsableFlagTypes.VisibleInList | BrowsableFlagTypes.DefaultVisibleInObject | BrowsableFlagTypes.DefaultNotVisibleInList)]
        [EnumCellTemplate(typeof(Sex), false, true)]
        public bool Gender
        {
            get { return this._gender; }
            set { this._gender = value; }
        }

        [DisplayNameLocalized(31300)]
        [BrowsableFlags(BrowsableFlagTypes.VisibleInList | BrowsableFlagTypes.DefaultNotVisibleInList)]
        public int CustomerCardNumber
        {
            get { return this._customerCardNumber; }
            set { this._customerCardNumber = value; }
        }

        [DisplayNameLocalized(31301)]
        [BrowsableFlags(BrowsableFlagTypes.VisibleInList | BrowsableFlagTypes.DefaultNotVisibleInList)]
        [DateCellTemplate(false, false)]
        public DateTime CustomerCardExpirationDate
        {
            get { return this._customerCardExpirationDate; }
            set { this._customerCardExpirationDate = value; }
        }

        [DisplayNameLocalized(31302)]
        [BrowsableFlags(BrowsableFlagTypes.VisibleInList | BrowsableFlagTypes.DefaultNotVisibleInList)]
        public int CustomerCardDays
        {
            get { return this._customerCardDays; }
            set { this._customerCardDays = value; }
        }

        [DisplayNameLocalized(31303)]
        [BrowsableFlags(BrowsableFlagTypes.VisibleInList | BrowsableFlagTypes.DefaultNotVisibleInList)]
        public string CarrierDescription
        {
            get { return this._carrierDescription; }
            set { this._carrierDescription = value; }
        }

        [DisplayNameLocalized(31259)]
        [BrowsableFlags(BrowsableFlagTypes.VisibleInList | BrowsableFlagTypes.DefaultVisibleInObject | BrowsableFlagTypes.DefaultNotVisibleInList)]
        [UrlCellTemplate()]
        [ColumnWidth(200)]
        public string WebSite
        {
            get { return this._webSite; }
            set { this._webSite = value; }
        }

        [DisplayNameLocalized(31260)]
        [BrowsableFlags(BrowsableFlagTypes.VisibleInList | BrowsableFlagTypes.DefaultVisibleInObject | BrowsableFlagTypes.DefaultNotVisibleInList)]
        [FacebookCellTemplate()]
        [ColumnWidth(200)]
        public string FaceBook
        {
            get { return this._faceBook; }
            set { this._faceBook = value; }
        }

        [DisplayNameLocalized(31304)]
        [BrowsableFlags(BrowsableFlagTypes.VisibleInList | BrowsableFlagTypes.DefaultVisibleInObject | BrowsableFlagTypes.DefaultNotVisibleInList)]
        [LinkedInCellTemplate()]
        [ColumnWidth(200)]
        public string LinkedIn
        {
            get { return this._linkedIn; }
            set { this._linkedIn = value; }
        }

        [DisplayNameLocalized(31305)]
        [BrowsableFlags(BrowsableFlagTypes.VisibleInList | BrowsableFlagTypes.DefaultVisibleInObject | BrowsableFlagTypes.DefaultNotVisibleInList)]
        [SkypeCellTemplate()]
        [ColumnWidth(200)]
        public string Skype
        {
            get { return this._skype; }
            set { this._skype = value; }
        }

        // Stored as an int and shown as a checkbox-style value through IntToBoolCellTemplate.
        [DisplayNameLocalized(31306)]
        [BrowsableFlags(BrowsableFlagTypes.VisibleInList | BrowsableFlagTypes.DefaultNotVisibleInList)]
        [IntToBoolCellTemplate()]
        public int CashRegime
        {
            get { return this._cashRegime; }
            set { this._cashRegime = value; }
        }

        [DisplayNameLocalized(31307)]
        [BrowsableFlags(BrowsableFlagTypes.VisibleInList | BrowsableFlagTypes.DefaultVisibleInObject | BrowsableFlagTypes.DefaultNotVisibleInList)]
        public string CustomerCard
        {
            get { return this._customerCard; }
            set { this._customerCard = value; }
        }

        [DisplayNameLocalized(31308)]
        [BrowsableFlags(BrowsableFlagTypes.VisibleInList | BrowsableFlagTypes.DefaultNotVisibleInList)]
        [RegionsCellTemplate()]
        public int RegionId
        {
            get { return this._regionId; }
            set { this._regionId = value; }
        }

        [DisplayNameLocalized(31309)]
        [BrowsableFlags(BrowsableFlagTypes.VisibleInList | BrowsableFlagTypes.DefaultVisibleInObject | BrowsableFlagTypes.DefaultNotVisibleInList)]
        [PriceTablesCellTemplate()]
        public int PriceLine
        {
            get { return this._priceLine; }
            set { this._priceLine = value; }
        }

        [DisplayNameLocalized(31310)]
        [BrowsableFlags(BrowsableFlagTypes.VisibleInList | BrowsableFlagTypes.DefaultVisibleInObject | BrowsableFlagTypes.DefaultNotVisibleInList)]
        public string IdentificationNumber
        {
            get { return this._identificationNumber; }
            set { this._identificationNumber = value; }
        }

        [DisplayNameLocalized(31325)]
        [BrowsableFlags(BrowsableFlagTypes.VisibleInList | BrowsableFlagTypes.DefaultNotVisibleInList)]
        public string Grouping
        {
            get { return this._grouping; }
            set { this._grouping = value; }
        }

        [DisplayNameLocalized(31326)]
        [BrowsableFlags(BrowsableFlagTypes.VisibleInList | BrowsableFlagTypes.DefaultVisibleInObject | BrowsableFlagTypes.DefaultNotVisibleInList)]
        public bool Inactive
        {
            get { return this._inactive; }
            set { this._inactive = value; }
        }


        // Plain flag; this class only stores what callers assign.
        [System.ComponentModel.Browsable(false)]
        public bool IsNew
        {
            get { return _isNew; }
            set { _isNew = value; }
        }

        // Both picture ids are excluded from the entity model. Picture reads them to choose which
        // bitmap to load.
        [BrowsableFlags(BrowsableFlagTypes.DefaultNotVisibleInFilter | BrowsableFlagTypes.DefaultNotVisibleInList)]
        [EntityModelIgnore()]
        public Guid PictureId
        {
            get { return this._pictureId; }
            set { this._pictureId = value; }
        }

        [System.ComponentModel.Browsable(false)]
        [EntityModelIgnore()]
        public Guid ThumbId
        {
            get { return this._thumbId; }
            set{ this._thumbId = value; }
        }

        // Prefers the thumbnail: ThumbId is used when it is set, otherwise PictureId, and null is
        // returned when both are Guid.Empty. Each read creates a new PictureResourceManager and
        // loads the bitmap again, and JsonIgnore keeps the image out of JSON.
        [SensitiveDataCellTemplate()]
        [System.ComponentModel.Browsable(false)]
        [JsonIgnore]
        public Bitmap Picture
        {
            get
            {
                if (!object.Equals(ThumbId, Guid.Empty))
                {
                    return new PictureResourceManager().GetBitmap(ThumbId);
                }
                else if (!object.Equals(this._pictureId, Guid.Empty))
                {
                    return new PictureResourceManager().GetBitmap(this._pictureId);
                }
                return null;
            }
        }

        // The override exposes the list created in the constructor. The setter accepts any
        // replacement, including null, and Clone shares the list with the copy.
        [System.ComponentModel.Browsable(false)]
        [SensitiveDataCellTemplate(typeof(EntityContactsBE))]
        public override List<EntityContactsBE> ContactList
        {
            get 
            {
                return this._contactList; 
            }
            set { this._contactList = value; }
        }

        [System.ComponentModel.Browsable(false)]
        public override List<EntityAddress> AddressList
        {
            get { return this._addressList; }
            set { this._addressList = value; }
        }

        [System.ComponentModel.Browsable(false)]
        public override List<BankAccount> AccountList
        {
            get { return this._accountList; }
            set { this._accountList = value; }
        }

        // Stays Guid.Empty until the setter is called, since the constructor does not assign it.
        [System.ComponentModel.Browsable(false)]
        public Guid SchedulerResource
        {
            get { return _schedulerResource; }
            set{
                this._schedulerResource = value;
                // Assigning Guid.Empty stores a new random Guid instead, so after any assignment
                // this property never reads back as empty.
                if (object.Equals(this._schedulerResource, Guid.Empty)) {
                    this._schedulerResource = Guid.NewGuid();
                }
            }
        }

        // DBField(false) marks it as not a database column, as it does for IsCustomer and
        // IsSuplier.
        [BrowsableFlags(BrowsableFlagTypes.DefaultVisibleInObject | BrowsableFlagTypes.DefaultNotVisibleInList)]
        [DBField(false)]
        public bool IsSchedulerResource
        {
            get { return _isSchedulerResource; }
            set { _isSchedulerResource = value; }
        }

        [System.ComponentModel.Browsable(false)]
        public string DeliveryOccurrence
        {
            // Null and empty both read back as "", so callers never see null here.
            get { return string.IsNullOrEmpty(_deliveryOccurrence) ? "" : _deliveryOccurrence; }
            set { _deliveryOccurrence = value; }
        }

        [System.ComponentModel.Browsable(false)]
        public string BioGuid
        {
            get { return _bioGuid; }
            set { _bioGuid = value; }
        }

        [System.ComponentModel.Browsable(false)]
        public string AccountancyCode
        {
            get;
            set;
        }

        // Changing the zone id clears the cached description. The next read of
        // SalesZoneDescription then looks the new id up.
        [DisplayNameLocalized(31867)]
        [BrowsableFlags(BrowsableFlagTypes.DefaultNotVisibleInObject)]
        public int SalesZoneId
        {
            get { return _salesZoneId; }
            set{
                _salesZoneId = value;
                _salesZoneDescription = null;
            }
        }

        // Read-only and lazily filled from GlobalVars.GlobalListSalesZones by SalesZoneId. It
        // returns null for id 0 or when no zone matches, and in the no-match case the lookup runs
        // again on every read.
        [DisplayNameLocalized(39345)]
        [BrowsableFlags(BrowsableFlagTypes.DefaultNotVisibleInObject)]
        public string SalesZoneDescription
        {
            get{
                // The lookup runs only while no description is cached. A description that is found
                // stays cached until SalesZoneId is assigned again.
                if (string.IsNullOrEmpty(_salesZoneDescription) && _salesZoneId != 0)
                {
                    SalesZone item = GlobalVars.GlobalListSalesZones.FirstOrDefault(x => x.Id == _salesZoneId);
                    _salesZoneDescription = item == null ? null : item.Description;
                }
                return _salesZoneDescription;
            }
        }

        [BrowsableFlags(BrowsableFlagTypes.DefaultNotVisibleInObject)]
        [DBField(false)]
        public bool IsCustomer
        {
            // True only when Types holds key 0. It reads Types directly, so Types must not be
            // null.
            get { return this.Types.ContainsKey(0); }
        }

        [BrowsableFlags(BrowsableFlagTypes.DefaultNotVisibleInObject)]
        [DBField(false)]
        public bool IsSuplier
        {
            // True only when Types holds key 1. Because the keys are independent, a record can
            // test true for both IsCustomer and IsSuplier.
            get { return this.Types.ContainsKey(1); }
        }

        // An auto-property stored apart from Id, KeyId and Guid. Nothing in this class links them.
        [System.ComponentModel.Browsable(false)]
        public string EntityID {
            get;
            set;
        }

        [System.ComponentModel.Browsable(false)]
        public int BankAccount {
            get { return _bankAccount; }
            set { _bankAccount = value; }
        }

        [System.ComponentModel.Browsable(false)]
        public DateTime DateOfSignature {
            get { return _dateOfSignature; }
            set { _dateOfSignature = value; }
        }

        [DisplayNameLocalized(36716)]
        [BrowsableFlags(BrowsableFlagTypes.VisibleInList | BrowsableFlagTypes.DefaultNotVisibleInList)]
        public int EntityGroupId {
            get { return _entityGroupId; }
            set { _entityGroupId = value; }
        }

        [System.ComponentModel.Browsable(false)]
        public int WarehouseId {
            get { return _warehouseId; }
            set { _warehouseId = value; }
        }

        [BrowsableFlags(BrowsableFlagTypes.DefaultVisibleInObject | BrowsableFlagTypes.DefaultNotVisibleInList)]
        public bool ApplyEcoTaxOnSale
        {
            get { return _applyEcoTaxOnSale; }
            set { _applyEcoTaxOnSale = value; }
        }

        [BrowsableFlags(BrowsableFlagTypes.DefaultNotVisibleInObject)]
        public string Insurance
        {
            get { return _insurance; }
            set { _insurance = value; }
        }

        [BrowsableFlags(BrowsableFlagTypes.DefaultNotVisibleInObject)]
        public string WebPassword
        {
            get { return _webPassword; }
            set { _webPassword = value; }
        }

        [BrowsableFlags(BrowsableFlagTypes.DefaultNotVisibleInObject)]
        public string RelatedEntityKeyId
        {
            get { return _relatedEntityKeyId; }
            set { _relatedEntityKeyId = value; }
        }

        // Resolved from GlobalVars.GlobalDictionaryEntities by RelatedEntityKeyId on each read. It
        // returns null when the key is empty or not present, and JsonIgnore keeps only the key in
        // JSON.
        [JsonIgnore]
        [System.ComponentModel.Browsable(false)]
        public Entity RelatedEntity
        {
            get{
                // ContainsKey is checked first so that a missing key returns null instead of
                // throwing from the indexer.
                if (!string.IsNullOrEmpty(_relatedEntityKeyId) && GlobalVars.GlobalDictionaryEntities.ContainsKey(_relatedEntityKeyId))
                {
                    return GlobalVars.GlobalDictionaryEntities[_relatedEntityKeyId];
                }
                return null;
            }
        }

        // Excluded from the entity model and not set in the constructor, so a new record reads
        // DateTime.MinValue until a value is assigned.
        [EntityModelIgnore()]
        public DateTime CreationDate
        {
            get { return _creationDate; }
            set { _creationDate = value; }
        }

        [EntityModelIgnore()]
        public Guid Guid
        {
            get { return _guid; }
            set { _guid = value; }
        }
        #endregion

        #region Methods

        // MemberwiseClone copies every field, including those of Account, by value or by
        // reference. Strings and numbers are independent afterwards, but the contact, address and
        // account lists, the Types dictionary and BalanceData are shared objects, so adding a
        // contact to the clone also adds it to the source. The Guid is copied too, so both objects
        // carry the same one.
        public Entity Clone()
        {
            return (Entity)this.MemberwiseClone();
        }

        #endregion
    }
}
