/*
 * Stores an MB WAY payment record for the invoice when the header's payment mechanism is "MW" or
 * the static helper marks a pending MB WAY payment. The phone number and transaction id come from
 * that helper. After a successful save, the helper's phone, transaction and flag are cleared so
 * the next invoice does not reuse them.
 */
using RalnoRa;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Entities.SIBS;
using RalnoRa.Framework;
using XRest.LR_Entity.InvoiceGeneration;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
	public class FillTableMbwayPaymentDetails : IInvoiceStep
	{
		private BoardInvoiceDetails _invoiceDetails;
		private XRestInvoiceProperties _properties;
		public string Identifier => "FillTableMbwayPaymentDetails";

		public FunctionResponse<InvoiceStepSummary> Execute()
		{
			var provider = new PaymentMBWayDetailsProvider( _properties.DbContext );
			var model = new PaymentMBWayDetail();
			FunctionResponse<InvoiceStepSummary> result = InvoicingEngineResponses.DefaultSuccess();
			if ( _invoiceDetails.InvoiceHeader.PaymentTypeEntity.PaymentMechanism == "MW" || InvoiceHelperMbwayPaymentDetails.MbWay )
			{
				model.Guid = System.Guid.NewGuid();
				model.PaymentTypeId = _invoiceDetails.InvoiceHeader.PaymentType;
				model.DocumentTypeId = _invoiceDetails.InvoiceHeader.DocumentTypeId;
				model.SerieId = _invoiceDetails.InvoiceHeader.SerieId;
				model.Number = _invoiceDetails.InvoiceHeader.Number;
				model.Date = System.DateTime.Now;
				// When the helper flag is set, the header Total is replaced by the helper amount,
				// so the stored amount and the invoice total match; e.g. a helper Amount of 12.40
				// sets both to 12.40.
				if ( InvoiceHelperMbwayPaymentDetails.MbWay )
				{
					_invoiceDetails.InvoiceHeader.Total = InvoiceHelperMbwayPaymentDetails.Amount;
				}
				model.Amount = _invoiceDetails.InvoiceHeader.Total;
				model.PhoneNumber = InvoiceHelperMbwayPaymentDetails.PhoneNumber;
				model.TransactionId = InvoiceHelperMbwayPaymentDetails.TransactionId;
				model.DocumentGuid = _invoiceDetails.InvoiceHeader.Guid;
				// If the save fails, the helper values stay set and are used again on the next
				// run.
				if ( provider.Save( model, true ) )
				{
					InvoiceHelperMbwayPaymentDetails.PhoneNumber = null;
					InvoiceHelperMbwayPaymentDetails.TransactionId = null;
					InvoiceHelperMbwayPaymentDetails.MbWay = false;
				}
			}

			return result;
		}

		public void Setup( IInvoicingEngine context )
		{
			_invoiceDetails = context.GetProperties<BoardInvoiceDetails>();
			_properties = context.GetProperties<XRestInvoiceProperties>();
		}
	}
}
