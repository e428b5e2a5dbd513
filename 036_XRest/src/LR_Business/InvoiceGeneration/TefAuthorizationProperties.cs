using System.Collections.Generic;
using XDPeople.Business.Brazil.Tef;
using XDPeople.Entities.Brazil.Tef;

namespace XRest.LR_Business.InvoiceGeneration {

	/// <summary>
	/// Published for later steps: the TEF flow in use and the transactions it has already
	/// authorised.
	/// </summary>
	public class TefAuthorizationProperties : IInvoiceStepProperties
	{
		public ITefAuthorizationFlow AuthorizationFlow { get; set; }

		public IReadOnlyList<TefTransactionDetail> AuthorizedTefTransactions { get; set; }

	}
}
