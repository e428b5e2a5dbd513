/*
 * Sends "$\r\n" once, reads whatever arrived after 100 ms and closes the port before cleaning.
 * Control and framing characters, spaces and the letters A and B are removed, and the rest is
 * padded with zeros on the right to at least 7 characters. Raw and cleaned text are printed to the
 * console, and an IOException closes the port and returns an empty string.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Threading;
using RalnoRa.Utils;

namespace RalnoRa.PosDevices.CheckoutScales
{
    public class Minerva : WeightCheckoutScale
    {
        #region Parameters
        public override SerialPort GetOwnSerialPort()
        {
            return new SerialPort
            {
                BaudRate = 9600,
                Parity = Parity.None,
                DataBits = 8,
                StopBits = StopBits.One,
                ReadTimeout = 200
            };
        }

        public override string GetWeight(int attempts)
        {
            string weight = "";
            try
            {
                OwnSerialPort.Open();

                // Send $
                OwnSerialPort.Write("$\r\n");

                // Sleep
                Thread.Sleep(100);

                // Read
                weight = OwnSerialPort.ReadExisting();

                // Close port
                CloseOwnSerialPort();

                Console.WriteLine("Minerva: " + weight);

                //Remove anything we don't want

                //STX
                weight = weight.Replace("\u0002", "");
                //ETX
                weight = weight.Replace("\u0003", "");
                //SPACE
                weight = weight.Replace(" ", "");
                //A
                weight = weight.Replace("A", "");
                //B
                weight = weight.Replace("B", "");
                //\r
                weight = weight.Replace("\r", "");
                //\n
                weight = weight.Replace("\n", "");

                //Pad it with 0 if needed
                while (weight.Length < 7)
                {
                    // Zeros go on the right: "1.23" becomes "1.23000", an empty reply becomes
                    // "0000000", and text of 7 or more characters is left as it is.
                    weight = weight + "0";
                }

                Console.WriteLine("Minerva: " + weight);

                return weight;
            }
            catch (IOException)
            {
                CloseOwnSerialPort();
                return "";
            }

        }
        #endregion

    }
}
