using System;
using System.Collections.Generic;
using RalnoRa.Entities;

namespace RalnoRa.Utils
{
    /// <summary>
    /// One line of the stock inventory: an item (with its attribute combination, when it has
    /// attributes), its quantities, prices and cost values, added up over the warehouses.
    /// </summary>
    public class InventoryGlobalExistenceData
    {
        private string _attributeCode;

        public string ItemKeyId { get; set; }

        /// <summary>
        /// The combination of attribute values (ItemAttributeElement key); setting it sets
        /// Attributes.
        /// </summary>
        public string AttributeCode
        {
            get { return _attributeCode; }
            set
            {
                _attributeCode = value;
                Attributes = string.IsNullOrEmpty(value) ? null : ItemAttributeElement.FromKey(value);
            }
        }

        public List<ItemAttributeElement> Attributes { get; private set; }

        /// <summary>
        /// The item of ItemKeyId among the loaded items; null when it is not loaded.
        /// </summary>
        public ItemBE Item
        {
            get
            {
                ItemBE item = null;
                if (ItemKeyId != null && GlobalVars.GlobalDictionaryItems != null)
                    GlobalVars.GlobalDictionaryItems.TryGetValue(ItemKeyId, out item);
                return item;
            }
        }

        public string ItemShortName { get; set; }
        public string ItemDescription { get; set; }
        public int UnitOfSale { get; set; }
        public int FamilyId { get; set; }
        public string FamilyDescription { get; set; }
        public int StockType { get; set; }
        public string Barcode { get; set; }
        public decimal PurchasePrice { get; set; }
        public decimal PurchaseNetPrice { get; set; }
        public decimal RetailPrice1 { get; set; }
        public decimal RetailPrice2 { get; set; }
        public decimal RetailPrice3 { get; set; }
        public decimal RetailPrice4 { get; set; }
        public decimal RetailPrice5 { get; set; }
        public decimal NetPrice1 { get; set; }
        public decimal NetPrice2 { get; set; }
        public decimal NetPrice3 { get; set; }
        public decimal NetPrice4 { get; set; }
        public decimal NetPrice5 { get; set; }
        public int BodyId { get; set; }
        public DateTime TaxPointDate { get; set; }
        public int WarehouseId { get; set; }
        public decimal AvailableQuantity { get; set; }
        public decimal CustomerOrderQuantity { get; set; }
        public decimal CustomerConsignmentQuantity { get; set; }
        public decimal SupplierOrderQuantity { get; set; }
        public decimal SupplierConsignmentQuantity { get; set; }
        public decimal AverageCostPrice { get; set; }
        public decimal LastCostPrice { get; set; }

        /// <summary>
        /// Set for movements whose prices must not change the cost prices.
        /// </summary>
        public bool IgnoreCostPrices { get; set; }

        /// <summary>
        /// The stock value at the average cost price.
        /// </summary>
        public decimal PCMValueExisting { get; set; }

        /// <summary>
        /// The stock value at the last cost price.
        /// </summary>
        public decimal PCUValueExisting { get; set; }

        public Dictionary<int, InfoAverageAndLastCostPrice> InfoAverageAndLastCostPriceByWarehouse { get; } = new Dictionary<int, InfoAverageAndLastCostPrice>();

        /// <summary>
        /// The item and its attribute combination: one inventory line each.
        /// </summary>
        public string ItemUniqueKey()
        {
            return ItemKeyId + "|" + (AttributeCode ?? string.Empty);
        }
    }
}
