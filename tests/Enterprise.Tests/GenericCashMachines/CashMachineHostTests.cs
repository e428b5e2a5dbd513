using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Enterprise.Tests.Core;
using Enterprise.Tests.GenericScales;
using RalnoRa.Entities;
using RalnoRa.PosDevices;
using RalnoRa.PosDevices.GenericCashMachines;
using RalnoRa.Utils;
using Xunit;

namespace Enterprise.Tests.GenericCashMachines
{
    [Collection(CoreSettingsCollection.Name)]
    public class CashMachineHostTests
    {
        /// <summary>
        /// The POS's CashKeeper driver pays and charges through the cash machine host
        /// (RalnoRa.GenericCashMachines.exe, started from the POS's folder as the README says): the
        /// host's CashKeeper driver gets the terminal's machine settings, then drives the machine
        /// (the CKEasyV2 stand-in; a local listener plays the machine).
        /// </summary>
        [Fact]
        public void PaymentAndSaleGoThroughTheHostToTheMachine()
        {
            using (new MachineLock("generic-cash-machines"))
            using (var installation = new Installation())
            {
                var machine = new TcpListener(IPAddress.Loopback, 0);
                machine.Start();
                var requests = new List<string>();
                new Thread(() =>
                {
                    using (TcpClient host = machine.AcceptTcpClient())
                    {
                        var reader = new StreamReader(host.GetStream());
                        var writer = new StreamWriter(host.GetStream()) { AutoFlush = true, NewLine = "\n" };
                        for (string request; (request = reader.ReadLine()) != null; )
                        {
                            lock (requests)
                                requests.Add(request);
                            writer.WriteLine(request.StartsWith("PAY ") ? "OK 0" : "OK 1000 500");
                        }
                    }
                }) { IsBackground = true }.Start();
                var previous = GlobalVars.GlobalCashKeeperConfig;
                GlobalVars.GlobalCashKeeperConfig = new CashKeeperConfig { IP = "127.0.0.1", Port = ((IPEndPoint)machine.LocalEndpoint).Port };
                Localization.Language = new Languages("EN");
                var host = Process.Start(new ProcessStartInfo("mono", "RalnoRa.GenericCashMachines.exe") { UseShellExecute = false, WorkingDirectory = installation.Bin });
                try
                {
                    var cashKeeper = new CashKeeper();
                    // The host takes a while to open its pipe under Mono; the first operation waits only
                    // 2 s for it, so the test lets the host come up first (its settings, as the POS sends them).
                    var pipe = new GenericCashMachinesPipe();
                    var settings = new GenericCashMachineCommandConfigurationData(cashKeeper.DriverDescription, GlobalVars.GlobalCashKeeperConfig);
                    for (int i = 0; i < 30 && pipe.SendCommand(settings, 2000)?.Success != true; i++)
                        Thread.Sleep(500);
                    var answers = new List<ResponseArgs>();
                    var answered = new AutoResetEvent(false);
                    cashKeeper.ResponseReceived += (sender, args) => { answers.Add(args); answered.Set(); };

                    // Under Mono a pipe client that connects while the host closes its previous
                    // connection is reset (the host keeps one pipe instance at a time); the POS
                    // reports that operation as failed and starts over on the next one, so an
                    // operation that failed before it reached the machine is asked once more.
                    Func<Func<string>, string> ask = request =>
                    {
                        int sent = requests.Count;
                        string identifier = request();
                        Assert.True(answered.WaitOne(60000));
                        if (answers[answers.Count - 1].SuccessfullOperation || requests.Count > sent)
                            return identifier;
                        answers.RemoveAt(answers.Count - 1);
                        identifier = request();
                        Assert.True(answered.WaitOne(60000));
                        return identifier;
                    };
                    string payment = ask(() => cashKeeper.RequestPaymentWithValue(12.50m));
                    string sale = ask(() => cashKeeper.RequestSaleWithValue(5m));

                    Assert.Equal(new[] { "PAY 1250", "CHARGE 500" }, requests);
                    Assert.Equal(payment, answers[0].OperationIdentifier);
                    Assert.True(answers[0].SuccessfullOperation);
                    Assert.Equal(12.50m, answers[0].TotalPaidOut);
                    Assert.Equal(sale, answers[1].OperationIdentifier);
                    Assert.True(answers[1].SuccessfullOperation);
                    Assert.Equal(10m, answers[1].TotalInserted);
                    Assert.Equal(5m, answers[1].TotalChange);
                }
                finally
                {
                    GlobalVars.GlobalCashKeeperConfig = previous;
                    new GenericCashMachinesPipe().TurnOffServer();
                    if (!host.WaitForExit(10000))
                        host.Kill();
                    machine.Stop();
                }
            }
        }
    }
}
