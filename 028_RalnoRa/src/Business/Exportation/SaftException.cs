/*
 * Exception type whose constructors pass the base Exception a message, either given directly or
 * built with string.Format, and optionally an inner exception.
 */
using System;

namespace RalnoRa.Business.Exportation
{
    public class SaftException : Exception
    {
        public SaftException()
        {
        }

        public SaftException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// The message is formatted before the base constructor runs, so a format such as "{1}"
        /// with only one argument throws FormatException instead of creating this exception.
        /// </summary>
        public SaftException(string format, params object[] args)
            : base(string.Format(format, args))
        {
        }

        public SaftException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        public SaftException(string format, Exception innerException, params object[] args)
            : base(string.Format(format, args), innerException)
        {
        }
    }
}
