/*
 * Listens without sending a request. Every 100 ms it takes the first line of the latest input, and
 * when that line is exactly 16 characters it keeps characters 3 to 8. The 6 characters are
 * rewritten as 0dd.ddd. IOExceptions inside the loop are logged, and the next attempt follows.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Threading;
using RalnoRa.Utils;

namespace RalnoRa.PosDevices.CheckoutScales
{
    public class MedinesPti : WeightCheckoutScale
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
                        Thread.Sleep(100);

                        string read = OwnSerialPort.ReadExisting();
                        // Only the text before the first CR or LF is used; a read that starts with
                        // a line break gives an empty line.
                        read = read.Split("\r\n".ToCharArray())[0];

                        if (read.Length == 16)
                        {
                            weight = read.Substring(3, 6);
                        }
                    }
                    catch (IOException err)
                    {
                        Log.Write(err);
                    }
                }

                CloseOwnSerialPort();
                
                if (weight.Length == 6)
                {
                    var decimals = weight[2].ToString() + weight[3] + weight[4];
                    // Character 5 is dropped: "01234x" gives "001.234".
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
