using System;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    public partial class DeliveryItemBE
    {
        /// <summary>
        /// Document line the delivered item comes from.
        /// </summary>
        public Guid DetailGuid { get; set; }

        /// <summary>
        /// The delivery screen's name of DetailGuid.
        /// </summary>
        public Guid Guid
        {
            get => DetailGuid;
            set => DetailGuid = value;
        }

        /// <summary>
        /// Discount percentage of the line.
        /// </summary>
        public decimal LineDiscount { get; set; }

        /// <summary>
        /// The level of the menu line this item was chosen on (menus built line by line).
        /// </summary>
        public int MenuItemLevelHolder { get; set; }

        /// <summary>
        /// The type and the family of the item, from the item list.
        /// </summary>
        public ItemType ItemTypeHolder => (ItemType)(FindItem()?.ItemType ?? 0);

        public int ItemGroupId => FindItem()?.GroupId ?? 0;

        /// <summary>
        /// The line's discount: price times quantity at the line's discount percentage.
        /// </summary>
        public decimal TotalLineDiscountValue => Math.Round(PriceDecimal * QuantityDecimal * LineDiscount / 100m, 2, MidpointRounding.AwayFromZero);

        /// <summary>
        /// The quantity as the delivery screen's order grid shows it: the text kept (empty where none is shown).
        /// </summary>
        public string QuantityHolder => Quantity;

        /// <summary>
        /// The line's total after its discount.
        /// </summary>
        public decimal TotalAmount => Math.Round(PriceDecimal * QuantityDecimal, 2, MidpointRounding.AwayFromZero) - TotalLineDiscountValue;

        /// <summary>
        /// The line's total as the order grid shows it, in place of the price (as Price, two decimals).
        /// </summary>
        public string TotalAmountHolder => TotalAmount.ToString("0.00");

        private ItemBE FindItem()
        {
            return GlobalVars.GlobalListItemBE?.Find(x => x.KeyId == ItemKeyId);
        }
    }
}
