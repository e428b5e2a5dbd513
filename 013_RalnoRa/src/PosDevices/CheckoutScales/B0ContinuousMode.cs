/*
 * Two ways of reading the same scale over identical port settings. B0Checkout asks for the weight
 * with "$" and retries until an 11-character reply arrives, then normalises its 7-character field
 * through StringUtils. B0CheckoutContinuousMode sends nothing: it waits, reads what the scale has
 * already pushed into the input buffer, and picks the first line that yields a weight above 0 and
 * at most 150. Both close the port before parsing, left-pad a found weight with zeros to 7
 * characters, and return an empty string on an IOException.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using RalnoRa.Utils;

namespace RalnoRa.PosDevices.CheckoutScales
{
    /**
     * Fonctionnement Standard de la Bascule. Le poids arrive via la commande $
     */
    public class B0Checkout : WeightCheckoutScale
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
                        OwnSerialPort.Write("$".ToString());
                        Thread.Sleep(150);

                        string read = OwnSerialPort.ReadExisting();

                        // The weight sits at positions 3 to 9 of the 11-character reply; any other
                        // length is retried.
                        if (read.Length == 11)
                        {
                            weight = read.Substring(3, 7);
                        }
                    }
                    catch (IOException)
                    {
                    }
                }

                CloseOwnSerialPort();

                if (weight.Length == 7)
                {
                    // If the decimal prints as 1.234, padding gives "001.234".
                    weight = StringUtils.StringToDecimal(weight.Trim()).ToString().PadLeft(7, '0');
                }
                return weight;
            }
            catch (IOException)
            {
                return "";
            }
        }
    }

    /**
     * Bascule en mode continu qui emet le poids dans le buffer entrant en $
     */
    public class B0CheckoutContinuousMode : WeightCheckoutScale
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
            // Starting at "0" makes a buffer with no usable weight come back as "0000000" rather
            // than empty.
            string weight = "0";
            string[] reads = new string[0];

            try
            {
                OwnSerialPort.Open();
                // No request is written; the pause lets the continuously sent frames fill the
                // input buffer before the single read.
                Thread.Sleep(150);

                //Lecture du buffer entrant
                var content = OwnSerialPort.ReadExisting();
                bool isFractureMode = true;

                //Traitement des valeurs du bufffer
                if (!string.IsNullOrEmpty(content))
                {
                    reads = content.Split('\r');
                    // A buffer containing a 0x02 or 0x04 control character is parsed as decimal
                    // text; otherwise each line's digits are read as thousandths. An empty buffer
                    // leaves reads empty, so the default flag is never used.
                    isFractureMode = (content.Contains((char)0x02) || content.Contains((char)0x04));
                }
                
                CloseOwnSerialPort();

                if (reads.Length >= 1)
                {
                    var matchesV2 = string.Empty;

                    foreach (var read in reads)
                    {
                        if (isFractureMode)
                        {
                            // The match needs a dot followed by one to three digits, so "ST 1.250
                            // kg" gives "1.250", while a line without a dot is skipped.
                            matchesV2 = Regex.Match(read, @"\d+(\.\d{1,3})").Value;

                            if (string.IsNullOrEmpty(matchesV2))
                                continue;

                            // Only values above 0 and up to 150 are kept; the first line in that
                            // range ends the search.
                            var poids = StringUtils.StringToDecimal(matchesV2);

                            //Si le poids est supérieur à 150 kilos c'est que le poids n'est pas le bon
                            if (poids > 150 || poids == 0)
                            {
                                continue;
                            }

                            weight = poids.ToString();


                            break;
                        }
                        else
                        {
                            matchesV2 = Regex.Replace(read, @"[^\d]", "");

                            if (string.IsNullOrEmpty(matchesV2))
                                continue;

                            // Every non-digit is removed first, so "W 001250" becomes 1250 and
                            // then 1.25.
                            var poids = Convert.ToInt32(matchesV2) / (decimal)(Math.Pow(10, 3));

                            //Si le poids est supérieur à 150 kilos c'est que le poids n'est pas le bon
                            if (poids > 150 || poids == 0)
                            {
                                continue;
                            }

                            weight = poids.ToString(); //format en kg.
                            break;
                        }
                        
                    }
                }
                // Padding only adds zeros on the left, so "1.25" becomes "0001.25"; text of 7 or
                // more characters is unchanged.
                return weight.PadLeft(7, '0');
            }
            catch (IOException)
            {
                return "";
            }
        }
    }
}
