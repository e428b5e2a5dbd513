/*
 * Polls the scale with a fixed command, gathering replies until they contain a ddd.ddd number or
 * the attempts run out, and returns all the gathered text; an IOException outside the loop gives
 * null.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Text.RegularExpressions;

namespace RalnoRa.PosDevices.CheckoutScales
{
    public class Asep30 : WeightCheckoutScale
    {
        public override string GetWeight(int attempts)
        {
            string weight = "";

            try
            {
                OwnSerialPort.Open();

                for (int i = 0; !Regex.IsMatch(weight, "[0-9]{3}\\.[0-9]{3}") && i < attempts; i++)
                {
                    try
                    {
                        OwnSerialPort.Write("<$>(0x24, 36d)\n");
                        // ReadChar waits for the first character and ReadExisting drains the rest;
                        // replies accumulate, so the pattern may match across several reads, and
                        // any exception only uses up an attempt.
                        weight += (char)OwnSerialPort.ReadChar() + OwnSerialPort.ReadExisting();
                        System.Console.WriteLine(weight);
                    }
                    catch (Exception) { }
                }

                CloseOwnSerialPort();
                return weight;
            }
            catch (IOException)
            {
                return null;
            }
        }
    }
}
