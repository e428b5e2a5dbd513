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

        /// <summary>
        /// The total as the list shows it: two decimals with the culture's grouping.
        /// </summary>
        public string DocumentTotalHolder => DocumentTotal.ToString("N2");

        /// <summary>
        /// The closing time as the list shows it, 24-hour (e.g. 14:05).
        /// </summary>
        public string DocumentCloseTimeHolder => DocumentCloseDateTime.ToString("HH:mm");
    }
}
