/*
 * Removes complement items from the bill in two places. DeleteAllComplementItemsOfTerminal clears
 * them from the temporary documents table for this board and terminal. Then the in-memory detail
 * list drops every line whose ItemType is Complement, so the list matches the table.
 */
using RalnoRa.Business;
using RalnoRa.Entities;
using XRest.LR_Entity.InvoiceGeneration;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
    public class RemoveComplements : IInvoiceStep
    {

        private XRestInvoiceProperties _properties;
        private BoardInvoiceDetails _boardDetails;
        public string Identifier => "RemoveComplements";

        public void Setup(IInvoicingEngine context)
        {
            _properties = context.GetProperties<XRestInvoiceProperties>();
            _boardDetails = context.GetProperties<BoardInvoiceDetails>();
        }

        public FunctionResponse<InvoiceStepSummary> Execute()
        {
            FunctionResponse<InvoiceStepSummary> response = InvoicingEngineResponses.DefaultSuccess();
            DocumentBodyBO documentBodyBO = new DocumentBodyBO(_properties.DbContext);

            documentBodyBO.DeleteAllComplementItemsOfTerminal("TmpDocumentsTables", _properties.Board.Id, _properties.Terminal);

            _boardDetails.InvoiceDetails.RemoveAll(body => body.ItemType == (int)RalnoRa.Utils.ItemType.Complement);
            return response;
        }
    }
}
