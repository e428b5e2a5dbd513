namespace RalnoRa.Entities
{
    /// <summary>
    /// The cashier flow of a document type (its CashierFlow column): none, or which of the two
    /// cashier document flows it takes part in.
    /// </summary>
    public static class CashierDocumentFlowType
    {
        public const int None = 0;
        public const int Type1 = 1;
        public const int Type2 = 2;
    }
}
