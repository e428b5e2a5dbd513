using System;
using System.Collections.Generic;

namespace RalnoRa.Entities
{
    /// <summary>
    /// One line of a receipt: the document it settles (wholly or in part), what is paid of it, its
    /// taxes and currency, as a row of ReceiptsBodys holds it.
    /// </summary>
    public class ReceiptDocumentDetail
    {
        public Guid Guid { get; set; }

        /// <summary>
        /// The receipt the line belongs to.
        /// </summary>
        public Guid DocumentGuid { get; set; }

        public int HeaderId { get; set; }

        /// <summary>
        /// The document the line settles.
        /// </summary>
        public DocumentIdentifier Document { get; set; }

        public Guid InvoiceGuid { get; set; }

        /// <summary>The entity that owes (or is owed) the document.</summary>
        public string EntityKeyId { get; set; }

        public Guid ParentGuid { get; set; }

        public string DocumentTypeDescription { get; set; }

        public string ExtraDocReference { get; set; }

        public string DocumentObs { get; set; }

        public DateTime CreationDate { get; set; }

        public DateTime SystemEntryDate { get; set; }

        public DateTime DueDate { get; set; }

        public DocumentCurrencyBE Currency { get; set; }

        public decimal Total { get; set; }

        public decimal DueValue { get; set; }

        public decimal PaidAmount { get; set; }

        /// <summary>The document is paid whole by the receipt (the receipt screen's check column).</summary>
        public bool MarkedForPayment { get; set; }

        public decimal PaidNetAmount { get; set; }

        public decimal PaidTaxAmount { get; set; }

        public decimal HoldingTaxAmount { get; set; }

        public decimal HoldingTaxPercentage { get; set; }

        public decimal PaidHoldingTaxAmount { get; set; }

        /// <summary>
        /// The taxes of what is paid.
        /// </summary>
        public List<TaxValue> TaxValues { get; set; } = new List<TaxValue>();

        /// <summary>
        /// The tax rows as stored for the line.
        /// </summary>
        public List<ReceiptTaxDetailBE> OldTaxes { get; set; } = new List<ReceiptTaxDetailBE>();
    }
}
