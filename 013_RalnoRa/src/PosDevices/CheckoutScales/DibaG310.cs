/*
 * Sends "D\r\n" and waits 1250 ms per attempt, taking characters 2 to 7 of a reply of at least 8
 * characters. The 6 characters are rewritten as 0dd.ddd, with a non-digit first character turned
 * into a zero.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Threading;

namespace RalnoRa.PosDevices.CheckoutScales
{
    public class DibaG310 : WeightCheckoutScale
    {
        public override string GetWeight(int attempts)
        {
            string weight = "";

            try
            {
                OwnSerialPort.Open();

                for (int i = 0; i < attempts && weight.Length != 6; i++)
                {
                    try
                    {
                        OwnSerialPort.Write("D\r\n".ToString());
                        Thread.Sleep(1250);

                        string read = OwnSerialPort.ReadExisting();
                        // A reply under 8 characters is discarded and the attempt is repeated.
                        read = read.Length >= 8 ? read.Substring(2, 6) : "";

                        if (read.Length == 6)
                        {
                            weight = read;
                        }
                    }
                    catch (IOException)
                    { }
                }

                CloseOwnSerialPort();

                if (weight.Length == 6)
                {
                    int unit = 0;
                    if (!int.TryParse(weight[0].ToString(), out unit))
                    {
                        // Replace changes every occurrence of that character, not only the first:
                        // "x1y234" gives "01y234" and then "001.234".
                        weight = weight.Replace(weight[0].ToString(), "0");
                    }
                    var decimals = weight[3].ToString() + weight[4] + weight[5];
                    // Character 2 is dropped and a leading zero is added.
                    weight = (0).ToString() + weight[0] + weight[1] + '.' + decimals;
                }
                return weight;
            }
            catch (IOException)
            {
                // An IOException from opening or closing also closes the port before the empty
                // result is returned.
                CloseOwnSerialPort();
                return "";
            }
        }
    }
}
