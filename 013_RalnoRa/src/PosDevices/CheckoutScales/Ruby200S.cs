/*
 * Sends one ENQ, reads whatever arrived after 250 ms and closes the port before parsing. A reply
 * of at least 7 characters is reduced to its digits and a shorter one is returned unchanged; an
 * IOException closes the port and returns an empty string.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Threading;
using System.Text.RegularExpressions;
using RalnoRa.Utils;

namespace RalnoRa.PosDevices.CheckoutScales
{
    public class Ruby200S : WeightCheckoutScale
    {
        public override string GetWeight(int attempts)
        {
            string weight = "";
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
                    // Dots and separators go too: "ab01.234" gives "01234".
                    weight = Regex.Replace(weight, @"[^\d]", "");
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
