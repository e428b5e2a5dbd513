using System;
using System.Collections.Generic;

namespace RalnoRa.Entities
{
    /// <summary>
    /// Data of a sales document that has no column in its header (table
    /// DocumentsHeadersExtraData, keyed by the document guid): the entity invoiced instead of the
    /// customer, the insurance deductible, the tax-free traveller's identification, the cashier
    /// account, the e-invoice state and the loyalty identifier.
    /// </summary>
    public class SalesDocumentExtraInfo
    {
        public Entity InvoiceEntity { get; set; }

        public ItemBE InsuranceDedutibleItem { get; set; }

        public TaxValue InsuranceDeductibleTax { get; set; }

        public decimal InsuranceDeductibleAmount { get; set; }

        public decimal InsuranceDeductibleNetAmount { get; set; }

        public Guid ServiceOrderGuid { get; set; }

        public int BusinessAccountId { get; set; }

        public string Status { get; set; }

        public string CustomerIdentificationIssuerCountry { get; set; }

        public string CustomerIdentificationNumber { get; set; }

        public string CustomerResidenceCountry { get; set; }

        public int IdentificationDocumentType { get; set; }

        public DateTime CustomerBirthDate { get; set; }

        /// <summary>
        /// The taxes of the lines before a tax-free sale took them off.
        /// </summary>
        public List<TaxValue> OriginalTaxes { get; set; } = new List<TaxValue>();

        public string DownloadUrl { get; set; }

        public int CloudWareId { get; set; }

        public DateTime CloudWareDate { get; set; }

        public string LoyaltyCustomerIdentifier { get; set; }

        public bool IsPublicEntity { get; set; }

        public bool WasSubmitted { get; set; }

        public string CommitmentCode { get; set; }

        public string ContractDocumentReference { get; set; }

        public bool B2BSent { get; set; }

        /// <summary>The document carries an insurance deductible item (its deductible is billed apart).</summary>
        public bool HasInsuranceDeductibleItem()
        {
            return InsuranceDedutibleItem != null && !string.IsNullOrEmpty(InsuranceDedutibleItem.KeyId);
        }

        /// <summary>The insurance data was filled in: the entity invoiced, the deductible item or amount.</summary>
        public bool HasData()
        {
            return (InvoiceEntity != null && !string.IsNullOrEmpty(InvoiceEntity.KeyId)) || HasInsuranceDeductibleItem() || InsuranceDeductibleAmount != 0;
        }
    }
}
