using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using RalnoRa.Business.DataProtectionService;
using RalnoRa.Entities.DataProtectionService;
using Xunit;

namespace Enterprise.Tests.Core
{
    /// <summary>
    /// The GDPR consent service client (DataProtectionServiceManager), pointed at a small HTTP
    /// server on this machine through its BaseUrl setting.
    /// </summary>
    public class DataProtectionServiceTests
    {
        private sealed class LocalService : IDisposable
        {
            private readonly HttpListener _listener = new HttpListener();
            private readonly Func<HttpListenerRequest, string, Tuple<int, string>> _answer;
            public readonly List<string> Requests = new List<string>();
            public readonly List<string> Bodies = new List<string>();

            public string BaseUrl { get; }

            public LocalService(Func<HttpListenerRequest, string, Tuple<int, string>> answer)
            {
                _answer = answer;
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();

                BaseUrl = "http://localhost:" + port + "/api/";
                _listener.Prefixes.Add(BaseUrl);
                _listener.Start();
                Task.Run(Serve);
            }

            private void Serve()
            {
                try
                {
                    while (_listener.IsListening)
                    {
                        var context = _listener.GetContext();
                        string body;
                        using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                            body = reader.ReadToEnd();
                        lock (Requests)
                        {
                            Requests.Add(context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath);
                            Bodies.Add(body);
                        }

                        var answer = _answer(context.Request, body);
                        byte[] bytes = Encoding.UTF8.GetBytes(answer.Item2 ?? string.Empty);
                        context.Response.StatusCode = answer.Item1;
                        context.Response.ContentType = "application/json";
                        context.Response.ContentLength64 = bytes.Length;
                        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                        context.Response.OutputStream.Close();
                    }
                }
                catch (HttpListenerException)
                {
                }
                catch (ObjectDisposedException)
                {
                }
            }

            public void Dispose()
            {
                _listener.Stop();
                _listener.Close();
            }
        }

        [Fact]
        public void RepliesOfABatchAreReadFromTheService()
        {
            using (var service = new LocalService((request, body) => Tuple.Create(200,
                "[{\"DatabaseID\":\"db-1\",\"BatchID\":\"b-7\",\"CustomerID\":\"c-42\",\"Answers\":5}]")))
            {
                DataProtectionServiceManager.BaseUrl = service.BaseUrl;

                List<CustomerReply> replies = new DataProtectionServiceManager().GetRepliesForLicenseAndBatch("db-1", "b-7");

                Assert.Equal(new[] { "GET /api/CustomerReplies/db-1/b-7" }, service.Requests);
                var reply = Assert.Single(replies);
                Assert.Equal("c-42", reply.CustomerID);
                Assert.Equal(5, reply.Answers);
            }
        }

        [Fact]
        public void AFailedCallGivesNoRepliesAndARefusedBatchIsReported()
        {
            using (var service = new LocalService((request, body) => Tuple.Create(500, "{\"error\":\"down\"}")))
            {
                DataProtectionServiceManager.BaseUrl = service.BaseUrl;
                var manager = new DataProtectionServiceManager();

                Assert.Null(manager.GetRepliesForLicense("db-1"));
                Assert.False(manager.PostSMSBatch(new SMSBatch { BatchID = "b-7", DatabaseID = "db-1", RecipientList = new List<SMSInfo>() }));

                Assert.Contains("POST /api/SMSManager", service.Requests);
                Assert.Contains(service.Bodies, b => b.Contains("b-7"));
            }
        }
    }
}
