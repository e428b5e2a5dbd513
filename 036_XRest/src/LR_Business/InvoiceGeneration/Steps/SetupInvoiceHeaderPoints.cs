/*
 * Works out loyalty points for the invoice and stores them both on the header and on a
 * SalesDocument built from the header and its lines. Points are reset to zero first, so a document
 * that fails the checks carries 0 rather than an earlier value. Setup must run before Execute,
 * which reads the shared invoice and property objects.
 */
using RalnoRa.Entities;
using RalnoRa.GC.Widgets;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using XRest.LR_Entity.InvoiceGeneration;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
    /// <summary>
    /// Sets up the invoice header points.
    /// </summary>
    public class SetupInvoiceHeaderPoints : IInvoiceStep
    {
        private BoardInvoiceDetails _invoiceDetails;
        private XRestInvoiceProperties _properties;

        public string Identifier
        {
            get { return "SetupInvoiceHeaderPoints"; }
        }

        public void Setup(IInvoicingEngine context)
        {
            _properties = context.GetProperties<XRestInvoiceProperties>();
            _invoiceDetails = context.GetProperties<XRest.LR_Entity.InvoiceGeneration.BoardInvoiceDetails>();
        }

        public FunctionResponse<InvoiceStepSummary> Execute()
        {
            var response = InvoicingEngineResponses.DefaultSuccess();

            _invoiceDetails.InvoiceHeader.Points = 0.0M;
            // Points are computed only when a points configuration exists and the customer key is
            // anything other than "0".
            if (InvoicingHelper.PointsManager.HasPointsConfig() && _properties.Customer.KeyId != "0")
            {
                // Only types FS, VD, FT and FR earn points. For any other type, PointsDocument is
                // left as it was.
                if (_properties.DocumentType.InvoiceType == "FS" || _properties.DocumentType.InvoiceType == "VD" || _properties.DocumentType.InvoiceType == "FT" || _properties.DocumentType.InvoiceType == "FR")
                {
                    var salesDoc = new RalnoRa.Data.SalesDocumentProvider(_properties.DbContext).BuildFromOldEntities<SalesDocument>(_invoiceDetails.InvoiceHeader, _invoiceDetails.InvoiceDetails);
                    if(salesDoc != null){
                        _invoiceDetails.InvoiceHeader.Points = InvoicingHelper.PointsManager.GetPoints(salesDoc);
                        salesDoc.Points = _invoiceDetails.InvoiceHeader.Points;  /* The built document keeps the same points as the header */
                    }
                    // PointsDocument is assigned even when the build returned null, so for these
                    // types it can end up null.
                    _invoiceDetails.PointsDocument = salesDoc;
                }
            }

            return response;
        }
    }
}
