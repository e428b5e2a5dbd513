using System.Linq;
using Enterprise.Tests.Core;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.Utils;
using Xunit;

namespace Enterprise.Tests.GC
{
    /// <summary>
    /// A sale made in the back office's sales document screen (SalesDocumentViewModel on
    /// SalesDocumentPresenter), its lines entered as the screen's grid enters them: the customer by
    /// code, two lines priced from the items, saved, and read back in another screen and in the
    /// customer's CRM sales tab (CrmSalesViewModel).
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class SalesDocumentJobTests
    {
        [Fact]
        public void ASaleIsMadePricedSavedAndReadBackThroughItsScreen()
        {
            IMessageDispatcher previous = MessageDispatcher.Dispatcher;
            var dispatcher = new PlainMessageDispatcher();
            MessageDispatcher.Dispatcher = dispatcher;
            try
            {
                using (new SalesDatabase())
                {
                    SystemSettings.CurrentUser = new UserBE { Id = 1, IsAdmin = true, Preferences = new Preferences { ShowInfoMessages = true, AskUpdateConfirmation = true } };
                    var screen = new SalesDocumentViewModel(EDocumentType.Sales);
                    screen.AccountId = "C1";
                    SalesDocumentDetailManager lines = screen.PresenterRetail.SalesManager.DetailManager;
                    foreach (var (item, quantity) in new[] { ("A", 2m), ("B", 1m) })
                    {
                        screen.SelectNewDetail();
                        Assert.True(lines.SetItemID(item), string.Join("\n", dispatcher.Messages));
                        screen.NumericDataRequest = (s, e) => e.Value = quantity;
                        screen.GetNumericValue(new CommandParameter("numericQuantityValue"));
                        Assert.True(lines.ValidateDetail(true), string.Join("\n", dispatcher.Messages));
                        lines.Commit(true, false, true);
                    }
                    var saved = System.Guid.Empty;
                    screen.DocumentFinished += (s, e) => saved = screen.PresenterRetail.CurrentDocument.Guid;
                    screen.SaveDocument(new CommandParameter("save"));
                    Assert.True(saved != System.Guid.Empty, string.Join("\n", dispatcher.Messages));

                    var sale = new SalesDocumentProvider().Get<SalesDocument>(saved);
                    Assert.Equal("C1", sale.Account.KeyId);
                    Assert.Equal(new[] { 20m, 5m }, sale.Details.OrderBy(x => x.ItemKeyId).Select(x => x.TotalAmount));
                    Assert.Equal(25m, sale.TotalAmount);

                    var crmSales = new CrmSalesViewModel(null) { Customer = new EntityProvider().Get("C1") };
                    System.Threading.SpinWait.SpinUntil(() => !crmSales.IsLoading, 10000);
                    Assert.Contains(crmSales.DocumentList, x => x.Guid == saved);

                    var other = new SalesDocumentViewModel(EDocumentType.Sales);
                    other.CurrentDocument = sale;
                    Assert.Equal("C1", other.AccountId);
                    Assert.Equal(new[] { "A", "B" }, other.Details.Where(x => !string.IsNullOrEmpty(x.ItemKeyId)).Select(x => x.ItemKeyId).OrderBy(x => x));
                }
            }
            finally
            {
                MessageDispatcher.Dispatcher = previous;
            }
        }
    }
}
