/*
 * Three scales polled the same way. Each attempt writes a short byte command, waits 500 ms and
 * accepts a reply only at one exact length, from which a 6-character field is cut. That field is
 * then prefixed with "0" to give 7 characters. An empty string means that no reply fitted or that
 * an IOException came from opening or closing the port. The 5000 ms ReadTimeout does not hold up
 * ReadExisting, which returns at once with whatever is buffered.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Threading;

namespace RalnoRa.PosDevices.CheckoutScales
{
    public class GramXFOC : WeightCheckoutScale
    {
        public override SerialPort GetOwnSerialPort()
        {
            return new SerialPort
            {
                BaudRate = 9600,
                Parity = Parity.None,
                DataBits = 8,
                StopBits = StopBits.One,
                ReadTimeout = 5000
            };
        }

        public override string GetWeight(int attempts)
        {
            string weight = "";

            string read = "";

            try
            {
                OwnSerialPort.Open();

                // The loop ends as soon as a 6-character field is taken; a wrong-length reply
                // leaves weight empty, and the command is sent again.
                for (int i = 0; i < attempts && weight.Length != 6; i++)
                {
                    try
                    {
                        OwnSerialPort.Write(new byte[] { 0x24 }, 0, 1);
                        Thread.Sleep(500);
                        // Each attempt replaces read, so fragments from earlier attempts are not
                        // joined.
                        read = OwnSerialPort.ReadExisting();
                        // Only a 12-character reply is accepted; the weight is characters 4 to 9.
                        if (read.Length == 12)
                        {
                            weight = read.Substring(4, 6);
                        }
                    }
                    catch (IOException)
                    { }
                }

                CloseOwnSerialPort();

                if (weight.Length == 6)
                {
                    weight = weight.Replace(" ", "0");
                    // " 1.234" becomes "01.234" and then "001.234".
                    weight = "0" + weight;
                }
                return weight;
            }
            catch (IOException)
            {
                return "";
            }
        }
    }

    public class Tissot : WeightCheckoutScale
    {
        public override SerialPort GetOwnSerialPort()
        {
            return new SerialPort
            {
                BaudRate = 9600,
                Parity = Parity.Even,
                DataBits = 7,
                StopBits = StopBits.One,
                ReadTimeout = 5000
            };
        }

        public override string GetWeight(int attempts)
        {
            string weight = "";

            string read = "";

            try
            {
                OwnSerialPort.Open();

                for (int i = 0; i < attempts && weight.Length != 6; i++)
                {
                    try
                    {
                        OwnSerialPort.Write(new byte[] { 0x77, 0x0D }, 0, 2);
                        Thread.Sleep(500);
                        read = OwnSerialPort.ReadExisting();
                        // Only a 16-character reply counts; characters 1 to 6 are taken.
                        if (read.Length == 16)
                        {
                            weight = read.Substring(1, 6);
                        }
                    }
                    catch (IOException)
                    { }
                }

                CloseOwnSerialPort();

                if (weight.Length == 6)
                {
                    // Unlike the other two scales, spaces are kept here, so " 1.234" becomes "0
                    // 1.234".
                    weight = "0" + weight;
                }
                return weight;
            }
            catch (IOException)
            {
                return "";
            }
        }
    }

    public class PDII : WeightCheckoutScale
    {
        public override SerialPort GetOwnSerialPort()
        {
            return new SerialPort
            {
                BaudRate = 9600,
                Parity = Parity.Even,
                DataBits = 7,
                StopBits = StopBits.One,
                ReadTimeout = 5000
            };
        }

        public override string GetWeight(int attempts)
        {
            string weight = "";

            string read = "";

            try
            {
                OwnSerialPort.Open();

                for (int i = 0; i < attempts && weight.Length != 6; i++)
                {
                    try
                    {
                        OwnSerialPort.Write(new byte[] { 0x05, 0x11 }, 0, 2);
                        Thread.Sleep(500);
                        read = OwnSerialPort.ReadExisting();
                        // Characters 5 to 10 of a 16-character reply hold the field.
                        if (read.Length == 16)
                        {
                            weight = read.Substring(5, 6);
                        }
                    }
                    catch (IOException)
                    { }
                }

                CloseOwnSerialPort();

                if (weight.Length == 6)
                {
                    // " 0.250" becomes "000.250".
                    weight = "0" + weight.Replace(" ", "0");
                }
                return weight;
            }
            catch (IOException)
            {
                return "";
            }
        }
    }
}
