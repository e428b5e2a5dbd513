/*
 * Exception thrown when a step asks the engine for properties never loaded.
 */
using System;

namespace XRest.LR_Business.InvoiceGeneration
{
	internal class PropertyLoadingException : Exception
	{
		internal PropertyLoadingException()
		{
		}

		internal PropertyLoadingException(string message) : base(message)
		{
		}
	}
}
