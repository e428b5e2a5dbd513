namespace RalnoRa.Entities
{
    /// <summary>
    /// Kinds of item barcodes (ItemBarcodeBE.BarcodeType).
    /// </summary>
    public enum ItemBarcodeTBE
    {
        Normal = 0,
        Price = 1,
        Weight = 2,
        Value = 3,
        Variant = 4
    }
}
