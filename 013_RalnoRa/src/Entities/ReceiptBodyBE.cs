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
    }
}
