using System;
using System.Collections.Generic;
using RalnoRa;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Plugins;
using RalnoRa.ViewModel;
using Xunit;

namespace Enterprise.Tests.Core
{
    /// <summary>
    /// The online shop screen (036 OnlineShopUI, 022 OnlineShopView) on its view model: the shop's
    /// orders of the chosen dates come in as delivery tickets of this terminal, each acknowledged to
    /// the shop with the Guid its document will carry; an order that can't be taken in is left
    /// unacknowledged and the others still come in.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class OnlineShopTests : IDisposable
    {
        private readonly SalesDatabase _db = new SalesDatabase();

        public void Dispose()
        {
            _db.Dispose();
        }

        [Fact]
        public void ShopOrdersBecomeDeliveryTicketsAcknowledgedWithTheirDocument()
        {
            var good = new OnlineShopOrder { OrderId = "Online_Shop_Order_7", OrderDate = new DateTime(2026, 1, 10, 12, 0, 0), CustomerName = "Ana", CustomerVat = "234567890" };
            good.Lines.Add(new OnlineShopOrderLine { ItemKeyId = "A", Quantity = 2, UnitPrice = 10m });
            var unknownItem = new OnlineShopOrder { OrderId = "Online_Shop_Order_8", OrderDate = good.OrderDate, CustomerName = "Rui" };
            unknownItem.Lines.Add(new OnlineShopOrderLine { ItemKeyId = "NOT-SOLD-HERE", Quantity = 1, UnitPrice = 1m });
            var shop = new Shop(good, unknownItem);
            var screen = new OnlineShopViewModel(shop) { StartDate = new DateTime(2026, 1, 10), EndDate = new DateTime(2026, 1, 11) };

            screen.ImportOrders();

            Assert.Equal(new DateTime(2026, 1, 10), shop.From);
            Assert.Equal(new DateTime(2026, 1, 12).AddTicks(-1), shop.To);
            DeliveryStatusBE ticket = new DeliveryProvider(_db.Context).GetByExternalOrderId("Online_Shop_Order_7");
            Assert.Equal(20m, ticket.TotalValue);
            Assert.Equal("Ana", ticket.CustomerName);
            Assert.Equal(2m, Convert.ToDecimal(_db.Context.ExecuteScalarCommand("SELECT SUM(Quantity) FROM TmpDocumentsBodys1 WHERE ItemKeyId = 'A';")));
            Assert.Equal(new[] { "Online_Shop_Order_7 " + ticket.HeaderGuid }, shop.Acknowledged);
            Assert.NotEqual(Guid.Empty, ticket.HeaderGuid);
            Assert.Null(new DeliveryProvider(_db.Context).GetByExternalOrderId("Online_Shop_Order_8"));
            Assert.Equal("1 / 2", screen.CurrentOperation);
        }

        private class Shop : IOnlineShopClient
        {
            private readonly List<OnlineShopOrder> _orders;

            public Shop(params OnlineShopOrder[] orders) { _orders = new List<OnlineShopOrder>(orders); }
            public DateTime From { get; private set; }
            public DateTime To { get; private set; }
            public List<string> Acknowledged { get; } = new List<string>();
            public string ServiceId => "TestShop";
            public string Description => "Test shop";
            public bool NeedsConfiguration => false;
            public bool CanSyncByDate => true;
            public bool CanSyncItems => false;
            public void ShowConfiguration(object parent) { }
            public List<OnlineShopOrder> GetOrders() => throw new InvalidOperationException("the screen asks by dates");
            public List<OnlineShopOrder> GetOrders(DateTime startDate, DateTime endDate) { From = startDate; To = endDate; return _orders; }
            public void AcknowledgeOrder(OnlineShopOrder order, Guid documentGuid) => Acknowledged.Add(order.OrderId + " " + documentGuid);
            public void SyncItems(List<ItemBE> items, OnlineShopIntegrationSettings settings) { }
        }
    }
}
