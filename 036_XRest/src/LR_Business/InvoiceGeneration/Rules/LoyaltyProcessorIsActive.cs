/*
 * Returns the global IsLoyaltySystemActive flag directly, so every invoice in the process sees the
 * same answer.
 */
using RalnoRa.Utils;
using XRest.LR_Entity.InvoiceGeneration;

namespace XRest.LR_Business.InvoiceGeneration.Rules
{
    public class LoyaltyProcessorIsActive: IInvoiceRule
    {
        public bool IsTrueFor(IInvoicePropertiesLoader context)
        {
            return GlobalVars.IsLoyaltySystemActive;
        }
    }
}
