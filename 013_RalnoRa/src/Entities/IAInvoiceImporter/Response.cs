/*
 * Generic envelope for API replies: payload, success flag, message, status code, reports and token
 * usage, all mapped from JSON. The exception constructor and AppendError both turn a failure into
 * Success false with the most specific message available.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace RalnoRa.Entities.IAInvoiceImporter
{
    public class Response<T>
    {
        [JsonProperty("data")]
        public T Data { get; set; }

        [JsonProperty("success")]
        public bool Success { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("statusCode")]
        public int StatusCode { get; set; }

        [JsonProperty("reports")]
        public List<object> Reports { get; set; }

        /// <summary>
        /// Cancelled has no JsonProperty, so Newtonsoft maps it by its own name, "Cancelled".
        /// </summary>
        public bool Cancelled { get; set; }

        //Specific for invoice import
        [JsonProperty("usage")]
        public Usage Usage { get; set; }

        public Response() { }

        public Response(Exception ex)
        {
            AppendError(ex);
        }

        public void AppendError(Exception ex)
        {
            Success = false;
            // An inner exception's message takes precedence over the outer one.
            Message = ex.InnerException?.Message ?? ex.Message;

            // For an AggregateException, the first inner exception's message takes precedence.
            // StatusCode and Data are left unchanged.
            if (ex is AggregateException ae &&
                ae.InnerExceptions != null &&
                ae.InnerExceptions.Count > 0)
            {
                Message = ae.InnerExceptions[0].Message;
            }
        }
    }
}
