/*
 * Listens without sending. Every 100 ms input is appended to a buffer that is never cut, and
 * attempt i looks at the i-th space-separated token. A 7-character token yields its last 4
 * characters, whose digits come in reverse order and are rebuilt as 00d.ddd.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Threading;

namespace RalnoRa.PosDevices.CheckoutScales
{
    public class RubyDelta : WeightCheckoutScale
    {
        public override string GetWeight(int attempts)
        {
            string weight = "";
            string read = "";

            try
            {
                OwnSerialPort.Open();
                string buffer = "";

                for (int i = 0; i < attempts && weight.Length != 4; i++)
                {
                    try
                    {
                        Thread.Sleep(100);

                        buffer += OwnSerialPort.ReadExisting();
                        // When the buffer has fewer than i+1 tokens this attempt reads nothing.
                        var tokens = buffer.Split(' ');
                        read = i < tokens.Length ? tokens[i] : "";
                        if (read.Length == 7)
                        {
                            weight = read.Substring(3, 4);
                        }
                    }
                    catch (IOException)
                    { }
                }

                CloseOwnSerialPort();

                if (weight.Length == 4)
                {
                    var decimals = weight[2].ToString() + weight[1] + weight[0];
                    // Token "xyz4321" gives "4321", decimals "234" and whole digit "1", so
                    // "001.234".
                    weight = 0.ToString() + 0.ToString() + weight[3] + '.' + decimals;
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
