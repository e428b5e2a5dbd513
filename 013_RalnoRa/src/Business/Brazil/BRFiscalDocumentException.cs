/*
 * Exception type carrying a message, optionally wrapping the exception that caused it.
 */
using System;

namespace RalnoRa.Business.Brazil
{
    public class BRFiscalDocumentException : Exception
    {
        public BRFiscalDocumentException(string message) : base(message) { }
        /// <summary>
        /// Keeps the original exception reachable through InnerException.
        /// </summary>
        public BRFiscalDocumentException(string message, Exception innerException) : base(message, innerException) { }
    }
}
