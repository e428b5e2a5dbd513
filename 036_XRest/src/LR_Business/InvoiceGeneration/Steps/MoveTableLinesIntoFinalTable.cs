/*
 * Moves the board's lines out of the working table once the invoice is written. A payment-only
 * invoice, meaning one with cashier details and no item lines, has its table lines for this board
 * and terminal deleted. Any other invoice has its bodies moved into "DocumentsBodys" for the
 * header and document type. A false result from the move, or any exception, ends in
 * LogAndThrowFcontaAnomaly for the header; the exception path rolls back the transaction first.
 */
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.License;
using RalnoRa.Utils;
using XRest.LR_Entity.InvoiceGeneration;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
    public class MoveTableLinesIntoFinalTable : IInvoiceStep
    {
        private BoardInvoiceDetails _invoiceDetails;
        private XRestInvoiceProperties _properties;
        private XConfigProperties _xconfig;

        public string Identifier => "MoveTableLinesIntoFinalTable";

        public void Setup(IInvoicingEngine context)
        {
            _properties = context.GetProperties<XRestInvoiceProperties>();
            _invoiceDetails = context.GetProperties<BoardInvoiceDetails>();
            _xconfig = context.GetProperties<XConfigProperties>();
        }

        public FunctionResponse<InvoiceStepSummary> Execute()
        {
            var response = InvoicingEngineResponses.DefaultSuccess();


            try
            {
                if (_invoiceDetails.CashierDetails != null && _invoiceDetails.CashierDetails.Count > 0 &&
                    _invoiceDetails.InvoiceDetails.Count == 0)
                {
                    //if only payment documents, remove table lines and move on
                    var bodyProvider = new DocumentBodyProvider(_properties.DbContext);
                    // Deletion is scoped by board id and IniFile.Terminal, and the step then
                    // returns success without moving any bodies.
                    bodyProvider.DeleteTableLines(_properties.Board.Id, IniFile.Terminal);
                    return response;
                }

                var bodyProvider2 = new DocumentBodyProvider(_properties.DbContext);

                var success = bodyProvider2.MoveBodiesToFinalTable(_invoiceDetails.InvoiceHeader, "DocumentsBodys", _properties.DocumentType);

                if (!success)
                    InvoicingEngineExceptions.LogAndThrowFcontaAnomaly(_invoiceDetails.InvoiceHeader);
            }
            catch (System.Exception ex)
            {
                // The rollback comes before logging, so pending writes are undone before the
                // anomaly is reported.
                _properties.DbContext.RollbackTransaction();
                Log.Write("MoveTableLinesIntoFinalTable was rolled back. Reason below.");
                Log.Write(ex);
                InvoicingEngineExceptions.LogAndThrowFcontaAnomaly(_invoiceDetails.InvoiceHeader);
            }

            return response;
        }
    }
}
