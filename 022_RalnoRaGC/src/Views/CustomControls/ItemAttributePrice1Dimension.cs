using System.Collections.Generic;
using RalnoRa.Entities;
using RalnoRa.Utils;


namespace RalnoRa.GC.Views.CustomControls
{
    public class ItemAttributePrice1Dimension
    {
        public int ValueId { get; set; }
        public string ValueName { get; set; }
        public string ItemKeyId { get; set; }
        public string AttributesKey { get; set; }

        public ItemAttributePrice1Dimension.Price PurchasePrice { get; set; }
        public ItemAttributePrice1Dimension.Price Price1 { get; set; }
        public ItemAttributePrice1Dimension.Price Price2 { get; set; }
        public ItemAttributePrice1Dimension.Price Price3 { get; set; }
        public ItemAttributePrice1Dimension.Price Price4 { get; set; }
        public ItemAttributePrice1Dimension.Price Price5 { get; set; }

        /// <summary>
        /// When itemAttributePrices is given, its keys and amounts are copied into new Price
        /// objects, and the itemKeyId and attributesKey arguments are ignored. When it is null, the
        /// arguments become the keys and all six prices start at zero. ValueId and ValueName are
        /// not set here in either case.
        /// </summary>
        public ItemAttributePrice1Dimension(string itemKeyId, string attributesKey, ItemAttributePrices itemAttributePrices)
        {
            if (itemAttributePrices != null)
            {
                ItemKeyId = itemAttributePrices.ItemKeyId;
                AttributesKey = itemAttributePrices.AttributesKey;

                PurchasePrice = new ItemAttributePrice1Dimension.Price { NetPrice = itemAttributePrices.PurchasePrice.NetPrice, TaxIncludedPrice = itemAttributePrices.PurchasePrice.TaxIncludedPrice };

                Price1 = new ItemAttributePrice1Dimension.Price { NetPrice = itemAttributePrices.Price1.NetPrice, TaxIncludedPrice = itemAttributePrices.Price1.TaxIncludedPrice };
                Price2 = new ItemAttributePrice1Dimension.Price { NetPrice = itemAttributePrices.Price2.NetPrice, TaxIncludedPrice = itemAttributePrices.Price2.TaxIncludedPrice };
                Price3 = new ItemAttributePrice1Dimension.Price { NetPrice = itemAttributePrices.Price3.NetPrice, TaxIncludedPrice = itemAttributePrices.Price3.TaxIncludedPrice };
                Price4 = new ItemAttributePrice1Dimension.Price { NetPrice = itemAttributePrices.Price4.NetPrice, TaxIncludedPrice = itemAttributePrices.Price4.TaxIncludedPrice };
                Price5 = new ItemAttributePrice1Dimension.Price { NetPrice = itemAttributePrices.Price5.NetPrice, TaxIncludedPrice = itemAttributePrices.Price5.TaxIncludedPrice };
            }
            else
            {
                AttributesKey = attributesKey;
                ItemKeyId = itemKeyId;
                PurchasePrice = new ItemAttributePrice1Dimension.Price();
                Price1 = new ItemAttributePrice1Dimension.Price();
                Price2 = new ItemAttributePrice1Dimension.Price();
                Price3 = new ItemAttributePrice1Dimension.Price();
                Price4 = new ItemAttributePrice1Dimension.Price();
                Price5 = new ItemAttributePrice1Dimension.Price();
            }

        }

        /// <summary>
        /// Any number outside 0 to 5 returns a fresh zero Price that this object does not hold.
        /// GetPrice then reads 0, and SetPrice writes to it are lost.
        /// </summary>
        private Price this[int priceLine]
        {
            get { switch (priceLine)
                {
                    case 0: return PurchasePrice;
                case 1: return Price1;
                case 2: return Price2;
                case 3: return Price3;
                case 4: return Price4;
                case 5: return Price5;

                    default: return new Price();
                } }
        }

        /// <summary>
        /// Mutable pair of amounts, both 0 until set. Nothing here keeps them consistent; SetPrice
        /// and RecalcPrices derive one from the other.
        /// </summary>
        public class Price
        {
            private decimal _taxIncludedPrice;

            public decimal TaxIncludedPrice
            {
                get { return _taxIncludedPrice; }
                set { _taxIncludedPrice = value; }
            }

            private decimal _netPrice;

            public decimal NetPrice
            {
                get { return _netPrice; }
                set { _netPrice = value; }
            }

        }

        /// <summary>
        /// Picks the side by the flag; for example, GetPrice(false, 2) returns Price2.NetPrice and
        /// GetPrice(true, 0) returns PurchasePrice.TaxIncludedPrice.
        /// </summary>
        internal decimal GetPrice(bool isTaxIncluded, int priceLine)
        {
            return !isTaxIncluded ? this[priceLine].NetPrice : this[priceLine].TaxIncludedPrice;
        }

        internal void SetPrice(bool isTaxIncluded, int priceLine, decimal tax, decimal value)
        {
            // Negative entries are clamped, so -5 is stored as 0 and the derived side is computed
            // from 0.
            if (value < 0) value = 0;
            Price cPrice = this[priceLine];
            if (cPrice != null)
            {
                // The entered amount is stored on the chosen side, and the other side is derived
                // from it with the given tax through Calculate. This keeps both amounts of the
                // touched price in step, while the other five prices stay unchanged.
                if (isTaxIncluded)
                {
                    cPrice.TaxIncludedPrice = value;
                    cPrice.NetPrice = Calculate.CalculateNetPrice(value, tax);
                }
                else
                {
                    cPrice.NetPrice = value;
                    cPrice.TaxIncludedPrice = Calculate.CalculateTaxIncludedPrice(value, tax);
                }

            }
        }
        /// <summary>
        /// Rebuilds the tax-included amount of all six lines from their net amounts with the new
        /// tax. Net amounts are kept, so net is the side that survives a tax change.
        /// </summary>
        internal void RecalcPrices(decimal  tax)
        {
            for (int i = 0; i <= 5; i++)
            {
                this[i].TaxIncludedPrice = Calculate.CalculateTaxIncludedPrice(this[i].NetPrice, tax);
            }
        }

        /// <summary>
        /// Returns null for a null input; otherwise builds a new entity keyed by AttributesKey,
        /// carrying ItemKeyId and fresh copies of all six prices. ValueId and ValueName are not
        /// carried over.
        /// </summary>
        public static implicit operator ItemAttributePrices(ItemAttributePrice1Dimension prices)
        {
            ItemAttributePrices ap = null;
            if (prices != null)
            {
                ap = new ItemAttributePrices(prices.AttributesKey)
                {
                    ItemKeyId = prices.ItemKeyId,
                    PurchasePrice = new RalnoRa.Entities.CommonStructures.Price
                    { NetPrice = prices.PurchasePrice.NetPrice, TaxIncludedPrice = prices.PurchasePrice.TaxIncludedPrice },
                    Price1 = new RalnoRa.Entities.CommonStructures.Price
                    { NetPrice = prices.Price1.NetPrice, TaxIncludedPrice = prices.Price1.TaxIncludedPrice },
                    Price2 = new RalnoRa.Entities.CommonStructures.Price
                    { NetPrice = prices.Price2.NetPrice, TaxIncludedPrice = prices.Price2.TaxIncludedPrice },
                    Price3 = new RalnoRa.Entities.CommonStructures.Price
                    { NetPrice = prices.Price3.NetPrice, TaxIncludedPrice = prices.Price3.TaxIncludedPrice },
                    Price4 = new RalnoRa.Entities.CommonStructures.Price
                    { NetPrice = prices.Price4.NetPrice, TaxIncludedPrice = prices.Price4.TaxIncludedPrice },
                    Price5 = new RalnoRa.Entities.CommonStructures.Price
                    { NetPrice = prices.Price5.NetPrice, TaxIncludedPrice = prices.Price5.TaxIncludedPrice },
                };
            }
            return ap;
        }
    }


    /// <summary>
    /// One value of a second attribute, with the first-attribute values and their prices listed
    /// under it.
    /// </summary>
    public class ItemAttributePrice2Dimension
    {
        public int Attribute2Id { get; set; }
        public int Attribute2ValueId { get; set; }
        public string Attribute2ValueName { get; set; }

        public int Attribute1Id { get; set; }
        public List<ItemAttributePrice1Dimension> Attribute1ValueAndPrice { get; set; }
    }

    /// <summary>
    /// One value of a third attribute, with the second-attribute rows, and through them the
    /// first-attribute prices, listed under it.
    /// </summary>
    public class ItemAttributePrice3Dimension
    {
        public int Attribute3Id { get; set; }
        public int Attribute3ValueId { get; set; }
        public string Attribute3ValueName { get; set; }

        public int Attribute2Id { get; set; }
        public List<ItemAttributePrice2Dimension> Attribute2ValueAndPrice { get; set; }
    }
}
