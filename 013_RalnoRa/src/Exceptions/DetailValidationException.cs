using System;

namespace RalnoRa.Exceptions
{
    /// <summary>A document line failed a validation rule (its message is shown to the user).</summary>
    public class DetailValidationException : Exception
    {
        public DetailValidationException(string message) : base(message) { }
    }
}
