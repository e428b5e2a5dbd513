using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using RalnoRa.Business;
using Xunit;

namespace Enterprise.Tests.Core
{
    /// <summary>
    /// The software house signature of a SAT activation (BrazilFiscalConfigUI's "generate" button), asked of the
    /// account service at its address setting.
    /// </summary>
    public class SatAcSignatureTests
    {
        [Fact]
        public void SignatureComesFromTheAccountServiceForTheLicenceCnpjAndSerialAndIsNullWithoutOne()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add("http://localhost:" + port + "/");
            listener.Start();
            Task.Run(() =>
            {
                try
                {
                    while (listener.IsListening)
                    {
                        HttpListenerContext context = listener.GetContext();
                        bool known = context.Request.HttpMethod == "GET" && context.Request.Url.AbsolutePath == "/satacsignature/L123/11222333000181/900001234/";
                        byte[] bytes = Encoding.UTF8.GetBytes(known ? "{\"Signature\":\"SIGNED\"}" : "");
                        context.Response.StatusCode = known ? 200 : 404;
                        context.Response.ContentLength64 = bytes.Length;
                        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                        context.Response.OutputStream.Close();
                    }
                }
                catch (HttpListenerException) { }
                catch (ObjectDisposedException) { }
            });
            string previous = TorveVoMonoApi.BaseUrl;
            TorveVoMonoApi.BaseUrl = "http://localhost:" + port;
            try
            {
                var manager = new TorveVoServiceManager();
                Assert.Equal("SIGNED", manager.CreateAcSignature("L123", "11222333000181", "900001234").Signature);
                Assert.Null(manager.CreateAcSignature("L123", "11222333000181", "900009999"));
            }
            finally
            {
                TorveVoMonoApi.BaseUrl = previous;
                listener.Close();
            }
        }
    }
}
