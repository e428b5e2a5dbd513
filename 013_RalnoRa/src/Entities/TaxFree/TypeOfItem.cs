namespace RalnoRa.Entities.TaxFree
{
    /// <summary>
    /// Class of goods of a tax free line, by the number held in the line's ItemType.
    /// </summary>
    public static class TypeOfItem
    {
        public const int Goods = 0;
        public const int Other = 12;
    }
}
