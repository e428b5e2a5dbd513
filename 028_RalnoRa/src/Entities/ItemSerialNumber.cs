/*
 * Holds one serial number of an item: up to three identifiers, a serial number type, an attribute
 * code, the batch it belongs to by Guid, a warehouse and an available quantity. ItemDescription,
 * AttributeHolder and SerialNumberTypeHolder are read-only display texts. Each is looked up at
 * read time from global dictionaries or the assigned type, so its value follows later changes to
 * those sources. A new instance gets a fresh Guid and IsNew true, and Clone returns a shallow
 * copy.
 */
using System;
using System.ComponentModel;
using System.Linq;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Entities
{
    [UniqueKeyId("Guid")]
    [ClassTranslation(39833)]
    public partial class ItemSerialNumber : ExtendableObject
    {
        private Guid _guid;
        private string _itemKeyId;
        private string _identifier1;
        private string _identifier2;
        private string _identifier3;
        private SerialNumberType _serialNumberType;
        /// <summary>
        /// Has no default, so a new instance has a null code and AttributeHolder returns the
        /// translated fallback text.
        /// </summary>
        private string _attributeCode;
        /// <summary>
        /// Stays Guid.Empty unless a caller assigns a batch.
        /// </summary>
        private Guid _batchGuid;
        private int _warehouseId;
        private int _availableQuantity;
        private bool _isNew;

        public ItemSerialNumber()
        {
            _guid = Guid.NewGuid();

            _isNew = true;
        }

        [BrowsableFlags(BrowsableFlagTypes.DefaultNotVisible)]
        public Guid Guid
        {
            get { return _guid; }
            set { _guid = value; }
        }

        [EntityType(typeof (ItemBE), "ItemKeyId", true)]
        [BrowsableFlags(BrowsableFlagTypes.BrowsableForInternalReports|BrowsableFlagTypes.BrowsableForInternalSearch)]
        [DisplayNameLocalized(39606)]
        [EntityLinkCellTemplate(typeof (ItemBE))]
        [ColumnWidth(100)]
        public string ItemKeyId
        {
            get { return _itemKeyId; }
            set { _itemKeyId = value; }
        }

        [BrowsableFlags(BrowsableFlagTypes.BrowsableForInternalReports | BrowsableFlagTypes.BrowsableForInternalSearch)]
        [ColumnWidth(200)]
        [DisplayNameLocalized(39607)]
        public string ItemDescription
        {
            get
            {
                // A null or empty key returns an empty string, and so does a key missing from
                // GlobalVars.GlobalDictionaryItems. The indexer is read only after ContainsKey
                // confirms the key.
                if (string.IsNullOrEmpty(_itemKeyId))
                {
                    return String.Empty;
                }

                if (GlobalVars.GlobalDictionaryItems.ContainsKey(_itemKeyId))
                {
                    return GlobalVars.GlobalDictionaryItems[_itemKeyId].Description;
                }

                return String.Empty;
            }
        }

        [ColumnWidth(200)]
        [BrowsableFlags(BrowsableFlagTypes.BrowsableForInternalReports | BrowsableFlagTypes.BrowsableForInternalSearch)]
        [DisplayNameLocalized(39608)]
        public string AttributeHolder
        {
            get
            {
                // Builds "Name: Value" pairs joined by "; ", as in ItemBatch.AttributesHolder.
                // Elements whose attribute or whose value id is not found are dropped, so a code
                // whose elements all fail to resolve gives an empty string.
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

                // Unlike ItemBatch, a null or empty code gives the text that Language.Translate
                // returns for 39617 instead of an empty string.
                return Language.Translate(39617);
            }
        }

        [BrowsableFlags(BrowsableFlagTypes.BrowsableForInternalReports | BrowsableFlagTypes.BrowsableForInternalSearch)]
        [DisplayNameLocalized(39609)]
        [ColumnWidth(100)]
        public string Identifier1
        {
            get { return _identifier1; }
            set { _identifier1 = value; }
        }

        [BrowsableFlags(BrowsableFlagTypes.BrowsableForInternalReports | BrowsableFlagTypes.BrowsableForInternalSearch)]
        [ColumnWidth(100)]
        [DisplayNameLocalized(39610)]
        public string Identifier2
        {
            get { return _identifier2; }
            set { _identifier2 = value; }
        }

        [BrowsableFlags(BrowsableFlagTypes.BrowsableForInternalReports | BrowsableFlagTypes.BrowsableForInternalSearch)]
        [DisplayNameLocalized(39611)]
        [ColumnWidth(100)]
        public string Identifier3
        {
            get { return _identifier3; }
            set { _identifier3 = value; }
        }

        /// <summary>
        /// No id field sits beside this object, so SerialNumberTypeHolder depends on it alone.
        /// </summary>
        [BrowsableFlags(BrowsableFlagTypes.DefaultNotVisible)]
        public SerialNumberType SerialNumberType
        {
            get { return _serialNumberType; }
            set { _serialNumberType = value; }
        }

        [DisplayNameLocalized(39612)]
        [ColumnWidth(100)]
        [BrowsableFlags(BrowsableFlagTypes.BrowsableForInternalReports | BrowsableFlagTypes.BrowsableForInternalSearch)]
        public string SerialNumberTypeHolder
        {
            get
            {
                // With no assigned type, the result is an empty string.
                if (_serialNumberType != null)
                {
                    return _serialNumberType.Description;
                }
                
                return "";
            }
        }

        [BrowsableFlags(BrowsableFlagTypes.DefaultNotVisible)]
        public string AttributeCode
        {
            get { return _attributeCode; }
            set { _attributeCode = value; }
        }

        [BrowsableFlags(BrowsableFlagTypes.DefaultNotVisible)]
        public Guid BatchGuid
        {
            get { return _batchGuid; }
            set { _batchGuid = value; }
        }

        /// <summary>
        /// Stored as an int, unlike the decimal Quantity on ItemBatch.
        /// </summary>
        [BrowsableFlags(BrowsableFlagTypes.DefaultNotVisible)]
        public int AvailableQuantity
        {
            get { return _availableQuantity; }
            set { _availableQuantity = value; }
        }

        [BrowsableFlags(BrowsableFlagTypes.DefaultNotVisible)]
        public bool IsNew
        {
            get { return _isNew; }
            set { _isNew = value; }
        }

        [BrowsableFlags(BrowsableFlagTypes.DefaultNotVisible)]
        public int WarehouseId
        {
            get { return _warehouseId; }
            set { _warehouseId = value; }
        }
        /// <summary>
        /// MemberwiseClone makes a shallow copy: the clone keeps the same Guid and BatchGuid and
        /// shares the SerialNumberType instance.
        /// </summary>
        public ItemSerialNumber Clone()
        {
            return (ItemSerialNumber)MemberwiseClone();
        }
    }
}
