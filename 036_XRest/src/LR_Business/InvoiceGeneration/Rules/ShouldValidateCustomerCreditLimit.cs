/*
 * Invoice rule that is true only when the payment type sends to the checking account, the paid
 * amount is above zero, the document's checking-account flow is 1, and the customer's credit-limit
 * type is not none.
 */
using XRest.LR_Entity.InvoiceGeneration;

namespace XRest.LR_Business.InvoiceGeneration.Rules
{
    public class ShouldValidateCustomerCreditLimit : IInvoiceRule
    {
        public bool IsTrueFor(IInvoicePropertiesLoader context)
        {
            var invoiceProperties = context.GetProperties<XRestInvoiceProperties>();
            var invoiceDetails = context.GetProperties<BoardInvoiceDetails>();

            // && short-circuits, so Customer is read only after the first three conditions hold.
            return invoiceProperties.PaymentTypeBE.SendToCheckingAccount &&
                   invoiceDetails.InvoiceHeader.PaidAmount > 0 &&
                   invoiceProperties.DocumentType.CheckingAccountFlow == 1 &&
                   invoiceProperties.Customer.LimitCreditType != RalnoRa.Entities.CreditLimitTypes.none;
        }
    }
}
