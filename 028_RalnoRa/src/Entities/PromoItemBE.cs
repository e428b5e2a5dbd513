/*
 * Describes one promotion line that targets either a single item or an item family, keyed by Id.
 * When the type is Item, assigning Id resolves the item from the global item and barcode
 * dictionaries. The holder properties then derive the retail price, discounted price and
 * description from it. Type must be set before Id, because the lookup runs only inside the Id
 * setter.
 */
namespace RalnoRa.Entities
{
    #region Using directives
    using System;
    using System.Xml.Serialization;

    using RalnoRa.Utils;
    using static RalnoRa.Utils.Localization;
    #endregion

    public partial class PromoItemBE
    {
        #region Private fields
        private decimal _newPriceHolder;
        private ItemBE _item;
        private string _id;
        #endregion

        #region Constructors

        public PromoItemBE()
        {
            // A new promotion line applies to one unit unless Quantity is changed.
            Quantity = 1;
        }
      
        #endregion

        #region Properties

        public Int32 PromoId { get; set; }

        public string Id
        {
            set
            {
                _id = value;
                // Blank or whitespace ids, and any type other than Item, clear the cached item so
                // the holders fall back to 0 or "".
                if (Type == PromoType.Item && !string.IsNullOrWhiteSpace(_id))
                {
                    _item = FindItem(_id);
                    if (_item != null)
                    {
                        // Stores the item's KeyId, so an id given as a barcode is kept as the item
                        // key. If no item is found, the raw value stays and _item is null.
                        _id = _item.KeyId;
                    }
                }
                else
                {
                    _item = null;
                }
            }
            get
            {
                return _id;
            }
        }
        public PromoType Type { get; set; }
        public decimal Percentage { get; set; }

        public decimal RetailPriceHolder
        {
            get
            {
                // Reads 0 when no item was resolved.
                if (Type == PromoType.Item && _item != null)
                {
                    return _item.RetailPrice1;
                }
                return 0;
            }
        }

        public decimal NewPriceHolder
        {
            get
            {
                if (Type == PromoType.Item)
                {
                    decimal priceWithoutDiscount = RetailPriceHolder;
                    // Applies Percentage as a discount off the retail price; e.g. retail 10 and
                    // Percentage 20 give 10 - 10*20/100 = 8.
                    return priceWithoutDiscount - ((priceWithoutDiscount * Percentage) / 100);
                }
                return 0;
            }
            set
            {
                _newPriceHolder = value;
                if (Type == PromoType.Item && RetailPriceHolder > 0)
                {
                    // Works back to the percentage; e.g. retail 10 and new price 8 give
                    // (10-8)/10*100 = 20. When the retail price is 0 or unknown, Percentage is
                    // left unchanged.
                    Percentage = ((RetailPriceHolder - _newPriceHolder) / Math.Abs(RetailPriceHolder)) * 100;
                }
            }
        }

        public string DescriptionHolder {
            get {
                if (Type == PromoType.Item && _item != null) 
                {
                    return _item.Description;
                }

                if (Type == PromoType.Family && !string.IsNullOrEmpty(Id)) 
                {
                    ItemGroupBE group = GlobalVars.GlobalListItemGroups.Find(delegate (ItemGroupBE i) { 
                        // Matches on the group's Id turned into text, so Id must equal that text
                        // exactly.
                        return (i.Id.ToString() == Id);
                    });
                    if (group != null)
                    {
                        return group.Description;
                    }
                }
                return "";
            } 
        }

        public decimal Quantity { get; set; }
        public bool AfterQuantity { get; set; }

        public string AfterQuantityHolder { 
            get {
                return AfterQuantity ? Language.Translate(22) : Language.Translate(23);
            }
            // Assignments are discarded; the text always follows AfterQuantity.
            set
            {
            }
        }
        #endregion

        private ItemBE FindItem(string idItem)
        {
            ItemBE result = null;
            // Looks up the trimmed id first as an item key, then as a barcode that points to an
            // item key. It returns null when neither lookup gives an item.
            idItem = idItem.Trim();
            if (GlobalVars.GlobalDictionaryItems.ContainsKey(idItem))
            {
                result = GlobalVars.GlobalDictionaryItems[idItem];
            }
            else if (GlobalVars.GlobalDictionaryItemBarcodes.ContainsKey(idItem))
            {
                var itemBarcodeBE = GlobalVars.GlobalDictionaryItemBarcodes[idItem];
                if (GlobalVars.GlobalDictionaryItems.ContainsKey(itemBarcodeBE.ItemKeyId))
                {
                    result = GlobalVars.GlobalDictionaryItems[itemBarcodeBE.ItemKeyId];
                }
            }

            return result;
        }
    }
}
