/*
 * Fills the invoice header's Obs text. A pending note in GlobalVars.GlobalPaymanyObsString takes
 * precedence over the board's InvoiceObs.
 */
using RalnoRa.Business;
using RalnoRa.Utils;
using RalnoRa.Entities;
using XRest.LR_Entity.InvoiceGeneration;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
    public class SetInvoiceHeaderObs : IInvoiceStep
    {
        private XRestInvoiceProperties _properties;
        private BoardInvoiceDetails _invoiceDetails;

        public string Identifier => "SetInvoiceHeaderObs";

        public void Setup(IInvoicingEngine context)
        {
            _properties = context.GetProperties<XRestInvoiceProperties>();
            _invoiceDetails = context.GetProperties<BoardInvoiceDetails>();
        }

        public FunctionResponse<InvoiceStepSummary> Execute()
        {
            var response = InvoicingEngineResponses.DefaultSuccess();
            // Only an exactly empty string falls back to the board text; a null value takes this
            // branch.
            if (GlobalVars.GlobalPaymanyObsString != "")
            {
                _invoiceDetails.InvoiceHeader.Obs = GlobalVars.GlobalPaymanyObsString;
                // Clearing the shared note once it is used means it reaches one invoice only.
                GlobalVars.GlobalPaymanyObsString = "";
            }
            else
            {
                // The board text is copied as is, including null.
                _invoiceDetails.InvoiceHeader.Obs = _properties.Board.InvoiceObs;
            }
            
            return response;
        }
    }
}
