using System.Collections.Generic;
using System.Linq;
using Enterprise.Tests.Core;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Model;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.Utils;
using Xunit;

namespace Enterprise.Tests.GC
{
    /// <summary>
    /// The item screens' jobs through their view models on a new database: an item repriced from
    /// its reference margins and given a new barcode (item screen), labels printed for items
    /// (label screen), and the price changes setup handing its choice to the cost changes screen.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class ItemScreensJobTests
    {
        [Fact]
        public void AnItemIsRepricedByItsReferenceMarginsAndGetsANewBarcode()
        {
            IMessageDispatcher previous = MessageDispatcher.Dispatcher;
            var dispatcher = new PlainMessageDispatcher();
            MessageDispatcher.Dispatcher = dispatcher;
            try
            {
                using (new SalesDatabase())
                {
                    SystemSettings.CurrentUser = new UserBE { Id = 1, IsAdmin = true, Preferences = new Preferences { ShowInfoMessages = true, AskUpdateConfirmation = true } };
                    GlobalVars.GlobalXConfigBE.OtherConfigurations.MarginType = 0;
                    var screen = new ItemViewModel();
                    screen.SetItem(GlobalVars.GlobalDictionaryItems["A"]);
                    screen.ShortDescription = "Item A";
                    screen.GroupItem = 1;
                    screen.Item.PurchaseNetPrice = 4m;
                    screen.Item.PurchasePrice = 4.92m;
                    screen.ItemMarginRef1 = 50m;
                    decimal net2 = screen.Item.NetPrice2;

                    // The cost without tax changed: only the line with a reference margin follows.
                    screen.UpdateNetPricesByRefMargin();
                    Assert.Equal(6m, screen.Item.NetPrice1);
                    Assert.Equal(7.38m, screen.Item.RetailPrice1);
                    Assert.Equal(net2, screen.Item.NetPrice2);

                    // Asked for every line: a line without a reference margin gets the cost.
                    screen.Item.PurchasePrice = 6.15m;
                    screen.UpdateRetailPricesByRefMargin(true);
                    Assert.Equal(9.225m, screen.Item.RetailPrice1, 2);
                    Assert.Equal(6.15m, screen.Item.RetailPrice2);
                    Assert.Equal(5m, screen.Item.NetPrice2);

                    FunctionResponse<string> barcode = BarcodeGenerator.Generate(screen.Item);
                    Assert.True(barcode.Success, barcode.GetErrorMessage());
                    Assert.True(BarcodeGenerator.Verify(BarCodeFormat.EAN_13, barcode.ResponseData));
                    Assert.Null(new ItemBarcodeProvider().GetItemWithBarcode(barcode.ResponseData));
                    screen.Item.Barcode = barcode.ResponseData;

                    screen.SaveEntity(null);
                    ItemBE stored = new ItemProvider().Get("A");
                    Assert.True(5m == stored.NetPrice2, string.Join("\n", dispatcher.Messages));
                    Assert.Equal(barcode.ResponseData, stored.Barcode);
                    Assert.Equal("A", new ItemBarcodeProvider().GetItemWithBarcode(barcode.ResponseData).KeyId);
                }
            }
            finally
            {
                MessageDispatcher.Dispatcher = previous;
            }
        }

        [Fact]
        public void LabelsArePrintedForTheCheckedLinesOnly()
        {
            using (new SalesDatabase())
            {
                SystemSettings.CurrentUser = new UserBE { Id = 1, IsAdmin = true, Preferences = new Preferences() };
                var screen = new PrintLabelsViewModel(new List<ItemBE> { GlobalVars.GlobalDictionaryItems["A"], GlobalVars.GlobalDictionaryItems["B"] });
                screen.IsFixedNumberPrint = false;
                Assert.Equal(true, screen.GridHeaderIsChecked);

                LinePrintItem a = screen.ListPrintItems.Single(x => x.ItemKeyId == "A");
                LinePrintItem b = screen.ListPrintItems.Single(x => x.ItemKeyId == "B");
                Assert.False(a.IsNew);
                a.NumCopies = 3;
                b.IsChecked = false;
                Assert.Null(screen.GridHeaderIsChecked);

                List<ItemBE> labels = screen.GetLabels();
                Assert.Equal(3, labels.Count);
                Assert.All(labels, x => Assert.Equal("A", x.KeyId));

                screen.GridHeaderIsChecked = false;
                Assert.Equal(false, screen.GridHeaderIsChecked);
                Assert.Empty(screen.GetLabels());
            }
        }

        [Fact]
        public void ThePriceChangesSetupHandsItsChoiceToTheCostChangesScreen()
        {
            using (new SalesDatabase())
            {
                SystemSettings.CurrentUser = new UserBE { Id = 1, IsAdmin = true, Preferences = new Preferences() };
                var setup = new ItemPriceChangesSetupViewModel();
                int refreshed = 0;
                setup.DocTypesDataChanged += (s, e) => refreshed++;
                setup.SelectedSetupOption = ItemPricesChangesSetupOption.FilterSourceItems;
                Assert.Equal(1, refreshed);
                Assert.All(setup.DocTypes, x => Assert.True(GlobalVars.GlobalListXConfigDocumentsTypes.Single(t => t.Id == x.Id).CanChangeCostPrice()));

                // Documents: some series and types ticked, ranges not reversed.
                foreach (ItemPriceChangesSetupLine serie in setup.DocSeries)
                    serie.IsSelected = false;
                Assert.False(setup.ValidateSeriesAndDocTypes());
                setup.DocNumberFilterMin = 10;
                setup.DocNumberFilterMax = 5;
                Assert.False(setup.ValidateDocNumbersAndDates());
                setup.DocNumberFilterMax = 0;
                Assert.True(setup.ValidateDocNumbersAndDates());

                // Items: a reversed item range is refused.
                setup.InitialItemKey = "B";
                setup.FinalItemKey = "A";
                Assert.False(setup.ValidateItemFilterVars());
                setup.FinalItemKey = "B";
                Assert.True(setup.ValidateItemFilterVars());

                ItemPriceChangesSetupVars vars = setup.SetupVars();
                Assert.Equal(ItemPricesChangesSetupOption.PurchaseDocument, vars.SelectedSetupOption);
                Assert.Empty(vars.SelectedSeriesIds);
                Assert.Equal(setup.DocTypes.Select(x => x.Id), vars.SelectedDocTypesIds);
                Assert.Equal("B", vars.InitialItemKey);

                // No purchase was made, so the cost changes screen opens with no rows.
                var costChanges = new ItemCostChangesViewModel(vars);
                Assert.Empty(costChanges.ItemCostChanges);
            }
        }
    }
}
