using System;

namespace RalnoRa.Exceptions
{
    /// <summary>A user (employee) an operation names does not exist.</summary>
    public class UserException : Exception
    {
        public UserException(string message) : base(message) { }
    }
}
