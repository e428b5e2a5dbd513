using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using RalnoRa;
using RalnoRa.Business;
using RalnoRa.Business.Brazil.PediZap;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Entities.Brazil.PediZap;
using RalnoRa.Utils;
using Xunit;

namespace Enterprise.Tests.Core
{
    /// <summary>
    /// The PediZap platform as the POS's PediZap screens drive it (036 PediZapConfigUI,
    /// PediZapDeliveryExtenderUI through PediZapManager), its site replaced by a small HTTP service
    /// on this machine: the settings and the connection test, an order polled, accepted as a
    /// delivery ticket and confirmed on the site, a cancellation sent with its reason.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class PediZapTests : IDisposable
    {
        private readonly SalesDatabase _db = new SalesDatabase();
        private readonly List<string> _requests = new List<string>();
        private readonly HttpListener _listener;
        private readonly string _domain;
        private Func<string, Tuple<int, string>> _answer = request => Tuple.Create(200, "{}");

        public PediZapTests()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _domain = "localhost:" + port;
            _listener = new HttpListener();
            _listener.Prefixes.Add("http://" + _domain + "/");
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
                        string request = context.Request.HttpMethod + " " + context.Request.Url.PathAndQuery + " " + body;
                        if (context.Request.Headers["Authorization"] != "KEY")
                            request += " (no key)";
                        lock (_requests)
                            _requests.Add(request);
                        Tuple<int, string> reply = context.Request.Headers["Authorization"] == "KEY" ? _answer(request) : Tuple.Create(401, "{}");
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
            DeliveryExtenderManager.UIExtenders.Remove("PediZap");
            foreach (IDeliveryOrder order in DeliveryExtenderManager.GetOrders("PediZap") ?? new List<IDeliveryOrder>())
                DeliveryExtenderManager.RemoveOrder(order);
            _listener.Close();
            _db.Dispose();
        }

        private PediZapConfig SaveConfig(bool active)
        {
            var config = new PediZapConfig
            {
                Active = active,
                Protocol = "http",
                Domain = _domain,
                Authorization = "KEY",
                PaymentsMatch = new List<PediZapPaymentMatch> { new PediZapPaymentMatch { PaymentId = 1, PaymentType = "online", PaymentMethod = "credito", PaymentBrand = "visa" } }
            };
            Assert.True(new ConfigProvider(_db.Context).Save(config));
            return config;
        }

        [Fact]
        public void SettingsAndConnectionTest()
        {
            Assert.False(PediZapManager.GetConfig(out _));
            SaveConfig(active: false);
            Assert.False(PediZapManager.GetConfig(out PediZapConfig inactive));
            Assert.Equal("KEY", inactive.Authorization);
            SaveConfig(active: true);
            Assert.True(PediZapManager.GetConfig(out PediZapConfig config));
            Assert.Equal("http://" + _domain, config.Url);

            Assert.True(PediZapManager.TestConnection("http", _domain, "KEY"));
            Assert.False(PediZapManager.TestConnection("http", _domain, "WRONG"));
            Assert.False(PediZapManager.TestConnection("http", "", "KEY"));
            Assert.Contains(_requests, x => x.StartsWith("GET /api/produto"));

            var manager = new PediZapManager();
            Assert.True(manager.IsAuthenticated);
            Assert.Equal("PediZap", manager.Title);
        }

        /// <summary>
        /// An open pickup order of two A (10.00 each) polled from the site, accepted: a delivery
        /// ticket of the customer with the order's lines and total, the site told it is confirmed
        /// (status 2), the order gone from the waiting list; a second order cancelled with a reason.
        /// </summary>
        [Fact]
        public void PolledOrderBecomesADeliveryTicketConfirmedOnTheSite()
        {
            const string order1 = "{\"id\":\"101\",\"status\":1,\"dataCriacao\":\"2026-01-10T12:00:00\",\"dataPedido\":\"2026-01-10T12:30:00\",\"tipoPagamento\":\"online\",\"formaPagamento\":\"credito\",\"bandeira\":\"visa\",\"nomeCliente\":\"Ana\"}";
            const string detail1 = "{\"id\":\"101\",\"cliente\":{\"id\":\"c1\",\"nome\":\"Ana\",\"email\":\"ana@x.br\",\"celular\":\"11999990000\",\"cpfCnpj\":\"\"}," +
                                   "\"tipoEntrega\":\"retirar_loja\",\"taxaEntrega\":0,\"subtotal\":20,\"desconto\":0,\"total\":20,\"totalDescricao\":\"R$ 20,00\"," +
                                   "\"itens\":[{\"codigoExterno\":\"A\",\"descricao\":\"Item A\",\"quantidade\":2,\"preco\":10}]}";
            _answer = request =>
                request.StartsWith("GET /api/pedido?") ? Tuple.Create(200, "{\"pagina\":1,\"totalPaginas\":1,\"totalRegistros\":2,\"pedidos\":{\"pedido\":[" + order1 + "," + order1.Replace("\"101\"", "\"102\"") + "]}}")
                : request.StartsWith("GET /api/pedido/101") ? Tuple.Create(200, "{\"totalRegistros\":1,\"pedidos\":{\"pedido\":[" + detail1 + "]}}")
                : request.StartsWith("GET /api/pedido/102") ? Tuple.Create(200, "{\"totalRegistros\":1,\"pedidos\":{\"pedido\":[" + detail1.Replace("\"101\"", "\"102\"") + "]}}")
                : Tuple.Create(200, "{}");
            SaveConfig(active: true);
            IniFile.TerminalConfiguration = IniFile.TerminalConfiguration ?? new TerminalBE();

            var manager = new PediZapManager();
            DeliveryExtenderManager.AddExtender(new PlatformScreen(manager));
            manager.StartPooling();

            var arrived = (PediZapOrder)DeliveryExtenderManager.GetOrder("PediZap", "101");
            Assert.NotNull(arrived);
            Assert.Equal(PediZapOrderStatus.Wait, arrived.Status);
            Assert.Equal(2m, arrived.Detail.ItemsList.Single().Quantity);
            Assert.Equal(DeliveryOrderRedirect.Printer, manager.RedirectTo("101"));
            Assert.Null(manager.GetAsConfirmationInfo(arrived));
            Assert.Equal("101", ((PediZapOrder)manager.GetOrderFromJSon(manager.GetOrderJSon(arrived))).Id);

            Assert.True(manager.Confirmation("101"));
            Assert.Contains(_requests, x => x.StartsWith("PUT /api/pedido/101") && x.Contains("\"status\":2"));
            Assert.Null(DeliveryExtenderManager.GetOrder("PediZap", "101"));
            DeliveryStatusBE ticket = new DeliveryProvider(_db.Context).GetByExternalOrderId("101");
            Assert.Equal("PediZap", ticket.ExtenderType);
            Assert.Equal(20m, ticket.TotalValue);
            Assert.Equal(2m, Convert.ToDecimal(_db.Context.ExecuteScalarCommand("SELECT SUM(Quantity) FROM TmpDocumentsBodys1 WHERE ItemKeyId = 'A';")));

            Assert.True(manager.RequestCancellation("102", new Reason { Description = "Closed" }));
            Assert.Contains(_requests, x => x.StartsWith("PUT /api/pedido/102") && x.Contains("\"status\":3") && x.Contains("Closed"));
            Assert.Equal(PediZapOrderStatus.Cancel, ((PediZapOrder)DeliveryExtenderManager.GetOrder("PediZap", "102")).Status);
            Assert.DoesNotContain(_requests, x => x.Contains("(no key)") && !x.Contains("WRONG"));
        }

        /// <summary>
        /// An order's pizza (35.00) with an add-on of 5.00 that the site gave 1.00 off, accepted:
        /// the pizza line carries the price, the add-on's line is at no charge.
        /// </summary>
        [Fact]
        public void PizzaWithADiscountedAddOnIsAcceptedWithTheAddOnAtNoCharge()
        {
            const string order = "{\"id\":\"103\",\"status\":1,\"dataCriacao\":\"2026-01-10T12:00:00\",\"dataPedido\":\"2026-01-10T12:30:00\",\"tipoPagamento\":\"online\",\"formaPagamento\":\"credito\",\"bandeira\":\"visa\",\"nomeCliente\":\"Ana\"}";
            const string detail = "{\"id\":\"103\",\"cliente\":{\"id\":\"c1\",\"nome\":\"Ana\",\"email\":\"ana@x.br\",\"celular\":\"11999990000\",\"cpfCnpj\":\"\"}," +
                                  "\"tipoEntrega\":\"retirar_loja\",\"taxaEntrega\":0,\"subtotal\":35,\"desconto\":0,\"total\":35,\"totalDescricao\":\"R$ 35,00\"," +
                                  "\"itens\":[{\"codigoExterno\":\"P\",\"descricao\":\"Pizza\",\"quantidade\":1,\"preco\":35,\"itens\":[{\"codigoExterno\":\"B\",\"descricao\":\"Item B\",\"quantidade\":1,\"preco\":5,\"desconto\":1}]}]}";
            _answer = request =>
                request.StartsWith("GET /api/pedido?") ? Tuple.Create(200, "{\"pagina\":1,\"totalPaginas\":1,\"totalRegistros\":1,\"pedidos\":{\"pedido\":[" + order + "]}}")
                : request.StartsWith("GET /api/pedido/103") ? Tuple.Create(200, "{\"totalRegistros\":1,\"pedidos\":{\"pedido\":[" + detail + "]}}")
                : Tuple.Create(200, "{}");
            SaveConfig(active: true);
            IniFile.TerminalConfiguration = IniFile.TerminalConfiguration ?? new TerminalBE();
            Assert.True(new ItemProvider(_db.Context).Save(new ItemBE { KeyId = "P", Description = "Pizza", ItemType = (int)ItemType.Pizza, RetailPrice1 = 35m, Tax1 = 1, GroupId = 1 }, true));
            GlobalVars.LoadListItemBE();

            var manager = new PediZapManager();
            DeliveryExtenderManager.AddExtender(new PlatformScreen(manager));
            manager.StartPooling();

            Assert.True(manager.Confirmation("103"));
            Assert.Equal(35m, Convert.ToDecimal(_db.Context.ExecuteScalarCommand("SELECT SUM(RetailPrice) FROM TmpDocumentsBodys1 WHERE ItemKeyId = 'P';")));
            Assert.Equal(0m, Convert.ToDecimal(_db.Context.ExecuteScalarCommand("SELECT SUM(RetailPrice) FROM TmpDocumentsBodys1 WHERE ItemKeyId = 'B';")));
        }

        /// <summary>
        /// A menu upload whose update of an item's existing category fails on the site: the
        /// category is not deleted at the end of the upload.
        /// </summary>
        [Fact]
        public void CategoryWhoseUpdateFailsIsNotDeletedByTheMenuUpload()
        {
            _answer = request =>
                request.StartsWith("GET /api/categoria") ? Tuple.Create(200, "{\"categoria\":[{\"id\":\"c1\",\"codigoExterno\":\"1\",\"nome\":\"Group 1\"}]}")
                : request.StartsWith("PUT /api/categoria/c1") ? Tuple.Create(500, "{}")
                : Tuple.Create(200, "{}");
            SaveConfig(active: true);
            GlobalVars.GlobalListItemGroups = new List<ItemGroupBE> { new ItemGroupBE { Id = 1, Description = "Group 1" } };

            new PediZapManager().UploadMenu(new List<ItemBE> { GlobalVars.GlobalDictionaryItems["A"] });
            for (int i = 0; i < 200 && RalnoRa.Utils.BackgroundProcess.BackgroundProcessManager.Exists(PediZapMenu.UploadProcessId); i++)
                System.Threading.Thread.Sleep(50);

            Assert.Contains(_requests, x => x.StartsWith("PUT /api/categoria/c1"));
            Assert.DoesNotContain(_requests, x => x.StartsWith("DELETE /api/categoria/c1"));
        }

        private class PlatformScreen : IDeliveryExtenderUI
        {
            public PlatformScreen(IDeliveryExtender extender) { Extender = extender; }
            public string ExtenderId => "PediZap";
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
    }
}
