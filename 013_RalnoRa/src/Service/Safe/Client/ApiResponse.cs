using System.Collections.Generic;

namespace RalnoRa.Service.Safe.Client
{
    /// <summary>A SAFE service answer: HTTP status, response headers and the body read as <typeparamref name="T"/>.</summary>
    public class ApiResponse<T>
    {
        public int StatusCode { get; private set; }

        public IDictionary<string, string> Headers { get; private set; }

        public T Data { get; private set; }

        public ApiResponse(int statusCode, IDictionary<string, string> headers, T data)
        {
            StatusCode = statusCode;
            Headers = headers ?? new Dictionary<string, string>();
            Data = data;
        }
    }
}
