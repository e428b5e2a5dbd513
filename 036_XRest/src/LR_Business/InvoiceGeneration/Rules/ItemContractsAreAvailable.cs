/*
 * Holds when the Contracts license module is active, whatever the invoice context contains.
 */
using RalnoRa.License;
using RalnoRa.Utils;

namespace XRest.LR_Business.InvoiceGeneration.Rules
{
    public class ItemContractsAreAvailable: IInvoiceRule
    {
        public bool IsTrueFor(IInvoicePropertiesLoader context)
        {
            return SolroMex.IsModuleActive(LicenseModules.Contracts);
        }
    }
}
