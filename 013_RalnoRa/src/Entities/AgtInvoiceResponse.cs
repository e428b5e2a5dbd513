/*
 * Holds the response shapes returned by the same service calls, read with Newtonsoft.Json. Most
 * replies derive from BaseBodyResponse and so share requestID, resultCode and errorList. The
 * consult and validate replies do not derive from it and declare their own errorList instead.
 * Counts and codes arrive as strings and are not parsed here.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using RalnoRa.Business;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    /// <summary>
    /// The errorList key is mapped onto ResponseErrorList, so the C# name differs from the JSON
    /// key.
    /// </summary>
    public class BaseBodyResponse
    {
        [JsonProperty("requestID")]
        public string RequestID { get; set; }
        [JsonProperty("resultCode")]
        public string ResultCode { get; set; }
        [JsonProperty("errorList")]
        public List<Details> ResponseErrorList { get; set; }
    }

    /// <summary>
    /// Carries a full InvoiceDocument, whose enum converter applies when reading it, while this
    /// class's own documentStatus stays a plain string.
    /// </summary>
    public class InvoiceConsultResponse
    {
        [JsonProperty("documentNo")]
        public string DocumentNo { get; set; }
        [JsonProperty("documentStatus")]
        public string DocumentStatus { get; set; }
        [JsonProperty("document")]
        public InvoiceDocument Document { get; set; }
        [JsonProperty("documentStatusList")]
        public List<DocumentStatusItem> DocumentStatusList { get; set; }
        [JsonProperty("errorList")]
        public List<Details> ErrorList { get; set; }
    }

    /// <summary>
    /// Exposes both the inherited errorList and a separate requestErrorList; which one is filled
    /// depends on the JSON received.
    /// </summary>
    public class InvoiceGetStatusResponse : BaseBodyResponse
    {
        [JsonProperty("taxRegistrationNumber")]
        public string TaxRegistrationNumber { get; set; }
        [JsonProperty("documentStatusList")]
        public List<DocumentStatusItem> DocumentStatusList { get; set; }
        [JsonProperty("requestErrorList")]
        public List<Details> RequestErrorList { get; set; }
    }

    /// <summary>
    /// Adds nothing to the base, so a register reply yields only the request id, result code and
    /// errors.
    /// </summary>
    public class InvoiceRegisterResponse : BaseBodyResponse
    {
    }

    public class InvoicesListResponse : BaseBodyResponse
    {
        [JsonProperty("statusResult")]
        public StatusResult statusResult { get; set; }
    }

    public class InvoiceValidateResponse
    {
        [JsonProperty("actionResultCode")]
        public string ActionResultCode { get; set; }
        [JsonProperty("documentStatusCode")]
        public string DocumentStatusCode { get; set; }
        [JsonProperty("errorList")]
        public List<Details> ErrorList { get; set; }
    }

    public class ListSeriesResponse : BaseBodyResponse
    {
        [JsonProperty("seriesResultCount")]
        public string SeriesResultCount { get; set; }
        [JsonProperty("seriesInfo")]
        public List<SeriresInfo> SeriesInfo { get; set; }
    }

    public class SeriesFEResult
    {
        [JsonProperty("seriesCode")]
        public string SeriesCode { get; set; }
        [JsonProperty("authorizedQuantity")]
        public string AuthorizedQuantity { get; set; }
        [JsonProperty("firstDocumentNo")]
        public string FirstDocumentNo { get; set; }
        [JsonProperty("lastDocumentNo")]
        public string LastDocumentNo { get; set; }
    }

    /// <summary>
    /// The series result is nested under seriesFEResult and gives the code, authorized quantity and
    /// first and last document numbers, all as strings.
    /// </summary>
    public class SeriesResponse : BaseBodyResponse
    {
        [JsonProperty("seriesFEResult")]
        public SeriesFEResult seriesFEResult { get; set; }
    }

    /// <summary>
    /// Several JSON keys here (nif, nome, dataAdesao, tipoAdesao) map to differently named
    /// properties, so any change must follow the JsonProperty names, not the property names.
    /// </summary>
    public class SeriresInfo
    {
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("seriesCode")]
        public string SeriesCode { get; set; }
        [JsonProperty("seriesYear")]
        public string SeriesYear { get; set; }
        [JsonProperty("seriesStatus")]
        public string SeriesStatus { get; set; }
        [JsonProperty("documentType")]
        public string DocumentType { get; set; }
        [JsonProperty("seriesCreationDate")]
        public string SeriesCreationDate { get; set; }
        [JsonProperty("firstDocumentCreated")]
        public string FirstDocumentCreated { get; set; }
        [JsonProperty("lastDocumentCreated")]
        public string LastDocumentCreated { get; set; }
        [JsonProperty("firstDocumentNumber")]
        public string FirstDocumentNumber { get; set; }
        [JsonProperty("invoicingMethod")]
        public string InvoicingMethod { get; set; }
        [JsonProperty("nif")]
        public string Nif { get; set; }
        [JsonProperty("nome")]
        public string Name { get; set; }
        [JsonProperty("dataAdesao")]
        public string DateEnrollment { get; set; }
        [JsonProperty("tipoAdesao")]
        public string TypeEnrollment { get; set; }
    }

    public class StatusResult
    {
        [JsonProperty("documentResultCount")]
        public string DocumentResultCount { get; set; }
    }
}
