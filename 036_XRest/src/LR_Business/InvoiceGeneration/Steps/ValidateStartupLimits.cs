/*
 * Invoice step for sales limits: when a fiscal sale's net total is reported as above the startup
 * limit, it asks the user a yes/no question. A No answer stops invoicing, and a Yes answer turns
 * consultation mode off and continues.
 */
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using XRest.LR_Entity.InvoiceGeneration;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
    public class ValidateStartupLimits: IInvoiceStep
    {
        private XRestInvoiceProperties _properties;
        private BoardInvoiceDetails _boardDetails;
        private IInvoicingEngine _context;

        public string Identifier => "ValidateStartupLimits";
        
        public void Setup(IInvoicingEngine context)
        {
            _context = context;
            _properties = context.GetProperties<XRestInvoiceProperties>();
            _boardDetails = context.GetProperties<LR_Entity.InvoiceGeneration.BoardInvoiceDetails>();
        }
        
        public FunctionResponse<InvoiceStepSummary> Execute()
        {
            var determinationResponse = InvoicingEngineResponses.DefaultSuccess();
            
            // Non-fiscal documents, and totals that SolroMex.IsStartupSalesAboveLimit does not
            // report as above the limit, pass without any prompt.
            if (!_properties.DocumentType.IsFiscalSaleDocument() || !SolroMex.IsStartupSalesAboveLimit(_boardDetails.InvoiceHeader.TotalNetAmount))
            {
                return determinationResponse;
            }
            
            // No, which is also the default result passed to the dialog, stops invoicing without
            // an error. Otherwise ActivateConsultationMode(false) runs and the invoice continues.
            if (MessageDispatcher.Show(Language.Translate(37925), Language.Translate(37299), MessageButton.YesNo, MessageImage.Question, MessageResult.No) == MessageResult.No)
            {
                return InvoicingEngineResponses.StopWithNoErrorResponse();
            }
                    
            GlobalVars.ActivateConsultationMode(false);
            
            return determinationResponse;
        }
    }
}
