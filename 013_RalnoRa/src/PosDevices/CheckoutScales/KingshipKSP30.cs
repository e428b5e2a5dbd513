/*
 * Polls a scale with "D" and a line break until a six-character field is read or attempts run out.
 * Before each read it waits IniFile.ScaleReadTimeout, or 500 ms when that is not positive. The
 * field is reformatted as "0dd.ddd". An outer error is logged with the partial value, the port
 * close is retried, and an empty string is returned.
 */
namespace RalnoRa.PosDevices.CheckoutScales
{
    using System;
    using System.IO.Ports;
    using System.Threading;
    using RalnoRa.Utils;

    public class KingshipKSP30 : WeightCheckoutScale
    {
        /* 
         * Kingship KSP30	Generic	Generic chinese scale
        */

        public override string GetWeight(int attempts)
        {
            string weightValue = "";

            try
            {
                OwnSerialPort.Open();

                for (int i = 0; i < attempts && weightValue.Length != 6; i++)
                {
                    try
                    {
                        OwnSerialPort.Write("D" + "\r\n");

                        if (IniFile.ScaleReadTimeout <= 0)
                            Thread.Sleep(500);
                        else
                            Thread.Sleep(IniFile.ScaleReadTimeout);
                        string scaleString = OwnSerialPort.ReadExisting();

                        // Takes characters 2..7. A reply shorter than eight characters throws, and
                        // the inner catch hands the port to TryReuseThePort before the next
                        // attempt.
                        scaleString = scaleString.Substring(2, 6);
                        if (scaleString.Length == 6)
                        {
                            weightValue = scaleString;
                        }
                    }
                    catch (Exception)
                    {
                        TryReuseThePort(OwnSerialPort);
                    }
                }

                CloseOwnSerialPort();

                if (weightValue.Length == 6)
                {
                    // A non-digit first character is replaced by '0' everywhere it occurs in the
                    // field.
                    if (!int.TryParse(weightValue[0].ToString(), out var weightInt))
                        weightValue = weightValue.Replace(weightValue[0].ToString(), "0");

                    string weightDecimalPlaces = weightValue[3].ToString() + weightValue[4].ToString() + weightValue[5].ToString();
                    // Character index 2 is dropped, so "01.250" gives "001.250". A field "-1.250"
                    // first becomes "01.250".
                    weightValue = "0" + weightValue[0].ToString() + weightValue[1].ToString() + "." + weightDecimalPlaces;
                }

                return weightValue;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                Log.Write("ScaleReadError:{0}", weightValue);
                try { CloseOwnSerialPort(); }
                catch (Exception ex2) { Log.Write(ex2); }
                return "";
            }
        }
    }
}
