/*
 * Listens without sending a request. Every 100 ms new input is appended to a buffer that is never
 * cut, and the first line of at least 10 characters in it supplies the 7 characters from position
 * 3. These become a ddd.ddd string with spaces turned into zeros.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Threading;

namespace RalnoRa.PosDevices.CheckoutScales
{
    public class DataValueCO1 : WeightCheckoutScale
    {
        public override string GetWeight(int attempts)
        {
            string weight = "";

            try
            {
                OwnSerialPort.Open();
                int i = 0;

                string read = "";

                for (; i < attempts && weight.Length != 7; i++)
                {
                    try
                    {
                        Thread.Sleep(100);
                        read += OwnSerialPort.ReadExisting();
                        // read keeps the whole buffer; the first line long enough to hold a
                        // weight is taken from it.
                        string[] lines = read.Split("\r\n".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                        // Splitting on CR and LF separately, with empties removed, handles either
                        // line ending; because the buffer keeps growing, the same first long line
                        // is found again on later attempts.
                        string line = Array.Find(lines, l => l.Length >= 10) ?? "";
                        // Until a line of at least 10 characters has arrived, nothing is taken.
                        string appro = line.Length >= 10 ? line.Substring(3, 7) : "";

                        if (appro.Length == 7)
                        {
                            weight = appro;
                        }
                    }
                    catch (IOException)
                    { }
                }

                CloseOwnSerialPort();

                if (weight.Length == 7)
                {
                    weight = weight.Replace(" ", "0");
                    var decimals = weight[4].ToString() + weight[5] + weight[6];
                    // " 12x345" gives "012.345": character 3 is replaced by the dot.
                    weight = weight[0].ToString() + weight[1] + weight[2] + '.' + decimals;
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
