/*
 * Defines the intervention record and five lookup records that sit beside it. Intervention is a
 * property bag whose attributes drive lists, forms and quick searches. Its User, Equipment and
 * Customer setters copy the linked object's key into UserId, EquipmentId and EntityKeyId, so a key
 * and its object agree only when the object is assigned. InterventionStatus, InterventionTask,
 * InterventionType, ReturnReason and ReturnType implement ISimpleObject: each names its table,
 * field list and primary keys, loads itself from a DataRow through Fill, and returns values by
 * field name through GetValue. InterventionTask also converts its default duration to minutes.
 */
using System;

using System.Data;
using System.Collections.ObjectModel;
using System.ComponentModel;

using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    /// <summary>
    /// The declared unique key is Guid rather than Id. The constructor fills Guid, so a new
    /// instance has a distinct key before any Id is assigned.
    /// </summary>
    [DescriptionField("Description")]
    [UniqueKeyId(new string[] { "Guid" })]
    [ClassTranslation(38033)]
    public class Intervention : ExtendableObject
    {
        private int _id;
        private Guid _guid;
        private Guid _serviceOrderGuid;
        private int _serviceOrderNumber;
        private int _serviceOrderSerie;
        private string _type;
        private string _status;
        private string _description;
        private int _userId;
        private int _equipmentId;
        private string _entityKeyId;
        private DateTime _estimatedConclusion;
        private DateTime _openingTime;
        private DateTime _closureTime;
        private decimal _spentHours;
        private decimal _kms;
        private string _problem;
        private string _solution;
        private string _privateObs;
        private bool _concluded;
        private bool _urgent;
        private bool _external;
        private Guid _invoiceGuid;

        // Linked objects. Their property setters push the linked key into the matching scalar
        // field: _userId, _equipmentId or _entityKeyId.
        private UserBE _user;
        private Equipment _equipment;
        private Entity _customer;
        private ObservableCollection<ServiceOrderDetail> _details;

        private string _spentHoursItemId;
        private string _kmsItemId;
        private int _entityContractId;
        private bool _toScheduler;
        private ObservableCollection<InterventionHoursLog> _hoursLog;

        // Starts true, so every constructed instance counts as new until a caller clears IsNew.
        private bool _isNew = true;

        // Gives each instance a fresh Guid, empty rather than null Problem and Solution text, and
        // empty Details and HoursLog collections. The other strings stay null and the DateTime
        // fields stay DateTime.MinValue until they are assigned.
        public Intervention()
		{
            _guid = Guid.NewGuid();
            _problem = string.Empty;
            _solution = string.Empty;

            _details = new ObservableCollection<ServiceOrderDetail>();
            _hoursLog = new ObservableCollection<InterventionHoursLog>();
		}

        [BrowsableFlags(BrowsableFlagTypes.InLists | BrowsableFlagTypes.InEntityForm | BrowsableFlagTypes.InQuicksearches)]
        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public Guid Guid
        {
            get { return _guid; }
            set { _guid = value; }
        }

        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        [ColumnWidth(100)]
        public Guid ServiceOrderGuid
        {
            get { return _serviceOrderGuid; }
            set { _serviceOrderGuid = value; }
        }

        [ColumnWidth(100)]
        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public int ServiceOrderNumber
        {
            get { return _serviceOrderNumber; }
            set { _serviceOrderNumber = value; }
        }

        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public int ServiceOrderSerie
        {
            get { return _serviceOrderSerie; }
            set { _serviceOrderSerie = value; }
        }

        
        [DisplayNameLocalized(37567)]
        [BrowsableFlags(BrowsableFlagTypes.InLists | BrowsableFlagTypes.InEntityForm | BrowsableFlagTypes.InQuicksearches)]
        public string Type
        {
            get { return _type; }
            set { _type = value; }
        }

        [DisplayNameLocalized(37499)]
        [BrowsableFlags(BrowsableFlagTypes.InLists | BrowsableFlagTypes.InEntityForm | BrowsableFlagTypes.InQuicksearches)]
        public string Status
        {
            get { return _status; }
            set { _status = value; }
        }

        [DisplayNameLocalized(37500)]
        [BrowsableFlags(BrowsableFlagTypes.InLists | BrowsableFlagTypes.InEntityForm | BrowsableFlagTypes.InQuicksearches)]
        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        // Writing UserId directly does not change User, so User can then describe a different user
        // than UserId. Only the User setter keeps both in step.
        [DisplayNameLocalized(37501)]
        [EntityType(typeof(UserBE), "UserId", true)]
        [EntityLinkCellTemplate(typeof(UserBE))]
        [BrowsableFlags(BrowsableFlagTypes.InLists | BrowsableFlagTypes.InEntityForm | BrowsableFlagTypes.InQuicksearches)]
        public int UserId
        {
            get { return _userId; }
            set { _userId = value; }
        }

        [DisplayNameLocalized(37502)]
        [EntityType(typeof(Equipment), "EquipmentId", true)]
        [EntityLinkCellTemplate(typeof(Equipment))]
        [BrowsableFlags(BrowsableFlagTypes.InLists | BrowsableFlagTypes.InQuicksearches)]
        public int EquipmentId
        {
            get { return _equipmentId; }
            set { _equipmentId = value; }
        }

        // Holds the customer's text key. Its column sorts with the StringNumber custom sort mode
        // instead of plain string order.
        [DisplayNameLocalized(37503)]
        [EntityType(typeof(Entity), "EntityKeyId", true)]
        [EntityLinkCellTemplate(typeof(Entity))]
        [ColumnCustomSort(ColumnCustomSort.ColumnCustomSortMode.StringNumber)]
        [BrowsableFlags(BrowsableFlagTypes.InLists | BrowsableFlagTypes.InQuicksearches)]
        
        public string EntityKeyId
        {
            get { return _entityKeyId; }
            set { _entityKeyId = value; }
        }

        [DisplayNameLocalized(37504)]
        [BrowsableFlags(BrowsableFlagTypes.InLists | BrowsableFlagTypes.InQuicksearches)]
        public DateTime EstimatedConclusion
        {
            get { return _estimatedConclusion; }
            set { _estimatedConclusion = value; }
        }

        [DisplayNameLocalized(37505)]
        [BrowsableFlags(BrowsableFlagTypes.InLists | BrowsableFlagTypes.InQuicksearches)]
        public DateTime OpeningTime
        {
            get { return _openingTime; }
            set { _openingTime = value; }
        }

        [DisplayNameLocalized(37506)]
        [BrowsableFlags(BrowsableFlagTypes.InLists | BrowsableFlagTypes.InQuicksearches)]
        public DateTime ClosureTime
        {
            get { return _closureTime; }
            set { _closureTime = value; }
        }

        [DisplayNameLocalized(37507)]
        [BrowsableFlags(BrowsableFlagTypes.InLists | BrowsableFlagTypes.InQuicksearches)]
        public decimal SpentHours
        {
            get { return _spentHours; }
            set { _spentHours = value; }
        }

        [DisplayNameLocalized(37508)]
        [BrowsableFlags(BrowsableFlagTypes.InLists | BrowsableFlagTypes.InQuicksearches)]
        public decimal Kms
        {
            get { return _kms; }
            set { _kms = value; }
        }

        [DisplayNameLocalized(37509)]
        [BrowsableFlags(BrowsableFlagTypes.InLists | BrowsableFlagTypes.InQuicksearches)]
        public string Problem
        {
            get { return _problem; }
            set { _problem = value; }
        }

        [DisplayNameLocalized(37510)]
        [BrowsableFlags(BrowsableFlagTypes.InLists | BrowsableFlagTypes.InQuicksearches)]
        public string Solution
        {
            get { return _solution; }
            set { _solution = value; }
        }

        [DisplayNameLocalized(37511)]
        [BrowsableFlags(BrowsableFlagTypes.InLists | BrowsableFlagTypes.InQuicksearches)]
        public string PrivateObs
        {
            get { return _privateObs; }
            set { _privateObs = value; }
        }

        [DisplayNameLocalized(37512)]
        [BrowsableFlags(BrowsableFlagTypes.InLists | BrowsableFlagTypes.InQuicksearches)]
        public bool Concluded
        {
            get { return _concluded; }
            set { _concluded = value; }
        }

        [DisplayNameLocalized(37513)]
        [BrowsableFlags(BrowsableFlagTypes.InLists | BrowsableFlagTypes.InQuicksearches)]
        public bool Urgent
        {
            get { return _urgent; }
            set { _urgent = value; }
        }

        [DisplayNameLocalized(37514)]
        [BrowsableFlags(BrowsableFlagTypes.InLists | BrowsableFlagTypes.InQuicksearches)]
        public bool External
        {
            get { return _external; }
            set { _external = value; }
        }

        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public UserBE User
        {
            get { return _user; }
            // Assigning a user copies its Id into UserId. Assigning null clears only the object
            // and leaves the key as it was: with UserId 7, setting User to null leaves UserId at
            // 7.
            set 
            { 
                _user = value;
                if (_user != null)
                {
                    UserId = _user.Id;
                }
            }
        }

        [BrowsableFlags(BrowsableFlagTypes.InQuicksearches | BrowsableFlagTypes.DefaultNotVisible)]
        public Equipment Equipment
        {
            get { return _equipment; }
            // Same rule as User. A non-null equipment copies its Id into EquipmentId, and null
            // leaves EquipmentId unchanged.
            set 
            { 
                _equipment = value;
                if (_equipment != null)
                {
                    EquipmentId = _equipment.Id;
                }
            }
        }

        [BrowsableFlags(BrowsableFlagTypes.InQuicksearches | BrowsableFlagTypes.DefaultNotVisible)]
        public Entity Customer
        {
            get { return _customer; }
            // Copies the customer's KeyId into EntityKeyId. Setting null leaves EntityKeyId at its
            // previous text.
            set 
            { 
                _customer = value;
                if (_customer != null)
                {
                    EntityKeyId = _customer.KeyId;
                }
            }
        }

        [Browsable(false)]
        public bool IsNew
        {
            get { return _isNew; }
            set { _isNew = value; }
        }

        // The setter swaps the whole instance, so handlers subscribed to CollectionChanged on the
        // old collection stop seeing changes. It also accepts null, which the constructor
        // otherwise avoids.
        public ObservableCollection<ServiceOrderDetail> Details
        {
            get { return _details; }
            set { _details = value; }
        }

        // Auto-property that starts null. Unlike the other links, it has no matching key field
        // that a setter keeps in step.
        [BrowsableFlags(BrowsableFlagTypes.InQuicksearchesNotDefault)]
        [DisplayNameLocalized(32060)]
        public XConfigRegionBE TaxRegion { get; set; }

        [Browsable(false)]
        public Guid InvoiceGuid
        {
            get { return _invoiceGuid; }
            set { _invoiceGuid = value; }
        }

        [Browsable(false)]
        public string SpentHoursItemId
        {
            get { return _spentHoursItemId; }
            set { _spentHoursItemId = value; }
        }

        [Browsable(false)]
        public string KmsItemId
        {
            get { return _kmsItemId; }
            set { _kmsItemId = value; }
        }

        [BrowsableFlags(BrowsableFlagTypes.DefaultNotVisible)]
        public int EntityContractId
        {
            get { return _entityContractId; }
            set { _entityContractId = value; }
        }

        [Browsable(false)]
        public bool ToScheduler
        {
            get { return _toScheduler; }
            set { _toScheduler = value; }
        }

        // Same replacement rule as Details: assigning a new collection detaches observers of the
        // old one.
        public ObservableCollection<InterventionHoursLog> HoursLog
        {
            get { return _hoursLog; }
            set { _hoursLog = value; }
        }
    }

    /// <summary>
    /// Lookup row for intervention statuses, stored in table InterventionStatus with Id as its only
    /// primary key.
    /// </summary>
    [GenericCrudProperty("Status")]
    [ClassTranslation(37701, 37700)]
    public class InterventionStatus : ISimpleObject
    {
        private int _id;
        private string _status;

        public InterventionStatus()
        { }

        [Browsable(false)]
        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        [DisplayNameLocalized(37702)]
        public string Status
        {
            get { return _status; }
            set { _status = value; }
        }

        #region ICrudProperty Members

        /// <summary>
        /// Read-only mirror of _status, so it always returns the same value as Status.
        /// </summary>
        [Browsable(false)]
        public string StatusHolder
        {
            get { return _status; }
        }
        #endregion

        #region ISimpleObject Members

        [Browsable(false)]
        public string TableName
        {
            get { return "InterventionStatus"; }
        }

        /// <summary>
        /// Builds a new array on every read, so a caller that edits the returned array affects no
        /// other caller. These names are exactly the cases that GetValue and Fill handle.
        /// </summary>
        [Browsable(false)]
        public string[] FieldList
        {
            get { return new string[] { "Id", "Status" }; }
        }

        [Browsable(false)]
        public string[] PrimaryKeys
        {
            get { return new string[] { "Id" }; }
        }

        /// <summary>
        /// Matching is exact and case-sensitive. "Id" returns the boxed int, "Status" returns the
        /// string, and any other spelling, such as "id", returns null.
        /// </summary>
        public object GetValue(string field)
        {
            switch (field)
            {
                case "Id":
                    return _id;
                case "Status":
                    return _status;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Converts Id through its string form to an int, then copies Status as text. Each step
        /// runs only when the indexer result is not null.
        /// </summary>
        public void Fill(DataRow dr)
        {
            if (dr["Id"] != null)
            {
                _id = Convert.ToInt32(dr["Id"].ToString());
            }
            if (dr["Status"] != null)
            {
                _status = dr["Status"].ToString();
            }
        }
        #endregion
    }

    /// <summary>
    /// Task catalogue entry stored in table ServiceOrderTasks, keyed by its text KeyId. Its default
    /// duration is a bare number whose unit is held separately in DefaultDurationType.
    /// </summary>
    [ClassTranslation(37540)]
    public class InterventionTask : ISimpleObject
    {
        private string _keyId;
        private string _description;
        private int _defaultDuration;
        private TaskDurationType _durationType;
        private string[] _fieldList;
        private string[] _primaryKeys;

        /// <summary>
        /// The unit defaults to Minutes, so a row without a DefaultDurationType value reads its
        /// duration as minutes.
        /// </summary>
        public InterventionTask()
        {
            _durationType = TaskDurationType.Minutes;
        }

        [BrowsableFlags(BrowsableFlagTypes.InLists | BrowsableFlagTypes.InEntityForm | BrowsableFlagTypes.InQuicksearches)]
        [DisplayNameLocalized(37415)]
        [ColumnWidth(75)]
        public string KeyId
        {
            get { return _keyId; }
            set { _keyId = value; }
        }

        [BrowsableFlags(BrowsableFlagTypes.InLists | BrowsableFlagTypes.InEntityForm | BrowsableFlagTypes.InQuicksearches)]
        [DisplayNameLocalized(37416)]
        [ColumnWidth(20)]
        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        public int DefaultDuration
        {
            get { return _defaultDuration; }
            set { _defaultDuration = value; }
        }

        public TaskDurationType DefaultDurationType
        {
            get { return _durationType; }
            set { _durationType = value; }
        }

        /// <summary>
        /// Scales DefaultDuration by its unit. For example, 45 Minutes gives 45, 3 Hours gives 3 *
        /// 60 = 180, and 2 Days gives 2 * 60 * 24 = 2880. A unit value outside those three members
        /// yields 0.
        /// </summary>
        public int GetDurationInMinutes()
        {
            switch (_durationType)
            {
                case TaskDurationType.Minutes:
                    return _defaultDuration;
                case TaskDurationType.Hours:
                    return _defaultDuration * 60;
                case TaskDurationType.Days:
                    return _defaultDuration * 60 * 24;
                default:
                    return 0;
            }
        }

        #region ISimpleObject Members


        public string TableName
        {
            get { return "ServiceOrderTasks"; }
        }


        /// <summary>
        /// Built on first read and cached, so every later read returns the same array instance. A
        /// caller that edits it changes what later callers see.
        /// </summary>
        public string[] FieldList
        {
            get
            {
                if (_fieldList == null)
                {
                    _fieldList = new string[]{
                                            "KeyId",
                                            "Description",
                                            "DefaultDuration",
                                            "DefaultDurationType"};
                }
                return _fieldList;
            }
        }


        /// <summary>
        /// Cached like FieldList. KeyId is the only primary key column.
        /// </summary>
        public string[] PrimaryKeys
        {
            get
            {
                if (_primaryKeys == null)
                {
                    _primaryKeys = new string[] { "KeyId" };
                }
                return _primaryKeys;
            }
        }


        /// <summary>
        /// Uses IsNull, so a DBNull column leaves the current field value in place; for
        /// DefaultDurationType that keeps the Minutes default. The stored integer is cast to the
        /// enum without a range check, so a number with no matching member passes through, and
        /// GetDurationInMinutes then returns 0.
        /// </summary>
        public void Fill(DataRow dr)
        {
            if (!dr.IsNull("KeyId"))
            {
                _keyId = dr["KeyId"].ToString();
            }
            if (!dr.IsNull("Description"))
            {
                _description = dr["Description"].ToString();
            }
            if (!dr.IsNull("DefaultDuration"))
            {
                _defaultDuration = Convert.ToInt32(dr["DefaultDuration"]);
            }
            if (!dr.IsNull("DefaultDurationType"))
            {
                _durationType = (TaskDurationType)Convert.ToInt32(dr["DefaultDurationType"]);
            }
        }


        /// <summary>
        /// Upper-cases the name before matching, so "keyid" and "KeyId" both work, unlike the exact
        /// matching in the other lookup classes. DefaultDurationType comes back as the boxed enum
        /// rather than an int, and unknown names return null.
        /// </summary>
        public object GetValue(string field)
        {
            switch (field.ToUpper())
            {
                case "KEYID":
                    return _keyId;
                case "DESCRIPTION":
                    return _description;
                case "DEFAULTDURATION":
                    return _defaultDuration;
                case "DEFAULTDURATIONTYPE":
                    return _durationType;
            }
            return null;
        }

        #endregion
    }

    /// <summary>
    /// Lookup row for intervention types in table InterventionType. It has the same Id-plus-text
    /// shape as InterventionStatus, with Description in place of Status.
    /// </summary>
    [GenericCrudProperty("Description")]
    [ClassTranslation(37703, 37704)]    
    public class InterventionType : ISimpleObject
    {
        private int _id;
        private string _description;

        public InterventionType()
        { }

        [Browsable(false)]
        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        [DisplayNameLocalized(37705)]
        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        #region ICrudProperty Members

        /// <summary>
        /// Read-only mirror of _description, always equal to Description.
        /// </summary>
        [Browsable(false)]
        public string DescriptionHolder
        {
            get { return _description; }
        }
        #endregion

        #region ISimpleObject Members

        [Browsable(false)]
        public string TableName
        {
            get { return "InterventionType"; }
        }

        /// <summary>
        /// A fresh array on each read, listing exactly the names GetValue and Fill handle.
        /// </summary>
        [Browsable(false)]
        public string[] FieldList
        {
            get { return new string[] { "Id", "Description" }; }
        }

        [Browsable(false)]
        public string[] PrimaryKeys
        {
            get { return new string[] { "Id" }; }
        }

        /// <summary>
        /// Exact, case-sensitive names. "Id" returns the boxed int, "Description" returns the text,
        /// and any other name returns null.
        /// </summary>
        public object GetValue(string field)
        {
            switch (field)
            {
                case "Id":
                    return _id;
                case "Description":
                    return _description;
                default:
                    return null;
            }
        }        

        /// <summary>
        /// Id is converted through its string form, and Description is copied as text. Each step
        /// runs only when the indexer result is not null.
        /// </summary>
        public void Fill(DataRow dr)
        {
            if (dr["Id"] != null)
            {
                _id = Convert.ToInt32(dr["Id"].ToString());
            }
            if (dr["Description"] != null)
            {
                _description = dr["Description"].ToString();
            }
        }
        #endregion
    }

    /// <summary>
    /// Lookup row for return reasons in table ReturnReasons, keyed by Id. It follows the same
    /// Id-plus-text pattern as InterventionStatus.
    /// </summary>
    [GenericCrudProperty("Reason")]
    [ClassTranslation(37698, 37697)]
    public class ReturnReason : ISimpleObject
    {
        private int _id;
        private string _reason;

        public ReturnReason()
        { }

        [Browsable(false)]
        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        [DisplayNameLocalized(37699)]
        public string Reason
        {
            get { return _reason; }
            set { _reason = value; }
        }

        #region ICrudProperty Members        

        /// <summary>
        /// Read-only mirror of _reason, always equal to Reason.
        /// </summary>
        [Browsable(false)]
        public string ReasonHolder
        {
            get { return _reason; }
        }
        #endregion

        #region ISimpleObject Members

        [Browsable(false)]
        public string TableName
        {
            get { return "ReturnReasons"; }
        }

        [Browsable(false)]
        public string[] FieldList
        {
            get { return new string[] { "Id", "Reason" }; }
        }

        [Browsable(false)]
        public string[] PrimaryKeys
        {
            get { return new string[] { "Id" }; }
        }

        public void Fill(DataRow dr)
        {
            if (dr["Id"] != null)
            {
                _id = Convert.ToInt32(dr["Id"].ToString());
            }
            if (dr["Reason"] != null)
            {
                _reason = dr["Reason"].ToString();
            }
        }

        /// <summary>
        /// Only the exact names "Id" and "Reason" match. Every other name returns null.
        /// </summary>
        public object GetValue(string field)
        {
            switch (field)
            {
                case "Id":
                    return _id;
                case "Reason":
                    return _reason;
                default:
                    return null;
            }
        }
        #endregion
    }

    /// <summary>
    /// Lookup row for return types in table ReturnTypes, keyed by Id, with the same pattern as
    /// ReturnReason.
    /// </summary>
    [GenericCrudProperty("Type")]
    [ClassTranslation(37706, 37707)]
    public class ReturnType : ISimpleObject
    {
        private int _id;
        private string _type;

        public ReturnType()
        { }

        [Browsable(false)]
        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        [DisplayNameLocalized(37708)]
        public string Type
        {
            get { return _type; }
            set { _type = value; }
        }

        #region ICrudProperty Members        

        /// <summary>
        /// Read-only mirror of _type, always equal to Type.
        /// </summary>
        [Browsable(false)]
        public string TypeHolder
        {
            get { return _type; }
        }
        #endregion

        #region ISimpleObject Members

        [Browsable(false)]
        public string TableName
        {
            get { return "ReturnTypes"; }
        }

        [Browsable(false)]
        public string[] FieldList
        {
            get { return new string[] { "Id", "Type" }; }
        }

        [Browsable(false)]
        public string[] PrimaryKeys
        {
            get { return new string[] { "Id" }; }
        }

        public void Fill(DataRow dr)
        {
            if (dr["Id"] != null)
            {
                _id = Convert.ToInt32(dr["Id"].ToString());
            }
            if (dr["Type"] != null)
            {
                _type = dr["Type"].ToString();
            }
        }

        /// <summary>
        /// Only the exact names "Id" and "Type" match. Every other name returns null.
        /// </summary>
        public object GetValue(string field)
        {
            switch (field)
            {
                case "Id":
                    return _id;
                case "Type":
                    return _type;
                default:
                    return null;
            }
        }
        #endregion
    }
}
