using System;
using System.Collections.Generic;
using System.Linq;
using XRest.InjectedFunctions;

namespace XRest
{
	/// <summary>
	/// The function that takes the sale's customer from a tax number: the first that MainWindow's
	/// composition found (Imports is set when it composes), else the POS's own.
	/// </summary>
	public static class CustomerVatFunction
	{
		public static Func<IEnumerable<Lazy<IUseCustomerFromVatFunction>>> Imports { get; set; }

		public static IUseCustomerFromVatFunction Current
		{
			get { return Imports?.Invoke()?.FirstOrDefault()?.Value ?? new UseCustomerFromVatFunction(); }
		}
	}
}
