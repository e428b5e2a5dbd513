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
            IniFile.Terminal = 1;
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
    }
}
