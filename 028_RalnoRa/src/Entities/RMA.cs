/*
 * Holds one return-material record: its identity, the supplier, component and equipment it
 * concerns, its return classification and warranty checks, and an optional link to a service
 * order. The constructor assigns a new Guid, stamps Date with the current local time, and starts
 * RmaId empty. RmaId is the declared unique key, so new records cannot be told apart by it until
 * it is filled. IsAssociated is derived from ServiceOrderGuid. The Component, Equipment and
 * Supplier objects are excluded from Json.NET serialization, and their setters only store the
 * object, so the caller must keep ComponentKeyId, EquipmentId and SupplierKey in step.
 */
using System;

using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    /// <summary>
    /// The unique key is RmaId, not Guid. Every new instance starts with the same empty RmaId, so a
    /// value must be set before the key can distinguish records.
    /// </summary>
    [UniqueKeyId(new string[] { "RmaId" })]
    public class RMA : ExtendableObject
    {
        private Guid _guid;
        private string _rmaId;
        private RMAType _rmaType;
        private string _supplierKey;
        private int _quantity;
        private string _status;
        private string _returnType;
        private string _returnReason;
        private string _observations;
        private bool _itemNotModified;
        private bool _warrantyValid;
        private bool _inappropriateUsage;
        
        private string _componentKeyId;
        private int _equipmentId;
        private DateTime _date;

        private Guid _serviceOrderGuid;

        // _isNew starts false here, unlike Intervention where it starts true. Callers creating a
        // record must set IsNew = true themselves.
        private bool _isNew;
        private ItemBE _component;
        private Equipment _equipment;
        private Entity _supplier;
        private string _serviceOrderDesignation;

        // Date is taken from DateTime.Now, a local timestamp captured at construction, and keeps
        // that value until assigned.
        public RMA()
        {
            _guid = Guid.NewGuid();
            _date = DateTime.Now;
            _rmaId = string.Empty;
        }

        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public Guid Guid
        {
            get { return _guid; }
            set { _guid = value; }
        }

        [BrowsableFlags(BrowsableFlagTypes.InLists | BrowsableFlagTypes.InEntityForm)]
        [DisplayNameLocalized(37461)]
        public string RmaId
        {
            get { return _rmaId; }
            set { _rmaId = value; }
        }

        [BrowsableFlags(BrowsableFlagTypes.InLists | BrowsableFlagTypes.InEntityForm)]
        [DisplayNameLocalized(37462)]
        [EnumCellTemplate(typeof(RMAType), false, false)]
        public RMAType RmaType
        {
            get { return _rmaType; }
            set { _rmaType = value; }
        }

        [BrowsableFlags(BrowsableFlagTypes.InLists | BrowsableFlagTypes.InEntityForm)]
        [DisplayNameLocalized(37598)]
        [EntityType(typeof(Entity), "SupplierKey", true)]
        [EntityLinkCellTemplate(typeof(Entity))]
        public string SupplierKey
        {
            get { return _supplierKey; }
            set { _supplierKey = value; }
        }

        [BrowsableFlags(BrowsableFlagTypes.InLists | BrowsableFlagTypes.InEntityForm)]
        [DisplayNameLocalized(37499)]
        public string Status
        {
            get { return _status; }
            set { _status = value; }
        }

        [BrowsableFlags(BrowsableFlagTypes.InLists | BrowsableFlagTypes.InEntityForm)]
        [DisplayNameLocalized(37471)]
        [EntityType(typeof(ItemBE), "ComponentKeyId", true)]
        [EntityLinkCellTemplate(typeof(ItemBE))]
        [ColumnCustomSort(ColumnCustomSort.ColumnCustomSortMode.StringNumber)]
        public string ComponentKeyId
        {
            get { return _componentKeyId; }
            set { _componentKeyId = value; }
        }

        [BrowsableFlags(BrowsableFlagTypes.InLists | BrowsableFlagTypes.InEntityForm)]
        [DisplayNameLocalized(37470)]
        [EntityType(typeof(Equipment), "EquipmentId", true)]
        [EntityLinkCellTemplate(typeof(Equipment))]
        public int EquipmentId
        {
            get { return _equipmentId; }
            set { _equipmentId = value; }
        }

        [BrowsableFlags(BrowsableFlagTypes.InLists | BrowsableFlagTypes.InEntityForm)]
        [DisplayNameLocalized(37472)]
        public DateTime Date
        {
            get { return _date; }
            set { _date = value; }
        }

        [BrowsableFlags(BrowsableFlagTypes.InLists | BrowsableFlagTypes.InEntityForm)]
        [DisplayNameLocalized(37463)]
        public int Quantity
        {
            get { return _quantity; }
            set { _quantity = value; }
        }

        [BrowsableFlags(BrowsableFlagTypes.InLists | BrowsableFlagTypes.InEntityForm)]
        [DisplayNameLocalized(37464)]
        public string ReturnType
        {
            get { return _returnType; }
            set { _returnType = value; }
        }

        [BrowsableFlags(BrowsableFlagTypes.InLists | BrowsableFlagTypes.InEntityForm)]
        [DisplayNameLocalized(37465)]
        public string ReturnReason
        {
            get { return _returnReason; }
            set { _returnReason = value; }
        }

        [BrowsableFlags(BrowsableFlagTypes.InLists | BrowsableFlagTypes.InEntityForm)]
        [DisplayNameLocalized(37467)]
        public bool ItemNotModified
        {
            get { return _itemNotModified; }
            set { _itemNotModified = value; }
        }

        [BrowsableFlags(BrowsableFlagTypes.InLists | BrowsableFlagTypes.InEntityForm)]
        [DisplayNameLocalized(37468)]
        public bool WarrantyValid
        {
            get { return _warrantyValid; }
            set { _warrantyValid = value; }
        }

        [BrowsableFlags(BrowsableFlagTypes.InLists | BrowsableFlagTypes.InEntityForm)]
        [DisplayNameLocalized(37469)]
        public bool InappropriateUsage
        {
            get { return _inappropriateUsage; }
            set { _inappropriateUsage = value; }
        }

        [BrowsableFlags(BrowsableFlagTypes.InLists)]
        [DisplayNameLocalized(37466)]
        public string Observations
        {
            get { return _observations; }
            set { _observations = value; }
        }

        // Has no setter and is derived each time it is read. It is true when ServiceOrderGuid
        // holds any non-empty Guid and false for Guid.Empty, which is the default when no service
        // order was set.
        [BrowsableFlags(BrowsableFlagTypes.InLists)]
        [DisplayNameLocalized(37599)]
        public bool IsAssociated
        {
            get { return true && _serviceOrderGuid != Guid.Empty; }
        }

        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        [DisplayNameLocalized(35689)]
        public Guid ServiceOrderGuid
        {
            get { return _serviceOrderGuid; }
            set { _serviceOrderGuid = value; }
        }

        // A separate text field. Setting ServiceOrderGuid does not update it, so the caller keeps
        // the two consistent.
        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        [DisplayNameLocalized(37600)]
        public string ServiceOrderDesignation
        {
            get { return _serviceOrderDesignation; }
            set { _serviceOrderDesignation = value; }
        }

        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public bool IsNew
        {
            get { return _isNew; }
            set { _isNew = value; }
        }



        // JsonIgnore drops this object from Json.NET output, so serialized records carry only
        // ComponentKeyId. The setter does not update that key.
        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        [Newtonsoft.Json.JsonIgnore]
        public ItemBE Component
        {
            get { return _component; }
            set
            {
                _component = value;
            }
        }

        // Excluded from Json.NET output like Component. Assigning it leaves EquipmentId unchanged.
        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        [Newtonsoft.Json.JsonIgnore]
        public Equipment Equipment
        {
            get { return _equipment; }
            set
            {
                _equipment = value;
            }
        }

        // Excluded from Json.NET output. Assigning a supplier leaves SupplierKey unchanged, so the
        // caller sets both.
        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        [Newtonsoft.Json.JsonIgnore]
        public Entity Supplier
        {
            get { return _supplier; }
            set
            {
                _supplier = value;
            }
        }
    }
}
