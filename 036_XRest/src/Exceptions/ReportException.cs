using System;

namespace XRest.Exceptions
{
    /// <summary>
    /// A report could not be made. ContinueProcessing tells a caller making reports for a list (one
    /// per customer, for instance) that the failure concerns this report alone, so it may go on
    /// with the next one.
    /// </summary>
    public class ReportException : Exception
    {
        public ReportException(string message) : base(message)
        {
        }

        public ReportException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public bool ContinueProcessing { get; set; }
    }
}
