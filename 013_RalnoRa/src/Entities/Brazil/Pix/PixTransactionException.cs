using System;

namespace RalnoRa.Entities.Brazil.Pix
{
    /// <summary>
    /// A Pix payment that cannot go on: no configuration, or an answer of the bank that cannot be used.
    /// </summary>
    public class PixTransactionException : Exception
    {
        public PixTransactionException(string message) : base(message)
        {
        }

        public PixTransactionException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
