using System.Linq;
using RalnoRa.Entities;
using static RalnoRa.Utils.Localization;
using XRest.LR_Business.InvoiceGeneration;
using XRest.LR_Entity.InvoiceGeneration;
using RalnoRa.Business;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
    /// <summary>
    /// Pipeline step that stops the sale when cashier items would leave a negative balance that no
    /// change can cover.
    /// </summary>
    public class ValidateChangeNotValidForPayment : IInvoiceStep
    {
        private XRestInvoiceProperties _properties;
        private BoardInvoiceDetails _invoiceDetails;
        private AdvanceForTableProperties _upfront;
        private IInvoicingEngine _context;

        public string Identifier => nameof(ValidateChangeNotValidForPayment);

        public void Setup(IInvoicingEngine context)
        {
            _context = context;
            //Setup
            _properties = _context.GetProperties<XRestInvoiceProperties>();
            _invoiceDetails = _context.GetProperties<BoardInvoiceDetails>();
            _upfront = _context.GetProperties<AdvanceForTableProperties>();
        }

        public FunctionResponse<InvoiceStepSummary> Execute()
        {
            var response = InvoicingEngineResponses.DefaultSuccess();

            //Linhas atualizadas numa janela secundária (ex: Mobile). Todos os detalhes são atualizados desde o inicio em 
            if (_properties.FromExternalDevice && !(_properties.ContextWindow is ExchangeTableWT))
            {
                return response;
            }

            //Ignorar validação quando há troco ou adiantamento e o total do documento for positivo
            //ou exista uma máquina de pagamento configurada
            if ((_properties.PaymentTypeBE.RequiresExchange ||
                _upfront.AdvancedNonFiscalTotal > 0) &&
                System.Math.Round(_invoiceDetails.InvoiceHeader.Total, 2, System.MidpointRounding.AwayFromZero) > 0 ||
                CashMachine.HasConfiguredMachine)
            {
                return response;
            }

            if (_invoiceDetails.CashierDetails is { Count: > 0 })
            {
                //Este valor é negativo [ver FORM_CASH_CHANGE] então é de somar!
                if (_invoiceDetails.InvoiceHeader.PaidAmount + _invoiceDetails.CashierDetails.Sum(x => x.TotalAmount) >= 0)
                {
                    return response;
                }

                //Não efectivar se não houver itens no documento
                if (_invoiceDetails.CashierDetails is { Count: > 0 } &&
                    _invoiceDetails.InvoiceDetails.Count == 0 &&
                    _properties.PaymentTypeBE.RequiresExchange)
                {
                    return response;
                }

                return InvoicingEngineResponses.StopWithResultResponse(new InvoiceValidationResult
                {
                    MessageSeverity = RalnoRa.Framework.MessageImage.Information,
                    MessageTitle = Language.Translate(63),
                    Message = Language.Translate(40094),
                });
            }

            return response;
        }
    }
}
