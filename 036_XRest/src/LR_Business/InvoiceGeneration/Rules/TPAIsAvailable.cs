using XDPeople.Utils;
using XDPeople.Business;

namespace XRest.LR_Business.InvoiceGeneration.Rules
{
    public class TPAIsAvailable : IInvoiceRule
    {
        public bool IsTrueFor(IInvoicePropertiesLoader context)
        {
            // Both the licence module and a configured terminal are required; either one missing
            // hides card-terminal payment.
            return SolroMex.IsModuleActive(XDPeople.License.LicenseModules.POSTerminalSonae) && TpaMachine.HasConfiguredMachine;
        }
    }
}
