using System;

namespace RalnoRa.Entities
{
    /// <summary>
    /// A voucher (credit note for a later purchase) issued by a document: its value, what has
    /// been spent of it, and the dates from which and until which it can be used.
    /// </summary>
    public class Voucher
    {
        public Voucher()
        {
            IsNew = true;
            CurrencyId = 1;
            CurrencyRate = 1;
        }

        public Guid Guid { get; set; }

        /// <summary>
        /// The document that issued the voucher.
        /// </summary>
        public Guid DocGuid { get; set; }
        public int DocTypeId { get; set; }
        public int DocSerieId { get; set; }
        public int DocNumber { get; set; }
        public XConfigDocumentsTypesBE TypeEntity { get; set; }

        public DateTime CreationDate { get; set; }
        public DateTime UsageDate { get; set; }
        public DateTime ExpirationDate { get; set; }

        public decimal TotalValue { get; set; }
        public decimal SpentValue { get; set; }
        public int CurrencyId { get; set; }
        public decimal CurrencyRate { get; set; }

        public bool Deleted { get; set; }
        public bool IsNew { get; set; }

        /// <summary>
        /// Issued by the document being saved (not yet stored with it).
        /// </summary>
        public bool IsNewForDocument { get; set; }
    }
}
