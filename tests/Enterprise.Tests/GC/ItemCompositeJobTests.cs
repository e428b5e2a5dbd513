using System.Collections.Generic;
using Enterprise.Tests.Core;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using RalnoRa.ViewModel;
using Xunit;

namespace Enterprise.Tests.GC
{
    /// <summary>
    /// The kit screen of a sale (ItemCompositeViewModel): a component the item screen stores with a
    /// ranged quantity (1 to 3 of item A) takes 2 but refuses 5, both as it is typed and when the
    /// kit is confirmed; a row of a closed kit that is undone takes the definition's quantity again,
    /// per needed component as the screen opened it.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class ItemCompositeJobTests
    {
        [Fact]
        public void ARangedComponentKeepsToItsRange()
        {
            IMessageDispatcher previous = MessageDispatcher.Dispatcher;
            MessageDispatcher.Dispatcher = new PlainMessageDispatcher();
            try
            {
                using (new SalesDatabase())
                {
                    var kit = new ItemBE { KeyId = "K", Description = "Kit", ItemType = (int)ItemType.Composite, CompositeNeededComponents = 1 };
                    kit.CompositeDetails = new List<CompositeDetail>
                    {
                        new CompositeDetail { ComponentKeyId = "A", DetailType = CompositeDetailType.Item, QuantityType = CompositeDetailQuantityType.Ranged, MinRangedQuantity = 1, MaxRangedQuantity = 3, Quantity = 1 }
                    };
                    var screen = new ItemCompositeViewModel(kit, null, null, true);
                    screen.CurrentItemCompositeDetail = screen.CompositeDetails[0];

                    Assert.True(screen.ValidateCurrentDetailQuantity(out string error, 2m), error);
                    Assert.False(screen.ValidateCurrentDetailQuantity(out error, 5m));
                    Assert.Contains("[1-3]", error);
                    Assert.False(screen.FinalValidate().Success);
                }
            }
            finally
            {
                MessageDispatcher.Dispatcher = previous;
            }
        }

        [Fact]
        public void AnUndoneRowTakesItsQuantityPerNeededComponent()
        {
            using (new SalesDatabase())
            {
                var kit = new ItemBE { KeyId = "K", Description = "Kit", ItemType = (int)ItemType.Composite, CompositeNeededComponents = 2, ClosedComposite = true };
                kit.CompositeDetails = new List<CompositeDetail>
                {
                    new CompositeDetail { ComponentKeyId = "1", DetailType = CompositeDetailType.ItemGroup, QuantityType = CompositeDetailQuantityType.Fixed, Quantity = 6 }
                };
                var screen = new ItemCompositeViewModel(kit, null, null, true);
                Assert.Equal(3m, screen.CompositeDetails[0].Quantity);
                screen.CurrentItemCompositeDetail = screen.CompositeDetails[0];
                screen.DeleteCurrentDetail();

                Assert.Equal(3m, screen.CompositeDetails[0].Quantity);
                Assert.NotSame(screen.Item.CompositeDetails[0], screen.CompositeDetails[0]);
            }
        }
    }
}
