/*
 * Prix3 sends ENQ, accepts only a 7-character reply and turns its characters 1 to 5 into 0dd.ddd,
 * with spaces as zeros. Prix3Light keeps that exchange and overrides only the port, to 4800 baud,
 * 8 data bits and no parity.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Threading;

namespace RalnoRa.PosDevices.CheckoutScales
{
    public class Prix3 : WeightCheckoutScale
    {
        public override string GetWeight(int attempts)
        {
            string weight = "";

            try
            {
                OwnSerialPort.Open();

                for (int i = 0; i < attempts && weight.Length != 7; i++)
                {
                    try
                    {
                        OwnSerialPort.Write('\u0005'.ToString());
                        Thread.Sleep(100);

                        string read = OwnSerialPort.ReadExisting();
                        if (read.Length == 7)
                        {
                            // The first and last characters of the reply are dropped.
                            weight = read.Substring(1, 5);
                        }
                    }
                    catch (IOException)
                    { }
                }

                CloseOwnSerialPort();

                // A failed poll leaves weight empty, and it is returned as such.
                if (weight.Length == 5)
                {
                    weight = weight.Replace(' ', '0');
                    var decimals = weight[2].ToString() + weight[3] + weight[4];
                    // "x 1234y" gives " 1234", then "01234" and then "001.234".
                    weight = 0.ToString() + weight[0] + weight[1] + '.' + decimals;
                }

                return weight;
            }
            catch (IOException)
            {
                return "";
            }
        }
    }

    /// <summary>
    /// Inherits GetWeight unchanged; only the port settings differ.
    /// </summary>
    public class Prix3Light : Prix3
    {
        public override SerialPort GetOwnSerialPort()
        {
            return new SerialPort
            {
                BaudRate = 4800,
                Parity = Parity.None,
                DataBits = 8,
                StopBits = StopBits.One,
                ReadTimeout = 500
            };
        }
    }
}
