/*
 * Holds when the terminal configuration has a non-empty VideoPort; a null or empty port gives
 * false, and the context is unused.
 */
using System;
using RalnoRa.Utils;
using XRest.LR_Entity.InvoiceGeneration;

namespace XRest.LR_Business.InvoiceGeneration.Rules
{
    public class CCTVCaptionsAvailable: IInvoiceRule
    {
        public bool IsTrueFor(IInvoicePropertiesLoader context)
        {
            return !String.IsNullOrEmpty(IniFile.TerminalConfiguration.VideoPort);
        }
    }
}
