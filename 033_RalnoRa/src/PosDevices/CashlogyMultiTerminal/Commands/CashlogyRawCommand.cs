/*
 * Command type whose device text is whatever RawCommand holds. The two constructors that take a
 * string set it and make the API key and unique ID optional. The protected constructor lets
 * subclasses choose those flags and fill RawCommand later.
 */
namespace RalnoRa.PosDevices.CashlogyMultiTerminal.Commands
{
    // Forwards the received string as it is; API key and unique ID are not required.
    internal class CashlogyRawCommand : CashlogyCommandBase
    {
        public string RawCommand { get; protected set; }
        internal CashlogyRawCommand(string rawCommand) : this(rawCommand, CashlogyCommandType.RawCommand) { }
        internal CashlogyRawCommand(string rawCommand, CashlogyCommandType commandType) : base(commandType, false, false)
        {
            RawCommand = rawCommand;
        }
        protected internal CashlogyRawCommand(CashlogyCommandType commandType, bool apiKeyMandatory, bool uniqueKeyMandatory) : base(commandType, apiKeyMandatory, uniqueKeyMandatory)
        {
        }

        internal override string ToStandardCashlogyProtocolCommand()
        {
            return RawCommand;
        }
    }
}
