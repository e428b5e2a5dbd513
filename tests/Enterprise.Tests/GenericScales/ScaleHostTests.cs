using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Enterprise.Tests.Core;
using Newtonsoft.Json;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Scales;
using RalnoRa.Utils;
using Xunit;

namespace Enterprise.Tests.GenericScales
{
    [Collection(CoreSettingsCollection.Name)]
    public class ScaleHostTests
    {
        /// <summary>
        /// The POS's scale manager runs the Dibal driver in the scale host (RalnoRa.GenericScales.exe,
        /// started from the POS's folder): a scale ticket's barcode makes the host read the scale's
        /// tickets (a local listener plays the scale, through the dibalscop stand-in) and the manager
        /// keeps them; the items are sent to the scale through the host.
        /// </summary>
        [Fact]
        public void ManagerReadsTicketsAndSendsItemsThroughTheHost()
        {
            if (!SalesDatabase.MySqlConfigured())
                return;
            using (new MachineLock("generic-scales"))
            using (var db = new SalesDatabase(DatabaseType.MySql))
            using (var installation = new Installation())
            {
                try
                {
                    // A host left running by an earlier run would serve another database.
                    new XDGenericScalesPipe().TurnOffServer();
                    IniFile.Save();
                    File.Copy(Constant.PathConfig + Constant.IniFile, Path.Combine(installation.Root, "cfg", Constant.IniFile));

                    new ItemProvider(db.Context).Save(new ItemBE { KeyId = "P", Description = "Pears", RetailPrice1 = 2.5m, NetPrice1 = 2.03m, Tax1 = 1, GroupId = 1, PLU = 17 }, true);
                    var scale = new ScaleDriverConfig { IdDriver = "Dibal", ScaleGuid = Guid.NewGuid(), ScaleName = "Counter" };
                    var tickets = new TcpListener(IPAddress.Loopback, 0);
                    var items = new TcpListener(IPAddress.Loopback, 0);
                    tickets.Start();
                    items.Start();
                    var settings = new DibalScale { IpAddress = "127.0.0.1", txPort = ((IPEndPoint)tickets.LocalEndpoint).Port, rxPort = ((IPEndPoint)items.LocalEndpoint).Port, model = "500RANGE" };
                    var configs = new ConfigProvider(db.Context);
                    configs.Save(scale);
                    configs.Save(new GenericScaleSettings { IdDriver = "Dibal", ScaleGuid = scale.ScaleGuid, Data = JsonConvert.SerializeObject(settings) });
                    var scaleThread = new Thread(() =>
                    {
                        using (TcpClient library = tickets.AcceptTcpClient())
                            library.GetStream().Write(Record(42, 1250, 101, 1250, 999), 0, 130);
                    }) { IsBackground = true };
                    scaleThread.Start();
                    string sent = null;
                    var itemsThread = new Thread(() =>
                    {
                        using (TcpClient library = items.AcceptTcpClient())
                            sent = new StreamReader(library.GetStream()).ReadToEnd();
                    }) { IsBackground = true };
                    itemsThread.Start();

                    // The POS has found the drivers (MEF) and knows its scales.
                    GenericScaleManager.AvailableDrivers = new CompositionContainer(new AssemblyCatalog(typeof(Dibal).Assembly))
                        .GetExports<IScaleDriver, Dictionary<string, object>>().ToList();
                    GenericScaleManager.LoadedDrivers = null;
                    var manager = new GenericScaleManager(db.Context);
                    manager.SetScales(new List<ScaleDriverConfig> { scale });

                    FunctionResponse<ScaleTicket> read = manager.ParseBarcode("2500042012501");
                    Assert.True(read.Success);
                    Assert.Equal(12.50m, read.ResponseData.Total);
                    Assert.Equal(101, Assert.Single(read.ResponseData.Details).Plu);

                    FunctionResponse<ScaleResponse> send = manager.ExecuteExternaly("Dibal", scale.ScaleGuid, "DibalSendItemsFunction", "");
                    Assert.True(send.Success, string.Join("; ", send.ErrorList ?? new List<string>()));
                    Assert.True(itemsThread.Join(10000));
                    Assert.StartsWith("M;17;17;2.50;Pears;", sent);
                    tickets.Stop();
                    items.Stop();
                }
                finally
                {
                    new XDGenericScalesPipe().TurnOffServer();
                    foreach (var host in Platform.GetProcessesByName("RalnoRa.GenericScales"))
                        host.WaitForExit(10000);
                }
            }
        }

        /// <summary>
        /// The close of the day resets the Ruby Maxima scale through the scale host; where the host
        /// cannot be started, the reset fails and the scale's stored tickets stay.
        /// </summary>
        [Fact]
        public void AResetThatFailsKeepsTheScalesTickets()
        {
            using (new MachineLock("generic-scales"))
            using (var db = new SalesDatabase())
            {
                string previous = Directory.GetCurrentDirectory();
                string noHost = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ralnora-nohost-" + Guid.NewGuid().ToString("N"))).FullName;
                try
                {
                    new XDGenericScalesPipe().TurnOffServer();
                    foreach (var host in Platform.GetProcessesByName("RalnoRa.GenericScales"))
                        host.WaitForExit(10000);
                    Directory.SetCurrentDirectory(noHost);

                    var scale = new ScaleDriverConfig { IdDriver = "RubyMaxima", ScaleGuid = Guid.NewGuid(), ScaleName = "Counter", ResetOnClose = true };
                    int shop = IniFile.TerminalConfiguration.IdShop;
                    new ScaleTicketProvider(db.Context).Save(new ScaleTicket
                    {
                        Guid = Guid.NewGuid(),
                        Id = new ScaleTicketId { ScaleGuid = scale.ScaleGuid, IdShop = shop, TicketNumber = 42 },
                        IssueDate = DateTime.Now,
                        Total = 12.50m
                    });
                    GenericScaleManager.AvailableDrivers = new CompositionContainer(new AssemblyCatalog(typeof(RubyMaxima).Assembly))
                        .GetExports<IScaleDriver, Dictionary<string, object>>().ToList();
                    GenericScaleManager.LoadedDrivers = null;
                    var manager = new GenericScaleManager(db.Context);
                    manager.SetScales(new List<ScaleDriverConfig> { scale });

                    FunctionResponse<List<ScaleTicket>> reset = manager.ResetScales();

                    Assert.False(reset.Success);
                    Assert.Empty(reset.ResponseData);
                    Assert.Equal(42, Assert.Single(new ScaleTicketProvider(db.Context).GetAllTicketsNotProcessed(scale.ScaleGuid, shop)).Id.TicketNumber);
                }
                finally
                {
                    Directory.SetCurrentDirectory(previous);
                    Directory.Delete(noHost, true);
                }
            }
        }

        /// <summary>A ticket of one record as the Dibal scale gives it (see Core/ScaleTicketTests).</summary>
        private static byte[] Record(int ticket, int totalCents, int plu, int quantity, int priceCents)
        {
            char[] record = new string(' ', 130).ToCharArray();
            void Put(int offset, string text) => text.CopyTo(0, record, offset, text.Length);
            Put(2, "HV");
            Put(4, ticket.ToString("000000"));
            Put(13, "F");
            Put(16, totalCents.ToString("000000000"));
            Put(30, "000003");
            Put(41, plu.ToString("000000"));
            Put(47, "2");
            Put(64, quantity.ToString("000000"));
            Put(70, priceCents.ToString("0000000"));
            Put(80, "000000");
            Put(120, "1430150625");
            return Encoding.ASCII.GetBytes(record);
        }
    }
}
