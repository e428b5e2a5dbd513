/*
 * Registers a new PrintingProperties with printing on and A4 saving off during Setup, so steps
 * that look it up afterwards can read or change these flags. Execute does nothing beyond returning
 * success.
 */
using RalnoRa.Utils;
using RalnoRa.Entities;
using XRest.LR_Entity.InvoiceGeneration;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
    /// <summary>
    /// Setup the printing flags.
    /// </summary>
    public class SetupPrintFlags : IInvoiceStep
    {
        private PrintingProperties _printingProperties;

        public string Identifier
        {
            get { return "SetupPrintFlags"; }
        }

        public void Setup(IInvoicingEngine context)
        {
            _printingProperties = new PrintingProperties();
            _printingProperties.SaveA4Enabled = false;
            _printingProperties.ToPrint = true;
            context.SetProperties(_printingProperties);
        }

        public FunctionResponse<InvoiceStepSummary> Execute()
        {
            var response = InvoicingEngineResponses.DefaultSuccess();
            return response;
        }
    }
}
