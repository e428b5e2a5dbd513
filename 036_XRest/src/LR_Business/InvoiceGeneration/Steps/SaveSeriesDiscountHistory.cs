/*
 * Stores a history record of the discount series applied to this invoice: the session date, the
 * board id, the series, and the invoice header Guid. Invoices without a discount series skip the
 * step and still succeed.
 */
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Utils;
using XRest.LR_Entity.InvoiceGeneration;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
	public class SaveSeriesDiscountHistory : IInvoiceStep
	{
		#region Fields
		private XRestInvoiceProperties _properties;
		private BoardInvoiceDetails _invoiceDetails;
		private SeriesDiscountProperties _seriesDiscountProperties;
		#endregion
		public string Identifier
		{
			get
			{
				return "SaveSeriesDiscountHistory";
			}
		}

		public void Setup(IInvoicingEngine context)
		{
			_properties = context.GetProperties<XRestInvoiceProperties>();
			_invoiceDetails = context.GetProperties<BoardInvoiceDetails>();
			_seriesDiscountProperties = context.GetProperties<SeriesDiscountProperties>();
		}

		public FunctionResponse<InvoiceStepSummary> Execute()
		{
			var resultSuccess = InvoicingEngineResponses.DefaultSuccess();
			// With no discount series there is nothing to record, so no provider is created.
			if (_seriesDiscountProperties.DiscountSeries == null)
				return resultSuccess;

			var _seriesDiscountProvider = new SeriesDiscountProvider(_properties.DbContext);

			_seriesDiscountProvider.SaveSeriesDiscountHistory(
				GlobalVars.GlobalXConfigBE.SessionDate, 
				_properties.Board.Id, 
				_seriesDiscountProperties.DiscountSeries, 
				_invoiceDetails.InvoiceHeader.Guid);

			return resultSuccess;
		}
	}
}
