/*
 * Sends a fixed ten-character request three times per attempt, 50 ms apart, and stops as soon as
 * the three replies are identical. Unequal final replies, or a reply whose digits parse to zero or
 * less, raise UnstableWeightReadingException with that parsed value. Only IOException is turned
 * into an empty result, and the port is closed in finally.
 */
namespace RalnoRa.PosDevices.CheckoutScales
{
    using System.IO;
    using RalnoRa.Exceptions;
    using RalnoRa.Utils;

    public class TISA : WeightCheckoutScale
    {
        public override string GetWeight(int attempts)
        {
            try
            {
                char[] commandSet = new char[10] { '9', '8', '0', '0', '0', '0', '0', '1', '\r', '\n' };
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

                if (valueStrings[0] != valueStrings[1] || valueStrings[1] != valueStrings[2] ||
                    StringUtils.StringToDecimalIgnoreErrors(StringUtils.GetDigitsFromString(valueStrings[0]), 0) <= 0)
                    throw new UnstableWeightReadingException(StringUtils.StringToDecimalIgnoreErrors(StringUtils.GetDigitsFromString(valueStrings[0]), 0));

                // Characters 3..7 are prefixed with '0' and split three and three, so "abc01250"
                // gives "001250" and then "001.250". A reply under eight characters gives "".
                if (valueStrings[0].Length >= 8)
                {
                    valueStrings[0] = "0" + valueStrings[0].Substring(3, 5);
                    return valueStrings[0].Substring(0, 3) + "." + valueStrings[0].Substring(3, 3);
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
