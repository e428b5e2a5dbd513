using System;
using System.Collections.Generic;

namespace RalnoRa.Entities
{
    /// <summary>
    /// A row of ReceiptsBodys: one document a receipt settles, with the amount still due before
    /// the receipt (DueValue) and the amount the receipt pays of it (NetAmount), split per tax in
    /// ReceiptTaxDetailList.
    /// </summary>
    public class ReceiptBodyBE
    {
        public ReceiptBodyBE()
        {
            Guid = Guid.NewGuid();
            CurrencyId = 1;
            CurrencyRate = 1;
            ReceiptTaxDetailList = new List<ReceiptTaxDetailBE>();
        }

        public int Id { get; set; }
        public int IdHeader { get; set; }
        public Guid Guid { get; set; }
        public Guid ParentGuid { get; set; }

        /// <summary>
        /// Guid of the settled document.
        /// </summary>
        public Guid DocumentGuid { get; set; }
        public Guid InvoiceGuid { get; set; }
        public int DocumentTypeId { get; set; }
        public int SerieId { get; set; }
        public int Number { get; set; }
        public string DocumentTypeDescription { get; set; }
        public string DocumentTypeShortDescriptionHolder { get; set; }
        public string InvoiceTypeHolder { get; set; }
        public string ExtraDocReference { get; set; }
        public string DocumentObs { get; set; }
        public DateTime CreationDate { get; set; }
        public DateTime DueDate { get; set; }

        public int CurrencyId { get; set; }
        public decimal CurrencyRate { get; set; }
        public decimal Total { get; set; }
        public decimal DueValue { get; set; }
        public decimal NetAmount { get; set; }
        public decimal TotalIncome { get; set; }
        public decimal TotalTaxes { get; set; }
        public decimal HoldingTaxValue { get; set; }
        public decimal TotalHoldingTaxes { get; set; }

        public List<ReceiptTaxDetailBE> ReceiptTaxDetailList { get; set; }

        /// <summary>
        /// Ticked in the receipt screen: the document is paid by the receipt being made. Not
        /// stored.
        /// </summary>
        public bool SignedToPayHolder { get; set; }

        /// <summary>
        /// The amount the receipt being made pays of the document (typed in the receipt screen, at
        /// most DueValue). Not stored; saving copies it to NetAmount.
        /// </summary>
        public decimal ToPayValueHolder { get; set; }

        /// <summary>What is to pay of the document (the matching-accounts wizard's name of ToPayValueHolder).</summary>
        public decimal TotalToPay
        {
            get => ToPayValueHolder;
            set => ToPayValueHolder = value;
        }

        /// <summary>
        /// The withholding tax settled with this payment. Not stored.
        /// </summary>
        public decimal PaidHoldingTaxesAmount { get; set; }

        /// <summary>
        /// The tax detail a report's line of this body shows (the receipt reports print one line per
        /// tax under the body's own line). Not stored.
        /// </summary>
        public ReceiptTaxDetailBE TaxDetailHolder { get; set; }

        /// <summary>
        /// Key of the document's currency (for the pending documents' list).
        /// </summary>
        public string OriginalCurrencyKeyId
        {
            get
            {
                DocumentCurrencyBE currency = RalnoRa.Utils.GlobalVars.GlobalCurrencyList?.Find(x => x.Id == CurrencyId);
                return currency != null ? currency.KeyId : string.Empty;
            }
        }

        /// <summary>
        /// Days since the document's due date (0 while it is not yet due), the age the pending
        /// documents' list shows.
        /// </summary>
        public int AgeTradingHolder
        {
            get
            {
                DateTime reference = DueDate != DateTime.MinValue ? DueDate : CreationDate;
                if (reference == DateTime.MinValue)
                {
                    return 0;
                }
                int days = (DateTime.Today - reference.Date).Days;
                return days > 0 ? days : 0;
            }
        }

        /// <summary>
        /// A copy with its own tax details' list (the details themselves are shared).
        /// </summary>
        public ReceiptBodyBE Clone()
        {
            ReceiptBodyBE copy = (ReceiptBodyBE)MemberwiseClone();
            copy.ReceiptTaxDetailList = ReceiptTaxDetailList != null ? new List<ReceiptTaxDetailBE>(ReceiptTaxDetailList) : new List<ReceiptTaxDetailBE>();
            return copy;
        }
    }
}
