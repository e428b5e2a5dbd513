/*
 * Sends ENQ and accepts only a 10-character reply, whose characters 1 to 7 carry the weight digits
 * in reverse order. They are reordered into ddd.ddd, with spaces turned into zeros.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Threading;

namespace RalnoRa.PosDevices.CheckoutScales
{
    public class Ruby : WeightCheckoutScale
    {
        public override SerialPort GetOwnSerialPort()
        {
            return new SerialPort
            {
                BaudRate = 9600,
                Parity = Parity.None,
                DataBits = 8,
                StopBits = StopBits.Two,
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
                        OwnSerialPort.Write('\u0005'.ToString());
                        Thread.Sleep(150);

                        string read = OwnSerialPort.ReadExisting();
                        // Other lengths are ignored, and ENQ is sent again on the next attempt.
                        if (read.Length == 10)
                        {
                            weight = read.Substring(1, 7);
                        }
                    }
                    catch (IOException)
                    {}
                }

                CloseOwnSerialPort();

                if (weight.Length == 7)
                {
                    weight = weight.Replace(' ', '0');
                    string decimals = weight[2].ToString() + weight[1] + weight[0];
                    // Digits arrive least significant first, and character 6 is dropped: "432100x"
                    // gives decimals "234" and whole part "001", so "001.234".
                    weight = weight[5].ToString() + weight[4] + weight[3] + '.' + decimals;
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
