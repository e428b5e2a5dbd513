/*
 * Stores the item price a scale subclass sends with its weight request, raising zero or negative
 * prices to 1.
 */
namespace RalnoRa.PosDevices.CheckoutScales
{
    public abstract class WeightWithItemPriceCheckoutScale : WeightCheckoutScale
    {
        protected decimal _itemPrice;

        public virtual void SetItemPrice(decimal itemPrice)
        {
            if (itemPrice <= 0)
            {
                itemPrice = 1;
            }

            _itemPrice = itemPrice;
        }
    }
}
