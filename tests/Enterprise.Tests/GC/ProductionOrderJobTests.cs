using Enterprise.Tests.Core;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.ViewModel;
using Xunit;

namespace Enterprise.Tests.GC
{
    /// <summary>
    /// The production order screen (ProductionOrderViewModel, as the ribbon's Production button
    /// opens it): an order without a quantity to produce is not saved; one saved with a component
    /// line is read back by its series and number with the line and its quantities.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class ProductionOrderJobTests
    {
        [Fact]
        public void AnOrderIsSavedWithItsComponentsAndReadBack()
        {
            IMessageDispatcher previous = MessageDispatcher.Dispatcher;
            MessageDispatcher.Dispatcher = new PlainMessageDispatcher();
            try
            {
                using (new SalesDatabase())
                {
                    SystemSettings.CurrentUser = new UserBE { Id = 1, IsAdmin = true, Preferences = new Preferences() };
                    var order = new ProductionOrderViewModel();
                    Assert.True(order.IsNew);
                    order.ItemKeyId = "A";
                    order.CurrentDetailSetItem("B");
                    order.SaveEntity(null);
                    Assert.True(order.IsNew);

                    order.ProductionOrder.ProductionQuantity = 2;
                    order.SetCurrentDetailQuantity(3);
                    order.SaveEntity(null);
                    Assert.False(order.IsNew);

                    var reopened = new ProductionOrderViewModel();
                    reopened.SetProductionOrder(order.ProductionOrder.SerieId + "/" + order.ProductionOrder.Number);
                    Assert.False(reopened.IsNew);
                    Assert.Equal("A", reopened.ItemKeyId);
                    Assert.Equal(2m, reopened.ProductionOrder.ProductionQuantity);
                    ProductionOrderDetail line = Assert.Single(reopened.ProductionOrder.Details);
                    Assert.Equal("B", line.ItemKeyId);
                    Assert.Equal(3m, line.Quantity);
                    Assert.Equal(6m, line.TotalQuantity);
                }
            }
            finally
            {
                MessageDispatcher.Dispatcher = previous;
            }
        }
    }
}
