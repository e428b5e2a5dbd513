using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Enterprise.Tests.Core;
using Enterprise.Tests.GenericScales;
using RalnoRa.Business.Maxima;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;
using Xunit;

namespace Enterprise.Tests.XGATMaxima
{
    [Collection(CoreSettingsCollection.Name)]
    public class MaximaBridgeTests
    {
        /// <summary>
        /// The core's Maxima callers run each request through the bridge (RalnoRa.Scales.exe, started
        /// from the POS's folder) and its scale library (the xGatDll244 stand-in); a local listener
        /// plays the scale on its port 2003: the connection test reads its display, the items go to
        /// it as PLU records, and a scale ticket's barcode brings its tickets into the database.
        /// </summary>
        [Fact]
        public void ConnectionItemsAndTicketsGoThroughTheBridge()
        {
            using (new MachineLock("maxima"))
            using (var db = new SalesDatabase())
            using (new Installation())
            {
                new ItemProvider(db.Context).Save(new ItemBE { KeyId = "P", Description = "Pears", RetailPrice1 = 2.5m, NetPrice1 = 2.03m, Tax1 = 1, GroupId = 1, PLU = 2 }, true);
                GlobalVars.LoadInitialConfigurations();
                var scale = new MaximaScale(
                    "S 01 000045 03 1 0 0 0 0 0 0 0 30 14 15 06 2025",
                    "S 01 000045 03 0 01250 000999 001249 0 0002 000002 000045 30 14 15 06 2025 0 0 0 0 0 0");
                var config = new ScaleConfiguration { IP = "127.0.0.1", Timeout = 5, BarcodeFormat = "299AABBEEEEEC" };
                GlobalVars.GlobalScaleConfiguration = config;
                try
                {
                    Assert.True(new ScaleTestConnection().HandleResponse(new ScaleManager(config).Execute(new ScaleTestConnection().Function)));

                    Assert.True(ScaleUtils.SendItemsTable(new ScaleSection { SectionNumber = 1, PlusLimit = 2, UsedPrice = 1 }, out bool useOfferPrice));
                    string[] plus = scale.Written("plw");
                    Assert.Equal(2, plus.Length);
                    Assert.Contains("Pears", plus[1]);

                    MaximaTicket ticket = ScaleUtils.GetTicket("2990001000452");
                    Assert.Equal(45, ticket.Header.CorrelativeNumber);
                    Assert.Equal(1, ticket.Header.Section);
                    MaximaTicketDetail line = Assert.Single(ticket.Details);
                    Assert.Equal(2, line.Plu);
                    Assert.Equal(1.25m, line.Weight);
                    Assert.Equal(9.99m, line.Price);
                }
                finally
                {
                    GlobalVars.GlobalScaleConfiguration = null;
                    scale.Stop();
                }
            }
        }

        /// <summary>
        /// The scale on 127.0.0.1:2003 as the stand-in library talks to it: one request line
        /// "call dest ndest first last flag length" and the records written, answered by
        /// "code length" and the data. It shows its display, keeps what is written, and gives its
        /// operation log (the ticket records) one by one, 8 past the end.
        /// </summary>
        private sealed class MaximaScale
        {
            private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 2003);
            private readonly List<KeyValuePair<string, string>> _written = new List<KeyValuePair<string, string>>();

            public MaximaScale(params string[] operations)
            {
                _listener.Start();
                new Thread(() =>
                {
                    try
                    {
                        while (true)
                            using (TcpClient client = _listener.AcceptTcpClient())
                                Serve(client.GetStream(), operations);
                    }
                    catch (SocketException)
                    {
                    }
                }) { IsBackground = true }.Start();
            }

            private void Serve(NetworkStream stream, string[] operations)
            {
                var reader = new BinaryReader(stream);
                string request;
                while ((request = ReadLine(reader)) != null)
                {
                    string[] fields = request.Split(' ');
                    string records = Encoding.ASCII.GetString(reader.ReadBytes(int.Parse(fields[6])));
                    int first = int.Parse(fields[3]);
                    string data = "";
                    int code = 0;
                    if (fields[0] == "Displayr")
                        data = "0000000000000001250000999001249" + "0002".PadRight(38);
                    else if (fields[0] == "totik" && fields[5] == "0")
                    {
                        if (first < operations.Length)
                            data = operations[first];
                        else
                            code = 8;
                    }
                    else
                        lock (_written)
                            _written.Add(new KeyValuePair<string, string>(fields[0], records));
                    byte[] answer = Encoding.ASCII.GetBytes(code + " " + data.Length + "\n" + data);
                    stream.Write(answer, 0, answer.Length);
                }
            }

            private static string ReadLine(BinaryReader reader)
            {
                var line = new StringBuilder();
                try
                {
                    for (char c = reader.ReadChar(); c != '\n'; c = reader.ReadChar())
                        line.Append(c);
                }
                catch (EndOfStreamException)
                {
                    return null;
                }
                return line.ToString();
            }

            /// <summary>The records of the last write of that call.</summary>
            public string[] Written(string call)
            {
                lock (_written)
                    return _written.Last(w => w.Key == call).Value.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            }

            public void Stop() => _listener.Stop();
        }
    }
}
