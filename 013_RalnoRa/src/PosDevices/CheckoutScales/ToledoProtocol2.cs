/*
 * Sends the same four-character request once, waits 500 ms, and formats the reply's digits as
 * "ddd.ddd" with no stability or zero check. The attempts argument is not used. Fewer than six
 * digits are left-padded, so "1250" gives "001.250", and digits beyond six are dropped. An
 * IOException yields "", and the port is closed in finally.
 */
namespace RalnoRa.PosDevices.CheckoutScales
{
    using System.IO;
    using RalnoRa.Utils;

    public class ToledoProtocol2 : WeightCheckoutScale
    {
        public override string GetWeight(int attempts)
        {
            try
            {
                char[] commandSet = new char[4] { 'W', (char)0x02, (char)0x0D, '?' };
                string valueString = string.Empty;

                OwnSerialPort.Open();

                OwnSerialPort.Write(commandSet, 0, commandSet.Length);
                System.Threading.Thread.Sleep(500);
                valueString = OwnSerialPort.ReadExisting();
                valueString = StringUtils.GetDigitsFromString(valueString);

                while (valueString.Length < 6)
                    valueString = "0" + valueString;
                if (valueString.Length >= 6)
                    return valueString.Substring(0, 3) + "." + valueString.Substring(3, 3);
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
