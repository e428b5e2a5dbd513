using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using RalnoRa.Entities;
using RalnoRa.Loyalty_Processor;
using RalnoRa.Utils;
using Xunit;

namespace Enterprise.Tests.Core
{
    /// <summary>
    /// The Qero loyalty processor, its client (QeroManager) pointed at a small HTTP service on this
    /// machine through QeroManager.BaseUrl.
    /// </summary>
    public class QeroLoyaltyTests
    {
        private static HttpListener Serve(Func<string, string, Tuple<int, string>> answer, List<string> requests)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            var listener = new HttpListener();
            listener.Prefixes.Add("http://localhost:" + port + "/qero/");
            listener.Start();
            QeroManager.BaseUrl = "http://localhost:" + port + "/qero";
            Task.Run(() =>
            {
                try
                {
                    while (listener.IsListening)
                    {
                        HttpListenerContext context = listener.GetContext();
                        string body;
                        using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                            body = reader.ReadToEnd();
                        string request = context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath;
                        lock (requests)
                            requests.Add(request + " " + body);
                        Tuple<int, string> reply = answer(request, body);
                        byte[] bytes = Encoding.UTF8.GetBytes(reply.Item2);
                        context.Response.StatusCode = reply.Item1;
                        context.Response.ContentLength64 = bytes.Length;
                        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                        context.Response.OutputStream.Close();
                    }
                }
                catch (HttpListenerException) { }
                catch (ObjectDisposedException) { }
            });
            return listener;
        }

        [Fact]
        public void HeldPurchaseGetsTheCampaignPercentagesOfItsProductsAndIsReleased()
        {
            var requests = new List<string>();
            HttpListener listener = Serve((request, body) => request == "POST /qero/movements/hold"
                ? Tuple.Create(200, "{\"SubscriberId\":\"S1\",\"AmountGross\":19.97,\"Percentages\":[{\"ProductId\":\"cafe\",\"Percentage\":10}]}")
                : Tuple.Create(200, string.Empty), requests);
            try
            {
                var processor = new QeroProcessor();
                var customer = new Entity { MobilePhone1 = "912345678", QeroSubscriber = true };
                var header = new DocumentHeaderBE { HasTaxIncludedPrices = true };
                var coffee = new DocumentBodyBE { Guid = Guid.NewGuid(), ItemKeyId = "CAFE", Quantity = 3, RetailPrice = 4.99m };
                var offeredCoffee = new DocumentBodyBE { Guid = Guid.NewGuid(), ItemKeyId = "CAFE", Quantity = 1, RetailPrice = 4.99m, IsOffer = OfferMethod.Manual };
                var lines = new List<DocumentBodyBE> { coffee, offeredCoffee };

                processor.HoldMovement(customer, header, lines);
                Assert.True(processor.IsHoldSuccessful);
                Assert.True(processor.HasDiscounts());

                var settings = new List<AdvancedDiscountSettings>();
                processor.SetDiscountsToAdvancedDiscountSettings(settings, header, lines);
                AdvancedDiscountSettings discount = Assert.Single(settings);
                Assert.Equal(coffee.Guid, discount.AffectedObjectId);
                Assert.Equal(1.497m, discount.Amount);

                Assert.True(processor.CancelHoldMovement());
                Assert.Contains(requests, r => r.StartsWith("POST /qero/movements/hold/cancel") && r.Contains("\"S1\""));
                Assert.False(processor.HasDiscounts());
            }
            finally { listener.Close(); }
        }

        [Fact]
        public void BalanceIsTheSubscribersAvailablePointsAndNoneForAnUnknownPhone()
        {
            var requests = new List<string>();
            HttpListener listener = Serve((request, body) => request == "GET /qero/subscribers/912345678/balance"
                ? Tuple.Create(200, "{\"Available\":120,\"MaxPointsUsePercentage\":50}")
                : Tuple.Create(404, string.Empty), requests);
            try
            {
                var processor = new QeroProcessor();
                var subscriber = new Entity { MobilePhone1 = "912345678", QeroSubscriber = true };
                Assert.Equal(120m, processor.GetSubscriberBalance(subscriber));
                Assert.Equal(120m, subscriber.BalanceData.LoyaltyPointsBalance);
                Assert.True(processor.HasBalance());

                Assert.Equal(0m, processor.GetSubscriberBalance(new Entity { MobilePhone1 = "919999999", QeroSubscriber = true }));
                Assert.False(processor.HasBalance());
            }
            finally { listener.Close(); }
        }
    }
}
