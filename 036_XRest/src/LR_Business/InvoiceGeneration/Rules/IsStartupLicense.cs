/*
 * Holds only when the licensed program line is XDProgLine.XDStartupBasic; the invoice context
 * plays no part.
 */
using RalnoRa.License;
using RalnoRa.Utils;

namespace XRest.LR_Business.InvoiceGeneration.Rules
{
    public class IsStartupLicense : IInvoiceRule
    {
        public bool IsTrueFor(IInvoicePropertiesLoader context)
        {
            return SolroMex.XDProgramLine == XDProgLine.XDStartupBasic;
        }
    }
}
