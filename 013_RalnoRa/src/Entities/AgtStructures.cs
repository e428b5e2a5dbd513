/*
 * Declares the nested JSON pieces used by invoice documents: the source documents listed in a
 * payment receipt, their identifiers, and withholding tax entries, with a factory that returns a
 * list only for a positive amount.
 */
using Newtonsoft.Json;

namespace RalnoRa.Entities
{
    public class SourceDocument
    {
        [JsonProperty("lineNo")]
        public int LineNo { get; set; }

        [JsonProperty("debitAmount", NullValueHandling = NullValueHandling.Ignore)]
        public decimal? DebitAmount { get; set; }

        [JsonProperty("creditAmount", NullValueHandling = NullValueHandling.Ignore)]
        public decimal? CreditAmount { get; set; }

        [JsonProperty("sourceDocumentID")]
        public SourceDocumentID SourceDocumentID { get; set; }

        /// <summary>
        /// Both amounts are stored as non-null values, so despite the null-ignore settings
        /// debitAmount and creditAmount are always written for entries built here, zeros included.
        /// </summary>
        public SourceDocument(int lineNo, decimal debitAmount, decimal creditAmount, string originatingON, string documentDate)
        {
            LineNo = lineNo;
            DebitAmount = debitAmount;
            CreditAmount = creditAmount;
            SourceDocumentID = new SourceDocumentID(originatingON, documentDate);
        }
    }

    public class SourceDocumentID
    {
        [JsonProperty("originatingON")]
        public string OriginatingON { get; set; }

        [JsonProperty("documentDate")]
        public string DocumentDate { get; set; }

        public SourceDocumentID(string originatingON, string documentDate)
        {
            OriginatingON = originatingON;
            DocumentDate = documentDate;
        }
    }

    public class WithholdingTax
    {
        [JsonProperty("withholdingTaxType")]
        public string WithholdingTaxType { get; set; }

        [JsonProperty("withholdingTaxDescription")]
        public string WithholdingTaxDescription { get; set; }

        [JsonProperty("withholdingTaxAmount")]
        public decimal WithholdingTaxAmount { get; set; }

        /// <summary>
        /// Returns null, not an empty list, for zero or negative values; otherwise it returns a
        /// one-entry list of type IRT with a localized description. Example: Create(0) gives null,
        /// and Create(12.50) gives one entry with amount 12.50.
        /// </summary>
        public static System.Collections.Generic.List<WithholdingTax> Create(decimal value)
        {
            if (value <= decimal.Zero)
            {
                return null;
            }

            return new System.Collections.Generic.List<WithholdingTax>
            {
                new WithholdingTax
                {
                    WithholdingTaxType = "IRT",
                    WithholdingTaxDescription = RalnoRa.Utils.Localization.Language.Translate(35340),
                    WithholdingTaxAmount = value
                }
            };
        }
    }
}
