namespace RalnoRa.Entities
{
    /// <summary>
    /// Text ids of the item import columns, the same texts the item lists use.
    /// </summary>
    public static class TransKey
    {
        public const int Item = 31311;
        public const int Description = 31314;
        public const int TotalV = 31348;
        public const int SuggestedRetailPrice = 31342;
    }
}
