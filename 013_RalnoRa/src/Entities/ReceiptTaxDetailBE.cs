using System;

namespace RalnoRa.Entities
{
    /// <summary>
    /// A row of ReceiptsTaxDetails: the part of one tax of a settled document that a receipt
    /// line pays. Before a receipt is saved it also carries what is still due for that tax
    /// (ReceiptTaxDetailBO.GetDocumentTaxPreviousDetailsList).
    /// </summary>
    public class ReceiptTaxDetailBE
    {
        public ReceiptTaxDetailBE()
        {
            Guid = Guid.NewGuid();
            CurrencyId = 1;
            CurrencyRate = 1;
        }

        public int Id { get; set; }
        public int IdBody { get; set; }
        public Guid Guid { get; set; }
        public Guid BodyGuid { get; set; }

        public int TaxId { get; set; }
        public decimal TaxValue { get; set; }
        public decimal TaxAmount { get; set; }
        public int SecondTaxId { get; set; }
        public decimal SecondTaxValue { get; set; }
        public decimal SecondTaxAmount { get; set; }

        public int CurrencyId { get; set; }
        public decimal CurrencyRate { get; set; }

        /// <summary>
        /// Net income and taxes the receipt pays of this tax, and their sum (NetAmount).
        /// </summary>
        public decimal TotalIncome { get; set; }
        public decimal TotalTaxes { get; set; }
        public decimal NetAmount { get; set; }

        /// <summary>
        /// Total of the document for this tax, and what was still due before the receipt.
        /// </summary>
        public decimal Total { get; set; }
        public decimal DueValue { get; set; }

        public string TaxTypeHolder { get; set; }
        public string TaxCodeHolder { get; set; }
        public string TaxExemptionReasonHolder { get; set; }
        public string TaxExemptionReasonKeyIdHolder { get; set; }
    }
}
