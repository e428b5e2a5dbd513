namespace XRest.LR_Business.InvoiceGeneration
{
	/// <summary>
	/// Runs the invoicing steps along the registered transitions (InvoicingTransitions).
	/// </summary>
	public interface IInvoicingEngine : IInvoicePropertiesLoader
	{
		void Setup(IInvoiceProperties properties);

		bool Validate();

		bool Run();

		bool RunFrom<TInvoiceStep>() where TInvoiceStep : IInvoiceStep;

		bool RunBetween<TInitialStep, TEndStep>() where TInitialStep : IInvoiceStep where TEndStep : IInvoiceStep;

		bool RunUntil<TEndStep>() where TEndStep : IInvoiceStep;

		void ExitWithResult(InvoiceValidationResult result = default(InvoiceValidationResult));
	}
}
