using System.Collections.Generic;
using System.Linq;
using Enterprise.Tests.Core;
using RalnoRa.Entities;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.Utils;
using Xunit;

namespace Enterprise.Tests.GC
{
    /// <summary>
    /// Variant barcode masks (ItemAttributeBarcodeConfigViewModel): a new mask with two attributes,
    /// the second moved first, is stored with its attributes in that order and read back so.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class BarcodeMaskJobTests
    {
        [Fact]
        public void AMaskKeepsItsAttributesInOrder()
        {
            var previous = GlobalVars.GlobalDicItemAttribute;
            var size = new ItemAttribute() { Id = 1, BarcodeDigits = 2 };
            var colour = new ItemAttribute() { Id = 2, BarcodeDigits = 3 };
            GlobalVars.GlobalDicItemAttribute = new Dictionary<int, ItemAttribute>() { { 1, size }, { 2, colour } };
            try
            {
                using (new SalesDatabase())
                {
                    var screen = new ItemAttributeBarcodeConfigViewModel();
                    screen.NewBarcodeMask();
                    screen.SelectedItemAttributeBarcodeMask.Description = "Clothes";
                    screen.SelectedItemAttributeBarcodeMask.ItemKeyLength = 6;
                    screen.ListAttributes.Add(size);
                    screen.ListAttributes.Add(colour);
                    screen.ListAttributeItemMoveUp(colour);
                    screen.SaveBarcodeMask();

                    ItemAttributeBarcodeMask mask = new ItemAttributeBarcodeConfigViewModel().ListBarcodeMasks.Single();
                    Assert.Equal("Clothes", mask.Description);
                    Assert.Equal(new[] { 2, 1 }, mask.Attributes.Select(x => x.Id));
                    Assert.Equal(11, mask.TotalLength);
                }
            }
            finally
            {
                GlobalVars.GlobalDicItemAttribute = previous;
            }
        }
    }
}
