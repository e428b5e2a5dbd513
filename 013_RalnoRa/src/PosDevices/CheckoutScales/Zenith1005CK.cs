/*
 * Reads a scale over a 7-bit, odd-parity ASCII link. Each attempt sends a fixed 26-byte request,
 * waits 100 ms, sends a two-byte follow-up, waits 200 ms, and reads every byte that has arrived.
 * The first 27-byte reply ends the loop, and its characters 7..11 are reformatted as "0dd.ddd".
 * Errors inside an attempt are swallowed, and an IOException outside the loop returns "".
 */
namespace RalnoRa.PosDevices.CheckoutScales
{
    using System;
    using System.IO;
    using System.IO.Ports;
    using System.Text;
    using RalnoRa.Utils;

    public class Zenith1005CK : WeightCheckoutScale
    {
        public override SerialPort GetOwnSerialPort()
        {
            return new SerialPort()
            {
                BaudRate = 9600,
                Parity = Parity.Odd,
                DataBits = 7,
                StopBits = StopBits.One,
                ReadTimeout = 500,
                Encoding = Encoding.ASCII
            };
        }

        public override string GetWeight(int attempts)
        {
            try
            {
                string scaleWeight = "";

                OwnSerialPort.Open();

                for (int i = 0; i < attempts; i++)
                {
                    try
                    {
                        // Unlike Baxtran's frame, this request carries no price and no check byte,
                        // and it is sent unchanged on every attempt.
                        byte[] textToSend = { 0x04, 0x02, 0x30, 0x34, 0x1b, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x1b, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x03 };

                        OwnSerialPort.Write(textToSend, 0, textToSend.Length);
                        System.Threading.Thread.Sleep(100);

                        textToSend = new byte[] { 0x04, 0x05 };
                        OwnSerialPort.Write(textToSend, 0, textToSend.Length);
                        System.Threading.Thread.Sleep(200);
                        var response = new byte[OwnSerialPort.BytesToRead];
                        OwnSerialPort.Read(response, 0, OwnSerialPort.BytesToRead);
                        // Any other reply length is ignored and the next attempt runs.
                        if (response.Length == 27)
                        {
                            scaleWeight = System.Text.Encoding.ASCII.GetString(response).Substring(7, 5);
                            break;
                        }
                    }
                    catch { }
                }

                CloseOwnSerialPort();

                if (scaleWeight.Length == 5)
                {
                    // Example: " 1250" becomes "01250" and then "001.250". If no reply was
                    // accepted, the empty string is returned as is.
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
