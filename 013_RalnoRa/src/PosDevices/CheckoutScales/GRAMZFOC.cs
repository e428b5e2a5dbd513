/*
 * Requests a weight by writing DC1, waiting 700 ms and reading. A reply of five characters or
 * fewer triggers one more request with a 750 ms wait. A reply of six or more characters has its
 * NAK, STX and ETX characters removed and is rebuilt as "ddd,ddd" with a comma. The attempts
 * argument is not used, errors are logged, and the port is closed in finally.
 */
namespace RalnoRa.PosDevices.CheckoutScales
{
    using System;
    using System.IO.Ports;
    using System.Threading;
    using RalnoRa.Utils;


    public class GRAMZFOC : WeightCheckoutScale
    {
        /*
         * Gram	Gram	Gram XF OC / Gram XF NTEP
         * Is used to send your scale a command to get the weight value.
        */

        public override string GetWeight(int attempts)
        {
            string valueString = string.Empty;

            try
            {
                OwnSerialPort.Open();

                OwnSerialPort.Write("\u0011"); //DC1
                Thread.Sleep(700);
                valueString = OwnSerialPort.ReadExisting();
                if (valueString.Length <= 5)
                {
                    OwnSerialPort.Write("\u0011"); //DC1
                    Thread.Sleep(750);
                    valueString = OwnSerialPort.ReadExisting();
                }
                if (valueString.Length >= 6)
                {
                    //Update outcoming value to meet the default format
                    string removeNAK = valueString.Replace(((char)0x15).ToString(), ""); //NAK
                    removeNAK = removeNAK.Replace(((char)0x02).ToString(), "");//STX
                    removeNAK = removeNAK.Replace(((char)0x03).ToString(), "");//ETX
                    // If fewer than five characters remain after cleaning, the raw reply is
                    // returned unchanged.
                    if (removeNAK.Length >= 5)
                    {
                        // Skips the first and the last character. The weight is indices 1 to
                        // Length-5, and the decimals are the three characters after it. Example:
                        // cleaned "A01250B" gives weight "01", padded to "001", and decimals
                        // "250", so the result is "001,250".
                        var weight = removeNAK.Substring(1, removeNAK.Length - 5);
                        var decimals = removeNAK.Substring(weight.Length + 1, 3);
                        if (weight.Length < 3)
                        {
                            while (weight.Length < 3)
                            {
                                weight = "0" + weight;
                            }
                        }
                        valueString = weight + "," + decimals;
                        Console.WriteLine("GRAMZFOC Values : {0}", valueString);
                    }
                }
                else
                    valueString = "";
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
            finally
            {
                CloseOwnSerialPort();
            }
            return valueString;
        }
    }
}
