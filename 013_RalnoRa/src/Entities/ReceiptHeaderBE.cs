using System;
using System.Collections.Generic;

namespace RalnoRa.Entities
{
    /// <summary>
    /// A row of ReceiptsHeaders: a receipt that settles (part of) one or more documents of an
    /// entity. Its lines (ReceiptBodyList) name the settled documents, its payment lines how it
    /// was paid.
    /// </summary>
    public class ReceiptHeaderBE
    {
        public ReceiptHeaderBE()
        {
            Guid = Guid.NewGuid();
            CurrencyId = 1;
            CurrencyRate = 1;
            ReceiptBodyList = new List<ReceiptBodyBE>();
            ReceiptPaymentDetailList = new List<ReceiptPaymentDetailBE>();
        }

        public int Id { get; set; }
        public Guid Guid { get; set; }
        public int DocumentTypeId { get; set; }
        public int SerieId { get; set; }
        public int Number { get; set; }
        public string ATCUD { get; set; }
        public DateTime OsDate { get; set; }
        public DateTime CreationDate { get; set; }
        public int CreationUserId { get; set; }
        public DateTime SyncStamp { get; set; }
        public int Terminal { get; set; }
        public int NumDocCx { get; set; }
        public int Shift { get; set; }
        public int NumberCopies { get; set; }

        public string EntityKeyId { get; set; }
        public string EntityDescription { get; set; }
        public string EntityAddress { get; set; }
        public string EntityPostalCode { get; set; }
        public string EntityCity { get; set; }
        public string EntityState { get; set; }
        public string EntityVat { get; set; }
        public int EntityAddressId { get; set; }
        public string ClientVat { get; set; }

        public int CurrencyId { get; set; }
        public decimal CurrencyRate { get; set; }
        private DocumentCurrencyBE _originalCurrency;

        /// <summary>The receipt's currency: the one set, else (nothing sets it) the program's currency of CurrencyId.</summary>
        public DocumentCurrencyBE OriginalCurrency
        {
            get { return _originalCurrency ?? RalnoRa.Utils.GlobalVars.GlobalCurrencyList?.Find(x => x.Id == CurrencyId); }
            set { _originalCurrency = value; }
        }
        public string OriginalCurrencyKeyId { get; set; }

        public decimal DiscountPercentage { get; set; }
        public decimal DiscountValue { get; set; }
        public bool DiscountOnNetAmount { get; set; }
        public decimal OtherValues { get; set; }
        public decimal TotalIncome { get; set; }
        public decimal TotalTaxes { get; set; }
        public decimal Total { get; set; }

        public string Obs { get; set; }
        public bool Deleted { get; set; }
        public string StatusReason { get; set; }
        public string CheckSum { get; set; }

        public string DocumentTypeShortDescriptionHolder { get; set; }
        public string InvoiceTypeHolder { get; set; }
        public string PaymentTypeHolder { get; set; }
        public string SourcePaymentHolder { get; set; }

        public List<ReceiptBodyBE> ReceiptBodyList { get; set; }
        public List<ReceiptPaymentDetailBE> ReceiptPaymentDetailList { get; set; }

        private string _documentIdentifier;

        /// <summary>
        /// "KEY series/number" of the receipt. Built from the type's key while nothing set it; the
        /// POS sets it when it numbers a receipt or lists receipts for a search.
        /// </summary>
        public string DocumentIdentifier
        {
            get
            {
                return !string.IsNullOrEmpty(_documentIdentifier)
                    ? _documentIdentifier
                    : Entities.DocumentIdentifier.GenerateIdentifier(DocumentTypeShortDescriptionHolder, SerieId, Number);
            }
            set { _documentIdentifier = value; }
        }

        /// <summary>
        /// The series' code at the tax authority (ATCUD validation code) when the receipt was
        /// numbered; not stored with the receipt.
        /// </summary>
        public string DocumentSeriesId { get; set; }

        /// <summary>
        /// The cashier account (business account) that took the payment; not stored with the
        /// receipt (its cash movements carry it).
        /// </summary>
        public int BusinessAccountId { get; set; }

        /// <summary>
        /// Symbol of the receipt's currency: OriginalCurrency's, else the loaded currency with
        /// CurrencyId, else the current one.
        /// </summary>
        public string OriginalCurrencySymbol
        {
            get
            {
                DocumentCurrencyBE currency = OriginalCurrency
                    ?? RalnoRa.Utils.GlobalVars.GlobalCurrencyList?.Find(x => x.Id == CurrencyId)
                    ?? RalnoRa.Utils.GlobalVars.GlobalActualCurrency;
                return currency?.Symbol ?? string.Empty;
            }
        }
    }
}
