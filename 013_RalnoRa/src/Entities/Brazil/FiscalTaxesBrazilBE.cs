namespace RalnoRa.Entities.Brazil
{
    /// <summary>
    /// One row of the Brazilian tax situation table (FiscalTaxesBrazil): a CST or CSOSN code of a
    /// tax type (ICMS, CSOSN, PIS, COFINS, ...) for entries, exits or both.
    /// </summary>
    public class FiscalTaxesBrazilBE
    {
        public int Id { get; set; }
        public int Code { get; set; }
        public string Type { get; set; }
        public string ShortDescription { get; set; }
        /// <summary>
        /// E (entries), S (exits) or A (both).
        /// </summary>
        public string InOrOut { get; set; }
        public string FullDescription { get; set; }
    }
}
