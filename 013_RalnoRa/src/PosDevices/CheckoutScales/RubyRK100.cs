/*
 * Sends one ENQ, reads whatever arrived after 250 ms and closes the port before looking at it. A
 * reply of at least 7 characters is returned with spaces turned into zeros and a shorter one is
 * returned unchanged; an IOException closes the port and returns an empty string.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Threading;
using RalnoRa.Utils;

namespace RalnoRa.PosDevices.CheckoutScales
{
    public class RubyRK100 : WeightCheckoutScale
    {
        public override string GetWeight(int attempts)
        {
            string weight = "";
            decimal finalWeight = 0;
            try
            {
                OwnSerialPort.Open();

                // Send ENQ
                OwnSerialPort.Write("\u0005");

                // Sleep
                Thread.Sleep(250);

                // Read
                weight = OwnSerialPort.ReadExisting();

                // Close port
                CloseOwnSerialPort();

                // if content
                if (weight.Length >= 7)
                {
                    // "  1.234" becomes "001.234".
                    weight = weight.Replace(" ", "0");

                    StringUtils.TryGetDecimal(weight, out finalWeight);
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
