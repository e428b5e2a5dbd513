/*
 * Authorizes the sale with TefGateway, waiting on the asynchronous call through
 * MessagePumpParallelWaiter, and stops the engine with an error message when authorization fails.
 * On success, it stores the authorization flow and the authorized transactions in the engine
 * context for later steps, then sets the invoice details there again.
 */
using RalnoRa.Entities;
using RalnoRa.Entities.Brazil.Tef;
using RalnoRa.Framework;
using RalnoRa.Framework.ParallelWaiting;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using XRest.LR_Business.Tef;
using XRest.LR_Entity.InvoiceGeneration;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
    public class ProcessTefTransaction : IInvoiceStep
    {
        private BoardInvoiceDetails _invoiceDetails;
        private XRestInvoiceProperties _properties;
        private IInvoicingEngine _context;

        public string Identifier => nameof(ProcessTefTransaction);

        public void Setup(IInvoicingEngine context)
        {
            _context = context;
            _properties = context.GetProperties<XRestInvoiceProperties>();
            _invoiceDetails = context.GetProperties<BoardInvoiceDetails>();
        }

        public FunctionResponse<InvoiceStepSummary> Execute()
        {
            var authProvider = new TefGateway(_properties.DbContext);
            var authorizationResponse = MessagePumpParallelWaiter.WaitFor(authProvider.AuthorizeSaleAsync(_invoiceDetails.InvoiceHeader));

            if (!authorizationResponse.Success)
            {
                return InvoicingEngineResponses.StopWithResultResponse(new InvoiceValidationResult
                {
                    MessageSeverity = MessageImage.ERROR,
                    MessageTitle = Constant.ApplicationName,
                    Message = authorizationResponse.GetErrorMessage()
                });
            }

            // Later steps can read these by type from the engine context.
            _context.SetProperties(new TefAuthorizationProperties
            {
                AuthorizationFlow = authorizationResponse.AuthorizationFlow,
                AuthorizedTefTransactions = authorizationResponse.AuthorizedTransactions
            });
            
            // The header was handed to the authorization call, so the details are stored in the
            // context again after it.
            _context.SetProperties(_invoiceDetails);
            
            return InvoicingEngineResponses.DefaultSuccess();
        }
    }
}
