using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;
using Enterprise.Tests.Core;
using RalnoRa.Business;
using RalnoRa.Business.SMS;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Model;
using RalnoRa.Utils;
using RalnoRa.Utils.Printing;
using Xunit;

namespace Enterprise.Tests.GC
{
    /// <summary>
    /// The birthday greetings (TaskSchedulerBirthdays' task) saved as the task scheduler saves it,
    /// read back through the task kinds the scheduler finds and run as its service runs it: the
    /// customer born on the run's day (plus the notice day) gets the SMS layout filled with its
    /// name through the core's SmsManager (a local listener plays the gateway); a customer born on
    /// another day gets nothing.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class BirthdayTaskJobTests
    {
        [Fact]
        public void TheCustomerBornOnTheDayGetsTheSms()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var gateway = new HttpListener();
            gateway.Prefixes.Add("http://localhost:" + port + "/smspanel/");
            gateway.Start();
            var messages = new List<string>();
            new Thread(() =>
            {
                while (gateway.IsListening)
                {
                    HttpListenerContext context;
                    try { context = gateway.GetContext(); } catch (HttpListenerException) { return; }
                    string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                    bool key = context.Request.Url.AbsolutePath.EndsWith("getAPIKey.php");
                    if (!key)
                        lock (messages)
                            messages.Add(body);
                    byte[] answer = Encoding.UTF8.GetBytes(key ? "{\"Result\":\"OK\",\"APIKey\":\"k1\"}" : "{\"Result\":\"OK\",\"NrOfInsertedMessages\":1,\"SMSIDs\":[]}");
                    context.Response.OutputStream.Write(answer, 0, answer.Length);
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
            string previousUrl = SmsManager.BaseUrl;
            try
            {
                using (var database = new SalesDatabase())
                {
                    SmsManager.BaseUrl = "http://localhost:" + port + "/smspanel";
                    DateTime day = DateTime.Today.AddDays(1);
                    database.Context.ExecuteCommand("INSERT INTO Entities (KeyId, EntityGuid, Name, EntityType, DateOfBirth, MobilePhone1) VALUES " +
                        "('BD1', 'bd1', 'Ana', 0, @born, '912345678'), ('BD2', 'bd2', 'Rui', 0, @other, '937654321');",
                        database.Context.CreateParameter("@born", new DateTime(1990, day.Month, day.Day)), database.Context.CreateParameter("@other", new DateTime(1990, day.Month, day.Day).AddDays(3)));
                    var text = new TextLayout();
                    text.SetContentString("Parabens <<EntityContactsBE.Name>>!");
                    var layout = new Layout { Name = "Birthday", EntityType = typeof(EntityContactsBE), LayoutType = LayoutTypes.SMS, Content = text.ToStream() };
                    new LayoutProvider().Insert(layout);

                    ScheduledTaskProvider.SetTaskSchedulers(new CompositionContainer(new AssemblyCatalog(typeof(TaskSchedulerBirthdays).Assembly)).GetExports<ITaskScheduler>());
                    var scheduler = new TaskSchedulerBirthdays();
                    IConfig settings = scheduler.CreateSettings();
                    Assert.True(settings.Deserialize(new BirthdayTaskSettings { EntityTypes = 0, NotificationAdvanceDays = 1, SendSms = true, SmsLayoutId = layout.Guid, UseMobilePhone1 = true }.Serialize()));
                    ScheduledTask task = scheduler.CreateTask(settings);
                    task.Description = "Birthdays";
                    Assert.True(new TaskSchedulerManager().Save(task, true));

                    ScheduledTask stored = new TaskSchedulerManager().GetAllScheduledTask().Single();
                    FunctionResponse response = stored.Execute(DateTime.Now);

                    Assert.True(response.Success, response.GetErrorMessage());
                    var sent = HttpUtility.ParseQueryString(messages.Single());
                    Assert.Equal("Parabens Ana!", sent["messageText"]);
                    Assert.Contains("912345678", sent["phoneNumber"]);
                }
            }
            finally
            {
                SmsManager.BaseUrl = previousUrl;
                gateway.Stop();
            }
        }
    }
}
