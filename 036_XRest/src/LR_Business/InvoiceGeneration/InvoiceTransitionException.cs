/*
 * Public exception type that can be raised with or without a message and adds nothing beyond
 * Exception.
 */
using System;

namespace XRest.LR_Business.InvoiceGeneration
{
    public class InvoiceTransitionException : Exception
    {
        public InvoiceTransitionException() : base() { }

        public InvoiceTransitionException(String message) : base(message) { }
    }
}
