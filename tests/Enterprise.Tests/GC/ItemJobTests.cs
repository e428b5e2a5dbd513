using System.Linq;
using Enterprise.Tests.Core;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.Utils;
using Xunit;

namespace Enterprise.Tests.GC
{
    /// <summary>
    /// An item made and changed through the back office's item screen (ItemViewModel on
    /// ItemPresenter), with a plain dispatcher handed in where the back office hands its UI one:
    /// the new item takes the next free code, gets its descriptions, family, tax and prices, is
    /// saved; shown again in another screen, repriced and saved again.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class ItemJobTests
    {
        [Fact]
        public void AnItemIsMadeSavedAndRepricedThroughItsScreen()
        {
            IMessageDispatcher previous = MessageDispatcher.Dispatcher;
            var dispatcher = new PlainMessageDispatcher();
            MessageDispatcher.Dispatcher = dispatcher;
            try
            {
                using (new SalesDatabase())
                {
                    SystemSettings.CurrentUser = new UserBE { Id = 1, IsAdmin = true, Preferences = new Preferences { ShowInfoMessages = true, AskUpdateConfirmation = true } };
                    var screen = new ItemViewModel();
                    screen.NewDefaultModel();
                    Assert.True(screen.IsNew);
                    string keyId = screen.KeyId;
                    Assert.False(string.IsNullOrEmpty(keyId));
                    Assert.DoesNotContain(keyId, new[] { "A", "B" });

                    screen.Description = "Ceramic mug";
                    Assert.Equal("Ceramic mug", screen.ShortDescription);
                    screen.GroupItem = 1;
                    screen.Tax = 1;
                    screen.Item.NetPrice1 = 8m;
                    screen.Item.RetailPrice1 = 9.84m;
                    screen.SaveEntity(null);
                    Assert.False(screen.IsNew, string.Join("\n", dispatcher.Messages));

                    ItemBE stored = new ItemProvider().Get(keyId);
                    Assert.Equal("Ceramic mug", stored.Description);
                    Assert.Equal(1, stored.GroupId);
                    Assert.Equal(9.84m, stored.RetailPrice1);

                    var other = new ItemViewModel();
                    other.Item = GlobalVars.GlobalDictionaryItems[keyId];
                    Assert.False(other.IsNew);
                    Assert.Equal("Ceramic mug", other.Description);
                    other.Item.NetPrice1 = 10m;
                    other.Item.RetailPrice1 = 12.30m;
                    other.SaveEntity(null);

                    Assert.True(12.30m == new ItemProvider().Get(keyId).RetailPrice1, string.Join("\n", dispatcher.Messages));
                    Assert.Equal(12.30m, GlobalVars.GlobalDictionaryItems[keyId].RetailPrice1);
                    Assert.Contains(dispatcher.Messages, m => m.Contains("Ceramic mug"));
                }
            }
            finally
            {
                MessageDispatcher.Dispatcher = previous;
            }
        }

        /// <summary>
        /// An item kept in two warehouses: its stock tab shows the All Warehouses total on top, selected first. The item
        /// is saved, a minimum quantity is typed on that total and the item is saved again: only the two warehouses'
        /// rows are stored.
        /// </summary>
        [Fact]
        public void TheAllWarehousesTotalIsNotStoredAsAStockRow()
        {
            IMessageDispatcher previous = MessageDispatcher.Dispatcher;
            var dispatcher = new PlainMessageDispatcher();
            MessageDispatcher.Dispatcher = dispatcher;
            try
            {
                using (new SalesDatabase())
                {
                    SystemSettings.CurrentUser = new UserBE { Id = 1, IsAdmin = true, Preferences = new Preferences() };
                    var stocks = new ItemStockProvider();
                    stocks.Save(new ItemStock { ItemKeyId = "A", WarehouseId = 1 }, true, true);
                    stocks.Save(new ItemStock { ItemKeyId = "A", WarehouseId = 2 }, true, true);

                    var screen = new ItemViewModel();
                    screen.Item = GlobalVars.GlobalDictionaryItems["A"];
                    screen.ShortDescription = "Item A";
                    Assert.Equal(new[] { 0, 1, 2 }, screen.ItemStockData.Select(x => x.WarehouseId));
                    screen.SaveEntity(null);
                    screen.IS_MinimumQuantity = 4m;
                    screen.SaveEntity(null);

                    Assert.Equal(new[] { 1, 2 }, stocks.GetAllForItem("A").Select(x => x.WarehouseId));
                }
            }
            finally
            {
                MessageDispatcher.Dispatcher = previous;
            }
        }

        /// <summary>
        /// The families screen (FamiliesViewModel): a family deleted starts a new one, which is saved under the deleted
        /// family's parent, not under the deleted family.
        /// </summary>
        [Fact]
        public void AFamilyStartedAfterADeleteIsNotSavedUnderTheDeletedOne()
        {
            IMessageDispatcher previous = MessageDispatcher.Dispatcher;
            MessageDispatcher.Dispatcher = new PlainMessageDispatcher();
            try
            {
                using (new SalesDatabase())
                {
                    SystemSettings.CurrentUser = new UserBE { Id = 1, IsAdmin = true, Preferences = new Preferences() };
                    var screen = new FamiliesViewModel();
                    screen.NewEntity(null);
                    int deletedId = screen.ItemGroup.Id = 90;
                    screen.ItemGroup.Description = "Drinks";
                    screen.SelectedFamily = screen.AllFamilies[0];
                    screen.SaveEntity(null);
                    screen.SelectedFamilyId(deletedId);
                    screen.DeleteEntity(null);
                    Assert.Null(new FamiliesPresenter().GetItemGroupByid(deletedId));

                    int newId = screen.ItemGroup.Id;
                    screen.ItemGroup.Description = "Snacks";
                    screen.SaveEntity(null);
                    Assert.Equal(0, new FamiliesPresenter().GetItemGroupByid(newId).IdParent);
                }
            }
            finally
            {
                MessageDispatcher.Dispatcher = previous;
            }
        }
    }
}
