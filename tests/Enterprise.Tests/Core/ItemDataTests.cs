using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Utils;
using Xunit;

namespace Enterprise.Tests.Core
{
    /// <summary>
    /// The rules the POS's item screens keep through the core: the group tree (ItemGroupUI), the
    /// complements copied from another item (ItemUI), an EAN-13 code completed (ItemUI,
    /// ItemQuickEditUI) and the card series' ranges (SeriesDiscountUI).
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class ItemDataTests : IDisposable
    {
        private readonly SalesDatabase _db = new SalesDatabase();

        public void Dispose() => _db.Dispose();

        [Fact]
        public void GroupTreeRefusesLoopsAndDeletingGroupsInUse()
        {
            var groups = new ItemGroupProvider(_db.Context);
            groups.Save(new ItemGroupBE { Id = 10, Description = "Food" }, true);
            groups.Save(new ItemGroupBE { Id = 11, IdParent = 10, Description = "Pizzas" }, true);
            groups.Save(new ItemGroupBE { Id = 12, IdParent = 11, Description = "Big pizzas" }, true);

            Assert.False(groups.CheckIfItemGroupIsPossible(10, 12));
            Assert.False(groups.CheckIfItemGroupIsPossible(11, 11));
            Assert.True(groups.CheckIfItemGroupIsPossible(12, 10));

            Assert.False(groups.CanDeleteItemGroup(11));
            Assert.False(groups.CanDeleteItemGroup(1));
            Assert.True(groups.CanDeleteItemGroup(12));
        }

        [Fact]
        public void CopiedComplementsAreAddedOnceAndNeverTheItemItself()
        {
            var complements = new ItemComplementProvider(_db.Context);
            complements.Save(new ItemComplementBE { ItemKeyId = "A", ComplementKeyId = "B", ComplementType = ComplementType.Normal });
            complements.Save(new ItemComplementBE { ItemKeyId = "A", ComplementKeyId = "C", ComplementType = ComplementType.Normal });
            complements.Save(new ItemComplementBE { ItemKeyId = "D", ComplementKeyId = "C", ComplementType = ComplementType.Normal });

            complements.ItemComplementCopy("A", "D");
            complements.ItemComplementCopy("A", "B");

            Assert.Equal(new[] { "B", "C" }, complements.GetAll("D", ComplementType.Normal).Select(x => x.ComplementKeyId).OrderBy(x => x));
            Assert.Equal(new[] { "C" }, complements.GetAll("B", ComplementType.Normal).Select(x => x.ComplementKeyId));
        }

        [Fact]
        public void Ean13CodeIsCompletedWithItsCheckDigitOrKept()
        {
            var barcodes = new ItemBarcodeProvider(_db.Context);
            Assert.Equal("5601234567892", barcodes.GetEAN13Barcode("560123456789"));
            Assert.Equal("5601234567892", barcodes.GetEAN13Barcode("5601234567892"));
            string generated = barcodes.GetEAN13Barcode("ABC");
            Assert.True(BarcodeGenerator.Verify(BarCodeFormat.EAN_13, generated));
        }

        [Fact]
        public void ActiveCardSeriesMayNotShareNumbers()
        {
            List<SeriesDiscountBE> loaded = GlobalVars.GlobalListSeriesDiscount;
            try
            {
                GlobalVars.GlobalListSeriesDiscount = new List<SeriesDiscountBE> { new SeriesDiscountBE { Id = 1, Name = "Gold", StartSerie = 1, EndSerie = 100, Active = true } };
                var series = new SeriesDiscountBO();
                Assert.Equal(2, series.GetNewIdFromGlobalList());

                var silver = new SeriesDiscountBE { Id = 2, Name = "Silver", StartSerie = 50, EndSerie = 150, Active = true };
                Assert.Throws<Exception>(() => series.ValidateSerie(silver));
                silver.Active = false;
                series.ValidateSerie(silver);
                silver.Active = true;
                silver.StartSerie = 101;
                series.ValidateSerie(silver);
                silver.EndSerie = 90;
                Assert.Throws<Exception>(() => series.ValidateSerie(silver));
            }
            finally
            {
                GlobalVars.GlobalListSeriesDiscount = loaded;
            }
        }
    }
}
