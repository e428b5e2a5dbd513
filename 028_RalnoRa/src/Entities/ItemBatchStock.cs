/*
 * Holds one stock record for an item batch in a warehouse: key strings, available, ordered and
 * consigned quantities, and optional dates. Every property is a plain get/set pair except
 * AttributesHolder. That property turns the compact attribute code into readable text by splitting
 * it with ItemAttributeElement.FromKey and looking up each part in the shared
 * GlobalVars.GlobalDicItemAttribute dictionary. The attributes on the properties carry localized
 * caption ids, column widths and cell-template markers. Clone returns a field-by-field copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    public class ItemBatchStock
    {
        public ItemBatchStock()
        {
        }

        string _itemKeyId;
        string _batchKeyId;
        string _attributeCode;
        int _warehouseId;
        string _warehouseDescription;
        decimal _availableQuantity;
        decimal _customerOrderQuantity;
        decimal _customerConsignmentQuantity;
        decimal _supplierOrderQuantity;
        decimal _supplierConsignmentQuantity;
        /// <summary>
        /// Nullable dates: a record may lack any of them, and the getters then return null rather
        /// than a default DateTime.
        /// </summary>
        DateTime? _expirationDate;
        DateTime? _productionDate;
        DateTime? _lastEntryDate;
        DateTime? _lastExitDate;

        [DisplayNameLocalized(39596)]
        [EntityLinkCellTemplate(typeof(ItemBE))]
        [BrowsableFlags(BrowsableFlagTypes.InLists)]
        public string ItemKeyId
        {
            get { return _itemKeyId; }
            set { _itemKeyId = value; }
        }

        /// <summary>
        /// Auto-property with its own hidden backing field, unlike the other properties, which use
        /// the explicit fields declared above.
        /// </summary>
        [DisplayNameLocalized(39597)]
        [BrowsableFlags(BrowsableFlagTypes.InLists)]
        /// <summary>The batch (ItemBatch.Guid).</summary>
        public Guid BatchGuid { get; set; }

        public string BatchKeyId
        {
            get { return _batchKeyId; }
            set { _batchKeyId = value; }
        }

        /// <summary>
        /// Marked IgnoreInList, while AttributesHolder, which is built from this code, is marked
        /// InLists.
        /// </summary>
        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public string AttributeCode
        {
            get { return _attributeCode; }
            set { _attributeCode = value; }
        }

        [DisplayNameLocalized(39598)]
        [BrowsableFlags(BrowsableFlagTypes.InLists)]
        public string AttributesHolder
        {
            // Recomputed on every read from _attributeCode and the global dictionary, so it
            // reflects the dictionary's contents at that moment; there is no setter.
            get
            {
                if (!String.IsNullOrEmpty(_attributeCode))
                {
                    // Each element returned by FromKey names an attribute id and a value id.
                    List<ItemAttributeElement> attElements = ItemAttributeElement.FromKey(_attributeCode);

                    List<string> description = new List<string>();

                    foreach (var item in attElements)
                    {
                        // Elements whose attribute id is not in the dictionary are skipped without
                        // error.
                        if (GlobalVars.GlobalDicItemAttribute.ContainsKey(item.ItemAttributeId))
                        {
                            var attribute = GlobalVars.GlobalDicItemAttribute[item.ItemAttributeId];

                            // Takes the first value with a matching id; if none matches, val is
                            // null and the element is skipped.
                            var val = Enumerable.FirstOrDefault(attribute.Values, x => x.Id == item.ItemAttributeValueId);

                            if (val != null)
                                description.Add(attribute.Name + ": " + val.Value);
                        }
                    }

                    // Example: elements resolving to attribute "Color" with value "Red" and "Size"
                    // with value "M" give "Color: Red; Size: M". If every element is skipped, Join
                    // over the empty list returns an empty string.
                    return String.Join("; ", description);
                }
                else
                {
                    // A null or empty code yields an empty string, never null.
                    return String.Empty;
                }
            }
        }

        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public int WarehouseId
        {
            get { return _warehouseId; }
            set { _warehouseId = value; }
        }

        [DisplayNameLocalized(39602)]
        [BrowsableFlags(BrowsableFlagTypes.InLists)]
        public string WarehouseDescription
        {
            get { return _warehouseDescription; }
            set { _warehouseDescription = value; }
        }

        [DisplayNameLocalized(39603)]
        [BrowsableFlags(BrowsableFlagTypes.InLists)]
        [QuantityCellTemplate]
        public decimal AvailableQuantity
        {
            get { return _availableQuantity; }
            set { _availableQuantity = value; }
        }

        [DisplayNameLocalized(32118)]
        [BrowsableFlags(BrowsableFlagTypes.InLists)]
        [QuantityCellTemplate]
        [ColumnWidth(200)]
        public decimal CustomerOrderQuantity
        {
            get { return _customerOrderQuantity; }
            set { _customerOrderQuantity = value; }
        }

        [DisplayNameLocalized(32119)]
        [BrowsableFlags(BrowsableFlagTypes.InLists)]
        [ColumnWidth(200)]
        [QuantityCellTemplate]
        public decimal CustomerConsignmentQuantity
        {
            get { return _customerConsignmentQuantity; }
            set { _customerConsignmentQuantity = value; }
        }

        [DisplayNameLocalized(32120)]
        [BrowsableFlags(BrowsableFlagTypes.InLists)]
        [ColumnWidth(200)]
        [QuantityCellTemplate]
        public decimal SupplierOrderQuantity
        {
            get { return _supplierOrderQuantity; }
            set { _supplierOrderQuantity = value; }
        }

        [DisplayNameLocalized(32121)]
        [BrowsableFlags(BrowsableFlagTypes.InLists)]
        [ColumnWidth(200)]
        [QuantityCellTemplate]
        public decimal SupplierConsignmentQuantity
        {
            get { return _supplierConsignmentQuantity; }
            set { _supplierConsignmentQuantity = value; }
        }

        [DisplayNameLocalized(39734)]
        [BrowsableFlags(BrowsableFlagTypes.InLists)]
        [DateCellTemplate(false, false)]
        [ColumnWidth(150)]
        public DateTime? ExpirationDate
        {
            get { return _expirationDate; }
            set { _expirationDate = value; }
        }

        [DisplayNameLocalized(39735)]
        [BrowsableFlags(BrowsableFlagTypes.InLists)]
        [DateCellTemplate(false, false)]
        [ColumnWidth(150)]
        public DateTime? ProductionDate
        {
            get { return _productionDate; }
            set { _productionDate = value; }
        }

        [DisplayNameLocalized(39604)]
        [BrowsableFlags(BrowsableFlagTypes.InLists)]
        [DateCellTemplate(false, false)]
        [ColumnWidth(150)]
        public DateTime? LastEntryDate
        {
            get { return _lastEntryDate; }
            set { _lastEntryDate = value; }
        }

        [DisplayNameLocalized(39605)]
        [BrowsableFlags(BrowsableFlagTypes.InLists)]
        [DateCellTemplate(false, false)]
        [ColumnWidth(150)]
        public DateTime? LastExitDate
        {
            get { return _lastExitDate; }
            set { _lastExitDate = value; }
        }

        public ItemBatchStock Clone()
        {
            // MemberwiseClone copies each field, including the hidden BatchGuid field. All fields
            // are value types, nullable dates or strings, and strings cannot be changed in place,
            // so setting a property on the copy leaves the original as it was.
            return (ItemBatchStock)MemberwiseClone();
        }
    }

}
