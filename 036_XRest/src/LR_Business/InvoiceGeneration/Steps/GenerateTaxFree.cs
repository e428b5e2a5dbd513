/*
 * Copies the customer identification from the global MainWindow.GlobalDocumentExtraInfo onto the
 * saved document's extra data. It then asks TaxFreeManager to generate the tax-free record for the
 * eligible invoice lines. This runs only when that global object is set and the sale did not come
 * from an external device; otherwise Execute just returns the default success. BoardInvoiceDetails
 * must already be loaded, because the header Guid keys both the extra-data lookup and the update.
 */
using System;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;
using RalnoRa.Business;
using XRest.LR_Entity.InvoiceGeneration;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
    public class GenerateTaxFree : IInvoiceStep
    {
        private XRestInvoiceProperties _properties;
        private BoardInvoiceDetails _invoiceDetails;
        public string Identifier => "GenerateTaxFree";

        public void Setup(IInvoicingEngine context)
        {
            _properties = context.GetProperties<XRestInvoiceProperties>();
            _invoiceDetails = context.GetProperties<BoardInvoiceDetails>();
        }

        public FunctionResponse<InvoiceStepSummary> Execute()
        {
            FunctionResponse<InvoiceStepSummary> response = InvoicingEngineResponses.DefaultSuccess();

            if (MainWindow.GlobalDocumentExtraInfo != null && !_properties.FromExternalDevice)
            {
                var salesDocumentProvider = new SalesDocumentProvider(_properties.DbContext);

                // A failure while reading or writing the extra data is only logged, so tax-free
                // generation below still runs with whatever extra data was stored.
                try
                {
                    var documentExtraInfo = salesDocumentProvider.GetExtraInfo(_invoiceDetails.InvoiceHeader.Guid);

                    documentExtraInfo.CustomerIdentificationNumber = MainWindow.GlobalDocumentExtraInfo.CustomerIdentificationNumber;
                    documentExtraInfo.CustomerIdentificationIssuerCountry = MainWindow.GlobalDocumentExtraInfo.CustomerIdentificationIssuerCountry;
                    documentExtraInfo.CustomerResidenceCountry = MainWindow.GlobalDocumentExtraInfo.CustomerResidenceCountry;
                    documentExtraInfo.CustomerBirthDate = MainWindow.GlobalDocumentExtraInfo.CustomerBirthDate;

                    salesDocumentProvider.InsertOrUpdateHeaderExtraData(_invoiceDetails.InvoiceHeader.Guid, documentExtraInfo);
                }
                catch (Exception ex)
                {
                    RalnoRa.Utils.Log.Write(ex);
                }

                var taxFreeSettings = new TaxFreeSettings();
                // ConfigProvider fills the new TaxFreeSettings instance in place before it is
                // passed to GenerateTaxFree.
                new ConfigProvider(_properties.DbContext).Get(taxFreeSettings);
                var taxFreeManager = new TaxFreeManager(_properties.DbContext);
                taxFreeManager.GenerateTaxFree(_invoiceDetails.InvoiceHeader, taxFreeManager.GetEligibleProducts(_invoiceDetails.InvoiceDetails), MainWindow.GlobalDocumentExtraInfo.InvoiceEntity, 
                    MainWindow.GlobalDocumentExtraInfo, taxFreeSettings);
            }

            return response;
        }
    }
}
