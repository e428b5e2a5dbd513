namespace RalnoRa.Business
{
    /// <summary>The sign a document type moves an account with (its CheckingAccountFlow and CashierFlow columns).</summary>
    public static class DocumentSign
    {
        public const int None = 0;
        public const int Positive = 1;
        public const int Negative = 2;
    }
}
