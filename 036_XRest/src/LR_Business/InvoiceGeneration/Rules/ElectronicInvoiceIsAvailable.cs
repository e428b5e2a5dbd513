/*
 * Holds when either the Invoice or the ElectronicInvoiceBrazil license module is active; it is
 * false only when both are inactive.
 */
using RalnoRa.License;
using RalnoRa.Utils;

namespace XRest.LR_Business.InvoiceGeneration.Rules
{
    public class ElectronicInvoiceIsAvailable: IInvoiceRule
    {
        public bool IsTrueFor(IInvoicePropertiesLoader context)
        {
            return SolroMex.IsModuleActive(LicenseModules.Invoice) || SolroMex.IsModuleActive(LicenseModules.ElectronicInvoiceBrazil);
        }
    }
}
