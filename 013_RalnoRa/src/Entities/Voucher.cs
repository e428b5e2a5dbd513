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

        /// <summary>
        /// The issuing document's identifier ("VL A/3"), by which the voucher is named; empty
        /// while the document type is unknown.
        /// </summary>
        public string DocumentIdentifier => TypeEntity == null ? string.Empty : Entities.DocumentIdentifier.GenerateIdentifier(TypeEntity.KeyId, DocSerieId, DocNumber);

        /// <summary>What can still be spent of the voucher.</summary>
        public decimal RemainingValue => TotalValue - SpentValue;

        /// <summary>
        /// What the payment being made takes from the voucher (at most RemainingValue); not stored.
        /// </summary>
        public decimal TotalToSpend { get; set; }

        public Voucher Clone()
        {
            return (Voucher)MemberwiseClone();
        }
    }
}
