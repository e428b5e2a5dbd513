namespace RalnoRa.Entities
{
    /// <summary>
    /// An amount printed apart from a sales document's lines: an advance deducted (with the advance
    /// invoice's identifier), a returned package or tax deducted, or an amount added.
    /// </summary>
    public class InvoiceDeduction
    {
        public string Description { get; set; }
        public DocumentIdentifier Identifier { get; set; }
        public decimal Total { get; set; }
        public decimal NetAmount { get; set; }
        public decimal TaxAmount { get; set; }
    }
}
