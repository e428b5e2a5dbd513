/*
 * Detects advance payments of different types on one table. When there are item lines and at most
 * one payment detail, lines with ItemKeyId "9017" are compared by PaymentType. As soon as two
 * differ, the multi-payment screen is opened and the engine stops without error.
 */
using RalnoRa.Framework;
using RalnoRa.License;
using RalnoRa.Utils;
using RalnoRa.Data.Providers;
using RalnoRa.Business;
using RalnoRa.Entities;
using XRest.LR_Entity.InvoiceGeneration;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
    internal class PayWithAdvanceForTable : IInvoiceStep
    {
        private XRestInvoiceProperties _properties;
        private BoardInvoiceDetails _invoiceDetails;

        public string Identifier => "PayWithAdvanceForTable";

        public void Setup(IInvoicingEngine context)
        {
            _properties = context.GetProperties<XRestInvoiceProperties>();
            _invoiceDetails = context.GetProperties<BoardInvoiceDetails>();
        }

        public FunctionResponse<InvoiceStepSummary> Execute()
        {
            var response = InvoicingEngineResponses.DefaultSuccess();

            if (_invoiceDetails.InvoiceDetails != null && _invoiceDetails.InvoiceDetails.Count > 0)
            {
                // A null list, or one with 0 or 1 entries, is checked; two or more payment details
                // skip the check entirely.
                if (_properties.InvoicePaymentDetailsList == null || _properties.InvoicePaymentDetailsList.Count <= 1)
                {
                    // paymentType starts at 0, so the first "9017" line only records its type.
                    // Types 2 then 2 continue, while 2 then 5 stop at the second line. A line with
                    // type 0 sets it back to 0, so the next line is not compared.
                    var paymentType = 0;

                    for (var i = 0; i < _invoiceDetails.InvoiceDetails.Count; i++)
                    {
                        if (_invoiceDetails.InvoiceDetails[i].ItemKeyId == "9017")
                        {
                            if (paymentType > 0 && paymentType != _invoiceDetails.InvoiceDetails[i].PaymentType)
                            {
                                ItemsSelectionWT.GetInstance().MULTIPAYMENT();
                                return InvoicingEngineResponses.StopWithNoErrorResponse();
                            }
                            
                            paymentType = _invoiceDetails.InvoiceDetails[i].PaymentType;
                        }
                    }
                }
            }

            return response;
        }
    }
}
