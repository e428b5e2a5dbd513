/*
 * Generates the cashier documents tied to an invoice when the board carries cashier details.
 * Execute builds a request from the invoice header, the body lines and the cashier details. It
 * adds the cashier sale operation's business account, the session date and the current user, and
 * passes the request to CashierDocumentGenerator. A failed result is turned into an exception, so
 * it takes the same rollback-and-anomaly path as an error thrown by the generator.
 */
using RalnoRa.Business.BusinessAccountFlow;
using RalnoRa.Business.Document;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Utils;
using XRest.LR_Entity.InvoiceGeneration;
using System;
using System.Collections.Generic;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
    internal class SaveCashierDocument : IInvoiceStep
    {
        private BoardInvoiceDetails _invoiceDetails;
        private XRestInvoiceProperties _properties;
        private CashierSaleOperationProperties _cashierSalesOperationProperties;
        private XConfigBE _xConfig;
        public string Identifier => "SaveCashierDocument";

        public void Setup(IInvoicingEngine context)
        {
            _invoiceDetails = context.GetProperties<BoardInvoiceDetails>();
            _properties = context.GetProperties<XRestInvoiceProperties>();
            _cashierSalesOperationProperties = context.GetProperties<CashierSaleOperationProperties>();
            _xConfig = context.GetProperties<XConfigProperties>().Object;
        }

        public FunctionResponse<InvoiceStepSummary> Execute()
        {
            FunctionResponse<InvoiceStepSummary> response = InvoicingEngineResponses.DefaultSuccess();

            try
            {
                // A null or empty cashier list means there is nothing to generate; the step
                // returns the default success without touching the database.
                if (_invoiceDetails.CashierDetails == null || _invoiceDetails.CashierDetails.Count == 0)
                    return response;

                CashierDocumentGenerationRequest generationRequest = new CashierDocumentGenerationRequest
                {
                    CashierAccount = _cashierSalesOperationProperties.CashierSaleOperation?.BusinessAccount,
                    InvoiceHeader = _invoiceDetails.InvoiceHeader,
                    InvoiceDocumentBodies = _invoiceDetails.InvoiceDetails,
                    CashierDetails = _invoiceDetails.CashierDetails,
                    CreationDate = Function.GetSessionDateTime(_xConfig),
                    SalesManId = _properties.User.Id
                };

                FunctionResponse<List<SalesDocument>> result = new CashierDocumentGenerator(_properties.DbContext).GenerateDocuments(generationRequest);

                // Converts the failure into an exception that carries the error message, so the
                // catch below rolls back the transaction.
                if (!result.Success)
                    throw new Exception(result.GetErrorMessage());
            }
            catch (Exception ex)
            {
                _properties.DbContext.RollbackTransaction();
                Log.Write("SaveCashierDocument was rolled back. Reason below.");
                Log.Write(ex);
                InvoicingEngineExceptions.LogAndThrowFcontaAnomaly(_invoiceDetails.InvoiceHeader);
            }

            return response;
        }
    }
}
