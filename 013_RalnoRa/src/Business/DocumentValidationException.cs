using System;

namespace RalnoRa.Business
{
    /// <summary>A document failed a validation rule before being saved; the message is shown to the user.</summary>
    public class DocumentValidationException : Exception
    {
        public DocumentValidationException(string message) : base(message) { }
        public DocumentValidationException(string message, Exception inner) : base(message, inner) { }
    }
}
