/*
 * Sends ENQ, waits 100 ms and accepts only a 15-character reply, whose characters 8 to 12 are
 * rewritten as 0dd.ddd. If no reply fits within the attempts, or an IOException comes from opening
 * or closing, the result is an empty string.
 */
using System.IO;
using System.IO.Ports;
using System.Threading;

namespace RalnoRa.PosDevices.CheckoutScales
{
    public class DibaG : WeightCheckoutScale
    {
        public override string GetWeight(int attempts)
        {
            string weight = "";

            try
            {
                OwnSerialPort.Open();

                for (int i = 0; i < attempts && weight.Length != 5; i++)
                {
                    try
                    {
                        OwnSerialPort.Write('\u0005'.ToString());
                        Thread.Sleep(100);

                        string read = OwnSerialPort.ReadExisting();
                        if (read.Length == 15)
                        {
                            // Slicing 8 characters from position 5 and removing the first 3 leaves
                            // characters 8 to 12.
                            weight = read.Substring(5, 8).Remove(0, 3);
                        }
                    }
                    catch (IOException)
                    { }
                }

                CloseOwnSerialPort();

                if (weight.Length == 5)
                {
                    var decimals = weight[2].ToString() + weight[3] + weight[4];
                    // "01234" becomes "001.234".
                    weight = 0.ToString() + weight[0] + weight[1] + '.' + decimals;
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
