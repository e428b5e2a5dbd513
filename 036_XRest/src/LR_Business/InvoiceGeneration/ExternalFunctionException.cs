/*
 * Internal exception type, raisable with or without a message; its constructors are visible only
 * within this assembly.
 */
using System;

namespace XRest.LR_Business.InvoiceGeneration
{
    internal class ExternalFunctionException : Exception
    {
        internal ExternalFunctionException() : base()
        {
        }

        internal ExternalFunctionException(String message) : base(message)
        {
        }
    }
}
