/*
 * Records a prepaid card top-up as a cashier operation. It runs only when a prepaid-card discount
 * series is active and the advanced non-fiscal total exceeds the document total. It replaces the
 * shared CashierSaleOperation's details with two movements: the document total, and the excess
 * over it. It saves them through the business account flow and prints the movement carrying the
 * non-fiscal comment. A failed save stops the engine with an error message instead of throwing.
 */
using System.Linq;
using RalnoRa.Business;
using RalnoRa.BusinessAccountFlow.Authorization;
using RalnoRa.BusinessAccountFlow.Operation;
using RalnoRa.BusinessAccountFlow.Operator;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using XRest.LR_Entity.InvoiceGeneration;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
	public class SavePrepaidCardsToCashier : IInvoiceStep
	{
		#region Fields
		private AdvanceForTableProperties _upfront;
		private BoardInvoiceDetails _invoiceDetails;
		private SeriesDiscountProperties _seriesDiscountProperties;
		private XRestInvoiceProperties _properties;
		private XConfigProperties _xConfigProperties;
		private CashierSaleOperationProperties _cashierSaleProps;
		#endregion
		public string Identifier
		{
			get
			{
				return "SavePrepaidCardsToCashier";
			}
		}

		public void Setup(IInvoicingEngine context)
		{
			_upfront = context.GetProperties<AdvanceForTableProperties>();
			_invoiceDetails = context.GetProperties<BoardInvoiceDetails>();
			_seriesDiscountProperties = context.GetProperties<SeriesDiscountProperties>();
			_properties = context.GetProperties<XRestInvoiceProperties>();
			_xConfigProperties = context.GetProperties<XConfigProperties>();
			_cashierSaleProps = context.GetProperties<CashierSaleOperationProperties>();
		}

		public FunctionResponse<InvoiceStepSummary> Execute()
		{
			var result = InvoicingEngineResponses.DefaultSuccess();


			if (_seriesDiscountProperties.DiscountSeries != null
				&& _seriesDiscountProperties.DiscountSeries.SerieType == SeriesDiscountType.PrepaidCard
				&& (_upfront.AdvancedNonFiscalTotal - DocumentControllerBO.GetInstance().Total) > 0)
			{
				var operation = _cashierSaleProps.CashierSaleOperation;

				// Clear drops any details already on the shared operation, so only the two
				// movements below are saved.
				operation.SaleDetails.Clear();

				// First shared operation
				operation.SaleDetails.Add(new CashierSaleDetail()
				{
					Amount = DocumentControllerBO.GetInstance().Total,
					MovementType = CashierMovementType.BusinessInAccount,
					Payment = _invoiceDetails.InvoiceHeader.PaymentTypeEntity,
					Comment = Language.Translate(44519) //Carregamento de Cartão Pré-Pago
				});



				// Second movement - Cartão pré-pago
				var advancedNonFiscalComment = Language.Translate(40087);
				operation.SaleDetails.Add(new CashierSaleDetail()
				{
					Amount = _upfront.AdvancedNonFiscalTotal - DocumentControllerBO.GetInstance().Total,
					MovementType = CashierMovementType.BusinessInAccount,
					Payment = _invoiceDetails.InvoiceHeader.PaymentTypeEntity,
					Comment = advancedNonFiscalComment
				});

				var salesOperator = new CashierSalesDocumentOperator(_properties.DbContext);
				// This requester lets the save ask for a business account password through the UI.
				salesOperator.BusinessAccountPasswordRequester = new BusinessAccountPasswordUIRequester();

				var pubResult = salesOperator.SaveBusinessAccountFlowOperation(operation);
                if(pubResult.Success is not true)
                {
					return ThrowInvoicingEngineControlledExceptionOnFailure(pubResult);
				}
				
				//Printing PubOperation as soon after successed saving 
				XCPrintSystem.PrintFunctionCAIXA(pubResult.PrincipalOperationResult.FirstOrDefault(x => x.Comments.Equals(advancedNonFiscalComment)));
			}
			return result;
		}

		/// <summary>
		/// This returns a stop response rather than throwing. A null or successful response gives
		/// the default success.
		/// </summary>
		private FunctionResponse<InvoiceStepSummary> ThrowInvoicingEngineControlledExceptionOnFailure(FunctionResponse functionResponse)
		{
			if (functionResponse != null && !functionResponse.Success)
			{
				return InvoicingEngineResponses.StopWithResultResponse(new InvoiceValidationResult
				{
					MessageSeverity = MessageImage.Error,
					MessageTitle = Constant.ApplicationName,
					Message = functionResponse.GetErrorMessage() ?? Language.Translate(10161) //"Erro em dispositivos."
				});
			}
			return InvoicingEngineResponses.DefaultSuccess();
		}
	}
}
