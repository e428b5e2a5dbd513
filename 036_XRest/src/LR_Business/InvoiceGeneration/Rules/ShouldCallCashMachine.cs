/*
 * Decides whether to call the cash machine. It gives false when no machine is configured;
 * otherwise it gives true if the main payment type, or any listed payment detail, uses the NU
 * mechanism.
 */
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.Utils;
using XRest.LR_Entity.InvoiceGeneration;

namespace XRest.LR_Business.InvoiceGeneration.Rules
{
    public class ShouldCallCashMachine: IInvoiceRule
    {
        public bool IsTrueFor(IInvoicePropertiesLoader context)
        {
            XRestInvoiceProperties xRestInvoiceProperties = context.GetProperties<XRestInvoiceProperties>();
            if (CashMachine.HasConfiguredMachine)
            {
                if (!(xRestInvoiceProperties.PaymentTypeBE.PaymentMechanism == PaymentMechanism.NU.ToString()))
                    return xRestInvoiceProperties.InvoicePaymentDetailsList?.Exists(o => o.PaymentMechanism == PaymentMechanism.NU.ToString()) ?? false;
                return true;
            }
            return false;
        }
    }
}
