using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;
using Enterprise.Tests.Core;
using RalnoRa.Business.SMS;
using RalnoRa.Entities.SMS;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.Utils;
using Xunit;

namespace Enterprise.Tests.QuameVel
{
    [Collection(CoreSettingsCollection.Name)]
    public class SmsSendTests
    {
        /// <summary>
        /// RENRELOR SMS (016) starts with the sender kept in its settings; a message sent from its send view
        /// goes through the core's SmsManager to the SMS gateway (its address a setting; a local listener
        /// plays the gateway): the account's API key first, then the message with its numbers, text, validity
        /// and that sender.
        /// </summary>
        [Fact]
        public void MessageGoesToTheGatewayWithTheSavedSender()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var gateway = new HttpListener();
            gateway.Prefixes.Add("http://localhost:" + port + "/smspanel/");
            gateway.Start();
            var requests = new List<KeyValuePair<string, string>>();
            new Thread(() =>
            {
                while (gateway.IsListening)
                {
                    HttpListenerContext context;
                    try { context = gateway.GetContext(); } catch (HttpListenerException) { return; }
                    string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                    lock (requests)
                        requests.Add(new KeyValuePair<string, string>(context.Request.Url.AbsolutePath, body));
                    byte[] answer = Encoding.UTF8.GetBytes(context.Request.Url.AbsolutePath.EndsWith("getAPIKey.php")
                        ? "{\"Result\":\"OK\",\"APIKey\":\"k1\"}" : "{\"Result\":\"OK\",\"NrOfInsertedMessages\":1,\"SMSIDs\":[]}");
                    context.Response.OutputStream.Write(answer, 0, answer.Length);
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
            string previousUrl = SmsManager.BaseUrl;
            string previousSender = QUAMEVEL.Properties.Settings.Default.AlfaSender;
            SmsConfig previousConfig = GlobalVars.GlobalSMSConfig;
            try
            {
                using (new SalesDatabase())
                {
                    SmsManager.BaseUrl = "http://localhost:" + port + "/smspanel";
                    QUAMEVEL.Properties.Settings.Default.AlfaSender = "LOJA";
                    var program = new QUAMEVEL.ViewModel.MainWindowViewModel();
                    var sms = new RalnoRa.Entities.SMS.QuameVel { MessageText = "Olá", TTL = 48, PhoneNumbers = new List<string> { "912345678" } };

                    SmsSendResponse response = new QuameVelSendViewModel().Send(sms);

                    Assert.True(response.Success);
                    Assert.Equal(SmsStatus.Sent, sms.Status);
                    Assert.Equal("LOJA", program.AlfaSender);
                    Assert.Equal(2, requests.Count);
                    Assert.Equal("/smspanel/WLAPI/getAPIKey.php", requests[0].Key);
                    Assert.Equal("/smspanel/API/sendSMS.php", requests[1].Key);
                    var message = HttpUtility.ParseQueryString(requests[1].Value);
                    Assert.Equal("k1", message["licensekey"]);
                    Assert.Equal("Olá", message["messageText"]);
                    Assert.Equal("48", message["TTL"]);
                    Assert.Equal("LOJA", message["alfaSender"]);
                    Assert.Contains("912345678", message["phoneNumber"]);
                }
            }
            finally
            {
                SmsManager.BaseUrl = previousUrl;
                QUAMEVEL.Properties.Settings.Default.AlfaSender = previousSender;
                GlobalVars.GlobalSMSConfig = previousConfig;
                gateway.Stop();
            }
        }
    }
}
