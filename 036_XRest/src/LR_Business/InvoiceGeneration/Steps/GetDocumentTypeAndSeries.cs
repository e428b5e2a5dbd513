/*
 * Chooses the document type and series for the invoice. A re-edit, detected here by
 * GlobalReEditDocumentNumber above zero, looks them up by the stored ids; any other sale asks
 * DocumentControllerBO which ones apply to the board and user.
 */
using RalnoRa.Entities;
using XRest.LR_Entity.InvoiceGeneration;
using RalnoRa.Business;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
    public class GetDocumentTypeAndSeries : IInvoiceStep
    {
        private XRestInvoiceProperties _properties;

        public string Identifier => "GetDocumentTypeAndSeries";

        public void Setup(IInvoicingEngine context)
        {
            _properties = context.GetProperties<XRestInvoiceProperties>();
        }

        public FunctionResponse<InvoiceStepSummary> Execute()
        {
            var response = InvoicingEngineResponses.DefaultSuccess();
            XConfigDocumentsTypesBE documentType;
            XConfigDocumentsSeriesBE documentSerie;

            if (MainWindow.GlobalReEditDocumentNumber > 0)
            {
                DocumentControllerBO.GetInstance()
                    .GetDocumentTypeAndSerieObjectsById(MainWindow.GlobalReEditDocumentTypeId, out documentType,
                        MainWindow.GlobalReEditDocumentSerieId, out documentSerie);
            }
            else
            {
                 DocumentControllerBO.GetInstance()
                    .GetDocumentTypeAndSerieObjectsToApply(_properties.Board, _properties.User, out documentType, out documentSerie);
            }

            // Values already set on the properties take precedence, so a caller that fixes the
            // type or series beforehand keeps it and the looked-up object is dropped.
            _properties.DocumentType = _properties.DocumentType ?? documentType;
            _properties.DocumentSeries = _properties.DocumentSeries ?? documentSerie;

            return response;
        }
    }
}
