/*
 * Invoice step that stops with a warning when a document whose move setting is Cashier uses any
 * payment type that sends to the checking account, either on the header or on a payment detail.
 */
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using XRest.LR_Entity.InvoiceGeneration;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
    public class ValidateSendToCheckingAccountAbility: IInvoiceStep
    {
        private BoardInvoiceDetails _invoiceDetails;
        private XRestInvoiceProperties _properties;
        private IInvoicingEngine _context;

        public string Identifier => "ValidateSendToCheckingAccountAbility";
        public void Setup(IInvoicingEngine context)
        {
            _context = context;
            _properties = context.GetProperties<XRestInvoiceProperties>();
            _invoiceDetails = context.GetProperties<LR_Entity.InvoiceGeneration.BoardInvoiceDetails>();
        }

        public FunctionResponse<InvoiceStepSummary> Execute()
        {
            var determinationResponse = InvoicingEngineResponses.DefaultSuccess();

            // && binds tighter than ||. This passes when neither the header nor any detail payment
            // type sends to the checking account, or when the move setting is not Cashier. Only a
            // cashier document with at least one sending payment reaches the warning.
            if (!_invoiceDetails.InvoiceHeader.PaymentTypeEntity.SendToCheckingAccount &&
                !_invoiceDetails.InvoiceHeader.InvoicePaymentDetailsList.Exists(pType => pType.PaymentType().SendToCheckingAccount) ||
                _properties.DocumentType.MoveSetting != (int)DocMoveSetting.Cashier)
            {
                return determinationResponse;
            }
                
            return InvoicingEngineResponses.StopWithResultResponse(new InvoiceValidationResult(){MessageSeverity = MessageImage.Warning, MessageTitle = Constant.ApplicationName, Message = Language.Translate(34141)});
        }
    }
}
