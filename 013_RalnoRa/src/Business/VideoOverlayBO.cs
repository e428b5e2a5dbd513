using System;
using System.IO.Ports;
using RalnoRa.Utils;

namespace RalnoRa.Business
{
    /// <summary>
    /// Captions of the sale on the video surveillance (CCTV) picture: each line is written as text to
    /// the video text inserter on the terminal's video port (TerminalModel.VideoPort, a serial port),
    /// the way the customer display shows the lines. A port that cannot be opened is logged.
    /// </summary>
    public class VideoOverlayBO
    {
        private string _portName;

        public void ConfigurePort(string portName)
        {
            _portName = portName;
        }

        /// <summary>
        /// The sold line (description, quantity, price and the running total), or with isTotal the
        /// total to pay alone. displayState says what the customer display shows at the same time
        /// (Display.SetMessage's state): for the change, the amount paid or a debt balance the
        /// caption and its amount (description and price) stand on the first line over the total.
        /// </summary>
        public void EmulateDisplay(string description, string quantity, string price, string total, bool isTotal = false,
            DisplayState displayState = DisplayState.Price)
        {
            if (displayState == DisplayState.Change || displayState == DisplayState.Paid || displayState == DisplayState.DebtBalanceDisplay)
                WriteToScreen($"{description} {price}".Trim(), "TOTAL " + total);
            else if (isTotal || string.IsNullOrEmpty(description))
                WriteToScreen("TOTAL " + total);
            else
                WriteToScreen($"{quantity} x {description} {price}", "TOTAL " + total);
        }

        /// <summary>
        /// A function pressed at the till (its name and parameter), or any caption of one or two lines.
        /// </summary>
        public void WriteToScreen(string text, string secondLine = null)
        {
            if (string.IsNullOrEmpty(_portName))
                return;

            try
            {
                using (var port = new SerialPort(_portName, 9600, Parity.None, 8, StopBits.One))
                {
                    port.NewLine = "\r\n";
                    port.Open();
                    port.WriteLine(text ?? string.Empty);
                    if (secondLine != null)
                        port.WriteLine(secondLine);
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }
    }
}
