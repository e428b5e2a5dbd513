// Stand-in for the CashKeeper cash machine's COM object CKEasyV2.EasyCashKeeper (a Windows COM
// server, not served), which the cash machine host (031) drives. There is no CashKeeper machine
// here: this plain replacement talks to whatever listens at the machine's IP and port, over TCP, in
// a plain form of its own, one line each way: "PAY <cents>" (the machine pays the amount out)
// answered "OK <change cents>", "CHARGE <cents>" (the customer pays the amount in) answered
// "OK <inserted cents> <returned cents>"; any other answer is a refusal. It has no settings window.
using System;
using System.IO;
using System.Net.Sockets;

namespace CKEasyV2
{
    public class EasyCashKeeper
    {
        private TcpClient _machine;
        private StreamReader _reader;
        private StreamWriter _writer;

        public string IP { get; set; }

        public int Port { get; set; }

        /// <summary>Connects to the machine; throws when it cannot be reached.</summary>
        public void Connect()
        {
            if (_machine != null && _machine.Connected)
                return;
            Disconnect();
            _machine = new TcpClient(IP, Port);
            NetworkStream stream = _machine.GetStream();
            _reader = new StreamReader(stream);
            _writer = new StreamWriter(stream) { AutoFlush = true, NewLine = "\n" };
        }

        public void Disconnect()
        {
            _machine?.Close();
            _machine = null;
        }

        /// <summary>The machine's settings window: none here.</summary>
        public void Configuration()
        {
        }

        public bool Pay(int value, ref int change)
        {
            string[] answer = Ask("PAY " + value, 2);
            if (answer == null)
                return false;
            change = int.Parse(answer[1]);
            return true;
        }

        public bool Charge(int value, ref int totalInserted, ref int totalReceived)
        {
            string[] answer = Ask("CHARGE " + value, 3);
            if (answer == null)
                return false;
            totalInserted = int.Parse(answer[1]);
            totalReceived = int.Parse(answer[2]);
            return true;
        }

        /// <summary>The machine's answer split in its fields; null when it refuses or is not connected.</summary>
        private string[] Ask(string request, int fields)
        {
            if (_machine == null)
                return null;
            _writer.WriteLine(request);
            string[] answer = (_reader.ReadLine() ?? string.Empty).Split(' ');
            return answer.Length == fields && answer[0] == "OK" ? answer : null;
        }
    }
}
