namespace RalnoRa.Entities
{
    /// <summary>
    /// The kinds of item barcode (ItemBarcodeBE.BarcodeType): a plain code, or a code that also
    /// carries the value, the weight or the price of the line, an attribute combination or an
    /// issued item. WEIGHT, VALUE and TVALUE are the older names of the same codes.
    /// </summary>
    public static class BarcodeType
    {
        public const int Normal = 0;
        public const int Value = 1;
        public const int Weigh = 2;
        public const int Price = 3;
        public const int Attribute = 4;
        public const int ItemIssue = 5;

        public const int VALUE = Value;
        public const int WEIGHT = Weigh;
        public const int TVALUE = Price;
    }
}
