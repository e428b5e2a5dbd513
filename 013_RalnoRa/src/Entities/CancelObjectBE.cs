using System;

namespace RalnoRa.Entities
{
    /// <summary>
    /// A document of a table (board) that can be cancelled from the POS.
    /// </summary>
    public class CancelObjectBE
    {
        public int TableNumber { get; set; }
        public int DocumentNumber { get; set; }
        public int DocumentSerie { get; set; }
        public int DocumentType { get; set; }
        public string DocumentTypeDescription { get; set; }
        public DateTime DocumentCloseDateTime { get; set; }
        public Guid DocumentGuid { get; set; }
        public decimal DocumentTotal { get; set; }
        public string EntityKeyId { get; set; }
        public int NumberPersons { get; set; }
        public int TerminalId { get; set; }
        public string TerminalDescription { get; set; }
        public int CloseUserId { get; set; }
        public string UserName { get; set; }
    }
}
