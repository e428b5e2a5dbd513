using System;
using System.Linq;
using Enterprise.Tests.Core;
using RalnoRa.Business;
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
    /// The treasury headings screen (AccountHeadingViewModel on AccountHeadingPresenter): a new
    /// heading saved, then, once a movement is entered under it, the screen refuses to delete it.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class AccountHeadingJobTests
    {
        [Fact]
        public void AHeadingIsSavedAndKeptOnceUsed()
        {
            IMessageDispatcher previous = MessageDispatcher.Dispatcher;
            var dispatcher = new PlainMessageDispatcher();
            MessageDispatcher.Dispatcher = dispatcher;
            try
            {
                using (new SalesDatabase())
                {
                    SystemSettings.CurrentUser = new UserBE { Id = 1, IsAdmin = true, Preferences = new Preferences { ShowInfoMessages = true } };
                    var screen = new AccountHeadingViewModel();
                    screen.NewEntity(null);
                    int id = screen.AccountHeading.Id;
                    screen.AccountHeading.Name = "Rent";
                    screen.AccountHeading.Description = "Office rent";
                    screen.SaveEntity(null);
                    Assert.True(new AccountHeadingBO().GetAllAccountHeadings().Any(x => x.Id == id && x.Name == "Rent"), id + ": " + string.Join("\n", dispatcher.Messages));

                    new BusinessAccountProvider().Save(new BusinessAccount { Id = 1, Name = "Bank", Description = "Bank", CreditorSchemeId = "" }, true);
                    GlobalVars.LoadListBusinessAccount();
                    Assert.True(new BusinessAccountLedgerPresenter().Save(new BusinessAccountLedgerBE
                    {
                        BusinessAccountId = 1, AccountHeadingId = id, Amount = 50m, BalanceType = BalanceTypes.debit, Comments = "March rent",
                        CreationDate = new DateTime(2026, 3, 1), PaymentDate = new DateTime(2026, 3, 1), IsManual = true, PaymentTypeId = 2, EntityKeyId = string.Empty, DocReferences = string.Empty
                    }, true));

                    var other = new AccountHeadingViewModel { AccountHeading = new AccountHeadingPresenter().GetAccountHeading(id) };
                    other.DeleteEntity(null);
                    Assert.Contains(new AccountHeadingBO().GetAllAccountHeadings(), x => x.Id == id);
                    Assert.Contains(dispatcher.Messages, x => x.Contains("34188"));
                }
            }
            finally
            {
                MessageDispatcher.Dispatcher = previous;
            }
        }
    }
}
