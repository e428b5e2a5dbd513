namespace RalnoRa.Entities
{
    /// <summary>
    /// A line of a prepaid card's statement: the document (or the item of it) that charged or loaded
    /// the card, when and where it was made and by whom.
    /// </summary>
    public class PrepaidCardExtractBE
    {
        public int DocumentTypeId { get; set; }
        public string DocumentTypeKeyId { get; set; }
        public int SerieId { get; set; }
        public int Number { get; set; }
        public string CreationDateHolder { get; set; }
        public string CreationTimeHolder { get; set; }
        public string ItemKeyId { get; set; }
        public string ItemDescription { get; set; }
        public decimal Quantity { get; set; }
        public decimal DocumentValue { get; set; }
        public int Bar { get; set; }
        public int Terminal { get; set; }
        public int EmployeeNumber { get; set; }
        public string EmployeeName { get; set; }
        public string Observations { get; set; }

        /// <summary>
        /// "KEY series/number", e.g. "FT 1/25".
        /// </summary>
        public string DocumentIdentifier => Entities.DocumentIdentifier.GenerateIdentifier(DocumentTypeKeyId, SerieId, Number);

        public string DocumentValueHolder => DocumentValue.ToString("0.00");
    }
}
