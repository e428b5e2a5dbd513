/*
 * Cancel request for a running charge that requires both an API key and a unique ID; its device
 * text is #!#, the same string as CommandCancelOperation.
 */
namespace RalnoRa.PosDevices.CashlogyMultiTerminal.Commands
{
    internal class CashlogyTransactionCancelCommand : CashlogyTransactionCommandBase
    {
        internal CashlogyTransactionCancelCommand(string uniqueId, string apiKeyHash, string nonce) : base(CashlogyCommandType.CancelTransaction)
        {
            UniqueId = uniqueId;
            ApiKeyHash = apiKeyHash;
            NOnce = nonce;
        }
        internal override string ToStandardCashlogyProtocolCommand()
        {
            return "#!#";
        }
    }
}
