/*
 * Holds one customer direct debit as it is stored by CustomerDirectDebitProvider, with grid
 * display hints attached to its properties as attributes. A new instance already carries a unique
 * EndToEndId and the Inactive status.
 */
using System;
using RalnoRa.Utils;
using RalnoRa.Entities;

namespace RalnoRa.Entities
{
    public class CustomerDirectDebit
    {
        #region Fields

        /// <summary>
        /// The key that the provider uses to find, update and delete the row.
        /// </summary>
        private string _endToEndId;
        private string _description;
        private string _mandateId;
        private string _extraReference;
        /// <summary>
        /// Stays DateTime.MinValue when a NULL date is read back from the database.
        /// </summary>
        private DateTime _dateOfSignature;
        private string _entityKeyId;
        private int _businessAccountId;
        private int _entityBankAccountId;
        private DirectDebitStatus _status;
        private bool _frstStatus;
        /// <summary>
        /// Only this property's accessors touch the field. The provider's Save decides between
        /// insert and update from its own argument, not from this flag.
        /// </summary>
        private bool _isNew;
        #endregion

        #region Constructors

        /// <summary>
        /// Format "N" gives the GUID without hyphens. This makes every new object insertable
        /// without the caller assigning a key.
        /// </summary>
        public CustomerDirectDebit()
        {
            //
            // N = 32 digits
            //        
            _endToEndId = Guid.NewGuid().ToString("N");
            // Status starts at Inactive until it is set or read from storage; it is also the value
            // kept when the stored status column is NULL.
            _status = DirectDebitStatus.Inactive;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Hidden in grids by default. Replacing the generated value with one already stored makes
        /// Insert collide with the existing row's key, while Update targets that existing row.
        /// </summary>
        [BrowsableFlags(BrowsableFlagTypes.DefaultNotVisible)]
        [DisplayNameLocalized(38405)]
        public String EndToEndId
        {
            get { return _endToEndId; }
            set { _endToEndId = value; }
        }
        [DisplayNameLocalized(38406)]
        public String Description
        {
            get { return _description; }
            set { _description = value; }
        }
        [DisplayNameLocalized(38407)]
        public String MandateId
        {
            get { return _mandateId; }
            set { _mandateId = value; }
        }
        [DisplayNameLocalized(38844)]
        public String ExtraReference
        {
            get { return _extraReference; }
            set { _extraReference = value; }
        }
        /// <summary>
        /// Only the date part survives a save, because Insert and Update store
        /// DateOfSignature.Date.
        /// </summary>
        [BrowsableFlags(BrowsableFlagTypes.DefaultNotVisible)]
        [DisplayNameLocalized(38408)]
        public DateTime DateOfSignature
        {
            get { return _dateOfSignature; }
            set { _dateOfSignature = value; }
        }
        /// <summary>
        /// The attributes tie this string key to the Entity type for links and for sorting in
        /// grids.
        /// </summary>
        [DisplayNameLocalized(31912)]
        [EntityType(typeof(Entity), "EntityKeyId", true)]
        [ColumnWidth(75)]
        [BrowsableFlags(BrowsableFlagTypes.DefaultNotVisible)]
        [EntityLinkCellTemplate(typeof(Entity))]
        [ColumnCustomSort(ColumnCustomSort.ColumnCustomSortMode.StringNumber)]
        public String EntityKeyId
        {
            get { return _entityKeyId; }
            set { _entityKeyId = value; }
        }
        /// <summary>
        /// A value of 0 is what a NULL column reads back as.
        /// </summary>
        [DisplayNameLocalized(31337)]
        [ColumnCustomSort(ColumnCustomSort.ColumnCustomSortMode.StringNumber)]
        [EntityLinkCellTemplate(typeof(BusinessAccount))]
        [EntityType(typeof(BusinessAccount), "BusinessAccountId", true)]
        public int BusinessAccountId
        {
            get { return _businessAccountId; }
            set { _businessAccountId = value; }
        }
        [EntityLinkCellTemplate(typeof(BankAccount))]
        [ColumnCustomSort(ColumnCustomSort.ColumnCustomSortMode.StringNumber)]
        [DisplayNameLocalized(38409)]
        [BrowsableFlags(BrowsableFlagTypes.DefaultNotVisible)]
        [EntityType(typeof(BankAccount), "EntityBankAccountId", true)]
        public int EntityBankAccountId
        {
            get { return _entityBankAccountId; }
            set { _entityBankAccountId = value; }
        }
        /// <summary>
        /// A stored integer outside the enum's members is kept as is when read, not rejected.
        /// </summary>
        [DisplayNameLocalized(38410)]
        [EnumCellTemplate(typeof(DirectDebitStatus))]
        public DirectDebitStatus Status
        {
            get { return _status; }
            set { _status = value; }
        }
        [DisplayNameLocalized(38412)]
        public bool FrstStatus
        {
            get { return _frstStatus; }
            set { _frstStatus = value; }
        }
        /// <summary>
        /// Not stored; Insert and Update never write it.
        /// </summary>
        [BrowsableFlags(BrowsableFlagTypes.DefaultNotVisible)]
        public bool IsNew
        {
            get { return _isNew; }
            set { _isNew = value;  }
        }
        #endregion
    }
}
