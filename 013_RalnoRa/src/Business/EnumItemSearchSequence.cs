namespace RalnoRa.Business
{
    /// <summary>
    /// Where the item of an imported line is looked for: the item codes, the supplier's codes first, or only the supplier's.
    /// </summary>
    public enum EnumItemSearchSequence
    {
        Standard,
        SupplierFirst,
        JustSupplier
    }
}
