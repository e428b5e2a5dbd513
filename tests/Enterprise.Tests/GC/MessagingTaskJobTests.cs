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
using RalnoRa.GC.Core.Utils;
using RalnoRa.GC.Reports.Model;
using RalnoRa.Utils.Printing;
using Xunit;

namespace Enterprise.Tests.GC
{
    /// <summary>
    /// The scheduled tasks that send messages, saved as the task scheduler saves them, read back
    /// through the task kinds the scheduler finds and run as its service runs them; their SMS go
    /// through the core's SmsManager to a local listener that plays the gateway.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class MessagingTaskJobTests
    {
        /// <summary>
        /// The birthday greetings (TaskSchedulerBirthdays): the customer born on the run's day
        /// (plus the notice day) gets the SMS layout filled with its name; one born on another
        /// day gets nothing.
        /// </summary>
        [Fact]
        public void TheCustomerBornOnTheDayGetsTheSms()
        {
            RunWithGateway(messages =>
            {
                using (var database = new SalesDatabase())
                {
                    DateTime day = DateTime.Today.AddDays(1);
                    database.Context.ExecuteCommand("INSERT INTO Entities (KeyId, EntityGuid, Name, EntityType, DateOfBirth, MobilePhone1) VALUES " +
                        "('BD1', 'bd1', 'Ana', 0, @born, '912345678'), ('BD2', 'bd2', 'Rui', 0, @other, '937654321');",
                        database.Context.CreateParameter("@born", new DateTime(1990, day.Month, day.Day)), database.Context.CreateParameter("@other", new DateTime(1990, day.Month, day.Day).AddDays(3)));
                    Layout layout = SmsLayout(typeof(EntityContactsBE), "Parabens <<EntityContactsBE.Name>>!");
                    var scheduler = new TaskSchedulerBirthdays();
                    IConfig settings = scheduler.CreateSettings();
                    Assert.True(settings.Deserialize(new BirthdayTaskSettings { EntityTypes = 0, NotificationAdvanceDays = 1, SendSms = true, SmsLayoutId = layout.Guid, UseMobilePhone1 = true }.Serialize()));

                    FunctionResponse response = SaveAndRun(scheduler.CreateTask(settings), DateTime.Now);

                    Assert.True(response.Success, response.GetErrorMessage());
                    var sent = HttpUtility.ParseQueryString(messages.Single());
                    Assert.Equal("Parabens Ana!", sent["messageText"]);
                    Assert.Contains("912345678", sent["phoneNumber"]);
                }
            });
        }

        /// <summary>
        /// The appointment reminders (TaskAppointmentReminder), run every 30 minutes with a 2 hours
        /// advance: the appointment of the category and status starting 2 hours after the run's
        /// slot is reminded once, by SMS to the entity's mobile phone; an appointment of another
        /// status and one starting later are not.
        /// </summary>
        [Fact]
        public void AnAppointmentIsRemindedTheChosenTimeBefore()
        {
            if (!SalesDatabase.MySqlConfigured())
                return;
            RunWithGateway(messages =>
            {
                using (var database = new SalesDatabase(DatabaseType.MySql))
                {
                    DbUniversal db = database.Context;
                    DateTime slot = DateTime.Today.AddHours(10);
                    db.ExecuteCommand("INSERT INTO Entities (KeyId, EntityGuid, Name, EntityType, MobilePhone1) VALUES ('AP1', 'ap1', 'Ana', 0, '912345678');");
                    db.ExecuteCommand("INSERT INTO scheduler_crm_categories (SchedulerId, Color, DisplayName, CrmId) VALUES (3, '#fff', 'Consulta', 0);");
                    db.ExecuteCommand("INSERT INTO scheduler_crm_statuses (SchedulerId, Color, DisplayName, CrmId) VALUES (1, '#fff', 'Marcada', 0);");
                    db.ExecuteCommand("INSERT INTO appointment (Id, Label, Status, Subject, StartTime, EndTime, EntityKeyID) VALUES " +
                        "(1, 3, 1, 'Revisao', @at, @at, 'AP1'), (2, 3, 2, 'Outra', @at, @at, 'AP1'), (3, 3, 1, 'Depois', @later, @later, 'AP1');",
                        db.CreateParameter("@at", slot.AddHours(2).AddMinutes(-10)), db.CreateParameter("@later", slot.AddHours(2).AddMinutes(20)));
                    Layout layout = SmsLayout(typeof(AppointmentsByEntitiesReport), "<<AppointmentData.EntityName>>: <<AppointmentData.Subject>> (<<AppointmentData.Category>>)");
                    var scheduler = new TaskAppointmentReminder();
                    IConfig settings = scheduler.CreateSettings();
                    Assert.True(settings.Deserialize(new AppointmentReminderSettings
                    {
                        AppointmentCategory = 3, AppointmentStatus = 1, NotificationDeadline = NotifyOption.Hours, NotificationInterval = 2,
                        IsSmsNotificationEnabled = true, LayoutSMSId = layout.Guid, IsFirstMobilPhoneEnabled = true
                    }.Serialize()));
                    ScheduledTask task = scheduler.CreateTask(settings);
                    task.Frequency = Frequency.Recurrent;
                    task.MinutesInterval = 30;
                    // The task's form, as the task scheduler shows it again, reads back to the same settings.
                    Assert.Equal(settings.Serialize(), scheduler.CreateSettings(scheduler.CreateSettings(task)).Serialize());

                    FunctionResponse response = SaveAndRun(task, slot);

                    Assert.True(response.Success, response.GetErrorMessage());
                    var sent = HttpUtility.ParseQueryString(messages.Single());
                    Assert.Equal("Ana: Revisao (Consulta)", sent["messageText"]);
                    Assert.Contains("912345678", sent["phoneNumber"]);
                }
            });
        }

        /// <summary>
        /// The scheduled due notices (TaskSchedulerDueNotices): of the customers of the key range,
        /// only the one with a document overdue gets the notice layout filled with its report, at
        /// its general address through the chosen SMTP account (a local listener plays the
        /// server), and its PDF is written; the customer who owes nothing gets nothing.
        /// </summary>
        [Fact]
        public void TheCustomerWithAnOverdueDocumentGetsTheNotice()
        {
            if (!SalesDatabase.MySqlConfigured())
                return;
            var mails = new List<string>();
            TcpListener smtp = StartSmtpServer(mails);
            try
            {
                using (var database = new SalesDatabase(DatabaseType.MySql))
                {
                    DbUniversal db = database.Context;
                    var account = new EmailConfiguration
                    {
                        Description = "Shop", ClientType = EmailClientType.XD, SmtpServer = "127.0.0.1", SmtpPort = ((IPEndPoint)smtp.LocalEndpoint).Port,
                        SmtpUser = "shop@example.test", SenderEmail = "shop@example.test", SmtpPassword = SimpleCrypt.Encrypt("secret", "shop@example.test"), PermissionType = PermissionTypes.AllUsers
                    };
                    Assert.True(new EmailConfigurationProvider().Save(account, true));
                    db.ExecuteCommand("INSERT INTO Entities (KeyId, EntityGuid, Name, EntityType, Email1) VALUES ('DN1', 'dn1', 'Ana', 0, 'ana@example.test'), ('DN2', 'dn2', 'Rui', 0, 'rui@example.test');");
                    db.ExecuteCommand("INSERT INTO XConfigDocumentsTypes (Id, KeyId, Description, DocumentType, CashierFlow, InvoiceType) VALUES (901, 'TS', 'Sale', 0, 1, 'FT');");
                    db.ExecuteCommand("INSERT INTO DocumentsHeaders (Guid, DocumentTypeId, SerieId, Number, CreationDate, CloseDate, DueDate, Total, PaidAmount, EntityKeyId, EntityDescription, CheckingAccountFlow) " +
                        "VALUES (@guid, 901, 1, 1, @date, @date, @due, 100, 0, 'DN1', 'Ana', 1);",
                        db.CreateParameter("@guid", Guid.NewGuid().ToString()), db.CreateParameter("@date", DateTime.Today.AddDays(-20)), db.CreateParameter("@due", DateTime.Today.AddDays(-10)));
                    var text = new TextLayout { Subject = "Aviso" };
                    text.SetContentString("<p>Valores em atraso: <<CustomerDueDocumentsReport.Name>></p>");
                    var layout = new Layout { Name = "Notice", EntityType = typeof(CustomerDueDocumentsData), Path = typeof(CustomerDueDocumentsData).GetReportsLayoutPath(), LayoutType = LayoutTypes.Html, Content = text.ToStream() };
                    new LayoutProvider().Insert(layout);
                    string pdf = Path.Combine(TaskSchedulerManager.GetServiceTempPath(), "DN1_Notice.pdf");
                    File.Delete(pdf);

                    var scheduler = new TaskSchedulerDueNotices();
                    IConfig settings = scheduler.CreateSettings();
                    Assert.True(settings.Deserialize(new DueNoticesTaskSettings
                    {
                        InitialCustomerKeyId = "DN1", FinalCustomerKeyId = "DN2", AnalysisDays = 30, SendLiquidationWarning = true, OnlyIncludeWithDueValues = true,
                        IdSelectedLayout = layout.Guid, ConfiguredEmail = account.Id, GeneralEmail = true
                    }.Serialize()));

                    ScheduledTask task = scheduler.CreateTask(settings);
                    // The task's form, as the task scheduler shows it again, reads back to the same settings.
                    Assert.Equal(settings.Serialize(), scheduler.CreateSettings(scheduler.CreateSettings(task))?.Serialize());
                    FunctionResponse response = SaveAndRun(task, DateTime.Now);

                    Assert.True(response.Success, response.GetErrorMessage());
                    string mail = mails.Single();
                    Assert.Contains("ana@example.test", mail);
                    Assert.DoesNotContain("rui@example.test", mail);
                    Assert.True(File.Exists(pdf));
                    Assert.False(File.Exists(Path.Combine(TaskSchedulerManager.GetServiceTempPath(), "DN2_Notice.pdf")));
                }
            }
            finally
            {
                smtp.Stop();
            }
        }

        /// <summary>
        /// The report e-mailing (TaskGenericReport): the chosen report refreshed with its saved
        /// parameters, exported to PDF with its List &amp; Label layout and e-mailed with the e-mail
        /// layout to the recipient through the chosen SMTP account (a local listener).
        /// </summary>
        [Fact]
        public void TheReportIsExportedAndMailed()
        {
            if (!SalesDatabase.MySqlConfigured())
                return;
            var mails = new List<string>();
            TcpListener smtp = StartSmtpServer(mails);
            try
            {
                using (new SalesDatabase(DatabaseType.MySql))
                {
                    var account = new EmailConfiguration
                    {
                        Description = "Shop", ClientType = EmailClientType.XD, SmtpServer = "127.0.0.1", SmtpPort = ((IPEndPoint)smtp.LocalEndpoint).Port,
                        SmtpUser = "shop@example.test", SenderEmail = "shop@example.test", SmtpPassword = SimpleCrypt.Encrypt("secret", "shop@example.test"), PermissionType = PermissionTypes.AllUsers
                    };
                    Assert.True(new EmailConfigurationProvider().Save(account, true));
                    var layouts = new LayoutProvider();
                    var export = new Layout
                    {
                        Name = "Consumption", EntityType = typeof(AverageConsumptionByHeadReport), Path = "Reports.AverageConsumptionByHead",
                        ContentType = LayoutProjectType.List, LayoutType = LayoutTypes.ListAndLabel, Content = new MemoryStream(Encoding.UTF8.GetBytes("<Project Copies=\"1\" />"))
                    };
                    layouts.Insert(export);
                    var text = new TextLayout { Subject = "Relatorio" };
                    text.SetContentString("<p>Segue o relatorio.</p>");
                    var message = new Layout { Name = "Mail", EntityType = typeof(AverageConsumptionByHeadReport), Path = "Reports.AverageConsumptionByHead", LayoutType = LayoutTypes.Html, Content = text.ToStream() };
                    layouts.Insert(message);

                    var scheduler = new TaskGenericReport();
                    IConfig settings = scheduler.CreateSettings();
                    Assert.True(settings.Deserialize(new GenericReportTaskSettings
                    {
                        SelectedReport = typeof(AverageConsumptionByHeadReport).FullName, SelectedEmail = account.Id, ExportLayoutId = export.Guid, EmailLayoutId = message.Guid,
                        RecipientEmail = "boss@example.test", ParametersConfig = new Dictionary<string, ReportParameterConfig>()
                    }.Serialize()));

                    FunctionResponse response = SaveAndRun(scheduler.CreateTask(settings), DateTime.Now);

                    Assert.True(response.Success, response.GetErrorMessage());
                    string mail = mails.Single();
                    Assert.Contains("boss@example.test", mail);
                    Assert.Contains("Consumption.pdf", mail);
                }
            }
            finally
            {
                smtp.Stop();
            }
        }

        /// <summary>A local SMTP server that keeps each message (its RCPT lines, then its data).</summary>
        private static TcpListener StartSmtpServer(List<string> mails)
        {
            var smtp = new TcpListener(IPAddress.Loopback, 0);
            smtp.Start();
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client;
                    try { client = smtp.AcceptTcpClient(); } catch (SocketException) { return; } catch (ObjectDisposedException) { return; }
                    using (client)
                    {
                        var reader = new StreamReader(client.GetStream());
                        var writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\r\n" };
                        writer.WriteLine("220 localhost");
                        var mail = new StringBuilder();
                        for (string line = reader.ReadLine(); line != null; line = reader.ReadLine())
                        {
                            if (line.StartsWith("DATA"))
                            {
                                writer.WriteLine("354 go on");
                                for (string data = reader.ReadLine(); data != null && data != "."; data = reader.ReadLine())
                                    mail.AppendLine(data);
                                lock (mails)
                                    mails.Add(mail.ToString());
                                writer.WriteLine("250 ok");
                            }
                            else if (line.StartsWith("QUIT"))
                            {
                                writer.WriteLine("221 bye");
                                break;
                            }
                            else
                            {
                                if (line.StartsWith("RCPT"))
                                    mail.AppendLine(line);
                                writer.WriteLine("250 ok");
                            }
                        }
                    }
                }
            }) { IsBackground = true }.Start();
            return smtp;
        }

        private static Layout SmsLayout(Type entityType, string content)
        {
            var text = new TextLayout();
            text.SetContentString(content);
            var layout = new Layout { Name = "Message", EntityType = entityType, LayoutType = LayoutTypes.SMS, Content = text.ToStream() };
            new LayoutProvider().Insert(layout);
            return layout;
        }

        /// <summary>The task saved as the scheduler saves it, read back and run for the slot.</summary>
        private static FunctionResponse SaveAndRun(ScheduledTask task, DateTime slot)
        {
            ScheduledTaskProvider.SetTaskSchedulers(new CompositionContainer(new AssemblyCatalog(typeof(TaskSchedulerBirthdays).Assembly)).GetExports<ITaskScheduler>());
            task.Description = "Messages";
            Assert.True(new TaskSchedulerManager().Save(task, true));
            return new TaskSchedulerManager().GetAllScheduledTask().Single().Execute(slot);
        }

        /// <summary>Runs the job with the SMS gateway at a local listener; it gets the messages sent.</summary>
        private static void RunWithGateway(Action<List<string>> job)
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
                SmsManager.BaseUrl = "http://localhost:" + port + "/smspanel";
                job(messages);
            }
            finally
            {
                SmsManager.BaseUrl = previousUrl;
                gateway.Stop();
            }
        }
    }
}
