/*
 * Holds one stock batch of an item: its keys, batch type, attribute code, quantity, production and
 * expiration dates, and warehouse. Most members are plain fields behind properties.
 * AttributesHolder and BatchTypeHolder are read-only display texts, built at read time from the
 * attribute code, the global attribute dictionary and the assigned BatchType. A new instance gets
 * a fresh Guid, both dates null and IsNew true, and Clone returns a shallow copy.
 */
using System;
using System.ComponentModel;
using System.Linq;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    [ClassTranslation(39631)]
    [UniqueKeyId("Guid")]
    public partial class ItemBatch : ExtendableObject
    {
        private string _keyId;
        private string _itemKeyId;
        private int _batchTypeId;
        /// <summary>
        /// Starts as an empty string rather than null, so AttributesHolder on a new batch returns
        /// an empty string without decoding anything.
        /// </summary>
        private string _attributeCode = string.Empty;
        private decimal _quantity;
        private DateTime? _expirationDate;
        private DateTime? _productionDate;
        /// <summary>
        /// This field and _batchTypeId describe the same type, and only the BatchType setter keeps
        /// them in step.
        /// </summary>
        private BatchType _batchType;
        private Guid _guid;
        private bool _isNew;
        private DateTime _systemEntryDate;
        private int _warehouseId;

        public ItemBatch()
        {
            _guid = Guid.NewGuid();

            _expirationDate = null;
            _productionDate = null;

            // IsNew stays true until a caller changes it; nothing in this class clears it.
            _isNew = true;
        }

        [Browsable(false)]
        public Guid Guid
        {
            get { return _guid; }
            set { _guid = value; }
        }
        
        [BrowsableFlags(BrowsableFlagTypes.BrowsableForInternalReports|BrowsableFlagTypes.BrowsableForInternalSearch)]
        [DisplayNameLocalized(39597)]
        public string KeyId
        {
            get { return _keyId; }
            set { _keyId = value;}
        }

        [DisplayNameLocalized(39596)]
        [BrowsableFlags(BrowsableFlagTypes.BrowsableForInternalReports | BrowsableFlagTypes.BrowsableForInternalSearch)]
        public string ItemKeyId
        {
            get { return _itemKeyId; }
            set { _itemKeyId = value; }
        }

        [DisplayNameLocalized(39598)]
        [BrowsableFlags(BrowsableFlagTypes.BrowsableForInternalReports | BrowsableFlagTypes.BrowsableForInternalSearch)]
        public string AttributesHolder
        {
            get
            {
                // Each element decoded from the code is looked up in
                // GlobalVars.GlobalDicItemAttribute, and then its value is found by id. Elements
                // whose attribute or value is not found are skipped. For example, pairs resolving
                // to Colour/Red and Size/M give "Colour: Red; Size: M", and no resolved pair gives
                // an empty string.
                if (!string.IsNullOrEmpty(_attributeCode))
                {
                    var elements = ItemAttributeElement.FromKey(_attributeCode);

                    var holders = new System.Collections.Generic.List<string>();

                    foreach (ItemAttributeElement element in elements)
                    {
                        if (GlobalVars.GlobalDicItemAttribute.ContainsKey(element.ItemAttributeId))
                        {
                            ItemAttribute attribute = GlobalVars.GlobalDicItemAttribute[element.ItemAttributeId];

                            ItemAttributeValue value = attribute.Values.FirstOrDefault(x => x.Id == element.ItemAttributeValueId);

                            if (value != null)
                            {
                                holders.Add(attribute.Name + ": " + value.Value);
                            }
                        }
                    }

                    return string.Join("; ", holders);
                }

                return string.Empty;
            }
        }

        [BrowsableFlags(BrowsableFlagTypes.BrowsableForInternalReports | BrowsableFlagTypes.BrowsableForInternalSearch)]
        [DisplayNameLocalized(39599)]
        public string BatchTypeHolder
        {
            get
            {
                // Only the object is read, so a batch with a BatchTypeId but no assigned BatchType
                // shows an empty string.
                if (_batchType != null)
                {
                    return _batchType.Description;
                }

                return string.Empty;
            }
        }

        [BrowsableFlags(BrowsableFlagTypes.BrowsableForInternalReports | BrowsableFlagTypes.BrowsableForInternalSearch)]
        [DisplayNameLocalized(39600)]
        public DateTime? ExpirationDate
        {
            get { return _expirationDate; }
            set { _expirationDate = value; }
        }

        [DisplayNameLocalized(39601)]
        [BrowsableFlags(BrowsableFlagTypes.BrowsableForInternalReports | BrowsableFlagTypes.BrowsableForInternalSearch)]
        public DateTime? ProductionDate
        {
            get { return _productionDate; }
            set { _productionDate = value; }
        }

        [Browsable(false)]
        public DateTime SystemEntryDate
        {
            get { return _systemEntryDate; }
            set { _systemEntryDate = value; }
        }

        [Browsable(false)]
        public string AttributeCode
        {
            get { return _attributeCode; }
            set { _attributeCode = value; }
        }

        /// <summary>
        /// Setting this id leaves BatchType unchanged, so the two can disagree.
        /// </summary>
        [Browsable(false)]
        public int BatchTypeId
        {
            get { return _batchTypeId; }
            set { _batchTypeId = value;}
        }

        [BrowsableFlags(BrowsableFlagTypes.BrowsableForInternalReports | BrowsableFlagTypes.BrowsableForInternalSearch)]
        public decimal Quantity
        {
            get { return _quantity; }
            set { _quantity = value; }
        }

        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public BatchType BatchType
        {
            get { return _batchType; }
            set
            {
                _batchType = value;

                // Assigning null keeps the previous BatchTypeId.
                if (_batchType != null)
                {
                    _batchTypeId = _batchType.Id;
                }
            }
        }

        [Browsable(false)]
        public bool IsNew
        {
            get { return _isNew; }
            set { _isNew = value; }
        }

        [Browsable(false)]
        public int WarehouseId
        {
            get { return _warehouseId; }
            set { _warehouseId = value; }
        }

        /// <summary>
        /// MemberwiseClone makes a shallow copy: the clone keeps the same Guid and shares the same
        /// BatchType instance.
        /// </summary>
        public ItemBatch Clone()
        {
            return (ItemBatch) MemberwiseClone();
        }
    }
}
