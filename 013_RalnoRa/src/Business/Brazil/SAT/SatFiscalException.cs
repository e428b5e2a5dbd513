using System;

namespace RalnoRa.Business.Brazil.SAT
{
    /// <summary>
    /// A SAT (CF-e) operation failed; the inner exception holds the cause.
    /// </summary>
    public class SatFiscalException : Exception
    {
        public SatFiscalException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
