namespace RalnoRa.Entities.Brazil
{
    /// <summary>
    /// The kind of a Brazilian tax situation code; FiscalTaxesBrazil.Type holds its name in upper
    /// case (IBSCBS).
    /// </summary>
    public enum FiscalTaxType
    {
        IbsCbs
    }
}
