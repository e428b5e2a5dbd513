/*
 * Invoice step that stops invoicing with a warning when a checking-account document is paid with a
 * payment type that does not send to the checking account. Documents whose move setting is not
 * CheckingAccount always pass.
 */
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using XRest.LR_Entity.InvoiceGeneration;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
    public class ValidatePromptPaymentAbility: IInvoiceStep
    {
        private BoardInvoiceDetails _invoiceDetails;
        private XRestInvoiceProperties _properties;
        private IInvoicingEngine _context;

        public string Identifier => "ValidatePromptPaymentAbility";
        
        public void Setup(IInvoicingEngine context)
        {
            _context = context;
            _properties = context.GetProperties<XRestInvoiceProperties>();
            _invoiceDetails = context.GetProperties<LR_Entity.InvoiceGeneration.BoardInvoiceDetails>();
        }

        public FunctionResponse<InvoiceStepSummary> Execute()
        {
            var determinationResponse = InvoicingEngineResponses.DefaultSuccess();
            
            // Passes when the document is not a checking-account one, or when the header payment
            // type and every payment detail's type send to the checking account. An empty detail
            // list leaves the header's flag to decide. A header that sends plus one detail that
            // does not ends in the warning.
            if (_properties.DocumentType.MoveSetting != (int)DocMoveSetting.CheckingAccount ||
                (_invoiceDetails.InvoiceHeader.PaymentTypeEntity.SendToCheckingAccount &&
                 !_invoiceDetails.InvoiceHeader.InvoicePaymentDetailsList.Exists(pType => !pType.PaymentType().SendToCheckingAccount)))
            {
                return determinationResponse;
            }
            
            return InvoicingEngineResponses.StopWithResultResponse(new InvoiceValidationResult(){MessageSeverity = MessageImage.Warning, MessageTitle = Constant.ApplicationName, Message = Language.Translate(39851)});
        }
    }
}
