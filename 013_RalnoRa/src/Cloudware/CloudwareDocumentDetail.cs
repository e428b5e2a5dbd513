/*
 * Describes one document line, linking it to an item in the global item dictionary by key and
 * deriving the unit price from the totals.
 */
using RalnoRa.Utils;

namespace RalnoRa.Cloudware
{
    public class CloudwareDocumentDetail
    {
        public string ItemKeyId {
            get
            {
                return Item != null ? Item.Code : null;
            }

            // Looks the key up in GlobalVars.GlobalDictionaryItems, and a missing key leaves Item
            // null, so the getter then returns null. The getter reads Item.Code, which stores
            // spaces as underscores, so the value read back can differ from the key that was set.
            set
            {
                Item = (CloudwareItem)(GlobalVars.GlobalDictionaryItems.ContainsKey(value) ? GlobalVars.GlobalDictionaryItems[value] : null);
            }
        }

        private CloudwareItemType _itemType = CloudwareItemType.NotValid;
        public CloudwareItemType ItemType
        {
            get
            {
                return _itemType;
            }

            set
            {
                _itemType = value;
            }
        }

        public string ItemDescription { get; set; }

        public CloudwareItem Item { get; set; }

        public decimal Quantity { get; set;  }
        /// <summary>
        /// Derived rather than stored: a TotalNetAmount of 30 and a Quantity of 4 give 7.5. A zero
        /// quantity yields zero instead of a division error.
        /// </summary>
        public decimal UnitPrice
        {
            get
            {
                if (this.Quantity != decimal.Zero && this.TotalNetAmount != decimal.Zero)
                    return this.TotalNetAmount / this.Quantity;

                else
                    return decimal.Zero;
            }
        }

        public string TaxCode { get; set; }
        public decimal TaxValue { get; set; }
        internal int TaxId { get; set; }
        public decimal TotalNetAmount { get; set; }
    }
}
