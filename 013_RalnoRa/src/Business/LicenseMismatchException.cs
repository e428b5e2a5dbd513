using System;

namespace RalnoRa.Business
{
    /// <summary>The document's data do not belong to the licence in use (checksum or fiscal number of another company).</summary>
    public class LicenseMismatchException : Exception
    {
        public LicenseMismatchException(string message) : base(message) { }
    }
}
