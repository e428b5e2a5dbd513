/*
 * Copies the board's SubTotalReference onto the invoice header, overwriting whatever the header
 * held. Execute reads the properties and invoice details that Setup loads from the engine, so
 * Setup must run first.
 */
using RalnoRa.Business;
using RalnoRa.Utils;
using RalnoRa.Entities;
using static RalnoRa.Utils.Localization;
using XRest.LR_Entity.InvoiceGeneration;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
    public class SetInvoiceHeaderSubTotalReferenceFromTable : IInvoiceStep
    {
        private XRestInvoiceProperties _properties;
        private BoardInvoiceDetails _invoiceDetails;

        public string Identifier => "SetInvoiceHeaderSubTotalReferenceFromTable";

        public void Setup(IInvoicingEngine context)
        {
            _properties = context.GetProperties<XRestInvoiceProperties>();
            _invoiceDetails = context.GetProperties<BoardInvoiceDetails>();
        }

        public FunctionResponse<InvoiceStepSummary> Execute()
        {
            var response = InvoicingEngineResponses.DefaultSuccess();
            // No check is made, so a null reference on the board gives a null on the header.
            _invoiceDetails.InvoiceHeader.SubTotalReference = _properties.Board.SubTotalReference;
            return response;
        }
    }
}
