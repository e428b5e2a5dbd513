/*
 * Records a summary of the invoice just built in the shared GlobalVars.GlobalLastSaleInformation,
 * where code outside the invoicing engine can read the last sale. Setup loads the
 * XRestInvoiceProperties and BoardInvoiceDetails from the engine, and Execute reads only those
 * fields, so Setup must run first. Each run assigns a new summary object and does not add to the
 * previous one.
 */
using System;
using RalnoRa.Business;
using RalnoRa.Utils;
using RalnoRa.Entities;
using static RalnoRa.Utils.Localization;
using XRest.LR_Entity.InvoiceGeneration;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
    public class SetGlobalLastSaleInformation : IInvoiceStep
    {
        private BoardInvoiceDetails _invoiceDetails;
        private XRestInvoiceProperties _properties;

        public string Identifier => "SetGlobalLastSaleInformation";

        public void Setup(IInvoicingEngine context)
        {
            _properties = context.GetProperties<XRestInvoiceProperties>();
            _invoiceDetails = context.GetProperties<BoardInvoiceDetails>();
        }

        public FunctionResponse<InvoiceStepSummary> Execute()
        {
            var response = InvoicingEngineResponses.DefaultSuccess();
            // The stored amount is the header Total plus TotalServiceTax: a Total of 20.00 with
            // 1.50 service tax stores 21.50. The series goes in as the text form of the numeric
            // SerieId. The payment mode description is read through PaymentModeEntity, so that
            // must be set on the header before this step runs.
            GlobalVars.GlobalLastSaleInformation = new LastSaleInformationBE(_invoiceDetails.InvoiceHeader.DocumentKeyId
                                                                                    , _invoiceDetails.InvoiceHeader.SerieId.ToString()
                                                                                    , _invoiceDetails.InvoiceHeader.Number
                                                                                    , _invoiceDetails.InvoiceHeader.Total + _invoiceDetails.InvoiceHeader.TotalServiceTax
                                                                                    , _properties.ExchangeValue
                                                                                    , _invoiceDetails.InvoiceHeader.EntityKeyId
                                                                                    , _invoiceDetails.InvoiceHeader.EntityDescription
                                                                                    , _invoiceDetails.InvoiceHeader.EntityVat
                                                                                    , _invoiceDetails.InvoiceHeader.PaymentModeEntity.Description
                                                                                    , _invoiceDetails.InvoiceHeader.TotalDiscounts
                                                                                    , _invoiceDetails.InvoiceHeader.Guid
                                                                                    );

            // For documents that DocumentNature.IsAngolaElectronicInvoice accepts, a non-empty
            // DocumentSeriesId replaces the numeric series text set above. When DocumentSeriesId
            // is null or empty, the numeric text stays.
            if (DocumentNature.IsAngolaElectronicInvoice(_invoiceDetails.InvoiceHeader.DocumentKeyId) && !string.IsNullOrEmpty(_invoiceDetails.InvoiceHeader.DocumentSeriesId))
            {
                GlobalVars.GlobalLastSaleInformation.Serie = _invoiceDetails.InvoiceHeader?.DocumentSeriesId;
            }
            return response;
        }
    }
}
