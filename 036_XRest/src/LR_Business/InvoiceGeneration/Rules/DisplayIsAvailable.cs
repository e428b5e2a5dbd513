/*
 * Holds when the terminal's DisplayDriver setting is anything other than zero; the context is
 * ignored.
 */
using RalnoRa.Utils;

namespace XRest.LR_Business.InvoiceGeneration.Rules
{
    public class DisplayIsAvailable: IInvoiceRule
    {
        public bool IsTrueFor(IInvoicePropertiesLoader context)
        {
            return IniFile.TerminalConfiguration.DisplayDriver != 0;
        }
    }
}
