/*
 * Copies the invoice header's observation, guid, number and entity key into the cashier sale
 * operation. When the helper says the sale is received in the cashier, payment details mapped from
 * the invoice's payment list are placed before the operation's existing sale details. The
 * operation is then set back on the engine so later steps read the updated copy.
 */
using System.Collections.Generic;
using RalnoRa;
using RalnoRa.Business;
using RalnoRa.BusinessAccountFlow.Operation;
using RalnoRa.BusinessAccountFlow.Utils;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using XRest.LR_Entity.InvoiceGeneration;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
	public class FillCashierSaleDetailsAndDocumentProperties : IInvoiceStep
	{
		private XRestInvoiceProperties _invoiceProperties;
		private BoardInvoiceDetails _boardInvoiceDetails;
		private IInvoicingEngine _context;
		private CashierSaleOperationProperties _cashierSaleOperationProps;

		public string Identifier => "FillCashierSaleDetailsAndDocumentProperties";

		public void Setup( IInvoicingEngine context )
		{
			_context = context;
			_invoiceProperties = context.GetProperties<XRestInvoiceProperties>();
			_boardInvoiceDetails = context.GetProperties<BoardInvoiceDetails>();
			_cashierSaleOperationProps = context.GetProperties<CashierSaleOperationProperties>();
		}

		public FunctionResponse<InvoiceStepSummary> Execute()
		{
			FunctionResponse<InvoiceStepSummary> result = InvoicingEngineResponses.DefaultSuccess();

			_cashierSaleOperationProps.CashierSaleOperation.SaleObservation = _boardInvoiceDetails.InvoiceHeader.Obs;
			_cashierSaleOperationProps.CashierSaleOperation.DocumentGuid = _boardInvoiceDetails.InvoiceHeader.Guid;
			_cashierSaleOperationProps.CashierSaleOperation.DocumentNumber = _boardInvoiceDetails.InvoiceHeader.Number;
			_cashierSaleOperationProps.CashierSaleOperation.EntityKeyId = _boardInvoiceDetails.InvoiceHeader.EntityKeyId;

			FillCashierSaleDetailsWithInvoicePaymentDetails( _cashierSaleOperationProps.CashierSaleOperation );

			_context.SetProperties( _cashierSaleOperationProps );

			return result;
		}

		private void FillCashierSaleDetailsWithInvoicePaymentDetails( CashierSalesDocumentOperation cashierSaleOp )
		{
			var helper = new CashierSalesDocumentHelper( _invoiceProperties.DbContext );
			// The header fields above are copied even when this returns early; only the sale
			// details are left untouched.
			if ( !helper.ShouldReceiveSaleInCashier( _boardInvoiceDetails.InvoiceHeader ) )
			{
				return;
			}

			var paymentDetails = SaleOperationMapping.ToCashierSaleDetails(
					_invoiceProperties.InvoicePaymentDetailsList,
					cashierSaleOp );
			var existingDetails = cashierSaleOp.SaleDetails;
			// Sized for both lists; payments come first, e.g. payments p1, p2 and existing e1 give
			// [p1, p2, e1].
			var saleDetails = new List<CashierSaleDetail>( paymentDetails.Count + existingDetails.Count );
			saleDetails.AddRange( paymentDetails );
			saleDetails.AddRange( existingDetails );
			cashierSaleOp.SaleDetails = saleDetails;
		}
	}
}
