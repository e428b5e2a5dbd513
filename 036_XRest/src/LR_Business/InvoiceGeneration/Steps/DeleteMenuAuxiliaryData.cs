/*
 * Clears the menu auxiliary data stored for the invoice header's sale zone area object, through
 * MenuAuxiliaryDataProvider.DeleteAll on the invoice DbContext. Exceptions are only logged, so a
 * failed delete never stops invoice generation, and the default success is returned in every case.
 */
using System;
using RalnoRa.Data;
using XRest.LR_Entity.InvoiceGeneration;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
    internal class DeleteMenuAuxiliaryData : IInvoiceStep
    {
        BoardInvoiceDetails _invoiceDetails;
        XRestInvoiceProperties _properties;

        public string Identifier
        {
            get { return "DeleteMenuAuxiliaryData"; }
        }

        public void Setup(IInvoicingEngine context)
        {
            _invoiceDetails = context.GetProperties<BoardInvoiceDetails>();
            _properties = context.GetProperties<XRestInvoiceProperties>();
        }

        public FunctionResponse<InvoiceStepSummary> Execute()
        {
            FunctionResponse<InvoiceStepSummary> response = InvoicingEngineResponses.DefaultSuccess();

            try
            {
                // The area id comes from the invoice header, not from the re-edit global.
                new MenuAuxiliaryDataProvider(_properties.DbContext).DeleteAll(_invoiceDetails.InvoiceHeader.SaleZoneAreaObjectId);
            }
            catch (Exception e)
            {
                //nao é relevante para execução do documento
                Log.Write(e);
            }

            return response;
        }
    }
}
