/*
 * Writes the Law 12741 tax-transparency line onto the invoice header, using the total and
 * percentage that TaxTransparencyCalculator returns for the header and lines.
 */
using RalnoRa;
using RalnoRa.Business.Brazil;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using XRest.LR_Entity.InvoiceGeneration;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
	public class FillLaw12741Fields : IInvoiceStep
	{
		private BoardInvoiceDetails _invoiceDetails;
		public string Identifier => "FillLaw12741Fields";

		public void Setup( IInvoicingEngine context )
		{
			_invoiceDetails = context.GetProperties<BoardInvoiceDetails>();
		}

		public FunctionResponse<InvoiceStepSummary> Execute()
		{
			FunctionResponse<InvoiceStepSummary> result = InvoicingEngineResponses.DefaultSuccess();
			
			var (totalValue, percTotalValue) = TaxTransparencyCalculator.Calculate( _invoiceDetails.InvoiceHeader, _invoiceDetails.InvoiceDetails );
			
			// "C" and "P" follow the current culture, and "P" multiplies by 100, so a
			// percTotalValue of 0.085 shows as about 8.50%.
			_invoiceDetails.InvoiceHeader.Law12741Holder = $"Val. Aprox. Tributos {totalValue:C} ({percTotalValue:P}) Fonte: IBPT";

			return result;
		}
	}
}
