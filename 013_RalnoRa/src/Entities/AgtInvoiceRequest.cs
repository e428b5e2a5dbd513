/*
 * Defines the signed request bodies for the register, status, consult, validate, list and series
 * calls. Each derives from BaseBodyRequest, whose constructor runs first and fills the submission
 * id, schema version, tax number, UTC timestamp and a freshly signed SoftwareInfo. The derived
 * constructors then store their arguments and sign an anonymous object built from them with
 * AgtSignatureService.SignPayload. Because signing happens once at construction, properties
 * changed afterwards are not covered by the signature.
 */
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using RalnoRa.Business;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    public class BaseBodyRequest
    {
        [JsonProperty("schemaVersion")]
        public string SchemaVersion { get; set; }
        [JsonProperty("submissionUUID")]
        public string SubmissionUUID { get; set; }
        [JsonProperty("taxRegistrationNumber")]
        public string TaxRegistrationNumber { get; set; }
        [JsonProperty("submissionTimeStamp")]
        public string SubmissionTimeStamp { get; set; }
        [JsonProperty("softwareInfo")]
        public SoftwareInfo SoftwareInfo { get; set; }

        /// <summary>
        /// Every instance gets a new random submission UUID and a UTC timestamp to the second with
        /// a literal Z; creating a SoftwareInfo here also signs the software details, so each
        /// request construction runs that signing too.
        /// </summary>
        public BaseBodyRequest()
        {
            this.SubmissionUUID = System.Guid.NewGuid().ToString();
            SchemaVersion = "2.0";
            TaxRegistrationNumber = AgtConstants.TaxRegistrationNumber;
            SubmissionTimeStamp = System.DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'");
            this.SoftwareInfo = new SoftwareInfo();
        }
    }

    public class InvoiceConsultRequest : BaseBodyRequest
    {
        [JsonProperty("jwsSignature")]
        public string JwsSignature { get; set; }
        [JsonProperty("invoiceNo")]
        public string InvoiceNo { get; set; }

        public InvoiceConsultRequest(string invoiceNo)
        {
            this.InvoiceNo = invoiceNo;
            // The base constructor has already set TaxRegistrationNumber, so the signed data holds
            // the configured tax number together with the invoice number.
            var data = new { TaxRegistrationNumber = TaxRegistrationNumber, InvoiceNo = this.InvoiceNo };
            this.JwsSignature = AgtSignatureService.SignPayload(data);
        }

        /// <summary>
        /// Skips signing, leaving InvoiceNo and JwsSignature null while the base fields are still
        /// generated; the status and validate requests have the same kind of constructor.
        /// </summary>
        public InvoiceConsultRequest()
        {
        }
    }

    public class InvoiceGetStatusRequest : BaseBodyRequest
    {
        [JsonProperty("requestID")]
        public string RequestID { get; set; }
        [JsonProperty("jwsSignature")]
        public string JwsSignature { get; set; }

        public InvoiceGetStatusRequest(string requestId)
        {
            RequestID = requestId;
            var data = new { TaxRegistrationNumber = TaxRegistrationNumber, RequestID = this.RequestID };
            JwsSignature = AgtSignatureService.SignPayload(data);
        }

        public InvoiceGetStatusRequest()
        {
        }
    }

    public class InvoiceRegisterRequest : BaseBodyRequest
    {
        [JsonProperty("numberOfEntries")]
        public int NumberOfEntries { get; set; }
        [JsonProperty("documents")]
        public List<InvoiceDocument> Documents { get; set; }

        /// <summary>
        /// Modifies the documents passed in: each gets a UTC SystemEntryDate and its own signature.
        /// The signed data covers number, type, date, customer, company name and totals, but not
        /// the entry date or the lines. A null list throws at the foreach, and NumberOfEntries is
        /// the list's count taken after the loop.
        /// </summary>
        public InvoiceRegisterRequest(List<InvoiceDocument> documents)
        {
            Documents = documents;
            foreach (var item in Documents)
            {
                var data = new
                {
                    DocumentNo = item.DocumentNo,
                    TaxRegistrationNumber = TaxRegistrationNumber,
                    DocType = item.DocumentType,
                    DocumentDate = item.DocumentDate,
                    CustomerTaxId = item.CustomerTaxID,
                    CustomerCountry = item.CustomerCountry,
                    CompanyName = item.CompanyName,
                    DocumentTotals = item.DocumentTotals
                };
                item.SystemEntryDate = System.DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'");
                item.JwsDocumentSignature = AgtSignatureService.SignPayload(data);
            }
            NumberOfEntries = documents.Count;
        }
    }

    /// <summary>
    /// Has no constructor of its own, so JwsSignature and the query dates must be set by the
    /// caller; nothing here signs them.
    /// </summary>
    public class InvoicesListRequest : BaseBodyRequest
    {
        [JsonProperty("jwsSignature")]
        public string JwsSignature { get; set; }
        [JsonProperty("queryStartDate")]
        public string QueryStartDate { get; set; }
        [JsonProperty("queryEndDate")]
        public string QueryEndDate { get; set; }
    }

    public class InvoiceValidateRequest : BaseBodyRequest
    {
        [JsonProperty("jwsSignature")]
        public string JwsSignature { get; set; }
        [JsonProperty("documentNo")]
        public string DocumentNo { get; set; }
        [JsonProperty("action")]
        public string Action { get; set; }
        [JsonProperty("deductibleVATPercentage")]
        public string DeductibleVATPercentage { get; set; }
        [JsonProperty("nonDeductibleAmount")]
        public string NonDeductibleAmount { get; set; }

        /// <summary>
        /// All four values are kept as strings and signed together with the tax number at
        /// construction.
        /// </summary>
        public InvoiceValidateRequest(string documentNo, string action, string deductibleVATPercentage, string nonDeductibleAmount)
        {
            this.DocumentNo = documentNo;
            this.Action = action;
            this.DeductibleVATPercentage = deductibleVATPercentage;
            this.NonDeductibleAmount = nonDeductibleAmount;
            var data = new
            {
                TaxRegistrationNumber = TaxRegistrationNumber,
                DocumentNo = DocumentNo,
                Action = Action,
                DeductibleVATPercentage = DeductibleVATPercentage,
                NonDeductibleAmount = NonDeductibleAmount
            };
            JwsSignature = AgtSignatureService.SignPayload(data);
        }

        public InvoiceValidateRequest()
        {
        }
    }

    public class ListSeriesRequest : BaseBodyRequest
    {
        [JsonProperty("seriesCode")]
        public string SeriesCode { get; set; }

        [JsonProperty("seriesYear")]
        public string SeriesYear { get; set; }

        [JsonProperty("seriesStatus")]
        public string SeriesStatus { get; set; }

        [JsonProperty("documentType")]
        public string DocumentType { get; set; }

        [JsonProperty("establishmentNumber")]
        public string EstablishmentNumber { get; set; }

        [JsonProperty("jwsSignature")]
        public string JwsSignature { get; set; }

        /// <summary>
        /// Signs only the tax number; filter properties such as SeriesCode or SeriesYear are set
        /// afterwards and are not part of the signature.
        /// </summary>
        public ListSeriesRequest()
        {
            var data = new
            {
                TaxRegistrationNumber = TaxRegistrationNumber,
            };

            this.JwsSignature = AgtSignatureService.SignPayload(data);
        }
    }

    public class SeriesRequest : BaseBodyRequest
    {
        [JsonProperty("seriesYear")]
        public string SeriesYear { get; set; }
        [JsonProperty("documentType")]
        public string DocumentType { get; set; }
        [JsonProperty("establishmentNumber")]
        public string EstablishmentNumber { get; set; }
        [JsonProperty("jwsSignature")]
        public string JwsSignature { get; set; }
        [JsonProperty("seriesContingencyIndicator")]
        public string SeriesContingencyIndicator { get; set; }

        /// <summary>
        /// The establishment number comes from IniFile.TerminalConfiguration.EstablishmentFE rather
        /// than from a parameter, and is read once for the property and again for the signed data.
        /// </summary>
        public SeriesRequest(string documentType, string contingencyIndicator, string seriesYear)
        {
            this.SeriesYear = seriesYear;
            this.DocumentType = documentType;
            this.EstablishmentNumber = IniFile.TerminalConfiguration.EstablishmentFE;
            this.SeriesContingencyIndicator = contingencyIndicator;

            var data = new
            {
                TaxRegistrationNumber = TaxRegistrationNumber,
                SeriesYear = SeriesYear,
                DocumentType = DocumentType,
                EstablishmentNumber = IniFile.TerminalConfiguration.EstablishmentFE,
                SeriesContingencyIndicator = SeriesContingencyIndicator
            };

            this.JwsSignature = AgtSignatureService.SignPayload(data);
        }
    }
}
