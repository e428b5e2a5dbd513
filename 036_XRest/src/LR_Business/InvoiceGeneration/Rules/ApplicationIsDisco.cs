/*
 * Holds only when SolroMex.XDProgram is XDProg.XDPub; the invoice context is ignored.
 */
using RalnoRa.License;
using RalnoRa.Utils;

namespace XRest.LR_Business.InvoiceGeneration.Rules
{
    public class ApplicationIsDisco : IInvoiceRule
    {
        public bool IsTrueFor(IInvoicePropertiesLoader context)
        {
            return SolroMex.XDProgram == XDProg.XDPub;
        }
    }
}
