namespace RalnoRa.PosDevices.CashlogyMultiTerminal.Commands
{
    internal class CashlogyCommandBase
    {
        internal CashlogyCommandType CommandType { get; private set; }
        internal string ApiKeyHash { get; set; } = string.Empty;
        internal string NOnce { get; set; } = string.Empty;
        internal bool ApiKeyMandatory { get; private set; }
        internal string UniqueId { get; set; } = string.Empty;
        internal bool UniqueIdMandatory { get; private set; }
        protected internal CashlogyCommandBase(CashlogyCommandType commandType, bool apiKeyMandatory, bool uniqueKeyMandatory)
        {
            //commandType: Type of the Cashlogy command to execute.
            //apiKeyMandatory: True if the API key is mandatory for the command,
            //uniqueKeyMandatory: True if the unique key is mandatory for the command,
            CommandType = commandType;
            ApiKeyMandatory = apiKeyMandatory;
            UniqueIdMandatory = uniqueKeyMandatory;
        }

        internal virtual string ToStandardCashlogyProtocolCommand()
        {
            return string.Empty;
        }
    }
}
