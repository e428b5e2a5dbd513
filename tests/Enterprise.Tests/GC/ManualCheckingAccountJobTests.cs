using System;
using System.Linq;
using Enterprise.Tests.Core;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.Utils;
using Xunit;

namespace Enterprise.Tests.GC
{
    /// <summary>
    /// The manual current-account entries screen (ribbon ManualCheckingAccount): an amount that
    /// customer C1 owes, entered on the customer debit type (CCC, as the database gets it) by the
    /// customer's code and saved, moves the customer's balance and is listed again when the screen
    /// is opened anew.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class ManualCheckingAccountJobTests
    {
        [Fact]
        public void AnEntryMadeOnTheScreenIsOwedByTheCustomerAndListed()
        {
            IMessageDispatcher previous = MessageDispatcher.Dispatcher;
            var dispatcher = new PlainMessageDispatcher { Answer = MessageResult.No };
            MessageDispatcher.Dispatcher = dispatcher;
            try
            {
                using (var database = new SalesDatabase())
                {
                    SystemSettings.CurrentUser = new UserBE { Id = 1, IsAdmin = true, Preferences = new Preferences() };
                    UpdateScripts.CreateManualCheckingAccountDocTypes(database.Context);

                    var screen = new ManualCheckingAccountViewModel(0);
                    screen.Type = screen.DocumentTypesList.Single(x => x.KeyId == "CCC").Id;
                    screen.Series = GlobalVars.GlobalListXConfigDocumentsSeries.First(x => !x.Rectifying).Id;
                    screen.AccountId = "C1";
                    screen.Amount = 40m;
                    screen.Observations = "Opening balance";
                    Assert.Equal("Customer", screen.EntityName);
                    screen.SaveEntity(new CommandParameter("save"));

                    Assert.Equal(40m, new CheckingAccountCustomerProvider(database.Context).GetCustomerBalance("C1"));
                    ManualCheckingAccount entry = Assert.Single(new ManualCheckingAccountViewModel(0).ManualCAData);
                    Assert.Equal(new object[] { "C1", 40m, "Opening balance", 1 }, new object[] { entry.EntityId, entry.TotalAmount, entry.Observation, entry.Number });
                }
            }
            finally
            {
                MessageDispatcher.Dispatcher = previous;
            }
        }

        /// <summary>
        /// On the suppliers' screen the supplier's document reference may be typed before the
        /// supplier is chosen: the new entry has no account yet, and the reference is kept.
        /// </summary>
        [Fact]
        public void ASupplierReferenceTypedBeforeTheSupplierIsKept()
        {
            using (var database = new SalesDatabase())
            {
                SystemSettings.CurrentUser = new UserBE { Id = 1, IsAdmin = true, Preferences = new Preferences() };
                UpdateScripts.CreateManualCheckingAccountDocTypes(database.Context);

                var screen = new ManualCheckingAccountViewModel((int)EntityBaseType.Supplier);
                screen.Type = screen.DocumentTypesList.Single(x => x.KeyId == "CCF").Id;
                screen.ExtraDocReference = "FT 2024/17";

                Assert.Equal("FT 2024/17", screen.ExtraDocReference);
            }
        }
    }
}
