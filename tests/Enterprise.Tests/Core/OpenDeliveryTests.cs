using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using RalnoRa.Business;
using RalnoRa.Business.Brazil.Keeta;
using RalnoRa.Business.Brazil.OpenDelivery;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Entities.Brazil.NinetyNineFood;
using RalnoRa.Entities.Brazil.OpenDelivery;
using RalnoRa.Utils;
using RalnoRa.Utils.BackgroundProcess;
using Xunit;

namespace Enterprise.Tests.Core
{
    /// <summary>
    /// An Open Delivery platform (99Food), its addresses in the stored config pointed at a small HTTP
    /// service on this machine: the menu built from the core's items and sent as the merchant, and an
    /// order polled from the platform, taken as a delivery ticket and confirmed, on a SQLite database
    /// created by the program.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class OpenDeliveryTests : IDisposable
    {
        private readonly string _dbFile = Path.Combine(Path.GetTempPath(), "opendelivery-" + Guid.NewGuid().ToString("N") + ".db");
        private readonly DbUniversal _db;
        private readonly List<string> _requests = new List<string>();
        private readonly HttpListener _listener;
        private readonly string _url;
        private Func<string, string, Tuple<int, string>> _answer;

        public OpenDeliveryTests()
        {
            if (Localization.Language == null)
                Localization.Language = new Languages();
            IniFile.LoadDefaultValues();
            IniFile.Terminal = 1;
            IniFile.DbType = DatabaseType.SQLite;
            _db = new DbUniversal(DbTypes.SQLITE) { Database = _dbFile };
            _db.Open();
            Db.CurrentDatabase = _db;
            _db.InitializeDatabase(null, true);

            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _url = "http://localhost:" + port + "/od/";
            _listener = new HttpListener();
            _listener.Prefixes.Add(_url);
            _listener.Start();
            Task.Run(() =>
            {
                try
                {
                    while (_listener.IsListening)
                    {
                        HttpListenerContext context = _listener.GetContext();
                        string body;
                        using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                            body = reader.ReadToEnd();
                        string request = context.Request.HttpMethod + " " + context.Request.Url.PathAndQuery.Substring(4);
                        if (!request.EndsWith("oauth/token") && context.Request.Headers["Authorization"] != "Bearer T1")
                            request += " (no token)";
                        lock (_requests)
                            _requests.Add(request + " " + body);
                        Tuple<int, string> reply = request.EndsWith("oauth/token")
                            ? Tuple.Create(200, "{\"access_token\":\"T1\",\"token_type\":\"Bearer\",\"expires_in\":3600}")
                            : _answer(request, body);
                        byte[] bytes = Encoding.UTF8.GetBytes(reply.Item2);
                        context.Response.StatusCode = reply.Item1;
                        context.Response.ContentType = "application/json";
                        context.Response.ContentLength64 = bytes.Length;
                        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                        context.Response.OutputStream.Close();
                    }
                }
                catch (HttpListenerException) { }
                catch (ObjectDisposedException) { }
            });
        }

        public void Dispose()
        {
            DeliveryExtenderManager.StopService();
            DeliveryExtenderManager.UIExtenders.Remove("99Food");
            _listener.Close();
            _db.Close();
            File.Delete(_dbFile);
        }

        private NinetyNineFoodConfig NewConfig() => new NinetyNineFoodConfig
        {
            Active = true,
            MerchantId = "M1",
            ApiUrl = _url + "v1/",
            ApiTokenUrl = _url + "oauth/token",
            ApiClientId = "client",
            ApiClientSecret = "secret",
            PriceLine = 2,
            Name = "Pizzaria",
            Country = "BR",
            State = "SP",
            MerchantCategories = new List<string> { "pizza" },
            Services = new List<OpenDeliveryServiceConfig> { new OpenDeliveryServiceConfig(1, OpenDeliveryMerchantService.DELIVERY) { IsActive = true } }
        };

        private List<string> WaitFor(Func<List<string>, bool> done)
        {
            for (int i = 0; i < 200; i++)
            {
                lock (_requests)
                    if (done(_requests))
                        return _requests.ToList();
                Thread.Sleep(50);
            }
            lock (_requests)
                return _requests.ToList();
        }

        [Fact]
        public void MenuOfTheItemsIsSentAsTheMerchantAndTheMerchantMadeAvailable()
        {
            _answer = (request, body) => Tuple.Create(200, "{}");
            GlobalVars.GlobalListItemGroups = new List<ItemGroupBE> { new ItemGroupBE { Id = 7, Description = "Pizzas" } };
            GlobalVars.GlobalListItemsComplements = new List<ItemComplementBE>();
            GlobalVars.GlobalListMenuComposition = new List<MenuCompositionBE>();
            GlobalVars.GlobalItemDisplaySettings = new Dictionary<string, RalnoRa.ItemDisplaySettings>();
            var items = new List<ItemBE>
            {
                new ItemBE { KeyId = "P1", Description = "Margherita", GroupId = 7, RetailPrice1 = 30m, RetailPrice2 = 35m },
                new ItemBE { KeyId = "P2", Description = "Calabresa", GroupId = 7, RetailPrice1 = 32m, RetailPrice2 = 38m },
                new ItemBE { KeyId = "X9", Description = "No family", GroupId = 99, RetailPrice2 = 1m }
            };
            NinetyNineFoodConfig config = NewConfig();

            new OpenDeliveryMenuService(config).Upload(OpenDeliveryPlatformFactory.CreateAPI(config), items);

            List<string> requests = WaitFor(r => r.Count(x => x.StartsWith("POST v1/merchantUpdate/M1")) == 2);
            string[] updates = requests.Where(x => x.StartsWith("POST v1/merchantUpdate/M1")).ToArray();
            Assert.Equal(2, updates.Length);
            JObject merchant = JObject.Parse(updates[0].Substring("POST v1/merchantUpdate/M1 ".Length));
            Assert.Equal("M1", (string)merchant["id"]);
            Assert.Equal("AVAILABLE", (string)merchant["status"]);
            Assert.Equal("BR-SP", (string)merchant["basicInfo"]["address"]["state"]);
            Assert.Equal(new[] { "P1", "P2" }, merchant["items"].Select(x => (string)x["externalCode"]).ToArray());
            Assert.Equal(new[] { 35m, 38m }, merchant["itemOffers"].Select(x => (decimal)x["price"]["value"]).ToArray());
            JToken category = Assert.Single(merchant["categories"]);
            Assert.Equal("Pizzas", (string)category["name"]);
            Assert.Equal(new[] { "P1", "P2" }, category["itemOfferId"].Select(x => (string)x).ToArray());
            JToken menu = Assert.Single(merchant["menus"]);
            JToken service = Assert.Single(merchant["services"]);
            Assert.Equal("DELIVERY", (string)service["serviceType"]);
            Assert.Equal((string)menu["id"], (string)service["menuId"]);
            Assert.Contains("\"AVAILABLE\"", updates[1]);
            Assert.DoesNotContain(requests, x => x.Contains("(no token)"));
            for (int i = 0; i < 100 && BackgroundProcessManager.Exists(OpenDeliveryMenuService.UploadProcessId); i++)
                Thread.Sleep(50);
        }

        [Fact]
        public void FactoryGivesEachPlatformItsManagerAndClient()
        {
            Assert.IsType<KeetaManager>(OpenDeliveryPlatformFactory.CreateManager(OpenDeliveryPlatform.Keeta));
            OpenDeliveryManager manager = OpenDeliveryPlatformFactory.CreateManager(OpenDeliveryPlatform.NinetyNineFood);
            Assert.IsType<OpenDeliveryManager>(manager);
            Assert.Equal("99Food", manager.ManagerId);
            Assert.IsType<NinetyNineFoodConfig>(manager.GetConfig());
            Assert.IsType<RalnoRa.Business.Brazil.NinetyNineFood.NinetyNineFoodAPI>(OpenDeliveryPlatformFactory.CreateAPI(NewConfig()));
        }
        /// <summary>
        /// The platform's screen as the POS registers it: only what the manager's polling needs.
        /// </summary>
        private class PlatformScreen : IDeliveryExtenderUI
        {
            public PlatformScreen(IDeliveryExtender extender) { Extender = extender; }
            public string ExtenderId => "99Food";
            public IDeliveryExtender Extender { get; }
            public bool AllowDiscardOrders => true;
            public string AnimationIcon(IDeliveryOrder order) => null;
            public object GetWidget(IDeliveryOrder order) => null;
            public object GetInfoWidget(IDeliveryOrder order) => null;
            public bool CanBeLoaded() => true;
            public bool CanAcceptOrder(IDeliveryOrder order, out string message) { message = null; return true; }
            public bool OnAcceptOrder(IDeliveryOrder order, bool autoAccept) => Extender.Confirmation(order.Id, autoAccept);
            public bool CanDiscardOrder(IDeliveryOrder order, out string message) { message = null; return false; }
            public bool OnDiscardOrder(IDeliveryOrder order) => false;
            public bool CanRejectOrder(IDeliveryOrder order, out string message) { message = null; return false; }
            public bool OnRejectOrder(IDeliveryOrder order, bool fromExternalDevice) => false;
            public string GetClientOrderPhone(IDeliveryOrder order) => null;
            public Reason GetReasonCancellation(DeliveryStatusBE dstatus) => null;
        }

        [Fact]
        public void PolledOrderArrivesAndOnAcceptBecomesADeliveryTicketConfirmedOnThePlatform()
        {
            const string order = "{\"id\":\"O1\",\"displayId\":\"1234\",\"type\":\"TAKEOUT\",\"createdAt\":\"2026-01-10T12:00:00Z\"," +
                "\"customer\":{\"id\":\"c1\",\"name\":\"Ana\",\"phone\":{\"number\":\"11999990000\"}}," +
                "\"items\":[{\"id\":\"i1\",\"externalCode\":\"P1\",\"name\":\"Margherita\",\"quantity\":2,\"originalPrice\":{\"value\":35},\"totalPrice\":{\"value\":70}}]," +
                "\"total\":{\"itemsPrice\":{\"value\":70},\"orderAmount\":{\"value\":70}}," +
                "\"payments\":{\"prepaid\":70,\"methods\":[{\"value\":70,\"type\":\"PREPAID\",\"method\":\"CREDIT\",\"brand\":\"VISA\"}]}}";
            _answer = (request, body) =>
                request.StartsWith("GET v1/events:polling") ? Tuple.Create(200, "[{\"eventId\":\"E1\",\"eventType\":\"CREATED\",\"orderId\":\"O1\",\"createdAt\":\"2026-01-10T12:00:01Z\"}]")
                : request.StartsWith("GET v1/orders/O1") ? Tuple.Create(200, order)
                : request.StartsWith("POST v1/orders/O1/confirm") || request.StartsWith("POST v1/events/acknowledgment") ? Tuple.Create(202, string.Empty)
                : Tuple.Create(404, string.Empty);
            GlobalVars.LoadXConfig();
            GlobalVars.LoadTaxes();
            GlobalVars.LoadCurrency();
            GlobalVars.LoadListPaymentTypes();
            GlobalVars.LoadListEmployees();
            GlobalVars.GlobalEmployeeNumber = GlobalVars.GlobalListEmployee.First().Id;
            IniFile.TerminalConfiguration = new TerminalBE();
            var pizza = new ItemBE { KeyId = "P1", Description = "Margherita", GroupId = 1, RetailPrice1 = 30m, Tax1 = 1 };
            Assert.True(new ItemProvider(_db).Save(pizza, true));
            GlobalVars.LoadListItemBE();
            NinetyNineFoodConfig config = NewConfig();
            int paymentId = GlobalVars.GlobalListPaymentType.First().Id;
            config.PaymentsMatch.Add(new OpenDeliveryPaymentMatch { PaymentId = paymentId, PaymentType = "PREPAID", PaymentMethod = "CREDIT", PaymentBrand = "VISA" });
            Assert.True(new ConfigProvider().Save(config));

            var screen = new PlatformScreen(OpenDeliveryPlatformFactory.CreateManager(OpenDeliveryPlatform.NinetyNineFood));
            DeliveryExtenderManager.AddExtender(screen);
            DeliveryExtenderManager.StartPooling();

            var arrived = (RalnoRa.Entities.Brazil.OpenDelivery.OpenDeliveryOrder.OpenDeliveryOrder)DeliveryExtenderManager.GetOrder("99Food", "O1");
            Assert.NotNull(arrived);
            Assert.Equal(OpenDeliveryOrderEvents.CREATED, arrived.LastEvent);
            Assert.Contains(_requests, x => x.StartsWith("POST v1/events/acknowledgment") && x.Contains("\"E1\""));

            Assert.True(screen.Extender.Confirmation("O1"));
            Assert.Contains(_requests, x => x.StartsWith("POST v1/orders/O1/confirm"));
            Assert.Null(DeliveryExtenderManager.GetOrder("99Food", "O1"));
            DeliveryStatusBE ticket = new RalnoRa.DeliveryProvider(_db).GetByExternalOrderId("O1");
            Assert.Equal("99Food", ticket.ExtenderType);
            Assert.Equal(70m, ticket.TotalValue);
            Assert.Equal(paymentId.ToString(), ticket.PaymentTypeId);
            Assert.Equal(2m, Convert.ToDecimal(_db.ExecuteScalarCommand("SELECT SUM(Quantity) FROM TmpDocumentsBodys1 WHERE ItemKeyId = 'P1';")));
            Assert.DoesNotContain(_requests, x => x.Contains("(no token)"));
        }
        [Fact]
        public void EventsThePlatformDidNotTakeAsAcknowledgedAreNotTurnedIntoOrders()
        {
            _answer = (request, body) =>
                request.StartsWith("GET v1/events:polling") ? Tuple.Create(200, "[{\"eventId\":\"E2\",\"eventType\":\"CREATED\",\"orderId\":\"O2\"}]")
                : Tuple.Create(500, string.Empty);
            Assert.True(new ConfigProvider().Save(NewConfig()));

            DeliveryExtenderManager.AddExtender(new PlatformScreen(OpenDeliveryPlatformFactory.CreateManager(OpenDeliveryPlatform.NinetyNineFood)));
            DeliveryExtenderManager.StartPooling();

            Assert.Contains(_requests, x => x.StartsWith("POST v1/events/acknowledgment"));
            Assert.DoesNotContain(_requests, x => x.StartsWith("GET v1/orders/O2"));
            Assert.Null(DeliveryExtenderManager.GetOrder("99Food", "O2"));
        }
    }
}
