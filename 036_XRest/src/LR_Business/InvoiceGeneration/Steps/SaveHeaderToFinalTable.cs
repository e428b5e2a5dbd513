/*
 * Writes the invoice header to the DocumentsHeaders table after stamping it with the client VAT
 * and a SHA1 checksum. If the insert fails, the lines already written to DocumentsBodys are rolled
 * back using TmpDocumentsTables, and the failure is handed to LogAndThrowFcontaAnomaly. Any
 * exception rolls back the shared DbContext transaction and is logged first.
 */
using System;
using System.Text;
using RalnoRa.Business;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Utils;
using XRest.LR_Entity.InvoiceGeneration;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
	public class SaveHeaderToFinalTable : IInvoiceStep
	{
		#region Fields
		private BoardInvoiceDetails _invoiceDetails;
		private XRestInvoiceProperties _properties;
		#endregion
		public string Identifier
		{
			get
			{
				return "SaveHeaderToFinalTable";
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
				_invoiceDetails.InvoiceHeader.ClientVat = SolroMex.ClientVat;
				// The checksum text joins type id, number, series id and client VAT with no
				// separator. For example, type 1, number 42, series S1 and VAT 999 give
				// "142S1999", which is hashed as UTF-8.
				var hashcode = _invoiceDetails.InvoiceHeader.DocumentTypeId.ToString() + _invoiceDetails.InvoiceHeader.Number +
							   _invoiceDetails.InvoiceHeader.SerieId + SolroMex.ClientVat;
				_invoiceDetails.InvoiceHeader.CheckSum = Hash.GetHash(hashcode, Hash.HashType.SHA1, Encoding.UTF8);

				var documentBo = new DocumentHeaderBO(_properties.DbContext);
				// DbInsert signals success by returning 0. Any other value takes the rollback
				// path.
				var success = documentBo.DbInsert(_invoiceDetails.InvoiceHeader, "DocumentsHeaders") == 0;

				if (success is not true)
				{
					var provider = new DocumentBodyProvider(_properties.DbContext);
					// The header insert failed, so the line rows already stored for this header
					// are removed before the anomaly is raised.
					provider.RollBackDocumentBodies("DocumentsBodys", _invoiceDetails.InvoiceHeader, "TmpDocumentsTables");
					InvoicingEngineExceptions.LogAndThrowFcontaAnomaly(_invoiceDetails.InvoiceHeader);
				}
			}
			catch (Exception ex)
			{
				// rollback logging purposes
				_properties.DbContext.RollbackTransaction();
				Log.Write("SaveHeaderToFinalTable was rolled back. Reason below.");
				Log.Write(ex);
				InvoicingEngineExceptions.LogAndThrowFcontaAnomaly(_invoiceDetails.InvoiceHeader);
			}
			return result;
		}
	}
}
