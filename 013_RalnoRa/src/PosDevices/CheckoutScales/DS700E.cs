using System;
using System.IO;
using System.IO.Ports;
using System.Threading;
using System.Linq;
using RalnoRa.Utils;

namespace RalnoRa.PosDevices.CheckoutScales
{
    /// <summary>
    /// Accepts two layouts: a framed line over 8 characters with the weight at offset 3, or a bare
    /// 7-character line.
    /// </summary>
    public class DS700E : WeightCheckoutScale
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
                        // Data is only parsed once a CR LF has arrived, with 500 ms between polls.
                        Thread.Sleep(500);
                        read += OwnSerialPort.ReadExisting();
                        if (read.Contains("\r\n"))
                        {
                            // Splitting on '\r' and '\n' separately leaves empty entries, and read
                            // is cut to entry i, so the buffered data is lost.
                            read = read.Split("\r\n".ToCharArray())[i];

                            if (read.Length > 8)
                            {
                                Log.Write(read);
                                // Any line of 9 or more characters gives a 7-character slice, or
                                // throws when it has only 9.
                                string appro = read.Substring(3, 7);

                                if (appro.Length == 7)
                                {
                                    weight = appro;
                                }
                            }
                            else if (read.Length == 7)
                            {
                                weight = read;
                            }
                        }
                        
                    }
                    catch (IOException)
                    { }
                }

                CloseOwnSerialPort();

                if (weight.Length == 7)
                {
                    weight = weight.Replace(" ", "0");
                    // Example: " 01.250" becomes "001.250"; the character at position 3 is
                    // dropped.
                    var decimals = weight[4].ToString() + weight[5] + weight[6];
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
