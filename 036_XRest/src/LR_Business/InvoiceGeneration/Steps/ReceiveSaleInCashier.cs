/*
 * Saves the cashier sale operation from the engine context with CashierSalesDocumentOperator once
 * the invoice is paid. A sale with no details is skipped. A failed save rolls back the database
 * transaction and stops the engine with a warning. An exception also rolls back, is logged, and
 * goes to InvoicingEngineExceptions.LogAndThrowFcontaAnomaly.
 */
using RalnoRa.BusinessAccountFlow.Operation;
using RalnoRa.BusinessAccountFlow.Operator;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using XRest.LR_Entity.InvoiceGeneration;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
    public class ReceiveSaleInCashier : IInvoiceStep
    {
        private XRestInvoiceProperties _invoiceProperties;
        private CashierSaleOperationProperties _cashierSalesOperationProperties;
        private BoardInvoiceDetails _invoiceDetails;
        private IInvoicingEngine _context;

        public string Identifier => nameof(ReceiveSaleInCashier);

        public void Setup(IInvoicingEngine context)
        {
            _invoiceProperties = context.GetProperties<XRestInvoiceProperties>();
            _cashierSalesOperationProperties = context.GetProperties<CashierSaleOperationProperties>();
            _invoiceDetails = context.GetProperties<BoardInvoiceDetails>();
            _context = context;
        }

        public FunctionResponse<InvoiceStepSummary> Execute()
        {
            var response = InvoicingEngineResponses.DefaultSuccess();
            var cashierSaleCommand = _cashierSalesOperationProperties.CashierSaleOperation;
            // Null and empty sale details both return success without touching the database.
            if (cashierSaleCommand.SaleDetails is null or { Count: 0 })
            {
                return response;
            }

            var operationManager = new CashierSalesDocumentOperator(_invoiceProperties.DbContext);
            try
            {
                var operationResponse = operationManager.SaveBusinessAccountFlowOperation(cashierSaleCommand);
                // A null response counts as success; only an explicit Success of false rolls back
                // and stops.
                if (operationResponse is { Success: false })
                {
                    _invoiceProperties.DbContext.RollbackTransaction();
                    return InvoicingEngineResponses.StopWithResultResponse(new InvoiceValidationResult
                    {
                        MessageSeverity = MessageImage.WARNING,
                        MessageTitle = Constant.ApplicationName,
                        Message = operationResponse.GetErrorMessage() ?? Language.Translate(10161)
                    });
                }
            }
            catch (System.Exception ex)
            {
                _invoiceProperties.DbContext.RollbackTransaction();
                Log.Write("ReceiveSaleInCashier was rolled back. Reason below.");
                Log.Write(ex);
                // The success return below is reached after an exception only if this call
                // returns.
                InvoicingEngineExceptions.LogAndThrowFcontaAnomaly(_invoiceDetails.InvoiceHeader);
            }

            return response;
        }
    }
}
