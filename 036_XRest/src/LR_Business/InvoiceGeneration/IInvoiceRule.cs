namespace XRest.LR_Business.InvoiceGeneration
{
	/// <summary>
	/// The condition of a transition between two steps (InvoicingFlow.When).
	/// </summary>
	public interface IInvoiceRule
	{
		bool IsTrueFor(IInvoicePropertiesLoader context);
	}
}
