/*
 * Holds a parsed charge request and renders it either as the device's #C# protocol string or as a
 * #B# second-screen command. The #C# string repeats the eleven fields received from the client in
 * the same order. It leaves out the trailing unique ID, nonce and hash, and each numeric field
 * holds the value produced by ParseIntOrDefault during parsing.
 */
using RalnoRa.Utils;
namespace RalnoRa.PosDevices.CashlogyMultiTerminal.Commands
{
    internal class CashlogyChargeCommand : CashlogyTransactionCommandBase
    {
        public string OperationId { get; set; }
        public string TillCode { get; set; }
        public int SecondScreenXTwips { get; set; }
        public int SecondScreenYTwips { get; set; }
        public bool ShowAcceptButton { get; set; }
        public bool AcceptPartialCharging { get; set; }
        public bool ShowCashboxManualCentInput { get; set; }
        public bool ShowManualDepositButton { get; set; }
        internal CashlogyChargeCommand() : base(CashlogyCommandType.ChargeTransaction)
        {
        }

        /// <summary>
        /// Booleans are written through ToInt. The parser calls this via SetRawCommand, so
        /// RawCommand holds the request without its authentication fields.
        /// </summary>
        internal override string ToStandardCashlogyProtocolCommand()
        {
            // Charge command structure: #C#OperationId#TillCode#Amount#SecondScreenEnabled#SecondScreenXTwips#SecondScreenYTwips#ShowAcceptButton#AcceptPartialCharging#ScreenOnTop#ShowCashboxManualCentInput#ShowManualDepositButton#
            return "#C#" +
                $"{OperationId}#" +
                $"{TillCode}#" +
                $"{AmountInCents}#" +
                $"{ShowSecondScreen.ToInt()}#" +
                $"{SecondScreenXTwips}#" +
                $"{SecondScreenYTwips}#" +
                $"{ShowAcceptButton.ToInt()}#" +
                $"{AcceptPartialCharging.ToInt()}#" +
                $"{ScreenOnTop.ToInt()}#" +
                $"{ShowCashboxManualCentInput.ToInt()}#" +
                $"{ShowManualDepositButton.ToInt()}#";
        }

        /// <summary>
        /// With ignoreSecondScreenConfiguration true the result is always #B#0#0#0#. Otherwise a
        /// hidden second screen also zeroes its position: ShowSecondScreen false with X 1200 and Y
        /// 800 still gives 0 and 0.
        /// </summary>
        internal string ToProtocolCommandB(bool ignoreSecondScreenConfiguration)
        {
            // SHOW SCREEN STATE command structure: #B#showOrHideScreen#screenXposition#screenYposition#
            return ignoreSecondScreenConfiguration
                ? $"#B#0#0#0#" // hide second screen
                : $"#B#" +
                $"{ShowSecondScreen.ToInt()}#" +
                $"{(ShowSecondScreen ? SecondScreenXTwips : 0)}#" +
                $"{(ShowSecondScreen ? SecondScreenYTwips : 0)}#";
        }
    }
}
