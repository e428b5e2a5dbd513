/*
 * Reads a scale that sends framed readings without being asked. GetWeight makes up to three rounds
 * and does not use attempts. Each round reads two frames through ReadString and accepts them only
 * when both are non-empty and equal ignoring case. Only IOException is caught, and the port is
 * closed in finally either way.
 */
namespace RalnoRa.PosDevices.CheckoutScales
{
    using System;
    using System.IO;
    using System.IO.Ports;
    using RalnoRa.Utils;

    public class Continuous : WeightCheckoutScale
    {
        public override string GetWeight(int attempts)
        {
            try
            {
                OwnSerialPort.Open();

                for (int i = 0; i < 3; i++)
                {
                    string valueString1 = ReadString(OwnSerialPort);
                    string valueString2 = ReadString(OwnSerialPort);
                    if (!string.IsNullOrEmpty(valueString1) && !string.IsNullOrEmpty(valueString2) && valueString1.Equals(valueString2, System.StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Keeps digits only, left-pads them to six and drops any beyond six.
                        // Example: " 1250" gives "001250" and then "001.250".
                        valueString1 = StringUtils.GetDigitsFromString(valueString1);
                        while (valueString1.Length < 6)
                            valueString1 = "0" + valueString1;
                        return valueString1.Substring(0, 3) + "." + valueString1.Substring(3, 3);
                    }
                }

                return string.Empty;
            }
            catch (IOException)
            {
                return string.Empty;
            }
            finally
            {
                CloseOwnSerialPort();
            }
        }

        /// <summary>
        /// Makes up to three tries. Each try reads, sleeps 50, 100 or 150 ms, and reads again into
        /// the same buffer. A try that has data but no '\x02' followed later by '\x03' clears the
        /// buffer, so partial data is not carried over. A '\x03' that comes before the '\x02' also
        /// fails the try.
        /// </summary>
        private string ReadString(SerialPort port)
        {
            string valueString = string.Empty;
            int pos1 = -1, pos2 = -1;
            for (int i = 1; i <= 3; i++)
            {
                valueString += port.ReadExisting();
                System.Threading.Thread.Sleep(i * 50);
                valueString += port.ReadExisting();

                if (!string.IsNullOrEmpty(valueString))
                {
                    Console.WriteLine("Scale Continuous Reading: {0}", valueString);
                    pos1 = valueString.IndexOf('\x02');
                    pos2 = valueString.IndexOf('\x03');

                    if (pos1 >= 0 && pos2 > pos1)
                    {
                        // Keeps the text after '\x02' up to and including '\x03': "\x02 1250\x03"
                        // gives " 1250\x03".
                        valueString = valueString.Substring(pos1 + 1, pos2 - pos1);
                        Console.WriteLine("Scale Continuous Format: {0}", valueString);
                        break;
                    }
                    else
                        valueString = string.Empty;
                }
            }
            return valueString;
        }
    }
}
