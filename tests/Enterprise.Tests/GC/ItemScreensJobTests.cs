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
        public void ADocumentLinesQuantityIsSplitIntoBatchesAndWrittenBack()
        {
            using (new SalesDatabase())
            {
                SystemSettings.CurrentUser = new UserBE { Id = 1, IsAdmin = true, Preferences = new Preferences() };
                ItemBE item = GlobalVars.GlobalDictionaryItems["A"].Clone();
                item.BatchType = new BatchType { Id = 1, MovementType = ItemMovementType.Batch };
                var detail = new SalesDocumentDetail { Item = item, ItemKeyId = "A", Quantity = 5m, OriginWarehouse = 1, Guid = System.Guid.NewGuid() };
                var args = new RalnoRa.Business.ItemBatchInfoEventArgs { AllowEdit = true, Details = new List<DocumentDetail> { detail }, StockFlow = StockFlow.EntryStock, DocumentType = EDocumentType.Purchase };

                var batches = new BatchInfoViewModel(args);
                var entries = batches.BatchByDetails.Values.Single();
                Assert.Equal(5m, entries.Single().Quantity);

                // Part of the line in a first batch: the rest goes to a new entry.
                entries[0].ItemBatchId = "L1";
                entries[0].Quantity = 2m;
                Assert.True(batches.CheckQuantity());
                Assert.Equal(2, entries.Count);
                Assert.Equal(3m, entries[1].Quantity);
                Assert.True(entries[1].IsLast);
                Assert.False(batches.CheckQuantity());

                // An entry without a batch is refused; the last entry of a line stays.
                Assert.False(batches.Validate().Success);
                entries[1].ItemBatchId = "L2";
                FunctionResponse valid = batches.Validate();
                Assert.True(valid.Success, valid.GetErrorMessage());

                batches.Save();
                Assert.Equal(new[] { "L1", "L2" }, detail.Batches.Select(x => x.KeyId));
                Assert.Equal(new[] { 2m, 3m }, detail.Batches.Select(x => x.Quantity));

                Assert.True(batches.RemoveBatch(entries[1]));
                Assert.False(batches.RemoveBatch(entries[0]));
            }
        }

        /// <summary>
        /// A batch that expired yesterday, typed on a document line by a user who is no administrator: its batch type
        /// that does not permit expired batches refuses it, one that permits them takes it.
        /// </summary>
        [Fact]
        public void AnExpiredBatchIsRefusedOnlyWhereItsTypeForbidsIt()
        {
            using (new SalesDatabase())
            {
                SystemSettings.CurrentUser = new UserBE { Id = 2, IsAdmin = false, Preferences = new Preferences() };
                foreach (BatchExpirationOption option in new[] { BatchExpirationOption.NotPermit, BatchExpirationOption.Permit })
                {
                    ItemBE item = GlobalVars.GlobalDictionaryItems["A"].Clone();
                    item.BatchType = new BatchType { Id = 90, MovementType = ItemMovementType.Batch, HasExpirationDate = true, ExpirationOption = option };
                    var detail = new SalesDocumentDetail { Item = item, ItemKeyId = "A", Quantity = 2m, OriginWarehouse = 1, Guid = System.Guid.NewGuid() };
                    var batch = new ItemBatchViewModel(StockFlow.EntryStock, detail, EDocumentType.Purchase);
                    batch.ItemBatchId = "L9";
                    batch.ItemBatch.ExpirationDate = System.DateTime.Today.AddDays(-1);
                    Assert.Equal(option == BatchExpirationOption.Permit, batch.Validate().Success);
                }
            }
        }

        [Fact]
        public void PriceRulesOfAnItemsAttributesAreKeptByTheirValues()
        {
            using (new SalesDatabase())
            {
                ItemBE item = GlobalVars.GlobalDictionaryItems["A"].Clone();
                item.AttributeInfo.Attributes = new List<ItemAttribute>
                {
                    new ItemAttribute { Id = 1, Name = "Colour", AskPrice = true },
                    new ItemAttribute { Id = 2, Name = "Size", AskPrice = false }
                };
                var rules = new ItemAttributePriceRulesViewModel(item);
                Assert.Equal(new[] { 1 }, rules.ItemAttributes.Select(x => x.Id));

                rules.ItemAttributes[0].SelectedValueId = 7;
                rules.PurchasePrice = 5m;
                rules.Prices[0] = 12.30m;
                rules.Apply();
                ItemAttributePrices rule = rules.GetItemAttributePrices().Single();
                Assert.Equal(ItemAttributeElement.GetKey(new List<ItemAttributeElement> { new ItemAttributeElement(1, 7) }), rule.AttributesKey);
                Assert.Equal(10m, rule.Price1.NetPrice);
                Assert.Equal(0, rules.ItemAttributes[0].SelectedValueId);

                // The same values again replace their rule.
                rules.ItemAttributes[0].SelectedValueId = 7;
                rules.Prices[0] = 24.60m;
                rules.Apply();
                Assert.Equal(24.60m, rules.GetItemAttributePrices().Single().Price1.TaxIncludedPrice);

                rules.SelectedPriceConfig = rules.PricesConfig.Single();
                Assert.Equal(24.60m, rules.Prices[0]);
                Assert.Equal(7, rules.ItemAttributes[0].SelectedValueId);
                rules.Remove();
                Assert.Empty(rules.GetItemAttributePrices());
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
