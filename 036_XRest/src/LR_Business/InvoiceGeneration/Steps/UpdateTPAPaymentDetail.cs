/*
 * Links each payment terminal record in the invoice's payment details to the generated document by
 * copying the header's document type, series and number into it. A null or empty payment list, and
 * entries without a terminal record, are left alone. Because the values are copied as they stand,
 * the header's number must already be assigned when this step runs.
 */
using System.Collections.Generic;
using RalnoRa.Entities;
using XRest.LR_Entity.InvoiceGeneration;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{

    public class UpdateTPAPaymentDetail : IInvoiceStep
    {
        private BoardInvoiceDetails _invoiceDetails;
        private XRestInvoiceProperties _properties;

        public string Identifier => nameof(UpdateTPAPaymentDetail);

        public void Setup(IInvoicingEngine context)
        {
            //Setup
            _properties = context.GetProperties<XRestInvoiceProperties>();
            _invoiceDetails = context.GetProperties<BoardInvoiceDetails>();
        }

        public FunctionResponse<InvoiceStepSummary> Execute()
        {
            var response = InvoicingEngineResponses.DefaultSuccess();

            List<InvoicePaymentDetailsBE> invoicePaymentDetailsList = _properties.InvoicePaymentDetailsList;
            if (invoicePaymentDetailsList != null && invoicePaymentDetailsList.Count > 0)
            {
                foreach (InvoicePaymentDetailsBE ipd in _properties.InvoicePaymentDetailsList)
                {
                    // Payments made without the terminal carry no TPAPaymentDetail and are
                    // skipped.
                    if (ipd.TPAPaymentDetail != null)
                    {
                        ipd.TPAPaymentDetail.DocumentTypeId = _invoiceDetails.InvoiceHeader.DocumentTypeId;
                        ipd.TPAPaymentDetail.DocumentSerieId = _invoiceDetails.InvoiceHeader.SerieId;
                        ipd.TPAPaymentDetail.DocumentNumber = _invoiceDetails.InvoiceHeader.Number;
                    }
                }
            }

            return response;
        }
    }

}
