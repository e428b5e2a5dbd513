/*
 * Represents a dispense request and renders it as the device's #P# command from the amount and
 * three flags.
 */
using RalnoRa.Utils;
namespace RalnoRa.PosDevices.CashlogyMultiTerminal.Commands
{
    internal class CashlogyDispenseCommand : CashlogyTransactionCommandBase
    {
        public bool OnlyDispenseCoins { get; set; }
        /// <summary>
        /// The parameters come in the order unique ID, hash, nonce, while the wire order is unique
        /// ID, nonce, hash; the parser passes parts 5, 7 and 6 to match.
        /// </summary>
        internal CashlogyDispenseCommand(string uniqueId, string apiKeyHash, string nonce) : base(CashlogyCommandType.DispenseTransaction)
        {
            UniqueId = uniqueId;
            ApiKeyHash = apiKeyHash;
            NOnce = nonce;
        }
        internal override string ToStandardCashlogyProtocolCommand()
        {
            // Dispense command structure: #P#amount#screenOnTop#enableSecondScreen#onlyCoins#
            return "#P#" +
                $"{AmountInCents}#" +
                $"{ScreenOnTop.ToInt()}#" +
                $"{ShowSecondScreen.ToInt()}#" +
                $"{OnlyDispenseCoins.ToInt()}#";
        }
    }
}
