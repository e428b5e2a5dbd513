/*
 * Exception raised when an invoicing anomaly is detected; it can only be constructed inside this
 * assembly, with or without a message.
 */
using System;

namespace XRest.LR_Business.InvoiceGeneration
{
    internal class InvoicingAnomalyException : Exception
    {
        internal InvoicingAnomalyException()
        {
        }

        internal InvoicingAnomalyException(string message) : base(message)
        {
        }
    }
}
