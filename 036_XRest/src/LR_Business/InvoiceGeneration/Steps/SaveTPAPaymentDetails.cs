/*
 * Saves the TPA payment detail of each invoice payment entry. Null entries and entries without a
 * detail are skipped. Any exception rolls back the shared DbContext transaction, is logged, and is
 * handed to LogAndThrowFcontaAnomaly with the header.
 */
using System;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using XRest.LR_Entity.InvoiceGeneration;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
	class SaveTPAPaymentDetails : IInvoiceStep
	{
		#region Fields
		private BoardInvoiceDetails _invoiceDetails;
		private XRestInvoiceProperties _properties;
		#endregion
		public string Identifier
		{
			get
			{
				return "SaveTPAPaymentDetails";
			}
		}

		public void Setup(IInvoicingEngine context)
		{
			_invoiceDetails = context.GetProperties<BoardInvoiceDetails>();
			_properties = context.GetProperties<XRestInvoiceProperties>();
		}

		public FunctionResponse<InvoiceStepSummary> Execute()
		{
			var result = InvoicingEngineResponses.DefaultSuccess();

			try
			{
				var tpaProvider = new RalnoRa.Data.TPAPaymentDetailProvider(_properties.DbContext);

				foreach (var payment in _invoiceDetails.InvoiceHeader.InvoicePaymentDetailsList)
				{
					// Both the entry and its TPAPaymentDetail are checked, so null items in the
					// payment list are tolerated.
					if (payment != null && payment.TPAPaymentDetail != null)
					{
						tpaProvider.Save(payment.TPAPaymentDetail, true);
					}
				}
			}
			catch (Exception ex)
			{
				// rollback logging purposes
				_properties.DbContext.RollbackTransaction();
				Log.Write("SaveTPAPaymentDetails was rolled back. Reason below.");
				Log.Write(ex);
				InvoicingEngineExceptions.LogAndThrowFcontaAnomaly(_invoiceDetails.InvoiceHeader);
			}

			return result;
		}
	}
}
