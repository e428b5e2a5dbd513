/*
 * Holds only when both the batch management and the serial number management license modules are
 * active; either one alone gives false.
 */
using RalnoRa.License;
using RalnoRa.Utils;

namespace XRest.LR_Business.InvoiceGeneration.Rules
{
    public class BatchesAndSerialNumbersAreAvailable: IInvoiceRule
    {
        public bool IsTrueFor(IInvoicePropertiesLoader context) 
        {
            return SolroMex.IsModuleActive(LicenseModules.BatchManagement) && SolroMex.IsModuleActive(LicenseModules.SerialNumberManagement);
        }
    }
}
