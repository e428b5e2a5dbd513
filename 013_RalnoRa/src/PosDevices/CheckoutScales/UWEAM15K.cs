/*
 * Listens without sending. Every 100 ms input is appended to a buffer that is never cut and split
 * at "\r\r\n", and attempt i keeps message i when it has exactly 7 characters. That value is
 * rewritten as ddd.ddd.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Threading;

namespace RalnoRa.PosDevices.CheckoutScales
{
    public class UWEAM15K : WeightCheckoutScale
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
                        // With StringSplitOptions.None, text ending in the separator leaves an
                        // empty last entry, and a frame still arriving shows up as a shorter one.
                        string[] messages = read.Split(new string[] { "\r\r\n" }, StringSplitOptions.None);

                        // An attempt whose frame has not arrived yet is skipped.
                        if (i < messages.Length && messages[i].Length == 7)
                        {
                            weight = messages[i];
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
