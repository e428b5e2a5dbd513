/*
 * Saves the invoice's points document to the entity points ledger. Nothing is saved when no points
 * document was built or when the header's Points is exactly zero; a negative points value is still
 * saved.
 */
using RalnoRa.Data;
using RalnoRa.Entities;
using XRest.LR_Entity.InvoiceGeneration;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
    public class SaveDocumentPoints: IInvoiceStep
    {
        private BoardInvoiceDetails _invoiceDetails;
        private XRestInvoiceProperties _properties;
        public string Identifier => "SaveDocumentPoints";

        public void Setup(IInvoicingEngine context)
        {
            _invoiceDetails = context.GetProperties<BoardInvoiceDetails>();
            _properties = context.GetProperties<XRestInvoiceProperties>();
        }

        public FunctionResponse<InvoiceStepSummary> Execute()
        {
            FunctionResponse<InvoiceStepSummary> response = InvoicingEngineResponses.DefaultSuccess();
            if (_invoiceDetails.PointsDocument != null && _invoiceDetails.InvoiceHeader.Points != decimal.Zero)
            {
                new EntityPointsLedgerProvider(_properties.DbContext).Save(_invoiceDetails.PointsDocument);
            }
            return response;
        }
    }
}
