// Stand-in for the Ingenico payment terminal (TPA) driver that the POS (036 TPAIngenicoOP, the terminal's
// settings screen) and the back office's test view create. The terminal's own protocol is not available
// here: this plain replacement talks to whatever is attached to the configured serial port (port, baud,
// data bits, parity and stop bits of TPAIngenicoConfig), in a plain form of its own, one line each way.
// Requests: "PURCHASE <cents>", "REFUND <cents> <identification>", "STATUS", "LAST" (the last transaction
// again). Answers, until a final one: "MSG <text>" (shown while waiting), "MERCHANT <text>" and
// "CUSTOMER <text>" (receipts, "\n" for their line breaks), then "OK <text>" (done; for a payment the text
// is its identification, which a refund later sends back) or "ERR <text>". Every request ends with one
// RequestFinalCommunication: a port that cannot be opened or a terminal that does not answer is a failure.
// Compiled into the core.
using System;
using System.IO;
using System.IO.Ports;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.PosDevices
{
    public class TPAIngenico
    {
        private readonly TPAIngenicoConfig _config;

        /// <summary>The terminal of this POS's settings.</summary>
        public TPAIngenico() : this(null)
        {
        }

        /// <summary>The terminal of the given settings; null takes this POS's.</summary>
        public TPAIngenico(TPAIngenicoConfig config)
        {
            _config = config ?? IniFile.TerminalConfiguration?.TerminalMisc?.TPAIngenicoConfig ?? new TPAIngenicoConfig();
        }

        /// <summary>How long the terminal may take to answer a line (a card payment waits for the customer).</summary>
        public int AnswerTimeout { get; set; } = 120000;

        public event EventHandler<TpaMachineFinalCommunicationEventArgs> RequestFinalCommunication;

        public event EventHandler<TpaMachineIntermediateCommunicationEventArgs> RequestIntermediateCommunication;

        public event EventHandler<TpaMachineReceiptCommunicationEventArgs> RequestReceiptCommunication;

        public void Purchase(decimal total)
        {
            Run("PURCHASE " + ToCents(total));
        }

        public void Refund(decimal total, string operationIdentification)
        {
            Run("REFUND " + ToCents(total) + " " + operationIdentification);
        }

        public void TerminalStatus()
        {
            Run("STATUS");
        }

        public void VerifyLastTransaction()
        {
            Run("LAST");
        }

        private static long ToCents(decimal amount)
        {
            return (long)Math.Round(amount * 100, MidpointRounding.AwayFromZero);
        }

        /// <summary>Sends the request and hands each answer line to its event until the final one.</summary>
        private void Run(string request)
        {
            TpaMachineFinalCommunicationEventArgs final;
            try
            {
                using (var port = new SerialPort(_config.Port, _config.Baud, (Parity)_config.Parity, _config.DataBits, (StopBits)_config.StopBits))
                {
                    port.NewLine = "\n";
                    port.ReadTimeout = AnswerTimeout;
                    port.Open();
                    port.WriteLine(request);
                    final = ReadAnswers(port);
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is TimeoutException
                                       || ex is ArgumentException || ex is InvalidOperationException)
            {
                final = new TpaMachineFinalCommunicationEventArgs(false, ex.Message);
            }

            RequestFinalCommunication?.Invoke(this, final);
        }

        private TpaMachineFinalCommunicationEventArgs ReadAnswers(SerialPort port)
        {
            while (true)
            {
                string line = port.ReadLine().TrimEnd('\r');
                int space = line.IndexOf(' ');
                string code = space < 0 ? line : line.Substring(0, space);
                string text = space < 0 ? string.Empty : line.Substring(space + 1).Replace("\\n", "\n");
                switch (code)
                {
                    case "MSG":
                        RequestIntermediateCommunication?.Invoke(this, new TpaMachineIntermediateCommunicationEventArgs(text));
                        break;
                    case "MERCHANT":
                        RequestReceiptCommunication?.Invoke(this, new TpaMachineReceiptCommunicationEventArgs(TPAReceiptType.Merchant, text));
                        break;
                    case "CUSTOMER":
                        RequestReceiptCommunication?.Invoke(this, new TpaMachineReceiptCommunicationEventArgs(TPAReceiptType.Customer, text));
                        break;
                    case "OK":
                        return new TpaMachineFinalCommunicationEventArgs(true, text);
                    default:
                        return new TpaMachineFinalCommunicationEventArgs(false, code == "ERR" ? text : line);
                }
            }
        }
    }
}
