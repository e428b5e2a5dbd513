/*
 * Reads a scale that sends without being asked. Every 500 ms new input is appended to a buffer,
 * and once a line break has arrived the buffer is cut to its first non-empty line, which later
 * reads then extend. A 7-character line, or the 7 characters from position 3 of a line of at least
 * 10, becomes the weight, which is then rewritten as ddd.ddd.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Threading;
using System.Linq;
using RalnoRa.Utils;

namespace RalnoRa.PosDevices.CheckoutScales
{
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
                        Thread.Sleep(500);
                        read += OwnSerialPort.ReadExisting();
                        if (read.Contains("\r\n"))
                        {
                            // read is cut to its first non-empty line.
                            read = read.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault() ?? "";

                            // Lines of 9 or more characters go to the slice; among shorter lines
                            // only a 7-character line counts, and the rest give nothing on this
                            // attempt.
                            if (read.Length > 8)
                            {
                                Log.Write(read);
                                // A line of 10 or more characters gives a 7-character slice; a
                                // shorter one gives a shorter slice and is skipped.
                                string appro = read.Substring(3, Math.Min(7, read.Length - 3));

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
                    var decimals = weight[4].ToString() + weight[5] + weight[6];
                    // Spaces become zeros and character 3 becomes the dot: "  1x234" gives
                    // "001.234".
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
