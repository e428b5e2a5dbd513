// Stand-in for the Cashlogy cash machine's connector, a device: it is not the maker's program. It listens on TCP
// (port 8092 unless given) and answers the machine's text protocol as the core's Cashlogy driver and the
// multi-terminal server (033) send it: #I# (initialize), #B# (second screen), #C#...#amount#... (charge: after a
// moment the customer has inserted the amount rounded up to the next 5.00 and gets the rest as change; #!# while it
// waits cancels it), #P#amount# (pay out), #E# (exit). Replies are #code#inserted#dispensed#manual#exchange#.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace CashlogyConnector
{
    public class CashlogyConnector
    {
        private readonly TcpListener _listener;

        /// <summary>How long the customer takes to insert the cash of a charge.</summary>
        public int InsertDelayMilliseconds { get; set; } = 300;

        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        public CashlogyConnector(int port)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
        }

        public static void Main(string[] args)
        {
            var connector = new CashlogyConnector(args.Length > 0 ? int.Parse(args[0]) : 8092);
            connector.Start();
            Console.WriteLine("Cashlogy connector stand-in on port " + connector.Port);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            _listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        TcpClient client = _listener.AcceptTcpClient();
                        new Thread(() => Serve(client)) { IsBackground = true }.Start();
                    }
                }
                catch (SocketException)
                {
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            _listener.Stop();
        }

        private void Serve(TcpClient client)
        {
            using (client)
            {
                NetworkStream stream = client.GetStream();
                var buffer = new byte[8192];
                var cancelled = new ManualResetEventSlim();
                int read;
                while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    string command = Encoding.ASCII.GetString(buffer, 0, read);
                    string[] fields = command.Split(new[] { '#' }, StringSplitOptions.RemoveEmptyEntries);
                    switch (fields.Length > 0 ? fields[0] : string.Empty)
                    {
                        case "C":
                            int amount = int.Parse(fields[3]);
                            cancelled.Reset();
                            new Thread(() => Reply(stream, cancelled.Wait(InsertDelayMilliseconds)
                                ? "#WR:CANCEL#0#0#0#0#"
                                : Charged(amount))) { IsBackground = true }.Start();
                            break;
                        case "!":
                            cancelled.Set();
                            break;
                        case "P":
                            Reply(stream, "#0#0#" + fields[1] + "#0#0#");
                            break;
                        case "I":
                        case "B":
                        case "E":
                            Reply(stream, "#0#");
                            break;
                        default:
                            Reply(stream, "#ER:GENERIC#");
                            break;
                    }
                }
            }
        }

        private static string Charged(int amount)
        {
            int inserted = (amount + 499) / 500 * 500;
            return "#0#" + inserted + "#" + (inserted - amount) + "#0#0#";
        }

        private static void Reply(NetworkStream stream, string reply)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(reply);
            lock (stream)
                stream.Write(bytes, 0, bytes.Length);
        }
    }
}
