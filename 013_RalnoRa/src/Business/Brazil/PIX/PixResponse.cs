/*
 * Turns RestSharp responses into a result that PixManager checks, and formats the API's
 * problem-detail error bodies into readable messages. ToPixApiResponse picks a constructor by
 * outcome. A success keeps only the status and data. A failure with a body also parses that body
 * as ProblemDetailPix. A failure without one keeps RestSharp's error text. PixApiResponse then
 * prefers the formatted problem detail over that text for ErrorMessage.
 */
using System;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using RestSharp;
using RalnoRa.Utils;

namespace RalnoRa.Business.Brazil.Pix
{
    public class PixApiResponse<T>
    {
        /// <summary>
        /// Derived from the status code alone: 204 counts as success, while a status of 0 fails the
        /// range test just as 404 does.
        /// </summary>
        public bool IsSuccessful => (int)StatusCode >= 200 && (int)StatusCode < 300;
        public string ErrorMessage { get; private set; }
        public HttpStatusCode StatusCode { get; private set; }
        public T Data { get; private set; }
        public ProblemDetailPix ProblemDetail { get; private set; }

        public PixApiResponse(HttpStatusCode statusCode, T data, string errorMessage, ProblemDetailPix problemDetail) 
        {
            StatusCode = statusCode;
            Data = data;
            ErrorMessage = problemDetail?.ToString() ?? errorMessage;
            ProblemDetail = problemDetail;
        }

        public PixApiResponse(HttpStatusCode statusCode, T data, string errorMessage)
            : this(statusCode, data, errorMessage, null) { }

        public PixApiResponse(HttpStatusCode statusCode, T data)
            : this(statusCode, data, null, null) { }
    }
    
    public class ProblemDetailPix
    {
        public string Type { get; set; }
        public string Title { get; set; }
        public int Status { get; set; }
        public string Detail { get; set; }
        [JsonProperty("violacoes")]
        public Violation[] Violations { get; set; }
        
        public override string ToString()
        {
            // Produces the title, a blank line and the detail. Then comes one line per violation,
            // such as "Propriedade: valor.original - Razão: ..." for a violation naming that
            // property.
            var stringBuilder = new StringBuilder()
                .AppendLine(Title)
                .AppendLine()
                .AppendLine($"Descrição: {Detail}");
            if (Violations != null && Violations.Any())
            {
                stringBuilder
                    .AppendLine("Violações")
                    .AppendLine();
                foreach (var violation in Violations)
                {
                    stringBuilder.AppendLine($"Propriedade: {violation.Property} - Razão: {violation.Reason}");
                }
            }

            return stringBuilder.ToString();
        }
    }
    
    public class Violation
    {
        [JsonProperty("razao")]
        public string Reason { get; set; }
        
        [JsonProperty("propriedade")]
        public string Property { get; set; }
    }
    
    public static class PixApiResponseHelper
    {
        public static PixApiResponse<T> ToPixApiResponse<T>(this RestResponse<T> restResponse)
        {
            if (restResponse.IsSuccessful)
            {
                return new PixApiResponse<T>(restResponse.StatusCode, restResponse.Data);
            }

            // The error body is parsed as a problem detail only when it has non-whitespace
            // content. The fallback message is RestSharp's ErrorMessage, or the status description
            // when that is null.
            if (!string.IsNullOrWhiteSpace(restResponse.Content))
            {
                return new PixApiResponse<T>(restResponse.StatusCode, restResponse.Data, 
                    restResponse.ErrorMessage ?? restResponse.StatusDescription, 
                    restResponse.Content.ToObject<ProblemDetailPix>());
            }
            
            return new PixApiResponse<T>(restResponse.StatusCode, restResponse.Data, 
                restResponse.ErrorMessage ?? restResponse.StatusDescription);
        }
    }
}
