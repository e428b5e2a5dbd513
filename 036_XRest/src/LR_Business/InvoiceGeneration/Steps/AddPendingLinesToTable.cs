/*
 * Invoice step that reads the shared invoice properties and configuration in Setup and uses them
 * in Execute to handle the board's pending item lines. It does nothing for pre-payment
 * consumption, or when the terminal's temporary body table holds no documents for the board.
 * Otherwise it calls ENVIA on the item selection window. Unless the sale comes from external
 * device orders, it then reloads the sent orders into that window's list.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;
using XRest.LR_Entity.InvoiceGeneration;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
	public class AddPendingLinesToTable : IInvoiceStep
	{
		private XRestInvoiceProperties _properties;
		private XConfigBE _xConfigBe;

		public string Identifier => nameof(AddPendingLinesToTable);

		public void Setup(IInvoicingEngine context)
		{
			// Setup must run before Execute. The cast requires the engine to also implement
			// IInvoicePropertiesLoader, as XRestInvoicingEngine does.
			_properties = ((IInvoicePropertiesLoader)context).GetProperties<XRestInvoiceProperties>();
			_xConfigBe = ((IInvoicePropertiesLoader)context).GetProperties<XConfigProperties>().Object;
		}

		public FunctionResponse<InvoiceStepSummary> Execute()
		{
			var response = InvoicingEngineResponses.DefaultSuccess();

			if (_properties.PrePaymentConsumption)
				return response;

			if (new DocumentBodyBO(_properties.DbContext)
				.CountTableDocuments("TmpDocumentsBodys" + IniFile.Terminal, _properties.Board.Id) == 0)
			{
				return response;
			}

			var selectionWt = ItemsSelectionWT.GetInstance();
			selectionWt.ENVIA(_properties.DbContext, _properties.Board.Id, _properties.User.Id, 
				true, _properties.FromExternalDevice, _properties.Terminal, _xConfigBe);

			if (!_properties.FromXDOrders)
			{
				var documentProvider = new SalesDocumentProvider(_properties.DbContext);
				List<DocumentBodyBE> listBodyBe = DocumentBodyBO.GetInstance()
												.GetDocumentsBodyMountList(
													documentProvider.GetAllTableDocuments("TmpDocumentsTables", _properties.Board.Id, false));
				selectionWt.documentController.LoadSentOrders(listBodyBe, _properties.DbContext);
				selectionWt.dataGridListView.ModifyList(selectionWt.documentController.GetList());
			}

			return response;
		}
	}
}
