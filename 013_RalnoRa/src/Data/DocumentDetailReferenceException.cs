using System;

namespace RalnoRa.Data
{
    /// <summary>A document line refers to a line of another document that cannot be used (missing or already taken).</summary>
    public class DocumentDetailReferenceException : Exception
    {
        public DocumentDetailReferenceException(string message) : base(message) { }
    }
}
