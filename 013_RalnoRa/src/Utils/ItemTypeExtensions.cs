namespace RalnoRa.Utils
{
    /// <summary>
    /// What an item's type allows on a document line.
    /// </summary>
    public static class ItemTypeExtensions
    {
        /// <summary>
        /// Cash entries and withdrawals (types 16 and 17) are cashier movements, not sales.
        /// </summary>
        public static bool IsCashierItem(this int itemType)
        {
            return itemType == (int)ItemType.CashIn || itemType == (int)ItemType.CashOut;
        }

        /// <summary>
        /// Fees charged for the payment method (type 24).
        /// </summary>
        public static bool IsPaymentFee(this int itemType)
        {
            return itemType == (int)RalnoRa.Entities.ItemTypeEnum.PaymentFee;
        }

        /// <summary>
        /// Discounts apply to what is sold; not to text lines, headings of pizza and complement
        /// screens, advances, deposits, deductibles, eco taxes or cashier movements.
        /// </summary>
        public static bool CanApplyDiscount(this ItemType itemType)
        {
            switch (itemType)
            {
                case ItemType.PizzaSubtitle:
                case ItemType.ComplementScreen:
                case ItemType.Advance:
                case ItemType.comment:
                case ItemType.ReturnablePackage:
                case ItemType.InsuranceDeductible:
                case ItemType.EcoTax:
                case ItemType.CashIn:
                case ItemType.CashOut:
                    return false;
                default:
                    return true;
            }
        }
    }
}
