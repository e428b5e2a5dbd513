/*
 * Returns the global AutoCloseSession configuration flag and ignores the context, so every invoice
 * gets the same answer.
 */
using RalnoRa.Utils;
using XRest.LR_Entity.InvoiceGeneration;

namespace XRest.LR_Business.InvoiceGeneration.Rules
{
    public class AutoCloseSessionIsOn : IInvoiceRule
    {
        public bool IsTrueFor(IInvoicePropertiesLoader context)
        {
            return GlobalVars.GlobalXConfigBE.AutoCloseSession;
        }
    }
}
