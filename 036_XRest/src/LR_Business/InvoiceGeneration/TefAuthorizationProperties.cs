/*
 * Shared step properties holding the TEF authorization flow and a read-only list of its authorized
 * transactions.
 */
using System.Collections.Generic;
using RalnoRa.Business.Brazil.Tef;
using RalnoRa.Entities.Brazil.Tef;

namespace XRest.LR_Business.InvoiceGeneration {

	public class TefAuthorizationProperties : IInvoiceStepProperties
	{
		public ITefAuthorizationFlow AuthorizationFlow { get; set; }

		public IReadOnlyList<TefTransactionDetail> AuthorizedTefTransactions { get; set; }

	}
}
