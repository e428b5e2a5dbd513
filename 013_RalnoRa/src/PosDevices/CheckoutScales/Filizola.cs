/*
 * Sends one ENQ, reads whatever arrived after 250 ms and closes the port before parsing. A reply
 * of at least 6 characters that splits on spaces into two or more parts is reduced to the digits
 * of its first two parts, and the first is returned only when its number exceeds the second. A
 * reply with no space is stripped to digits, and shorter replies give an empty string.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Threading;
using System.Text.RegularExpressions;

namespace RalnoRa.PosDevices.CheckoutScales
{
    public class Filizola : WeightCheckoutScale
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

                Console.WriteLine("FilizolaRead: " + weight);

                // if content
                if (weight.Length >= 6)
                {
                    var values = weight.Split(' ');

                    if (values.Length >= 2)
                    {
                        values[0] = Regex.Replace(values[0], "[^\\d]", "");
                        values[1] = Regex.Replace(values[1], "[^\\d]", "");

                        int cmp1 = 0;
                        int cmp2 = 0;
                        // A part that does not parse, such as an empty one, counts as 0.
                        int.TryParse(values[0], out cmp1);
                        int.TryParse(values[1], out cmp2);

                        Console.WriteLine("Filizola Values : {0} : {1}", values[0], values[1]); 
                        Console.WriteLine("Filizola Values : {0} : {1}", cmp1, cmp2);


                        // "01250 00020" gives 1250 and 20, so "01250" is returned; equal numbers
                        // give "".
                        if (cmp1 - cmp2 <= 0)
                            return "";

                        weight = values[0];
                    } else
                    {
                        weight = Regex.Replace(weight, @"[^\d]", "");
                        weight = weight.Replace(" ", "0");
                    }
                } else
                {
                    weight = "";
                }
                Console.WriteLine("Filizola return {0}", weight);
                return weight;
            } catch( IOException) {
                CloseOwnSerialPort();
                return "";
            }

        }
    }
}
