/*
 * Requests a weight with "W\r", accepts only a 16-character reply and turns its first 7 characters
 * into a string of the form 0dd.ddd. If no reply fits within the attempts, or an IOException comes
 * from opening or closing the port, the result is an empty string.
 */
using System.IO;
using System.IO.Ports;
using System.Threading;

namespace RalnoRa.PosDevices.CheckoutScales
{
    public class Aviator7000 : WeightCheckoutScale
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

                for (int i = 0; i < attempts && weight.Length != 7; i++)
                {
                    try
                    {
                        OwnSerialPort.Write("W\r".ToString());
                        Thread.Sleep(150);

                        string read = OwnSerialPort.ReadExisting();
                        // Replies of any other length are dropped, and the request is sent again
                        // on the next attempt.
                        if (read.Length == 16)
                        {
                            weight = read.Substring(0, 7);
                        }
                    }
                    catch (IOException)
                    { }
                }

                CloseOwnSerialPort();

                if (weight.Length == 7)
                {
                    var decimals = weight[4].ToString() + weight[5] + weight[6];
                    // Characters 0 and 3 are dropped: "x01y234" becomes "001.234".
                    weight = 0.ToString() + weight[1] + weight[2] + '.' + decimals;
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
