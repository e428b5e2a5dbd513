using System;

namespace RalnoRa.Service.Safe.Client
{
    /// <summary>
    /// A SAFE call that failed: the HTTP status (0 when no answer came) and the body the service
    /// sent (its JSON error: error, error_description).
    /// </summary>
    public class ApiException : Exception
    {
        public int ErrorCode { get; set; }

        public object ErrorContent { get; private set; }

        public ApiException()
        {
        }

        public ApiException(int errorCode, string message) : base(message)
        {
            ErrorCode = errorCode;
        }

        public ApiException(int errorCode, string message, object errorContent = null) : base(message)
        {
            ErrorCode = errorCode;
            ErrorContent = errorContent;
        }
    }
}
