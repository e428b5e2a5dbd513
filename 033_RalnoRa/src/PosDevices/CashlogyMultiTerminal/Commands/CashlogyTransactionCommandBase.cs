/*
 * Adds the amount and screen flags shared by the charge, dispense and cancel commands, and forces
 * API key and unique ID to be mandatory.
 */
namespace RalnoRa.PosDevices.CashlogyMultiTerminal.Commands
{
    // This command has strict argument validation (API key and unique ID).
    internal abstract class CashlogyTransactionCommandBase : CashlogyRawCommand
    {
        public int AmountInCents { get; set; }
        public bool ShowSecondScreen { get; set; }
        public bool ScreenOnTop { get; set; }
        private protected CashlogyTransactionCommandBase(CashlogyCommandType commandType) : base(commandType, true, true)
        {
        }

        /// <summary>
        /// Call this only after every property is set: it captures the subclass's protocol string
        /// at that moment, and later property changes do not reach RawCommand.
        /// </summary>
        internal void SetRawCommand()
        {
            RawCommand = ToStandardCashlogyProtocolCommand();
        }
    }
}
