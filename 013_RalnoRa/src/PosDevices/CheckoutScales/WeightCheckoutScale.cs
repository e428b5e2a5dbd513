/*
 * Base for checkout scales read over a serial port. OwnSerialPort builds the port once from the
 * overridable GetOwnSerialPort, by default the 8-bit, no-parity port held by the instance, and
 * names it from the terminal configuration; subclasses open it in GetWeight and release it with
 * CloseOwnSerialPort.
 */
using System;
using System.IO.Ports;
using System.Threading;
using RalnoRa.Utils;
using static RalnoRa.Utils.IniFile;

namespace RalnoRa.PosDevices.CheckoutScales
{
    public abstract class WeightCheckoutScale
    {
        private SerialPort _defaultSerialPort = new SerialPort
        {
            BaudRate = 9600,
            Parity = Parity.None,
            DataBits = 8,
            StopBits = StopBits.One,
            ReadTimeout = 500
        };

        private SerialPort _ownSerialPort;

        public SerialPort OwnSerialPort
        {
            get
            {
                if (_ownSerialPort == null)
                {
                    _ownSerialPort = GetOwnSerialPort();
                    _ownSerialPort.PortName = TerminalConfiguration.TradeBalancePort;
                }

                return _ownSerialPort;
            }
        }

        public void CloseOwnSerialPort()
        {
            // Does nothing for a port that was never built or is already closed.
            if (_ownSerialPort != null && _ownSerialPort.IsOpen)
            {
                _ownSerialPort.DiscardInBuffer();
                _ownSerialPort.DiscardOutBuffer();
                _ownSerialPort.Close();
            }
        }

        public virtual SerialPort GetOwnSerialPort()
        {
            return _defaultSerialPort;
        }

        /// <summary>
        /// Closes the given port if open, then reopens it; each step runs up to three times,
        /// logging the error and waiting 200 ms after each failure, and a step that still fails is
        /// given up silently.
        /// </summary>
        public void TryReuseThePort(SerialPort port)
        {
            void TryReuseThePort(Action portAction)
            {
                var attempt = 0;

                do
                {
                    try
                    {
                        portAction();
                        // Resetting to 0 on success makes the while condition end the loop;
                        // failures leave 1 or 2 to retry and stop at 3.
                        attempt = 0;
                    }
                    catch (Exception e)
                    {
                        Log.Write(e);
                        Thread.Sleep(200);
                        attempt++;
                    }
                } while (attempt > 0 && attempt < 3);
            }

            TryReuseThePort(delegate
            {
                if (port.IsOpen)
                {
                    port.DiscardInBuffer();
                    port.DiscardOutBuffer();
                    port.Close();
                }
            });

            TryReuseThePort(port.Open);
        }

        public abstract string GetWeight(int attempts);
    }
}
