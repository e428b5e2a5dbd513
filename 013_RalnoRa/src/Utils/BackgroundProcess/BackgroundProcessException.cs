/*
 * Exception for background process failures, with the usual empty, message and message-plus-inner
 * constructors.
 */
using System;
using System.Runtime.Serialization;

namespace RalnoRa.Utils.BackgroundProcess
{
    [Serializable]
    public class BackgroundProcessException : Exception
    {
        public BackgroundProcessException()
        {
        }

        public BackgroundProcessException(string message) : base(message)
        {
        }

        public BackgroundProcessException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Rebuilds the exception from SerializationInfo when a [Serializable] exception is
        /// deserialized.
        /// </summary>
        protected BackgroundProcessException(
          SerializationInfo info,
          StreamingContext context) : base(info, context)
        {
        }
    }
}
