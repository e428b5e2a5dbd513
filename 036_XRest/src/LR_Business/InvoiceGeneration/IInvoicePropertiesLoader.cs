namespace XRest.LR_Business.InvoiceGeneration
{
	/// <summary>
	/// The properties that the steps of one billing run publish for each other, one object per type.
	/// </summary>
	public interface IInvoicePropertiesLoader
	{
		bool ArePropertiesLoaded<T>() where T : IInvoiceStepProperties;

		T GetProperties<T>() where T : IInvoiceStepProperties;

		void SetProperties(IInvoiceStepProperties properties);
	}

	/// <summary>
	/// Data that a step publishes for the later steps.
	/// </summary>
	public interface IInvoiceStepProperties
	{
	}

	/// <summary>
	/// The input of a billing run, handed to IInvoicingEngine.Setup.
	/// </summary>
	public interface IInvoiceProperties
	{
	}
}
