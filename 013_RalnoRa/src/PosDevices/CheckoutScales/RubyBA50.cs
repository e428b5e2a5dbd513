/*
 * Listens without sending. Every 150 ms it splits the latest input at LF, and on attempt i it
 * takes line i when that line is exactly 8 characters, keeping characters 1 to 6. Spaces become
 * zeros, and a leading "0" gives 7 characters.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Threading;

namespace RalnoRa.PosDevices.CheckoutScales
{
    public class RubyBA50 : WeightCheckoutScale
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
                        Thread.Sleep(150);
                        // Indexing reads[i] means attempt i looks only at line i of the latest
                        // read; a read with fewer lines than that is skipped.
                        string[] reads = OwnSerialPort.ReadExisting().Split('\n');
                        if (i < reads.Length && reads[i].Length == 8)
                        {
                            // The first and last characters of the line are dropped.
                            weight = reads[i].Substring(1, 6);
                        }
                    }
                    catch (IOException)
                    { }
                }

                CloseOwnSerialPort();

                if (weight.Length == 6)
                {
                    // "x 1.234y" gives " 1.234" and then "001.234".
                    weight = "0" + weight.Replace(' ', '0');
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
