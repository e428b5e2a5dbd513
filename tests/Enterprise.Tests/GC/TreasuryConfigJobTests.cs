using Enterprise.Tests.Core;
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using RalnoRa.ViewModel;
using Xunit;

namespace Enterprise.Tests.GC
{
    /// <summary>
    /// The treasury settings screen (TreasuryConfigViewModel): the headings chosen for sales and purchases are saved
    /// and are the ones the cashier's documents post to (XConfigDocumentsTypeExtensions.GetDefaultAccountHeading).
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class TreasuryConfigJobTests
    {
        [Fact]
        public void TheChosenHeadingsAreWhereCashierDocumentsPost()
        {
            IMessageDispatcher previous = MessageDispatcher.Dispatcher;
            MessageDispatcher.Dispatcher = new PlainMessageDispatcher();
            try
            {
                using (new SalesDatabase())
                {
                    SystemSettings.CurrentUser = new UserBE { Id = 1, IsAdmin = true, Preferences = new Preferences() };
                    int sales = AddHeading("Vendas"), purchases = AddHeading("Compras");

                    var screen = new TreasuryConfigViewModel();
                    Assert.Contains(screen.Headings, x => x.Id == purchases);
                    screen.DocumentsSellHeading = sales;
                    screen.DocumentsBuyHeading = purchases;
                    screen.SaveEntity(null);

                    Assert.Equal(sales, new XConfigDocumentsTypesBE { CashierFlow = 1 }.GetDefaultAccountHeading().Id);
                    Assert.Equal(purchases, new XConfigDocumentsTypesBE { CashierFlow = 2 }.GetDefaultAccountHeading().Id);
                    Assert.Equal(purchases, new TreasuryConfigViewModel().DocumentsBuyHeading);
                }
            }
            finally
            {
                MessageDispatcher.Dispatcher = previous;
            }
        }

        private static int AddHeading(string name)
        {
            var headings = new AccountHeadingBO();
            var heading = new AccountHeadingBE { Id = headings.GetNextFreeAccountHeadingId(), Name = name, Description = name };
            headings.DbInsert(heading);
            return heading.Id;
        }
    }
}
