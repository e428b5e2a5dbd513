using System;
using System.Runtime.Serialization;

namespace XRest.LR_Business.InvoiceGeneration {
    /// <summary>
    /// General exception for the situation when a transition 
    /// is triggered from an illegal state.
    /// </summary>
    [Serializable]
    public class IllegalFlowStateException : Exception {
        /// <summary>Constructor for this exception</summary>
        public IllegalFlowStateException() { }
        /// <summary>Constructor for this exception</summary>
        /// <param name="message">the message for the exception</param>
        public IllegalFlowStateException(string message) : base(message) { }
        /// <summary>Constructor for this exception</summary>
        protected IllegalFlowStateException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
