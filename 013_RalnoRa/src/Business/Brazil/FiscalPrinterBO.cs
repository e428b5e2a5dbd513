/*
 * Reports whether fiscal printing is enabled. It is false outside client country code 55;
 * otherwise it is the flag stored for the current terminal.
 */
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Entities.Brazil;
using RalnoRa.Utils;

namespace RalnoRa.Business.Brazil
{
    public class FiscalPrinterBO
    {
        public static bool IsActive
        {
            get
            {
                if (SolroMex.ClientCountryCode != 55)
                {
                    return false;
                }

                var terminalProvider = new TerminalProvider();
                var terminal = new TerminalBE();

                // The terminal record is fetched again on every read of this property.
                return terminalProvider.Get(IniFile.Terminal).TerminalMisc.FiscalPrinterActive;
            }
        }
    }
}
