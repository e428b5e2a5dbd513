using System;
using System.Data;
using System.Linq;
using System.Resources;
using System.Collections.Generic;

using Npgsql;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Business
{
	public partial class SalesDocumentManager : DocumentManager, IDisposable
	{
		/// <summary>
		/// Builds one sales document from a recurring agreement. Returns false, creating nothing,
		/// when the agreement's customer is not in the global entity dictionary. The set is shared
		/// across calls so that a customer's unconverted documents of one type are folded into only
		/// one generated document.
		/// </summary>


		/// <summary>
		/// Imports the lines of the given stock-count document. Repeated items, matched by
		/// GetUniqueKey(false), are handled according to _repeatedStockOption.
		/// </summary>
	}
}
