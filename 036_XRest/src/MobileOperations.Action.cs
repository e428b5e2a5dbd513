/*
 * Integer codes for the kinds of action a handheld sends, held as static readonly fields of a
 * nested static class, so callers read them as MobileOperations.Action.Order and so on.
 */
namespace XRest
{
    partial class MobileOperations
    {
        /// <summary>The kinds of action a handheld's order queue carries.</summary>
        public static class Action
        {
            public static readonly int Order = 1;
            public static readonly int Annul = 2;
            public static readonly int SubTotal = 3;
            /// <summary>
            /// Two-digit codes such as this one and GetTableContent sit beside the single-digit
            /// ones.
            /// </summary>
            public static readonly int GetSubTotal = 31;
            public static readonly int Bill = 4;
            public static readonly int Transfer = 5;
            public static readonly int PartialPay = 6;
            public static readonly int Discount = 7;
            public static readonly int GetTableContent = 11;
        }
    }
}
