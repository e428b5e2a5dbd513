using System.Linq;
using RalnoRa.Entities;
using XRest.LR_Entity;
using XRest.LR_Entity.InvoiceGeneration;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
	/// <summary>
	/// Calculates the sum of all lines with the 'Advance For Table payment' type and exposes it as
	/// AdvanceForTable object to be consumed in the invoicing process.
	/// </summary>
	public class CalculateAdvanceForTableAmount : IInvoiceStep
	{
		/// <summary>
		/// Sums the totals of lines with item key 9017. The sum is 0 when no such line exists.
		/// </summary>
		private BoardInvoiceDetails _invoiceDetails;
		private IInvoicingEngine _context;

		public string Identifier => nameof(CalculateAdvanceForTableAmount);

		public void Setup(IInvoicingEngine context)
		{
			_context = context;
			_invoiceDetails = ((IInvoicePropertiesLoader)_context).GetProperties<BoardInvoiceDetails>();
		}

		public FunctionResponse<InvoiceStepSummary> Execute()
		{
			var response = InvoicingEngineResponses.DefaultSuccess();

			var reportProps = new AdvanceForTableProperties
			{
				AdvancedNonFiscalTotal = _invoiceDetails.InvoiceDetails
				.Where(o => o.ItemKeyId == "9017")
				.Sum(o => o.Total)
			};

			// Replaces any AdvanceForTableProperties from an earlier run of this step.
			_context.SetProperties(reportProps);

			return response;
		}
	}
}
