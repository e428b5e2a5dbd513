/*
 * Describes a payment type for grids and storage: attributes set each column's header, width and
 * visibility, and two Holder properties show booleans as translated text. The default constructor
 * stamps SyncStamp, sets PaymentMechanism to the name of PaymentMechanism.NA and zeroes the
 * currency and business account ids. The three-argument constructor runs it first and then sets
 * the id, description and exchange flag. HasChanges compares a hash taken at construction with the
 * current GetHashCode().
 */
using System;
using System.ComponentModel;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Entities
{
    [UniqueKeyId(new string[] { "Id" })]
    [ClassTranslation(31505)]
    public partial class PaymentTypeBE : ExtendableObject
    {
        #region Fields

        // Captured as the first step of the default constructor, before any default or constructor
        // argument is assigned; nothing here resets it.
        private int _initialHashCode;

        private int _id;
        private string _description;
        private bool _requiresExchange;
        private bool _sendToCheckingAccount;
        private DateTime _syncStamp;
        private string _paymentMechanism;
        private int _group;
        private int _businessAccountId;
        private bool _visibleDelivery;
        private int _currencyId;
        private int _sortOrder;
        private int _cashierAccountId;
        private string _imageName;
        private bool _issueDirectDebit;
        private bool _inactive;

        #endregion

        #region Constructors

        public PaymentTypeBE()
        {
            _initialHashCode = GetHashCode();
            _syncStamp = DateTime.Now;
            // An enum's ToString yields the member's name, so the default is the text "NA" rather
            // than a number.
            _paymentMechanism = RalnoRa.Utils.PaymentMechanism.NA.ToString();
            // These explicit zeros match the int defaults; they only make the starting values
            // visible.
            _currencyId = 0;
            _businessAccountId = 0;
        }

        // Chains to the default constructor, so its stamp and defaults apply before these three
        // values are set.
        public PaymentTypeBE(int id, string description, bool requiresExchange) : this()
        {
            this.Id = id;
            this.Description = description;
            this.RequiresExchange = requiresExchange;
        }

        #endregion

        #region Public Properties

        [DisplayNameLocalized(31556)]
        [Browsable(true)]
        [BrowsableFlags(BrowsableFlagTypes.Browsable | BrowsableFlagTypes.ForDatabase)]
        [ColumnWidth(60.0)]
        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        [DisplayNameLocalized(31557)]
        [ColumnWidth(180.0)]
        [Browsable(true)]
        [BrowsableFlags(BrowsableFlagTypes.Browsable | BrowsableFlagTypes.ForDatabase)]
        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        // Hidden from the grid; RequiresExchangeHolder is the column shown in its place.
        [Browsable(false)]
        public bool RequiresExchange
        {
            get { return _requiresExchange; }
            set { _requiresExchange = value; }
        }

        [Browsable(true)]
        [BrowsableFlags(BrowsableFlagTypes.Browsable | BrowsableFlagTypes.ForDatabase)]
        [DisplayNameLocalized(31558)]
        public string RequiresExchangeHolder
        {
            get
            {
                // Shows the flag as one of two translated texts for the grid, while the raw bool
                // stays hidden.
                if (_requiresExchange)
                {
                    return Language.Translate(22);
                }
                else
                {
                    return Language.Translate(23);
                }
            }
            // Empty setter: a grid can bind to the column, but writing it changes nothing; set
            // RequiresExchange instead.
            set { }
        }

        // Shares its display name with SendToCheckingAccountHolder; this raw flag is hidden by
        // default, and the holder is the visible column.
        [DisplayNameLocalized(31559)]
        [BrowsableFlags(BrowsableFlagTypes.DefaultNotVisible)]
        public bool SendToCheckingAccount
        {
            get { return _sendToCheckingAccount; }
            set { _sendToCheckingAccount = value; }
        }

        [Browsable(true)]
        [DisplayNameLocalized(31559)]
        [BrowsableFlags(BrowsableFlagTypes.Browsable | BrowsableFlagTypes.ForDatabase)]
        public string SendToCheckingAccountHolder
        {
            get
            {
                if (_sendToCheckingAccount)
                {
                    return Language.Translate(22);
                }
                else
                {
                    return Language.Translate(23);
                }
            }
            // Writes are discarded, as with RequiresExchangeHolder.
            set { }
        }

        [Browsable(false)]
        public DateTime SyncStamp
        {
            get { return _syncStamp; }
            set { _syncStamp = value; }
        }

        [DisplayNameLocalized(31560)]
        [Browsable(true)]
        [BrowsableFlags(BrowsableFlagTypes.Browsable | BrowsableFlagTypes.ForDatabase)]
        public string PaymentMechanism
        {
            get { return _paymentMechanism; }
            set { _paymentMechanism = value; }
        }

        [ColumnWidth(80.0)]
        [DisplayNameLocalized(31561)]
        [BrowsableFlags(BrowsableFlagTypes.Browsable | BrowsableFlagTypes.ForDatabase)]
        [Browsable(true)]
        public int Group
        {
            get { return _group; }
            set { _group = value; }
        }

        [DisplayNameLocalized(34117)]
        [Browsable(false)]
        [BrowsableFlags(BrowsableFlagTypes.Browsable | BrowsableFlagTypes.ForDatabase)]
        [BusinessAccountCellTemplate]
        public int BusinessAccountId
        {
            get { return _businessAccountId; }
            set { _businessAccountId = value; }
        }

        [Browsable(false)]
        public bool VisibleDelivery
        {
            get { return _visibleDelivery; }
            set { _visibleDelivery = value; }
        }

        [Browsable(false)]
        public int CurrencyId
        {
            get { return _currencyId; }
            set { _currencyId = value; }
        }

        [Browsable(false)]
        public int SortOrder
        {
            get { return _sortOrder; }
            set { _sortOrder = value; }
        }

        [Browsable(false)]
        public int CashierAccountId
        {
            get { return _cashierAccountId; }
            set { _cashierAccountId = value; }
        }

        [Browsable(false)]
        public string ImageName
        {
            get { return _imageName; }
            set { _imageName = value; }
        }

        [Browsable(false)]
        public bool IssueDirectDebit
        {
            get { return _issueDirectDebit; }
            set { _issueDirectDebit = value; }
        }

        [BrowsableFlags(BrowsableFlagTypes.Browsable | BrowsableFlagTypes.ForDatabase)]
        [DisplayNameLocalized(38783)]
        [ColumnWidth(80.0)]
        [Browsable(true)]
        public bool Inactive
        {
            get { return _inactive; }
            set { _inactive = value; }
        }

        #endregion

        #region Public Methods

        // Shallow copy; the baseline field is copied along with the rest.
        public PaymentTypeBE Clone()
        {
            return (PaymentTypeBE)this.MemberwiseClone();
        }

        public bool HasChanges()
        {
            if (_initialHashCode != this.GetHashCode())
            {
                return true;
            }
            return false;
        }

        #endregion
    }
}
