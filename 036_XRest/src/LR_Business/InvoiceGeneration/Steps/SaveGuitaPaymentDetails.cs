/*
 * Records a "GA" payment for the invoice. It reads a transaction id, an amount and a flag held
 * statically in InvoiceHelperGuitaPaymentDetails. It builds a PaymentGuitaDetail tied to the
 * invoice header, saves it, and clears the static transaction id and flag only when the save
 * succeeds.
 */
using System;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Entities.Guita;
using RalnoRa.Framework;
using XRest.LR_Entity.InvoiceGeneration;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
	public class SaveGuitaPaymentDetails : IInvoiceStep
	{
		#region Fields
		private BoardInvoiceDetails _invoiceDetails;
		private XRestInvoiceProperties _properties;
		#endregion
		public string Identifier
		{
			get
			{
				return "SaveGuitaPaymentDetails";
			}
		}

		public FunctionResponse<InvoiceStepSummary> Execute()
		{
			var result = InvoicingEngineResponses.DefaultSuccess();

			// Find returns the first payment entry with mechanism "GA", or null, so only one entry
			// can receive a detail.
			var invoicePaymentDetails = 
				_invoiceDetails.InvoiceHeader.InvoicePaymentDetailsList
				.Find(p => p.PaymentMechanism == "GA");

			if(invoicePaymentDetails != null && InvoiceHelperGuitaPaymentDetails.IsGuitaPayment)
			{
				var guitaPaymentDetailProvider = new GuitaPaymentDetailProvider(_properties.DbContext);

				// The detail is attached to the payment entry before saving, so it stays attached
				// even if the save fails.
				invoicePaymentDetails.PaymentGuitaDetail = new PaymentGuitaDetail()
				{
					Guid = Guid.NewGuid(),
					DocumentGuid = _invoiceDetails.InvoiceHeader.Guid,
					TransactionId = InvoiceHelperGuitaPaymentDetails.TransactionId,
					DocumentNumber = _invoiceDetails.InvoiceHeader.Number,
					DocumentSerieId = _invoiceDetails.InvoiceHeader.SerieId,
					DocumentTypeId = _invoiceDetails.InvoiceHeader.DocumentTypeId,
					Amount = InvoiceHelperGuitaPaymentDetails.Amount
				};

				if(guitaPaymentDetailProvider.Save(invoicePaymentDetails.PaymentGuitaDetail))
				{
					// On failure the static values are kept. A later run of this step still sees
					// IsGuitaPayment as true.
					ResetGuitaPaymentDetails();
				}
			}
			return result;
		}

		private void ResetGuitaPaymentDetails()
		{
			// Amount is not reset here; only the transaction id and the flag are.
			InvoiceHelperGuitaPaymentDetails.TransactionId = Guid.Empty;
			InvoiceHelperGuitaPaymentDetails.IsGuitaPayment = false;
		}

		public void Setup(IInvoicingEngine context)
		{
			_invoiceDetails = context.GetProperties<BoardInvoiceDetails>();
			_properties = context.GetProperties<XRestInvoiceProperties>();
		}
	}
}
