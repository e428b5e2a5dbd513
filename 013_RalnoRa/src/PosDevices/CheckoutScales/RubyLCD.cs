/*
 * Listens without sending. Every 100 ms input is appended to a buffer, and attempt i takes the
 * i-th space-separated token of everything received so far. The first 7-character token found is
 * returned as it is, and an IOException closes the port and returns an empty string.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Threading;
using RalnoRa.Utils;

namespace RalnoRa.PosDevices.CheckoutScales
{
    public class RubyLCD : WeightCheckoutScale
    {
        public override string GetWeight(int attempts)
        {
            string weight = "";
            string read = "";

            try
            {
                OwnSerialPort.Open();
                string buffer = "";

                for (int i = 0; i < attempts && weight.Length != 7; i++)
                {
                    try
                    {
                        Thread.Sleep(100);

                        buffer += OwnSerialPort.ReadExisting();
                        // Yields an empty token when there are fewer tokens than i+1.
                        string[] tokens = buffer.Split(' ');
                        // Each token is checked on one attempt only: if token i is still
                        // incomplete on attempt i, it is not looked at again.
                        read = i < tokens.Length ? tokens[i] : "";

                        if (read.Length == 7)
                        {
                            weight = read;
                        }
                    }
                    catch (IOException)
                    { }
                }

                CloseOwnSerialPort();

                if (weight.Length == 7) {
                    weight = weight.Replace(" ", "0");
                }

                return weight;
            }
            catch (IOException)
            {
                CloseOwnSerialPort();
                return "";
            }
        }
    }
}
