/*
 * Saves every Pix payment detail attached to the invoice's payment entries. Entries with no
 * PixPaymentDetail are skipped, and no provider is created when none qualify.
 */
using System.Linq;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Framework;
using XRest.LR_Entity.InvoiceGeneration;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
	public class SavePixPaymentDetails : IInvoiceStep
	{
		#region Fields
		private BoardInvoiceDetails _invoiceDetails;
		private XRestInvoiceProperties _properties;
		#endregion
		public string Identifier
		{
			get
			{
				return "SavePixPaymentDetails";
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

			// ToList makes the filtered entries a fixed list, and each entry is saved once.
			var pixPaymentDetails = _invoiceDetails.InvoiceHeader.InvoicePaymentDetailsList
				.Where(p => p.PixPaymentDetail != null).ToList();

			if (pixPaymentDetails.Any())
			{
				var provider = new PixPaymentDetailProvider(_properties.DbContext);
				foreach (var pixDetail in pixPaymentDetails)
				{
					provider.Save(pixDetail.PixPaymentDetail, true);
				}
			}
			return result;
		}
	}
}
