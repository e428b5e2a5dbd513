/*
 * Production order record: header numbers, the item and quantity to produce, three warehouses,
 * dates, detail lines, and cost and profit figures. Most members only store values. User, Item and
 * the three warehouse descriptions are looked up afresh in the GlobalVars caches on every read, so
 * they follow whatever those caches hold at that moment. Clone returns a shallow copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Utils;
using RalnoRa.Framework;

namespace RalnoRa.Entities
{
    [ClassTranslation(39776)]
    public class ProductionOrder : ExtendableObject, ICloneable
    {
        Guid _guid;
        int _number;
        int _serieId;
        string _itemKeyId;

        string _observations;
        /// <summary>
        /// The DateTime fields hold DateTime.MinValue until they are set.
        /// </summary>
        DateTime _creationDate;

        CompositeType _compositeType;
        ProductionState _productionState;
    
        int _materialsWarehouseId;
        int _productionWarehouseId;
        int _finalWarehouseId;

        decimal _productionQuantity;

        string _attributeKey;
        int _userId;

        bool _isDeleted;

        DateTime _productionDate;
        DateTime _finalDate;


        /// <summary>
        /// _user is overwritten on every read of User and is not read anywhere else, so it does not
        /// act as a cache.
        /// </summary>
        UserBE _user;

        /// <summary>
        /// Created in the constructor so a new order starts with an empty list; the setter still
        /// accepts null.
        /// </summary>
        List<ProductionOrderDetail> _details;

        public ProductionOrder()
        {
            _details = new List<ProductionOrderDetail>();
        }

        public Guid Guid
        {
            get { return _guid; }
            set { _guid = value; }
        }

        [ColumnWidth(50)]
        [DisplayNameLocalized(10449, null)]
        [BrowsableFlags(BrowsableFlagTypes.BROWSABLE_ALL)]
        public int SerieId
        {
            get { return _serieId; }
            set { _serieId = value; }
        }

        [DisplayNameLocalized(102, null)]
        [ColumnWidth(50)]
        [BrowsableFlags(BrowsableFlagTypes.BROWSABLE_ALL)]
        public int Number
        {
            get { return _number; }
            set { _number = value; }
        }

        [ColumnWidth(50)]
        [DisplayNameLocalized(30545, null)]
        [BrowsableFlags(BrowsableFlagTypes.BROWSABLE_ALL)]
        public CompositeType CompositeType
        {
            get { return _compositeType; }
            set { _compositeType = value; }
        }

        [DisplayNameLocalized(30546, null)]
        [ColumnWidth(50)]
        [BrowsableFlags(BrowsableFlagTypes.BROWSABLE_ALL)]
        public ProductionState ProductionState
        {
            get { return _productionState; }
            set { _productionState = value; }
        }

        [BrowsableFlags(BrowsableFlagTypes.BROWSABLE_ALL)]
        [DisplayNameLocalized(32030, null)]
        [ColumnWidth(50)]
        public DateTime CreationDate
        {
            get { return _creationDate; }
            set { _creationDate = value; }
        }

        /// <summary>
        /// Details and DocumentsReferences expose the order's own lists, so callers change them in
        /// place.
        /// </summary>
        public List<ProductionOrderDetail> Details
        {
            get { return _details; }
            set { _details = value; }
        }

        /// <summary>The document lines the order produces for (written with a new order).</summary>
        public List<DocumentReferenceBE> DocumentsReferences { get; set; } = new List<DocumentReferenceBE>();

        public string Observations
        {
            get { return _observations; }
            set { _observations = value; }
        }

        public string ItemKeyId
        {
            get { return _itemKeyId; }
            set { _itemKeyId = value; }
        }

        public int MaterialsWarehouseId
        {
            get { return _materialsWarehouseId; }
            set { _materialsWarehouseId = value; }
        }

        public int ProductionWarehouseId
        {
            get { return _productionWarehouseId; }
            set { _productionWarehouseId = value; }
        }

        public decimal ProductionQuantity
        {
            get { return _productionQuantity; }
            set { _productionQuantity = value; }
        }

        public int FinalWarehouseId
        {
            get { return _finalWarehouseId; }
            set { _finalWarehouseId = value; }
        }

        public string AttributeKey
        {
            get { return _attributeKey; }
            set { _attributeKey = value; }
        }

        public int UserId
        {
            get { return _userId; }
            set { _userId = value; }
        }

        public DateTime ProductionDate
        {
            get { return _productionDate; }
            set { _productionDate = value; }
        }

        public DateTime FinalDate
        {
            get { return _finalDate; }
            set { _finalDate = value; }
        }

        public bool IsDeleted
        {
            get { return _isDeleted; }
            set { _isDeleted = value; }
        }

        /// <summary>
        /// Looks the employee up by UserId in GlobalListEmployee and returns null when no employee
        /// has that id. The Any check followed by FirstOrDefault scans the list twice.
        /// </summary>
        public UserBE User
        {
            get
            {
                if (GlobalVars.GlobalListEmployee.Any(x => x.Id == _userId))
                {
                    _user = GlobalVars.GlobalListEmployee.FirstOrDefault(x => x.Id == _userId);
                }
                else
                {
                    _user = null;
                }
                return _user;
            }
        }

        /// <summary>
        /// The null check keeps a missing item key away from the dictionary lookup; an unknown key
        /// also gives null.
        /// </summary>
        public ItemBE Item
        {
            get
            {
                if (_itemKeyId != null && GlobalVars.GlobalDictionaryItems.ContainsKey(_itemKeyId))
                {
                    return GlobalVars.GlobalDictionaryItems[_itemKeyId];
                }
                return null;
            }
        }

        /// <summary>
        /// An id of 0 or below means no warehouse and gives an empty string, as does a positive id
        /// not found in GlobalListWarehouses. For example, id 3 with warehouse 3 described as Main
        /// returns Main.
        /// </summary>
        public string MaterialsWarehouseDescription
        {
            get
            {
                if (_materialsWarehouseId > 0)
                {
                    WarehouseBE w = GlobalVars.GlobalListWarehouses.FirstOrDefault(x => x.Id == _materialsWarehouseId);
                    return w == null ? string.Empty : w.Description;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Same lookup as MaterialsWarehouseDescription, applied to ProductionWarehouseId.
        /// </summary>
        public string ProductionWarehouseDescription
        {
            get
            {
                if (_productionWarehouseId > 0)
                {
                    WarehouseBE w = GlobalVars.GlobalListWarehouses.FirstOrDefault(x => x.Id == _productionWarehouseId);
                    return w == null ? string.Empty : w.Description;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Same lookup, applied to FinalWarehouseId.
        /// </summary>
        public string FinalWarehouseDescription
        {
            get
            {
                if (_finalWarehouseId > 0)
                {
                    WarehouseBE w = GlobalVars.GlobalListWarehouses.FirstOrDefault(x => x.Id == _finalWarehouseId);
                    return w == null ? string.Empty : w.Description;
                }
                return string.Empty;
            }
        }


        /// <summary>
        /// These cost and profit figures are plain stored values; nothing in this class computes
        /// them from Details, ProductionQuantity or each other.
        /// </summary>
        public decimal ProductionTotalAmount { get; set; }

        public decimal MaterialsTotalAmount { get; set; }

        public decimal ProductionTotalAmountPerUnit { get; set; }

        public decimal OtherCosts { get; set; }

        public decimal AbsoluteProfit { get; set; }

        public decimal PercentProfit { get; set; }


        /// <summary>
        /// MemberwiseClone copies fields one level deep, so the clone shares the Details and
        /// DocumentsReferences lists and their items with the original. Adding a detail to one
        /// therefore shows up in the other.
        /// </summary>
        public object Clone()
        {
            return (ProductionOrder)this.MemberwiseClone();
        }

    }
}
