/*
 * Reads a scale with a single request. GetWeight writes a three-character command, waits 500 ms,
 * strips line breaks, signs and spaces from the reply, and prefixes seven zeros. The attempts
 * argument is not used. DibalGSeriesTisa reuses that exchange and changes only the serial framing.
 */
namespace RalnoRa.PosDevices.CheckoutScales
{
    using System;
    using System.IO;
    using System.IO.Ports;

    public class DibalGSeries : WeightCheckoutScale
    {
        public override SerialPort GetOwnSerialPort()
        {
            return new SerialPort()
            {
                BaudRate = 9600,
                Parity = Parity.Even,
                DataBits = 8,
                StopBits = StopBits.One,
                ReadTimeout = 500
            };
        }

        public override string GetWeight(int attempts)
        {
            try
            {
                char[] commandSet = new char[3] { 'D', (char)0x0D, (char)0x0A};
                string valueString = string.Empty;

                OwnSerialPort.Open();

                OwnSerialPort.Write(commandSet, 0, commandSet.Length);
                System.Threading.Thread.Sleep(500);
                valueString = OwnSerialPort.ReadExisting();
                // Both '+' and '-' are removed, so the returned text carries no sign. An empty
                // reply yields "0000000".
                valueString = valueString.Replace("\r",  "").Replace("\n", "").Replace("+", "").Replace("-", "").Replace(" ", "");

                return "0000000" + valueString;
            }
            catch (IOException)
            {
                return "";
            }
            finally
            {
                CloseOwnSerialPort();
            }
        }
    }
    /// <summary>
    /// Runs the same exchange as its base at 9600 baud with no parity and two stop bits, instead of
    /// even parity and one stop bit.
    /// </summary>
    public class DibalGSeriesTisa : DibalGSeries
    {
        public override SerialPort GetOwnSerialPort()
        {
            return new SerialPort()
            {
                BaudRate = 9600,
                Parity = Parity.None,
                DataBits = 8,
                StopBits = StopBits.Two,
                ReadTimeout = 500
            };
        }
    }
}
