/*
 * Invoice step that authorizes the cashier business accounts involved in the payment details and
 * starts their sessions through CashierSalesDocumentHelper. For external device orders it uses the
 * dummy password requester, and a failure throws a translated exception naming the cashier.
 * Otherwise it uses the UI requester, and a failure stops the engine with a warning carrying the
 * helper's error message. Success lets the engine move on to the next step.
 */
using System;
using RalnoRa.BusinessAccountFlow.Authorization;
using RalnoRa.BusinessAccountFlow.CashierSession;
using RalnoRa.BusinessAccountFlow.Operation;
using RalnoRa.BusinessAccountFlow.Utils;
using RalnoRa.Entities;
using static RalnoRa.Utils.Localization;
using XRest.LR_Entity;
using XRest.LR_Entity.InvoiceGeneration;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
	public class AuthorizeAndInitiateCashiersSessionInSale : IInvoiceStep
	{
		private IInvoicingEngine _context;
		private XRestInvoiceProperties _invoiceProperties;
		private CashierSaleOperationProperties _cashierSaleProps;

		public string Identifier => nameof(AuthorizeAndInitiateCashiersSessionInSale);

		public void Setup(IInvoicingEngine context)
		{
			_context = context;
			_invoiceProperties = ((IInvoicePropertiesLoader)_context).GetProperties<XRestInvoiceProperties>();
			_cashierSaleProps = ((IInvoicePropertiesLoader)_context).GetProperties<CashierSaleOperationProperties>();
		}

		public FunctionResponse<InvoiceStepSummary> Execute()
		{
			var response = InvoicingEngineResponses.DefaultSuccess();

			bool fromXdProject = _invoiceProperties.FromXDOrders;
			// The cast to the interface gives the conditional operator a common type for its two
			// branches.
			IBusinessAccountPasswordRequester passwordRequester = fromXdProject ?
				(IBusinessAccountPasswordRequester)
				new DummyBusinessAccountPasswordRequester() :
				new BusinessAccountPasswordUIRequester();

			var helper = new CashierSalesDocumentHelper(_invoiceProperties.DbContext);
			helper.BusinessAccountPasswordRequester = passwordRequester;
			helper.CashierOpeningRequester = new CashierOpeningRequester();

			var cashier = _cashierSaleProps.CashierSaleOperation.BusinessAccount;

			var result = helper.AuthorizeAndInitiateCashiersFrom(_invoiceProperties.InvoicePaymentDetailsList,
				cashier, _invoiceProperties.User);
			if (!result.Success)
			{
				if (fromXdProject)
				{
					// This is not a PropertyLoadingException, so the engine loop does not catch it
					// and it reaches the engine's caller.
					throw new Exception(Language.Translate(46353, cashier.ToString()));
				}
				else
				{
					return InvoicingEngineResponses.StopWithResultResponse(new InvoiceValidationResult
					{
						MessageSeverity = RalnoRa.Framework.MessageImage.Warning,
						MessageTitle = RalnoRa.Utils.Constant.ApplicationName,
						Message = result.GetErrorMessage()
					});
				}
			}

			return response;
		}
	}
}
