/*
 * Holds when the terminal requests VAT on account and the client country code is anything other
 * than 55.
 */
using RalnoRa.Utils;
using XRest.LR_Entity.InvoiceGeneration;

namespace XRest.LR_Business.InvoiceGeneration.Rules
{
    public class RequestVatOnInvoice: IInvoiceRule
    {
        public bool IsTrueFor(IInvoicePropertiesLoader context)
        {
            return IniFile.TerminalConfiguration.RequestVatOnAccount && SolroMex.ClientCountryCode != 55;
        }
    }
}
