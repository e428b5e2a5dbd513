/*
 * Immutable result of an AGT API call, holding the HTTP status, payload, error text and optional
 * parsed Details. Success is derived from the status code rather than stored, and the shorter
 * constructors chain into the full one with null error parts.
 */
using System.Net;

namespace RalnoRa.Business
{
    public class AgtApiResponse<T>
    {
        /// <summary>
        /// True only for 200–299, so 204 counts as success and 302 does not.
        /// </summary>
        public bool IsSuccessful => (int)StatusCode >= 200 && (int)StatusCode < 300;
        public string ErrorMessage { get; private set; }
        public Details Detail { get; private set; }
        public HttpStatusCode StatusCode { get; private set; }
        public T Data { get; private set; }
        public AgtApiResponse(HttpStatusCode statusCode, T data, string errorMessage, Details detail)
        {
            StatusCode = statusCode;
            Data = data;
            // A non-null Details replaces the supplied error message with its own ToString, even
            // when that text is empty.
            ErrorMessage = detail?.ToString() ?? errorMessage;
            Detail = detail;
        }

        public AgtApiResponse(HttpStatusCode statusCode, T data, string errorMessage)
            : this(statusCode, data, errorMessage, null)
        {
        }

        public AgtApiResponse(HttpStatusCode statusCode, T data)
            : this(statusCode, data, null, null)
        {
        }
    }
}
