/*
 * Invoice step that checks the customer's credit limit against the paid amount, after converting
 * that amount from the current currency to the base currency. Setup must run before Execute,
 * because Execute reads the properties and board details that Setup caches. A failed limit check
 * either continues or stops quietly. A passed check is followed, except for delivery boards, by a
 * credit alert check that only informs the user.
 */
using Gtk;
using RalnoRa;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
    public class ValidateCheckingAccountCreditLimit: IInvoiceStep
    {
        private XRestInvoiceProperties _properties;
        private LR_Entity.InvoiceGeneration.BoardInvoiceDetails _invoiceDetails;

        public string Identifier => "ValidateCheckingAccountCreditLimit";
        
        public void Setup(IInvoicingEngine context)
        {
            _properties = context.GetProperties<XRestInvoiceProperties>();
            _invoiceDetails = context.GetProperties<LR_Entity.InvoiceGeneration.BoardInvoiceDetails>();
        }

        public RalnoRa.Entities.FunctionResponse<InvoiceStepSummary> Execute()
        {
            var validator = new RalnoRa.Business.EntityCreditLimit.EntityCreditLimitValidator(_properties.DbContext);

            var entity = _properties.Customer;
            var value = GlobalVars.GlobalActualCurrency.FromTargetToBaseCurrency(_invoiceDetails.InvoiceHeader.PaidAmount);
            
            // True only in delivery mode when the board's delivery record has IsDelivery 1; a
            // missing record gives false.
            var delivery = GlobalVars.GlobalIsDelivery && new DeliveryProvider(_properties.DbContext).GetByBoardNumber(_properties.Board.Id)?.IsDelivery == 1;
            
            var response = validator.ValidateEntityCreditLimit(entity, value);

            if (!response.Success)
            {
                // If ShowMessageByCurrentResponseType returns true, the step reports success
                // despite the failed limit; otherwise it clears FCONTA_FLAG and stops the engine
                // without an error.
                if (response.ShowMessageByCurrentResponseType())
                {
                    return InvoicingEngineResponses.DefaultSuccess();
                }

                MainWindow.FCONTA_FLAG = false;
                return InvoicingEngineResponses.StopWithNoErrorResponse();
            }

            // Delivery boards skip the credit alert check and succeed here.
            if (delivery)
            {
                return InvoicingEngineResponses.DefaultSuccess();
            }

            var creditAlertValidation = validator.ValidateEntityCreditAlert(entity, value);

            // A failed alert check only shows an information dialog; the step still succeeds.
            if (!creditAlertValidation.Success)
            {
                MessageDG.ShowInfo(WidgetUtil.GetActiveWindow(), Constant.ApplicationName, creditAlertValidation.GetErrorMessage());
            }
            
            return InvoicingEngineResponses.DefaultSuccess();
        }
    }
}
