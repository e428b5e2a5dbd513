/*
 * When MainWindow.GlobalReEditSaleZoneAreaObjectId is above zero, deletes the stored document
 * matching the counter number, series id and document type id. Body rows go first, then header
 * rows, in one command on the invoice DbContext, followed by the ledger entries for the same three
 * identifiers through BusinessAccountLedgerProvider. Otherwise nothing is deleted, and either way
 * the default success is returned unless a call throws.
 */
using System;
using RalnoRa.Data;
using XRest.LR_Entity.InvoiceGeneration;
using RalnoRa.Entities;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
    public class DeleteExistingDbDocumentForAlterDoc : IInvoiceStep
    {
        XRestInvoiceProperties _properties;
        InvoiceCounterProperties _counterProperties;

        public string Identifier
        {
            get { return "DeleteExistingDbDocumentForAlterDoc"; }
        }

        public void Setup(IInvoicingEngine context)
        {
            _properties = context.GetProperties<XRestInvoiceProperties>();
            _counterProperties = context.GetProperties<InvoiceCounterProperties>();
        }

        public FunctionResponse<InvoiceStepSummary> Execute()
        {
            FunctionResponse<InvoiceStepSummary> response = InvoicingEngineResponses.DefaultSuccess();

            var provider = new BusinessAccountLedgerProvider(_properties.DbContext);

            //apaga documento caso estejamos na area correcta do menu
            if (MainWindow.GlobalReEditSaleZoneAreaObjectId > 0)
            {
                // Both statements filter on the same three values, and the body rows are deleted
                // before their headers in the same batch.
                string delete = @"delete from <<TABLEBODYS>>
                    where 
                    Number = " + _counterProperties.Counter.Counter.ToString() + @" and 
                    SerieId = " + _properties.DocumentSeries.Id.ToString() + @" and
                    DocumentTypeId = " + _properties.DocumentType.Id.ToString() + @";
                    delete from <<TABLEHEADERS>>
                    where 
                    Number = " + _counterProperties.Counter.Counter.ToString() + @" and 
                    SerieId = " + _properties.DocumentSeries.Id.ToString() + @" and
                    DocumentTypeId = " + _properties.DocumentType.Id.ToString() + @";";

                // The placeholders are replaced with the DocumentsBodys and DocumentsHeaders table
                // names before the command runs.
                delete = delete.Replace("<<TABLEBODYS>>", "DocumentsBodys");
                delete = delete.Replace("<<TABLEHEADERS>>", "DocumentsHeaders");

                _properties.DbContext.ExecuteCommand(delete);
                
                // Ledger entries are removed with the same type, series and number used for the
                // SQL delete.
                provider.DeleteByDocumentIdentifiers(_properties.DocumentType.Id, _properties.DocumentSeries.Id, _counterProperties.Counter.Counter);
            }

            return response;
        }
    }
}
