/*
 * Exception for B2B operations, such as the factory's rejection of an unsupported document type.
 */
using System;

namespace RalnoRa.Business.B2B
{
    public class B2BOperationException : Exception
    {
        public B2BOperationException(string message)
            : base(message) 
        { }

        public B2BOperationException(string message, Exception innerException)
            : base(message, innerException)
        { }
    }
}
