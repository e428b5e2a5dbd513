/*
 * Loads the header and body lines of the document open on the current board, for the chosen
 * document type and series, and publishes them to the engine as a new BoardInvoiceDetails. The
 * other steps read that object in their Setup, so this step has to run before them. It also needs
 * DocumentType and DocumentSeries already set on XRestInvoiceProperties.
 */
using System.Collections.Generic;
using RalnoRa.Business;
using RalnoRa.Entities;
using XRest.LR_Entity.InvoiceGeneration;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
    public class GetBoardInvoiceDetails : IInvoiceStep
    {
        private XRestInvoiceProperties _properties;
        private IInvoicingEngine _context;

        public string Identifier => "GetBoardInvoiceDetails";

        public void Setup(IInvoicingEngine context)
        {
            _context = context;
            _properties = context.GetProperties<XRestInvoiceProperties>();
        }

        public FunctionResponse<InvoiceStepSummary> Execute()
        {
            FunctionResponse<InvoiceStepSummary> response = InvoicingEngineResponses.DefaultSuccess();

            var kitchenDetails = new List<DocumentBodyBE>();
            var documentDetails = new List<DocumentBodyBE>();
            var documentHeader = new DocumentHeaderBE();

            // GetHeaderAndBodysFromTable fills the header by ref and returns the invoice lines
            // through out, and it receives the two empty lists that become the cashier and kitchen
            // details.
            new DocumentBodyBO(_properties.DbContext).GetHeaderAndBodysFromTable(_properties.Board.Id, _properties.DocumentType.Id, _properties.DocumentSeries.Id,
                ref documentHeader, out var documentBodys, documentDetails, kitchenDetails);

            var documentDetailsModel = new BoardInvoiceDetails
            {
                InvoiceHeader = documentHeader,
                InvoiceDetails = documentBodys,
                CashierDetails = documentDetails,
                KitchenDetails = kitchenDetails
            };

            _context.SetProperties(documentDetailsModel);

            return response;
        }
    }
}
