/*
 * Posts the invoice to the customer's checking account as a debit or a credit, chosen by the
 * document type's checking-account flow. Customers with KeyId "0" are skipped, and so are document
 * types whose flow is neither Debit nor Credit. Both postings pass the header, the counter's
 * DocumentDescriptionHolder, the customer, and a flag that is true only when
 * MainWindow.GlobalReEditSaleZoneAreaObjectId is zero or below.
 */
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;
using XRest.LR_Entity.InvoiceGeneration;
using System;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
    public class SaveCheckingAccountDocument : IInvoiceStep
    {
        private BoardInvoiceDetails _invoiceDetails;
        private XRestInvoiceProperties _properties;
        private InvoiceCounterProperties _counterProperties;
        public string Identifier => "SaveCheckingAccountDocument";

        public void Setup(IInvoicingEngine context)
        {
            _properties = context.GetProperties<XRestInvoiceProperties>();
            _invoiceDetails = context.GetProperties<BoardInvoiceDetails>();
            _counterProperties = context.GetProperties<InvoiceCounterProperties>();
        }

        public FunctionResponse<InvoiceStepSummary> Execute()
        {
            FunctionResponse<InvoiceStepSummary> response = InvoicingEngineResponses.DefaultSuccess();
            // Equals is called on KeyId directly, so the step needs a customer whose KeyId is not
            // null.
            if (!_properties.Customer.KeyId.Equals("0"))
            {
                SalesDocumentProvider provider = new SalesDocumentProvider(_properties.DbContext);
                // The debit branch returns at once, so the credit check is reached only for other
                // flows.
                if (_properties.DocumentType.CheckingAccountFlow == (int)CheckingAccountFlow.Debit)
                {
                    provider.SendToCheckingAccount(_invoiceDetails.InvoiceHeader,
                                                CheckingAccountType.Debit,
                                                _counterProperties.Counter.DocumentDescriptionHolder,
                                                _properties.Customer,
                                                MainWindow.GlobalReEditSaleZoneAreaObjectId <= 0);
                    return response;
                }
                // Differs from the debit posting only in the CheckingAccountType it passes.
                if (_properties.DocumentType.CheckingAccountFlow == (int)CheckingAccountFlow.Credit)
                {
                    provider.SendToCheckingAccount(_invoiceDetails.InvoiceHeader,
                                                CheckingAccountType.Credit,
                                                _counterProperties.Counter.DocumentDescriptionHolder,
                                                _properties.Customer,
                                                MainWindow.GlobalReEditSaleZoneAreaObjectId <= 0);
                }
            }
            return response;
        }
    }
}
