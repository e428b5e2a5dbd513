/*
 * Closes the delivery account tied to the invoice by passing the new header's number, document
 * type, series and total to a callback held by the items selection window's delivery module.
 * Without a delivery module the step does nothing and succeeds. With a module but no callback, it
 * fails with a translated error.
 */
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using XRest.LR_Entity.InvoiceGeneration;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
    public class UpdateInvoiceHeaderFromOldDelivery : IInvoiceStep
    {
        private XRest.LR_Entity.InvoiceGeneration.BoardInvoiceDetails _invoiceDetails;
        private XRestInvoiceProperties _properties;

        public string Identifier => nameof(UpdateInvoiceHeaderFromOldDelivery);

        public void Setup(IInvoicingEngine context)
        {
            //Setup
            _invoiceDetails = context.GetProperties<XRest.LR_Entity.InvoiceGeneration.BoardInvoiceDetails>();
            _properties = context.GetProperties<XRestInvoiceProperties>();
        }

        public FunctionResponse<InvoiceStepSummary> Execute()
        {
            var response = InvoicingEngineResponses.DefaultSuccess();

            if (ItemsSelectionWT.GetInstance().DeliveryModuleDG == null)
            {
                return response;
            }

            if (ItemsSelectionWT.GetInstance().DeliveryModuleDG.CloseAccountForDelivery != null)
            {
                // The engine's DbContext is handed to the callback along with the header key
                // (type, series, number) and total, so these must already hold their final values
                // when this step runs.
                ItemsSelectionWT.GetInstance().DeliveryModuleDG.CloseAccountForDelivery.Invoke(_properties.DbContext, _invoiceDetails.InvoiceHeader.Number,
                    _invoiceDetails.InvoiceHeader.DocumentTypeId, _invoiceDetails.InvoiceHeader.SerieId, _invoiceDetails.InvoiceHeader.Total);
            }
            else
            {
                // A module without CloseAccountForDelivery counts as a failure, unlike a missing
                // module, which counts as nothing to do.
                response.Success = false;
                response.ResponseData.Result = new InvoiceValidationResult
                {
                    MessageSeverity = RalnoRa.Framework.MessageImage.Error,
                    MessageTitle = Language.Translate(20162),
                    Message = Language.Translate(14016)
                };

                return response;
            }

            return response;
        }
    }
}
