/*
 * Refreshes the total and subtotal shown in the items selection window after an invoice closes. It
 * uses the same gates as the customer display step: it skips external-device requests outside the
 * exchange table window, sales that need no change and have no non-fiscal advance, and any
 * document whose total rounds to zero or less.
 */
using RalnoRa.Entities;
using static RalnoRa.Utils.Localization;
using XRest.LR_Entity.InvoiceGeneration;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
    public class UpdateScreenTotals : IInvoiceStep
    {
        private XRestInvoiceProperties _properties;
        private BoardInvoiceDetails _invoiceDetails;
        private AdvanceForTableProperties _upfront;

        public string Identifier => nameof(UpdateScreenTotals);

        public void Setup(IInvoicingEngine context)
        {
            //Setup
            _properties = context.GetProperties<XRestInvoiceProperties>();
            _invoiceDetails = context.GetProperties<BoardInvoiceDetails>();
            _upfront = context.GetProperties<AdvanceForTableProperties>();
        }

        public FunctionResponse<InvoiceStepSummary> Execute()
        {
            var response = InvoicingEngineResponses.DefaultSuccess();

            //Linhas atualizadas numa janela secundária (ex: Mobile). Todos os detalhes são atualizados desde o inicio em 
            if (_properties.FromExternalDevice && !(_properties.ContextWindow is ExchangeTableWT))
            {
                return response;
            }

            if (!_properties.PaymentTypeBE.RequiresExchange && _upfront.AdvancedNonFiscalTotal <= 0 || System.Math.Round(_invoiceDetails.InvoiceHeader.Total, 2, System.MidpointRounding.AwayFromZero) <= 0)
            {
                return response;
            }

            // The total label is set from a translated text with the fixed argument 25, then the
            // subtotal and services are set to 0 with the flag off, both through the shared
            // DbContext.
            ItemsSelectionWT.GetInstance().SetTotalValue(Language.Translate(4292), 25, _properties.DbContext);
            ItemsSelectionWT.GetInstance().SetSubTotalAndServices(0, false, _properties.DbContext);
            return response;
        }
    }
}
