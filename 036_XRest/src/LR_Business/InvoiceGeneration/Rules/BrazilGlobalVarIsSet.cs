/*
 * Returns the global GlobalIsBrazil flag as it stands and does not read the invoice properties
 * passed in.
 */
using RalnoRa.Utils;
using XRest.LR_Entity.InvoiceGeneration;

namespace XRest.LR_Business.InvoiceGeneration.Rules
{
    public class BrazilGlobalVarIsSet : IInvoiceRule
    {
        public bool IsTrueFor(IInvoicePropertiesLoader context)
        {
            return GlobalVars.GlobalIsBrazil;
        }
    }
}
