/*
 * Sends a four-character request three times per attempt, 50 ms apart, and stops when all three
 * replies match. Unmatched replies or a non-positive digit value raise
 * UnstableWeightReadingException. Otherwise the digits are formatted as "ddd.ddd". An IOException
 * gives "", and the port is closed in finally.
 */
namespace RalnoRa.PosDevices.CheckoutScales
{
    using System.IO;
    using RalnoRa.Exceptions;
    using RalnoRa.Utils;

    public class ToledoProtocol : WeightCheckoutScale
    {
        public override string GetWeight(int attempts)
        {
            try
            {
                char[] commandSet = new char[4] { 'W', (char)0x02, (char)0x0D, '?' };
                string[] valueStrings = new string[3];

                OwnSerialPort.Open();

                for (int i = 0; i < attempts; i++)
                {
                    for (int j = 0; j < 3; j++)
                    {
                        OwnSerialPort.Write(commandSet, 0, commandSet.Length);
                        System.Threading.Thread.Sleep(50);
                        valueStrings[j] = OwnSerialPort.ReadExisting();
                    }
                    if (valueStrings[0] == valueStrings[1] && valueStrings[1] == valueStrings[2])
                    {
                        break; // make sure we get 3 equal readings in a sequence
                    }
                }

                // A zero reading throws here just like unequal replies.
                if (valueStrings[0] != valueStrings[1] || valueStrings[1] != valueStrings[2] ||
                    StringUtils.StringToDecimalIgnoreErrors(StringUtils.GetDigitsFromString(valueStrings[0]), 0) <= 0)
                    throw new UnstableWeightReadingException(StringUtils.StringToDecimalIgnoreErrors(StringUtils.GetDigitsFromString(valueStrings[0]), 0));


                // Keeps digits only, left-pads them to six and uses only the first six. So "1250"
                // gives "001.250", and "12345678" gives "123.456".
                valueStrings[0] = StringUtils.GetDigitsFromString(valueStrings[0]);
                while (valueStrings[0].Length < 6)
                    valueStrings[0] = "0" + valueStrings[0];
                if (valueStrings[0].Length >= 6)
                    return valueStrings[0].Substring(0, 3) + "." + valueStrings[0].Substring(3, 3);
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
