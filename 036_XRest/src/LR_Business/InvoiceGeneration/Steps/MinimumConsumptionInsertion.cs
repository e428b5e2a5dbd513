/*
 * Applies the minimum consumption charge when GlobalTmpMinimumPrice equals 1 and the invoice is
 * not a prepayment consumption. The board's current total, read through DocumentBodyBO, is passed
 * to PCONSUMO as the delivered value. The customer, cashier, document type and series from the
 * shared invoice properties go with it.
 */
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.License;
using RalnoRa.Utils;
using XRest.LR_Entity.InvoiceGeneration;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
    public class MinimumConsumptionInsertion : IInvoiceStep
    {
        private XRestInvoiceProperties _properties;

        public string Identifier => "MinimumConsumptionInsertion";

        public void Setup(IInvoicingEngine context)
        {
            _properties = context.GetProperties<XRestInvoiceProperties>();
        }

        public FunctionResponse<InvoiceStepSummary> Execute()
        {
            var response = InvoicingEngineResponses.DefaultSuccess();
            if (GlobalVars.GlobalTmpMinimumPrice == 1 && !_properties.PrePaymentConsumption)
            {
                var currentTotal = new DocumentBodyBO(_properties.DbContext).GetCurrentTotal(_properties.Board.Id);

                var pconsumoAmounts = new PConsumoAmounts
                {
                    DeliveredValue = currentTotal
                };

                var pconsumoExtraParameters = new PConsumoExtraParameters
                {
                    ExternalFunction = false,
                    Customer = _properties.Customer,
                    CashierAccount = _properties.SelectedCashier,
                    DocumentType = _properties.DocumentType,
                    DocumentSeries = _properties.DocumentSeries
                };
                // PCONSUMO receives the same DbContext as the rest of the invoicing steps, so its
                // work runs on that shared context.
                ItemsSelectionWT.GetInstance().PCONSUMO(_properties.DbContext, _properties.Board.Id, _properties.User.Id, 1, false, pconsumoAmounts, pconsumoExtraParameters);
            }

            return response;
        }
    }
}
