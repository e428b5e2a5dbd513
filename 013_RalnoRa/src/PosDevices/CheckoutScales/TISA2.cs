/*
 * Sends the same ten-character request once, waits 500 ms and reads, with no stability or zero
 * check; the attempts argument is not used. A reply of eight or more characters becomes "0" plus
 * its characters 3..7, split as "ddd.ddd", so "abc01250" gives "001.250". A shorter reply or an
 * IOException yields "", and the port is closed in finally.
 */
namespace RalnoRa.PosDevices.CheckoutScales
{
    using System.IO;
    using RalnoRa.Exceptions;
    using RalnoRa.Utils;

    public class TISA2 : WeightCheckoutScale
    {
        public override string GetWeight(int attempts)
        {
            try
            {
                char[] commandSet = new char[10] { '9', '8', '0', '0', '0', '0', '0', '1', '\r', '\n' };
                string valueString = string.Empty;

                OwnSerialPort.Open();
                OwnSerialPort.Write(commandSet, 0, commandSet.Length);
                System.Threading.Thread.Sleep(500);
                valueString = OwnSerialPort.ReadExisting();

                if (valueString.Length >= 8)
                {
                    valueString = "0" + valueString.Substring(3, 5);
                    return valueString.Substring(0, 3) + "." + valueString.Substring(3, 3);
                }
                return "";
            }
            catch (IOException)
            {
                return "";
            }
            finally
            {
                CloseOwnSerialPort();
            }
        }
    }
}
