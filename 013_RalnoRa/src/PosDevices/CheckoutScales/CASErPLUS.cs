/*
 * Polls a scale for a weight. Each attempt writes a two-byte request, waits 200 ms, reads what the
 * port holds and accepts only a reply containing "S". The digits and the first decimal separator
 * are pulled out and checked with StringUtils.TryGetDecimal, and a positive value is returned
 * left-padded to seven characters. Any exception is printed, the port is closed in finally, and
 * the result is empty.
 */
namespace RalnoRa.PosDevices.CheckoutScales
{
    using System;
    using System.IO.Ports;
    using System.Threading;
    using RalnoRa.Utils;

    public class CASErPLUS : WeightCheckoutScale
    {
        /* Compatible Brands/ CAS
         * Is used to send your scale a command to get the weight value.
        */
        public override string GetWeight(int attempts)
        {
            string scaleString;
            string scaleWeight;
            decimal scaleWeightDecimal;
            bool hasDecimalSeparator;
            int i;

            try
            {
                OwnSerialPort.Open();
                scaleString = "";
                scaleWeight = "";
                scaleWeightDecimal = 0;
                hasDecimalSeparator = false;
                for (i = 0; i < attempts; i++)
                {
                    OwnSerialPort.Write(new byte[2] { Convert.ToByte(0x05), Convert.ToByte(0x11) }, 0, 2);
                    Thread.Sleep(200);
                    scaleString = OwnSerialPort.ReadExisting();
                    if (!string.IsNullOrEmpty(scaleString) && scaleString.Contains("S"))
                    {
                        scaleWeight = "";
                        hasDecimalSeparator = false;
                        // Keeps the digits in order plus only the first ',' or '.'. A separator
                        // counts only after a digit has been seen, so a leading one is dropped.
                        // Example: "S 0.450kg" yields "0.450".
                        foreach (Char item in scaleString)
                        {
                            bool isFirstSeparator = !hasDecimalSeparator && (item == ',' || item == '.');

                            if (isFirstSeparator && !string.IsNullOrEmpty(scaleWeight))
                            {
                                scaleWeight += item;
                                hasDecimalSeparator = true;
                            }

                            if (item >= '0' && item <= '9')
                            {
                                scaleWeight += item;
                            }

                        }
                        if (StringUtils.TryGetDecimal(scaleWeight, out scaleWeightDecimal))
                        {
                            // A zero or negative reading is not returned, and the next attempt is
                            // tried instead.
                            if (scaleWeightDecimal <= 0)
                                continue;
                            else
                                while (scaleWeight.Length < 7)
                                {
                                    // Pads on the left to seven characters, so "0.450" becomes
                                    // "000.450".
                                    scaleWeight = "0" + scaleWeight;
                                }
                            return scaleWeight;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            finally
            {
                CloseOwnSerialPort();
            }
            return string.Empty;
        }
    }
}
