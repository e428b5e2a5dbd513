using System;

namespace RalnoRa.Entities.Guita
{
    /// <summary>
    /// A wallet call that failed, with the message shown to the user.
    /// </summary>
    public class GuitaTransactionException : Exception
    {
        public GuitaTransactionException(string message) : base(message)
        {
        }
    }
}
