/*
 * Two scales asked for a weight with "W". HoneyWell sends "W\r" over even parity and accepts two
 * reply shapes; HoneyWell2 sends a bare "W" without parity and accepts one. An 8-character reply
 * gives characters 1 to 6, later prefixed with "0". HoneyWell also reads an 11-character reply as
 * thousandths and formats it as 000.000. An empty string comes back when nothing fits or when an
 * IOException arises outside the loop.
 */
using System.IO;
using System.IO.Ports;
using System.Globalization;
using System.Threading;

namespace RalnoRa.PosDevices.CheckoutScales
{
    public class HoneyWell : WeightCheckoutScale
    {
        public override SerialPort GetOwnSerialPort()
        {
            return new SerialPort
            {
                BaudRate = 9600,
                Parity = Parity.Even,
                DataBits = 7,
                StopBits = StopBits.One,
                ReadTimeout = 500
            };
        }

        public override string GetWeight(int attempts)
        {
            string weight = "";
            decimal pounde = 0.0M;

            try
            {
                OwnSerialPort.Open();

                // The loop runs on until an 11-character reply parses to a non-zero value, so an
                // 8-character reply does not stop it, and a later reply may replace it.
                for (int i = 0; i < attempts && pounde == 0; i++)
                {
                    try
                    {
                        char[] chars = { 'W', '\r' };
                        OwnSerialPort.Write(chars, 0, chars.Length);
                        Thread.Sleep(100);

                        string read = OwnSerialPort.ReadExisting();
                        if (read.Length == 8)
                        {
                            weight = read.Substring(1, 6);
                        }
                        else if ((read.Length == 11))
                        {
                            weight = read.Substring(1, 5);
                            // "01250" in characters 1 to 5 gives 1250, which is divided by 1000
                            // and printed with the invariant culture as "001.250". A field that
                            // does not parse stays as 5 characters and is returned as it is.
                            if (decimal.TryParse(weight, out pounde))
                            {
                                weight = (pounde / 1000).ToString("000.000", CultureInfo.InvariantCulture);
                            }
                        }
                    }
                    catch (IOException)
                    { }
                }

                CloseOwnSerialPort();

                if (weight.Length == 6)
                {
                    // Only the 8-character path leaves 6 characters; the 000.000 result already
                    // has 7.
                    weight = "0" + weight;
                }
                return weight;
            }
            catch (IOException)
            {
                return "";
            }
        }
    }

    public class HoneyWell2 : WeightCheckoutScale
    {
        public override SerialPort GetOwnSerialPort()
        {
            return new SerialPort
            {
                BaudRate = 9600,
                Parity = Parity.None,
                DataBits = 7,
                StopBits = StopBits.One,
                ReadTimeout = 500
            };
        }

        public override string GetWeight(int attempts)
        {
            string weight = "";

            try
            {
                OwnSerialPort.Open();

                for (int i = 0; i < attempts && weight.Length != 6; i++) {
                    try
                    {
                        OwnSerialPort.Write('W'.ToString());
                        Thread.Sleep(100);

                        string read = OwnSerialPort.ReadExisting();
                        if (read.Length == 8)
                        {
                            // "x01.234y" gives "01.234" and then "001.234".
                            weight = read.Substring(1, 6);
                        }
                    }
                    catch (IOException)
                    { }
                }

                CloseOwnSerialPort();

                if (weight.Length == 6)
                {
                    weight = "0" + weight;
                }
                return weight;
            }
            catch (IOException)
            {
                return "";
            }
        }
    }
}
