extern alias RallaRa;
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Enterprise.Tests.Core;
using RalnoRa.Entities.CashMachineMultiTerminal;
using RallaRa::RalnoRa.PosDevices.CashlogyMultiTerminal;
using Xunit;

namespace Enterprise.Tests.RallaRa
{
    /// <summary>
    /// POS terminals charge on one shared Cashlogy machine through the multi-terminal server (033), as its App
    /// starts it: the terminal's request carries the core driver's unique id, nonce and key digest; the machine is
    /// the connector stand-in.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class CashlogyServerTests
    {
        private class Terminal : global::RalnoRa.PosDevices.CashlogyMultiTerminal
        {
            public string Parameters(string operationId) => GetMultiTerminalCommandParameters(operationId);
        }

        private static string Request(TcpClient client, string request)
        {
            NetworkStream stream = client.GetStream();
            byte[] bytes = Encoding.ASCII.GetBytes(request);
            stream.Write(bytes, 0, bytes.Length);
            var buffer = new byte[8192];
            return Encoding.ASCII.GetString(buffer, 0, stream.Read(buffer, 0, buffer.Length));
        }

        private static void WithServer(int insertDelay, Action<int, Terminal> run)
        {
            var machine = new CashlogyConnector.CashlogyConnector(0) { InsertDelayMilliseconds = insertDelay };
            machine.Start();
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            var config = new CashlogyMultiTerminalServerConfig { CashlogyConnectorPort = machine.Port, ListeningPort = port, ShowSecondScreen = false };
            var cashlogy = new Cashlogy(config);
            var server = new CashlogyQueueServer(config.ListeningPort, cashlogy);
            server.Start();
            try
            {
                run(port, new Terminal());
            }
            finally
            {
                server.Stop();
                cashlogy.Dispose();
                machine.Stop();
            }
        }

        private static TcpClient Connect(int port)
        {
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    return new TcpClient("127.0.0.1", port);
                }
                catch (SocketException) when (attempt < 50)
                {
                    System.Threading.Thread.Sleep(100);
                }
            }
        }

        [Fact]
        public void AChargeIsPaidOnTheMachineAndAReplayedRequestIsRefused()
        {
            WithServer(100, (port, terminal) =>
            {
                using (TcpClient client = Connect(port))
                {
                    string charge = "#C#1#3#1250#0#0#0#0#0#0#0#0#" + terminal.Parameters("1");
                    Assert.Equal("#0#1500#250#0#0#", Request(client, charge));
                    Assert.Equal("#ER:BAD_DATA#", Request(client, charge));
                }
            });
        }

        [Fact]
        public void AnotherConnectionCancelsTheRunningCharge()
        {
            WithServer(5000, (port, terminal) =>
            {
                using (TcpClient client = Connect(port))
                using (TcpClient cancel = Connect(port))
                {
                    string[] parameters = terminal.Parameters("2").Split('#');
                    Task<string> charged = Task.Run(() => Request(client, "#C#2#3#800#0#0#0#0#0#0#0#0#" + string.Join("#", parameters)));
                    System.Threading.Thread.Sleep(500);
                    string[] key = terminal.Parameters("3").Split('#');
                    Assert.Equal("#0#", Request(cancel, "#XD:!#" + parameters[0] + "#" + key[1] + "#" + key[2] + "#"));
                    Assert.Equal("#WR:CANCEL#0#0#0#0#", charged.Result);
                }
            });
        }
    }
}
