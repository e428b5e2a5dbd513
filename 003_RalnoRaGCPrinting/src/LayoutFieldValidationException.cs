/*
 * Exception type for layout field validation failures. It has the standard constructor set,
 * including the protected one that runtime serialization uses to rebuild the exception from
 * SerializationInfo.
 */
using System;
using System.Runtime.Serialization;

namespace RalnoRa.GC.Printing
{
	[Serializable]
    public class LayoutFieldValidationException : Exception
    {
        public LayoutFieldValidationException()
        {
        }

        public LayoutFieldValidationException(string message) : base(message)
        {
        }

        public LayoutFieldValidationException(string message, Exception inner) : base(message, inner)
        {
        }

        protected LayoutFieldValidationException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
