/*
 * Reads a weight from a checkout scale over a serial port after sending it the item price.
 * GetWeight converts the price from SetItemPrice to six ASCII cent digits, then in each attempt
 * writes a reset command carrying them, a status request and an acknowledgment request, keeping
 * the status reading once the acknowledgment accepts it. The port is closed afterwards and the
 * reading is formatted as a decimal string.
 */
using System;
using System.IO.Ports;
using System.Text;
using System.Threading;
using NLog;
using RalnoRa.Utils;

namespace RalnoRa.PosDevices.CheckoutScales
{
    public class BizerbaCS300 : WeightWithItemPriceCheckoutScale
    {
        /// <summary>
        /// The base OwnSerialPort getter calls this once and then sets the port name; this device
        /// needs 7 data bits and odd parity instead of the base default.
        /// </summary>
        public override SerialPort GetOwnSerialPort()
        {
            return new SerialPort
            {
                BaudRate = 9600,
                Parity = Parity.Odd,
                DataBits = 7,
                StopBits = StopBits.One,
                ReadTimeout = 500,
                Encoding = Encoding.ASCII
            };
        }

        #region Methods

        /// <summary>
        /// Gets the weight from the Trade Scale 
        /// </summary>
        /// <param name="attempts">Maximum number of attempts to get the weight</param>
        /// <returns>Returns a string with weight, if wasn't successful, returns an empty string</returns>
        public override string GetWeight(int attempts)
        {
            string weight = "";

            if (_itemPrice <= 0)
            {
                _itemPrice = 1;
            }

            // Truncated to whole cents: 12.345 gives 1234, padded to "001234"; a price of seven or
            // more digits is sent as "000000" instead.
            var price = (int) (_itemPrice * 100);

            var priceString = price.ToString().PadLeft(6, '0');
            priceString = priceString.Length > 6 ? "0".PadLeft(6, '0') : priceString;

            var priceInBytes = Encoding.ASCII.GetBytes(priceString);

            try
            {
                OwnSerialPort.Open();
                for (var i = 0; i < attempts; i++)
                {
                    try
                    {
                        //RESET COMMAND
                        var command = new byte[]
                            {0x04, 0x02, 0x30, 0x34, 0x1B, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x1B, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x03};
                        // The six price digits replace bytes 5 to 10 of the command.
                        if (priceInBytes.Length == 6)
                        {
                            for (var j = 5; j < 11; j++)
                            {
                                command[j] = priceInBytes[j - 5];
                            }
                        }

                        OwnSerialPort.Write(command, 0, command.Length);
                        Thread.Sleep(100);
                        var result = string.Empty;

                        //STATUS REQUEST COMMAND
                        command = new byte[] {0x04, 0x05};
                        OwnSerialPort.Write(command, 0, command.Length);
                        // The pause lets the scale answer before BytesToRead is sampled; only a
                        // 27-byte reply is parsed, taking the five characters from index 7.
                        Thread.Sleep(200);
                        var resultos = new byte[OwnSerialPort.BytesToRead];
                        OwnSerialPort.Read(resultos, 0, OwnSerialPort.BytesToRead);
                        result = string.Empty;
                        if (resultos.Length == 27)
                            result = Encoding.ASCII.GetString(resultos).Substring(7, 5);

                        //ACKNOWLEDGMENT COMMAND
                        command = new byte[] {0x04, 0x02, 0x30, 0x38, 0x03};
                        OwnSerialPort.Write(command, 0, command.Length);
                        Thread.Sleep(200);
                        var acknowledgmentResult = OwnSerialPort.ReadExisting();
                        // A reply under five characters throws here and the catches below count
                        // the attempt as failed; on '0' the status result is kept, even if empty,
                        // and the loop ends.
                        if (acknowledgmentResult[4] == '0')
                        {
                            weight = result;
                            break;
                        }
                    }
                    catch (System.IO.IOException) //Erro de leitura!!
                    {
                    }
                    catch (Exception)
                    {
                    }
                }

                CloseOwnSerialPort();

                // Example: " 1234" becomes "01234" and then "001.234"; a result of any other
                // length, including empty, is returned as is.
                if (weight.Length == 5)
                {
                    weight = weight.Replace(' ', '0');

                    var decWeight = weight[2] + "" + weight[3] + "" + weight[4];

                    weight = 0 + "" + weight[0] + "" + weight[1] + "." + decWeight;
                }

                return weight;
            }
            catch (System.IO.IOException) //Erro de leitura!!
            {
                return "";
            }
        }
        #endregion
    }
}
