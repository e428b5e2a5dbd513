using System.Linq;
using Enterprise.Tests.Core;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using Xunit;

namespace Enterprise.Tests.GC
{
    /// <summary>
    /// The points discount tiers (PointsConfigDiscountViewModel): tiers are stored sorted by points;
    /// a tier whose discount does not rise with its points is refused; saving the points of a
    /// stored tier changes its discount.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class PointsDiscountTierJobTests
    {
        [Fact]
        public void DiscountsMustRiseWithThePoints()
        {
            IMessageDispatcher previous = MessageDispatcher.Dispatcher;
            MessageDispatcher.Dispatcher = new PlainMessageDispatcher();
            try
            {
                using (new SalesDatabase())
                {
                    var screen = new PointsConfigDiscountViewModel();
                    Add(screen, 300, 15);
                    Add(screen, 100, 5);
                    Assert.False(Add(screen, 200, 20));
                    Assert.True(Add(screen, 200, 10));
                    Assert.True(Add(screen, 300, 12));

                    var reopened = new PointsConfigDiscountViewModel();
                    Assert.Equal(new[] { 100m, 200m, 300m }, reopened.ConfigDiscountList.Select(x => x.Points));
                    Assert.Equal(new[] { 5m, 10m, 12m }, reopened.ConfigDiscountList.Select(x => x.Value));
                }
            }
            finally
            {
                MessageDispatcher.Dispatcher = previous;
            }
        }

        private static bool Add(PointsConfigDiscountViewModel screen, decimal points, decimal value)
        {
            screen.Points = points;
            screen.Value = value;
            return screen.SaveConfigDiscount();
        }
    }
}
