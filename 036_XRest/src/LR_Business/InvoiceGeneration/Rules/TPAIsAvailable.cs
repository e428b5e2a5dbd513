/*
 * Invoice rule that is true when the POSTerminalSonae license module is active and a TPA machine
 * is configured.
 */
using RalnoRa.Utils;
using RalnoRa.Business;

namespace XRest.LR_Business.InvoiceGeneration.Rules
{
    public class TPAIsAvailable : IInvoiceRule
    {
        public bool IsTrueFor(IInvoicePropertiesLoader context)
        {
            return SolroMex.IsModuleActive(RalnoRa.License.LicenseModules.POSTerminalSonae) && TpaMachine.HasConfiguredMachine;
        }
    }
}
