/*
 * Invoice step that only acts when new advanced discount settings are present. It saves those
 * settings, applies them to the board's document lines through AdvancedDiscountSettingsChanges,
 * and writes the changed voucher, header, lines and already-applied set back into the shared
 * state. It then reloads the header and lines from the board's table, so later steps see what is
 * stored. Finally it refreshes the item selection list, unless the sale came from an external
 * device outside ExchangeTableWT. With null or empty settings, Execute returns success and changes
 * nothing.
 */
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using XRest.LR_Entity.InvoiceGeneration;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
	public class ApplyDiscountSettingsToInvoiceDetails : IInvoiceStep
	{
		private XRestInvoiceProperties _properties;
		private AdvancedDiscountProperties _advancedDiscountProperties;
		private BoardInvoiceDetails _invoiceDetails;

		public string Identifier => nameof(ApplyDiscountSettingsToInvoiceDetails);

		public void Setup(IInvoicingEngine context)
		{
			_properties = ((IInvoicePropertiesLoader)context).GetProperties<XRestInvoiceProperties>();
			_advancedDiscountProperties = ((IInvoicePropertiesLoader)context).GetProperties<AdvancedDiscountProperties>();
			_invoiceDetails = ((IInvoicePropertiesLoader)context).GetProperties<BoardInvoiceDetails>();
		}


		public FunctionResponse<InvoiceStepSummary> Execute()
		{
			var response = InvoicingEngineResponses.DefaultSuccess();

			// Apply new discount settings to table if they exists. These will be persisted should
			// the engine continue the process.
			if (_advancedDiscountProperties.Settings != null
				&& _advancedDiscountProperties.Settings.Count > 0)
			{
				AdvancedDiscountSettingsProvider discountProvider =
					new AdvancedDiscountSettingsProvider(_properties.DbContext);
				discountProvider.SaveAllNew(_advancedDiscountProperties.Settings);

				AdvancedDiscountSettingsChanges discountChange = new AdvancedDiscountSettingsChanges(
					_properties.DbContext);
				discountChange.SetBoardNumber(_properties.Board.Id);
				discountChange.SetDiscountSettings(_advancedDiscountProperties.Settings);
				discountChange.SetDocumentLines(_invoiceDetails.InvoiceDetails);
				discountChange.SetVoucher(_properties.Voucher);
				discountChange.SetDocument(_invoiceDetails.InvoiceHeader);
				discountChange.SetDocumentType(_properties.DocumentType);
				// The already-applied set lives in a static InvoicingHelper field, so it carries
				// over between steps. It is read back after Apply so the field reflects what Apply
				// changed.
				discountChange.SetAlreadyApplied(InvoicingHelper.BodiesWithDiscountsApplied);
				discountChange.SetDiscountUpdaterCallback(
					table => ItemsSelectionWT.GetInstance().UpdateDiscounts(table, _properties.DbContext));

				// Apply must follow every setter. The getters below return its results, which
				// replace the engine's copies.
				discountChange.Apply();
				_properties.Voucher = discountChange.GetVoucher();
				_invoiceDetails.InvoiceHeader = discountChange.GetDocument();
				_invoiceDetails.InvoiceDetails = discountChange.GetDocumentLines();
				InvoicingHelper.BodiesWithDiscountsApplied = discountChange.GetAlreadyApplied();

				// Refresh the discount settings to apply other
				// that may depend on them.
				var header = _invoiceDetails.InvoiceHeader;
				var bodies = _invoiceDetails.InvoiceDetails;
				// The header is passed by ref and the bodies through out, so locals are needed
				// before assigning them back to the invoice details.
				new DocumentBodyBO(_properties.DbContext).GetHeaderAndBodysFromTable(
					_properties.Board.Id, _properties.DocumentType.Id, _properties.DocumentSeries.Id, 
					ref header, out bodies);
				_invoiceDetails.InvoiceHeader = header;
				_invoiceDetails.InvoiceDetails = bodies;

				// Update Items list display status with the other documents.
				if (!_properties.FromExternalDevice || _properties.ContextWindow is ExchangeTableWT)
				{
					DocumentControllerBO documentController = DocumentControllerBO.GetInstance();
					documentController.LoadSentOrders(_invoiceDetails.InvoiceDetails, _properties.DbContext);
					ItemsSelectionWT.GetInstance().dataGridListView.ModifyList(documentController.GetList());
				}
			}

			return response;
		}
	}
}
