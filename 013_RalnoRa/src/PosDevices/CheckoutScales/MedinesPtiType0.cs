/*
 * Listens without sending. Every 200 ms it reads the input and splits it at CR and LF, and on
 * attempt i it keeps entry i when that entry has exactly 7 characters. That value is rewritten as
 * ddd.ddd.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Threading;

namespace RalnoRa.PosDevices.CheckoutScales
{
    public class MedinesPtiType0 : WeightCheckoutScale
    {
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
                        Thread.Sleep(200);
                        // Attempt i looks only at entry i of the current read; a read too short
                        // for that index is skipped.
                        string[] reads = OwnSerialPort.ReadExisting().Split("\r\n".ToCharArray());

                        // Splitting on CR and LF separately leaves empty entries: "0012345\r\n"
                        // gives "0012345", "" and "", so only attempt 0 would find the weight in
                        // such a read.
                        if (i < reads.Length && reads[i].Length == 7)
                        {
                            weight = reads[i];
                        }
                    }
                    catch (IOException)
                    { }
                }

                CloseOwnSerialPort();
                if (weight.Length == 7)
                {
                    var decimals = weight[4].ToString() + weight[5] + weight[6];
                    // Character 3 becomes the dot: "012x345" gives "012.345".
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
