/*
 * Reads a price-computing scale over a serial link. GetWeight puts the current item price into a
 * fixed request frame with an XOR check byte, sends it, sends a short follow-up, and parses the
 * reply as a weight. GetOwnSerialPort supplies the port settings, and their 200 ms read timeout
 * also sets how long each attempt waits for the reply. The result is either a seven-character
 * "0dd.ddd" string or empty.
 */
namespace RalnoRa.PosDevices.CheckoutScales
{
    using System;
    using System.IO;
    using System.IO.Ports;
    using System.Text;
    using RalnoRa.Utils;

    public class Baxtran : WeightWithItemPriceCheckoutScale
    {
        public override SerialPort GetOwnSerialPort()
        {
            return new SerialPort()
            {
                BaudRate = 9600,
                Parity = Parity.None,
                DataBits = 8,
                StopBits = StopBits.One,
                ReadTimeout = 200
            };
        }

        public override string GetWeight(int attempts)
        {
            // A zero or negative price is overwritten in the shared field with 1, which becomes
            // 100 once scaled.
            if (_itemPrice <= 0)
                _itemPrice = 1;

            //Prepare string to send item price:
            int unitPriceToSend = (int)(_itemPrice * 100);

            // The price is taken in hundredths and zero-padded to five digits, so 12.34 gives 1234
            // and then "01234". A price of 1000.00 gives "100000", which is too long and is
            // replaced by "00000".
            string modulo = unitPriceToSend.ToString().PadLeft(5, '0');
            modulo = modulo.Length > 5 ? "0".PadLeft(5, '0') : modulo;

            //convert to ASCII
            byte[] moduloASCII = Encoding.ASCII.GetBytes(modulo);



            string scaleWeight = "";

            try
            {
                OwnSerialPort.Open();


                for (int i = 0; i < attempts; i++)
                {
                    try
                    {
                        // Bytes 2..6 receive the five price digits. Byte 7 starts at zero and
                        // becomes the XOR of bytes 0..6.
                        byte[] textToSend = { 0x39, 0x38, 0, 0, 0, 0, 0, 0, 0x0D, 0x0A };
                        if (moduloASCII.Length == 5)
                            for (int j = 0; j < 5; j++)
                                textToSend[j + 2] = moduloASCII[j];
                        for (int j = 0; j < 7; j++)
                            textToSend[7] = (byte)(textToSend[7] ^ textToSend[j]);

                        OwnSerialPort.Write(textToSend, 0, textToSend.Length);
                        System.Threading.Thread.Sleep(100);

                        textToSend = new byte[] { 0x04, 0x05 };
                        OwnSerialPort.Write(textToSend, 0, textToSend.Length);
                        // Waits the port's ReadTimeout, 200 ms here, and then takes whatever bytes
                        // have arrived.
                        System.Threading.Thread.Sleep(OwnSerialPort.ReadTimeout);
                        var response = new byte[OwnSerialPort.BytesToRead];
                        OwnSerialPort.Read(response, 0, OwnSerialPort.BytesToRead);
                        // Only an 18-byte reply whose bytes 2 and 8 hold the expected value
                        // counts, and its characters 3..7 are kept. The loop does not stop on
                        // success, so every attempt runs and the last accepted reply wins. A
                        // failure inside one attempt is swallowed.
                        if (response.Length == 18 && response[2] == 0x30 && response[8] == 0x30)
                            scaleWeight = System.Text.Encoding.ASCII.GetString(response).Substring(3, 5);
                    }
                    catch (IOException)
                    { }
                    catch (Exception)
                    { }
                }

                CloseOwnSerialPort();

                if (scaleWeight.Length == 5)
                {
                    // Example: " 1250" becomes "01250" and then "001.250".
                    scaleWeight = scaleWeight.Replace(' ', '0');
                    // Adiciona Separador decimal
                    string decimals = scaleWeight[2].ToString() + scaleWeight[3].ToString() + scaleWeight[4].ToString();
                    scaleWeight = "0" + scaleWeight[0].ToString() + scaleWeight[1].ToString() + "." + decimals;
                }

                return scaleWeight;
            }
            catch (IOException)
            {
                return "";
            }
        }
    }
}
