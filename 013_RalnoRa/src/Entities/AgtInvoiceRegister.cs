/*
 * Defines the JSON document body that the invoice register requests carry, and the helpers that
 * fill it from the application's business entities. CreateLines turns each DocumentBodyBE into an
 * InvoiceItem. For each one it works out the discounted unit price and settlement amount, attaches
 * one tax entry taken from the global tax list, and hands the debit/credit and reference choice to
 * PopulateDebitCreditAndReference, which in turn calls ReferenceInfo.Create. Several properties
 * are omitted from the JSON when null, so which ones are set decides the shape of the serialized
 * request.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Business;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    /// <summary>
    /// One document in a register request; InvoiceRegisterRequest overwrites SystemEntryDate and
    /// JwsDocumentSignature on every document it receives, so values set here for those two are
    /// replaced.
    /// </summary>
    public class InvoiceDocument
    {
        [JsonProperty("documentNo")]
        public string DocumentNo { get; set; }

        /// <summary>
        /// Written as the enum member's name rather than its number because of StringEnumConverter;
        /// the same converter reads names back when a document is deserialized.
        /// </summary>
        [JsonProperty("documentStatus")]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public AgtDocumentType DocumentStatus { get; set; }

        [JsonProperty("jwsDocumentSignature")]
        public string JwsDocumentSignature { get; set; }

        [JsonProperty("documentDate")]
        public string DocumentDate { get; set; }

        [JsonProperty("documentType")]
        public string DocumentType { get; set; }

        /// <summary>
        /// Left out of the JSON when null, as are Lines and PaymentReceipt; the remaining
        /// properties carry no such setting and are written even when null under default serializer
        /// settings.
        /// </summary>
        [JsonProperty("eacCode", NullValueHandling = NullValueHandling.Ignore)]
        public string EacCode { get; set; }

        [JsonProperty("systemEntryDate")]
        public string SystemEntryDate { get; set; }

        [JsonProperty("customerTaxID")]
        public string CustomerTaxID { get; set; }

        [JsonProperty("customerCountry")]
        public string CustomerCountry { get; set; }

        [JsonProperty("companyName")]
        public string CompanyName { get; set; }

        [JsonProperty("reportUrl")]
        public string ReportUrl { get; set; }

        [JsonProperty("lines", NullValueHandling = NullValueHandling.Ignore)]
        public List<InvoiceItem> Lines { get; set; }

        [JsonProperty("paymentReceipt", NullValueHandling = NullValueHandling.Ignore)]
        public PaymentReceipt PaymentReceipt { get; set; }

        [JsonProperty("documentTotals")]
        public DocumentTotals DocumentTotals { get; set; }

        /// <summary>
        /// WithholdingTax.Create returns null for a zero or negative amount, and this property has
        /// no null-ignore setting, so such a list is written as null under default settings.
        /// </summary>
        [JsonProperty("withholdingTaxList")]
        public List<WithholdingTax> WithholdingTaxList { get; set; }

        [JsonProperty("rejectedDocumentNo")]
        public string RejectedDocumentNo { get; set; }
    }

    public class InvoiceItem
    {
        [JsonProperty("lineNumber")]
        public int LineNumber { get; set; }

        [JsonProperty("productCode")]
        public string ProductCode { get; set; }

        [JsonProperty("productDescription")]
        public string ProductDescription { get; set; }

        [JsonProperty("quantity")]
        public decimal Quantity { get; set; }

        [JsonProperty("unitOfMeasure")]
        public string UnitOfMeasure { get; set; }

        [JsonProperty("unitPrice")]
        public decimal UnitPrice { get; set; }

        [JsonProperty("unitPriceBase")]
        public decimal UnitPriceBase { get; set; }

        /// <summary>
        /// DebitAmount and CreditAmount are nullable and omitted when null;
        /// PopulateDebitCreditAndReference sets exactly one of them, so each line built by
        /// CreateLines serializes only one side.
        /// </summary>
        [JsonProperty("debitAmount", NullValueHandling = NullValueHandling.Ignore)]
        public decimal? DebitAmount { get; set; }

        [JsonProperty("creditAmount", NullValueHandling = NullValueHandling.Ignore)]
        public decimal? CreditAmount { get; set; }

        [JsonProperty("taxes")]
        public List<InvoiceTax> Taxes { get; set; }

        [JsonProperty("referenceInfo", NullValueHandling = NullValueHandling.Ignore)]
        public ReferenceInfo ReferenceInfo { get; set; }

        [JsonProperty("settlementAmount")]
        public decimal SettlementAmount { get; set; }

        /// <summary>
        /// Chooses the line's side and reference from the header's InvoiceType: "NC" puts
        /// TotalNetAmount in DebitAmount and always asks for a ReferenceInfo, while every other
        /// type puts it in CreditAmount and only "ND" with non-blank references gets one. Create
        /// returns null for blank references, so a "NC" line without references ends with a null,
        /// omitted referenceInfo.
        /// </summary>
        private static void PopulateDebitCreditAndReference(DocumentHeaderBE header, string references, int lineNumber, DocumentBodyBE detail, InvoiceItem item)
        {
            bool isCreditNote = header.InvoiceType == "NC";
            bool isDebitNote = header.InvoiceType == "ND";

            if (isCreditNote)
            {
                item.DebitAmount = detail.TotalNetAmount;
                item.ReferenceInfo = ReferenceInfo.Create(references, header.EmissionReason, lineNumber);
            }
            else
            {
                item.CreditAmount = detail.TotalNetAmount;

                if (isDebitNote && !string.IsNullOrWhiteSpace(references))
                {
                    item.ReferenceInfo = ReferenceInfo.Create(references, header.EmissionReason, lineNumber);
                }
            }
        }

        /// <summary>
        /// Builds one InvoiceItem per body row, numbered from 1 in list order; an empty body yields
        /// an empty list, and a null body throws from Select.
        /// </summary>
        public static List<InvoiceItem> CreateLines(DocumentHeaderBE header, List<DocumentBodyBE> body, string references)
        {
            return body.Select((d, index) =>
            {
                // The tax is found by TaxId in the shared global list; when nothing matches, tax
                // stays null and the emitted tax entry gets null type and code and a zero
                // percentage.
                var tax = GlobalVars.GlobalListTaxes.FirstOrDefault(x => x.Id == d.TaxId)?.Clone();
                const int decimalCount = 2;
                // The rate is DiscountValue, falling back to DiscountPercent1 only when
                // DiscountValue is exactly zero, and it is read as a percentage, hence the
                // division by 100.
                var unitPriceWithDiscount = d.DiscountValue == decimal.Zero ? d.DiscountPercent1 : d.DiscountValue;
                var convertedDiscount = unitPriceWithDiscount / 100M;
                // Each step rounds to two places with halves away from zero. Example: NetPrice
                // 10.00, rate 15 and Quantity 3 give a unit discount of 1.50, a unit price of 8.50
                // and a settlement of 4.50.
                var unitPriceDiscount = Math.Round(d.NetPrice * convertedDiscount, decimalCount, MidpointRounding.AwayFromZero);
                var unitPriceWithoutDiscount = Math.Round(d.NetPrice - unitPriceDiscount, decimalCount, MidpointRounding.AwayFromZero);
                var settlementAmount = Math.Round(unitPriceDiscount * d.Quantity, decimalCount, MidpointRounding.AwayFromZero);
                // When the computed settlement is zero or negative (no rate, or a discount that
                // rounds to nothing), UnitPrice falls back to NetPrice and the row's own
                // TotalDiscounts becomes SettlementAmount.
                var item = new InvoiceItem
                {
                    LineNumber = index + 1,
                    ProductCode = d.ItemKeyId,
                    ProductDescription = d.ItemDescription,
                    Quantity = d.Quantity,
                    UnitOfMeasure = "UNI",
                    UnitPriceBase = d.NetPrice,
                    UnitPrice = settlementAmount > decimal.Zero ? unitPriceWithoutDiscount : d.NetPrice,
                    SettlementAmount = settlementAmount > decimal.Zero ? settlementAmount : d.TotalDiscounts,
                };

                // Passes the same 1-based number as LineNumber, which becomes ReferenceItemLineNo
                // whenever a reference is created.
                PopulateDebitCreditAndReference(header, references, index + 1, d, item);

                // Each line carries exactly one tax entry; TaxContribution comes straight from the
                // row's TotalTaxAmount rather than from the percentage, and TaxBase, TaxAmount and
                // TaxExemptionCode stay null and are omitted.
                item.Taxes = new List<InvoiceTax> { new InvoiceTax
                {
                    TaxType = tax?.TaxType,
                    TaxCountryRegion = "AO",
                    TaxCode = tax?.TaxCode,
                    TaxPercentage = tax?.Tax ?? decimal.Zero,
                    TaxContribution = d.TotalTaxAmount
                }};

                return item;
            }).ToList();
        }
    }

    public class InvoiceTax
    {
        [JsonProperty("taxType")]
        public string TaxType { get; set; }

        [JsonProperty("taxCountryRegion")]
        public string TaxCountryRegion { get; set; }

        [JsonProperty("taxCode")]
        public string TaxCode { get; set; }

        [JsonProperty("taxBase", NullValueHandling = NullValueHandling.Ignore)]
        public decimal? TaxBase { get; set; }

        [JsonProperty("taxPercentage")]
        public decimal TaxPercentage { get; set; }

        [JsonProperty("taxAmount", NullValueHandling = NullValueHandling.Ignore)]
        public decimal? TaxAmount { get; set; }

        [JsonProperty("taxContribution")]
        public decimal TaxContribution { get; set; }

        [JsonProperty("taxExemptionCode", NullValueHandling = NullValueHandling.Ignore)]
        public decimal? TaxExemptionCode { get; set; }
    }

    /// <summary>
    /// Wraps the SourceDocument entries settled by a payment receipt; it is dropped from
    /// InvoiceDocument's JSON when left null.
    /// </summary>
    public class PaymentReceipt
    {
        [JsonProperty("sourceDocuments")]
        public List<SourceDocument> SourceDocuments { get; set; }
    }

    /// <summary>
    /// Points an invoice line at a referenced document and line; the two JsonIgnore members carry
    /// extra state that never reaches the request.
    /// </summary>
    public class ReferenceInfo
    {
        [JsonProperty("reason")]
        public string Reason { get; set; }

        [JsonProperty("reference")]
        public string Reference { get; set; }

        [JsonProperty("referenceItemLineNo")]
        public int ReferenceItemLineNo { get; set; }

        /// <summary>
        /// Only used internally. Not part of the JSON request.
        /// </summary>
        [JsonIgnore]
        public Guid ReferencedDocumentGuid { get; private set; }

        /// <summary>
        /// Only used internally. Not part of the JSON request.
        /// </summary>
        [JsonIgnore]
        public bool IsCorrection => ReferencedDocumentGuid != Guid.Empty;

        /// <summary>
        /// Returns null instead of an object when the reference is null, empty or whitespace, so
        /// callers can assign the result directly. Reference and reason are trimmed, and reason may
        /// stay null. The GUID defaults to Guid.Empty, which keeps IsCorrection false; CreateLines
        /// never passes one.
        /// </summary>
        public static ReferenceInfo Create(string reference, string reason, int lineNumber, Guid referencedDocumentGuid = default)
        {
            if (string.IsNullOrWhiteSpace(reference))
            {
                return null;
            }

            return new ReferenceInfo
            {
                Reference = reference.Trim(),
                Reason = reason?.Trim(),
                ReferenceItemLineNo = lineNumber,
                ReferencedDocumentGuid = referencedDocumentGuid != Guid.Empty ? referencedDocumentGuid : Guid.Empty
            };
        }
    }
}
