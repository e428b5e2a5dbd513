/*
 * Saves the per-line extras of an invoice once its lines exist: attributes, serial numbers,
 * batches and item contract records. Each line is first stamped with the header Guid and then
 * passed through the four savers in a fixed order. They all share the engine's DbContext
 * transaction. Any exception rolls that transaction back, is logged, and goes to
 * LogAndThrowFcontaAnomaly with the header.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Business;
using RalnoRa.BusinessAccountFlow.Operator;
using RalnoRa.BusinessAccountFlow.Operation;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using XRest.LR_Entity.InvoiceGeneration;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
	class SaveExtraDetailsInfo : IInvoiceStep
	{
		#region Fields
		private BoardInvoiceDetails _invoiceDetails;
		private XRestInvoiceProperties _properties;
		#endregion
		public string Identifier
		{
			get
			{
				return "SaveExtraDetailsInfo";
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
				var salesProvider = new SalesDocumentProvider(_properties.DbContext);

				foreach (var body in _invoiceDetails.InvoiceDetails)
				{
					// DocumentGuid must be set first, because SaveBodySerialNumbers copies it into
					// each serial number detail record.
					body.DocumentGuid = _invoiceDetails.InvoiceHeader.Guid;
					SaveBodyAttributes(salesProvider, body);
					SaveBodySerialNumbers(body);
					SaveBodyBatches(salesProvider, body);
					SaveItemContracts(salesProvider, _invoiceDetails.InvoiceHeader, body);
				}
			}
			catch (Exception ex)
			{
				// rollback logging purposes
				_properties.DbContext.RollbackTransaction();
				Log.Write("SaveExtraDetailsInfo was rolled back. Reason below.");
				Log.Write(ex);
				InvoicingEngineExceptions.LogAndThrowFcontaAnomaly(_invoiceDetails.InvoiceHeader);
			}

			return result;
		}

		private void SaveItemContracts(SalesDocumentProvider salesProvider, DocumentHeaderBE documentHeader, DocumentBodyBE body)
		{
			// Contracts are handled only for lines with item type 19, when the ContractTerm module
			// is licensed and the header's entity key is not "0".
			if(body.ItemType == 19 && SolroMex.IsModuleActive(RalnoRa.License.LicenseModules.ContractTerm) && documentHeader.EntityKeyId != "0")
			{

				if (documentHeader.InvoiceType != "NC")
				{
					var itemContractProvider = new ItemContractRecordProvider(_properties.DbContext);
					// The indexer throws if the item key is missing from the global dictionary.
					// Execute's catch turns that into a rollback.
					var item = GlobalVars.GlobalDictionaryItems[body.ItemKeyId];
					var itemContractRecord = new ItemContractRecord(documentHeader.Guid, body.Guid, item, documentHeader.EntityKeyId, 
						documentHeader.CreationDate, body.Quantity);
					itemContractProvider.Save(itemContractRecord);
				}
				else
				{
					// For "NC" documents, contract records are set inactive on the first related
					// document in the global list only. This happens once for each qualifying
					// line.
					if(GlobalVars.GlobalListDocRelations != null && GlobalVars.GlobalListDocRelations.Count > 0)
					{
						var guid = GlobalVars.GlobalListDocRelations[0].Guid;
						var itemContractManager = new ItemContractManager(_properties.DbContext);
						var invoice = salesProvider.Get<SalesDocument>(guid);
						itemContractManager.InactiveItemContractRecord(invoice);
					}
				}
			}
		}

		private static void SaveBodyBatches(RalnoRa.Data.SalesDocumentProvider salesDocumentProvider, DocumentBodyBE body)
		{
			if (body.ItemBatch != null)
			{
				var isSuccess = salesDocumentProvider.SaveBatches(body);

				// The pending batch entry is removed only after a successful save, so a failed
				// save leaves it in the dictionary.
				if (isSuccess && GlobalVars.GlobalDictionaryItemBatchs.ContainsKey(body.Guid))
				{
					GlobalVars.GlobalDictionaryItemBatchs.Remove(body.Guid);
				}
			}
		}
		private void SaveBodySerialNumbers(DocumentBodyBE body)
		{
			if (body.ListItemSerialNumber != null)
			{
				var itemSerialNumberProvider = new ItemSerialNumberProvider(_properties.DbContext);
				var itemSerialNumberDetailProvider = new ItemSerialNumberDetailProvider(_properties.DbContext);

				foreach (var itemSerialNumber in body.ListItemSerialNumber)
				{
					// Related tables are saved at the same time for data integrity
					var itemSerialNumberDetail = new ItemSerialNumberDetail
					{
						DocumentGuid = body.DocumentGuid,
						DetailGuid = body.Guid,
						SerialNumberGuid = itemSerialNumber.Guid,
						SerialNumberType = itemSerialNumber.SerialNumberType.Id
					};
					// The detail row is saved before the serial number record, and the serial
					// number is saved only if the detail save succeeds.
					var success = itemSerialNumberDetailProvider.Save(itemSerialNumberDetail);
					if (success)
					{
						itemSerialNumberProvider.Save(itemSerialNumber, itemSerialNumber.IsNew);
						// The first success removes the line's entry. The ContainsKey check makes
						// later iterations skip the removal.
						if (GlobalVars.GlobalDictionaryItemSerialNumbers.ContainsKey(body.Guid))
						{
							GlobalVars.GlobalDictionaryItemSerialNumbers.Remove(body.Guid);
						}
					}
				}
			}
		}

		private static void SaveBodyAttributes(SalesDocumentProvider salesDocumentProvider, DocumentBodyBE body)
		{
			// The null-conditional skips lines whose AttributesInfo or Attributes is null.
			if (body.AttributesInfo?.Attributes != null)
				salesDocumentProvider.SaveAttributes(body, null, false);
		}
	}
}
