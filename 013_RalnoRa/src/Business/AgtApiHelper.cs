/*
 * Helpers for calling the AGT REST API through RestSharp. A request is prepared with JSON Accept
 * and Basic authentication headers. Its response is turned into an AgtApiResponse whose error text
 * comes from a parsed Details body when there is one. The remaining static methods map document
 * codes, statuses and series values to what that service or the UI expects.
 */
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Net;
using RalnoRa.Entities;

namespace RalnoRa.Business
{
    public static class AgtApiHelper
    {
        /// <summary>
        /// Converts a RestResponse to an AgtApiResponse with properly mapped StatusCode
        /// </summary>
        /// <typeparam name="T">Response data type</typeparam>
        /// <param name="restResponse">The RestSharp response</param>
        /// <returns>AgtApiResponse with mapped status information</returns>
        public static AgtApiResponse<T> ToAgtApiResponse<T>(this RestResponse<T> restResponse)
        {
            // Successful responses carry no error message or Details.
            if (restResponse.IsSuccessful)
            {
                return new AgtApiResponse<T>(
                    restResponse.StatusCode,
                    restResponse.Data
                );
            }

            Details details = null;

            // An empty or whitespace body skips parsing and leaves details null.
            if (!string.IsNullOrWhiteSpace(restResponse.Content))
            {
                try
                {
                    // A JSON body without the expected fields still yields a Details object, and
                    // its ToString may then be empty.
                    details = JsonConvert.DeserializeObject<Details>(restResponse.Content);
                }
                catch
                {
                    // Content wasn't structured JSON — keep the raw status error.
                }
            }

            // The error text comes from the parsed Details text first, then the transport error
            // message, then the HTTP status description. The AgtApiResponse constructor applies
            // the same Details preference again.
            var errorMessage = details != null ? details.ToString() : (restResponse.ErrorMessage ?? restResponse.StatusDescription);

            return new AgtApiResponse<T>(
                restResponse.StatusCode,
                restResponse.Data,
                errorMessage,
                details
            );
        }

        /// <summary>
        /// Prepares request headers for AGT API calls
        /// </summary>
        /// <param name="request">The RestRequest to configure</param>
        /// <param name="includeContentType">Whether to include Content-Type header</param>
        public static void PrepareRequestHeaders(RestRequest request, bool includeContentType = false)
        {
            if (request == null)
                throw new ArgumentNullException(nameof(request));

            if (includeContentType)
                request.AddHeader("Content-Type", "application/json");

            // Standard HTTP Basic credentials: "username:password" encoded as UTF-8 and then
            // Base64.
            string basicAuthEncoded = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes($"{AgtConstants.Username}:{AgtConstants.Password}"));

            // Add authentication headers
            request.AddHeader("Accept", "application/json");
            // A request that takes longer than 30 seconds times out.
            request.AddHeader("Authorization", $"Basic {basicAuthEncoded}");

            // Set timeout
            request.Timeout = TimeSpan.FromSeconds(30);
        }
        /// <summary>
        /// The comparison is exact and case-sensitive, so only "FAC" becomes "FT" and every other
        /// value is returned unchanged.
        /// </summary>
        public static string InternalDocumentType(string type)
        {
            return type switch
            {
                "FAC" => "FT",
                _ => type,
            };
        }
        public static string GetDocumentStatusDescription(FiscalDocumentStatus documentStatus)
        {
            return documentStatus switch
            {
                FiscalDocumentStatus.V => "Documento válido",
                FiscalDocumentStatus.I => "Documento inválido",
                FiscalDocumentStatus.P => "Documento pendente",
                FiscalDocumentStatus.A => Utils.Localization.Language.Translate(5040),
                _ => Utils.Localization.Language.Translate(364),
            };
        }

        /// <summary>
        /// Returns the series value for AGT: the document counter's series id for electronic invoice documents when one is set, otherwise the default serie value.
        /// </summary>
        public static string GetSerieValueForFE(string defaultSerieValue, Entities.XConfigDocumentsTypesBE documentType, Entities.XConfigDocumentsSeriesBE documentSerie)
        {
            // Any missing input, or Angola electronic invoicing not being configured, keeps the
            // caller's default.
            if (documentType == null || documentSerie == null || !Utils.GlobalVars.IsElectronicInvoiceAOConfigured)
                return defaultSerieValue;

            if (!DocumentNature.IsAngolaElectronicInvoice(documentType.KeyId))
                return defaultSerieValue;

            // The counter is looked up by document type id and series id. A null counter or an
            // empty series id also falls back to the default.
            var counter = new Data.DocumentCounterProvider().Get(documentType.Id, documentSerie.Id);

            if (counter == null)
                return defaultSerieValue;

            return string.IsNullOrEmpty(counter.DocumentSeriesId) ? defaultSerieValue : counter.DocumentSeriesId;
        }

        /// <summary>
        /// The three receipt codes are matched ignoring case and all map to "RC". Any other value,
        /// null included, passes through.
        /// </summary>
        public static string GetEInvoiceReceiptKeyId(string keyId)
        {
            if (string.Equals(keyId, "REC", StringComparison.OrdinalIgnoreCase)
                || string.Equals(keyId, "RG", StringComparison.OrdinalIgnoreCase)
                || string.Equals(keyId, "RE", StringComparison.OrdinalIgnoreCase))
            {
                return "RC";
            }

            return keyId;
        }
    }
}
