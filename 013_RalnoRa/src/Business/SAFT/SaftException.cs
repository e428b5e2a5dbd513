/*
 * Defines the exception type that the audit-file export code throws for validation failures, with
 * constructors that compose a formatted message and optionally wrap an inner exception.
 */
using System;

namespace RalnoRa.Business.SAFT
{
	public class SaftException : Exception
	{
		public SaftException() { }
		public SaftException(string message) : base(message) { }
		public SaftException(string format, params object[] args) : base(string.Format(format, args)) { }
		public SaftException(string message, Exception innerException) : base(message, innerException) { }
		public SaftException(string format, Exception innerException, params object[] args) : base(string.Format(format, args), innerException) { }

	}
}
