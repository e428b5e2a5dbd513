using System;
using System.Linq;
using RalnoRa.Utils;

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
        /// What can still be spent: the value less what was spent (never below zero).
        /// </summary>
        public decimal RemainingValue
        {
            get { return Math.Max(0m, TotalValue - SpentValue); }
        }

        /// <summary>
        /// The amount the payment being made takes from the voucher; set by the payment screen and
        /// not stored.
        /// </summary>
        public decimal TotalToSpend { get; set; }

        /// <summary>
        /// The issuing document as type, series and number.
        /// </summary>
        public DocumentIdentifier DocumentIdentifier
        {
            get
            {
                return TypeEntity != null
                    ? new DocumentIdentifier(TypeEntity, DocSerieId, DocNumber)
                    : new DocumentIdentifier(DocTypeId, DocSerieId, DocNumber);
            }
        }

        /// <summary>
        /// The barcode printed on the voucher slip (the issuing document's, see
        /// BarcodeGenerator.GenerateDocumentBarcode).
        /// </summary>
        public string Barcode
        {
            get { return BarcodeGenerator.GenerateDocumentBarcode(TypeEntity != null ? TypeEntity.Id : DocTypeId, DocSerieId, DocNumber); }
        }

        /// <summary>
        /// The voucher's currency from the loaded currencies; the current one when CurrencyId is not
        /// among them.
        /// </summary>
        public DocumentCurrencyBE Currency
        {
            get
            {
                DocumentCurrencyBE currency = GlobalVars.GlobalCurrencyList?.FirstOrDefault(x => x.Id == CurrencyId);
                return currency ?? GlobalVars.GlobalActualCurrency;
            }
        }

        public Voucher Clone()
        {
            return (Voucher)MemberwiseClone();
        }
    }
}
