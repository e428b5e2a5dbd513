using RalnoRa.Entities;

namespace XRest.LR_Business.InvoiceGeneration
{
	/// <summary>
	/// One step of the invoicing flow. InvoicingSteps registers every class of the Steps namespace under
	/// its class name, and the transitions reach it by that name.
	/// </summary>
	public interface IInvoiceStep
	{
		string Identifier { get; }

		void Setup(IInvoicingEngine context);

		FunctionResponse<InvoiceStepSummary> Execute();
	}
}
