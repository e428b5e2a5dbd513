/*
 * Loads the configuration identified by IniFile.ConfigID through XConfigMemoryHelper and publishes
 * it to the engine as XConfigProperties. GetDocumentCounter and GetTransportationDocumentCode read
 * it in their Setup, so this step must run before them, and XRestInvoiceProperties must already be
 * loaded for its DbContext.
 */
using System;
using RalnoRa.Utils;
using RalnoRa.Data;
using RalnoRa.Entities;
using XRest.LR_Entity.InvoiceGeneration;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
    public class GetXConfig : IInvoiceStep
    {
        private IInvoicingEngine _context;

        public string Identifier => "GetXConfig";

        public void Setup(IInvoicingEngine context)
        {
            _context = context;
        }

        public FunctionResponse<InvoiceStepSummary> Execute()
        {
            FunctionResponse<InvoiceStepSummary> response = InvoicingEngineResponses.DefaultSuccess();
            var configHelper = new XConfigMemoryHelper(_context.GetProperties<XRestInvoiceProperties>().DbContext);
            var config = configHelper.Get(IniFile.ConfigID);

            var configProperties = new XConfigProperties { Object = config };

            _context.SetProperties(configProperties);

            return response;
        }
    }
}
