/*
 * Looks up the series discount for the current board through TableManager and publishes it on the
 * engine as SeriesDiscountProperties for later steps. A new properties object is built on each
 * Execute.
 */
using RalnoRa;
using RalnoRa.Business;
using RalnoRa.Entities;
using XRest.LR_Entity.InvoiceGeneration;


namespace XRest.LR_Business.InvoiceGeneration.Steps
{
	public class FillSeriesDiscountProperties : IInvoiceStep
	{
		private XRestInvoiceProperties _properties;
		private SeriesDiscountProperties _seriesDiscountProperties;
		private IInvoicingEngine _context;
		public string Identifier => "FillSeriesDiscountProperties";

		public void Setup(IInvoicingEngine context)
		{
			_context = context;
			_properties = context.GetProperties<XRestInvoiceProperties>();
		}

		public FunctionResponse<InvoiceStepSummary> Execute()
		{
			FunctionResponse<InvoiceStepSummary> result = InvoicingEngineResponses.DefaultSuccess();

			TableManager tableManager = new TableManager(_properties.DbContext);

			// The lookup uses the board id taken from the invoice properties in Setup.
			_seriesDiscountProperties = new SeriesDiscountProperties { DiscountSeries = tableManager.GetSeriesDiscountForTable(_properties.Board.Id) };

			_context.SetProperties(_seriesDiscountProperties);

			return result;
		}
	}
}
