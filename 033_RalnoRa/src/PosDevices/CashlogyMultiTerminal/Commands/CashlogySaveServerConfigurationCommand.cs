/*
 * Carries a server configuration already deserialized by the parser. It requires an API key but no
 * unique ID, and it keeps the base ToStandardCashlogyProtocolCommand, which returns an empty
 * string.
 */
using RalnoRa.Entities.CashMachineMultiTerminal;

namespace RalnoRa.PosDevices.CashlogyMultiTerminal.Commands
{
    internal class CashlogySaveServerConfigurationCommand : CashlogyCommandBase
    {
        internal CashlogyMultiTerminalServerConfig Configuration { get; private set; }
        internal CashlogySaveServerConfigurationCommand(CashlogyMultiTerminalServerConfig config, string apiKeyHash, string nonce) : base(CashlogyCommandType.SaveServerConfiguration, true, false)
        {
            Configuration = config;
            ApiKeyHash = apiKeyHash;
            NOnce = nonce;
        }
    }
}
