using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Enterprise.Tests.Core;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.Utils;
using Xunit;

namespace Enterprise.Tests.GC
{
    /// <summary>
    /// The covenants' debits (ribbon CovenantsAgreementDebit): customer C1's monthly agreement of two
    /// A, due today, is listed; generated, its invoice is stored with the agreement's line and the
    /// agreement's next date moves a month on.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class CovenantsDebitJobTests
    {
        [Fact]
        public void ADueAgreementGetsItsInvoiceAndMovesToTheNextMonth()
        {
            using (var database = new SalesDatabase())
            {
                var agreement = new CovenantsAgreement
                {
                    Id = Guid.NewGuid(), CustomerCovenantAgreementId = Guid.NewGuid(), Name = "Monthly", Description = "Monthly", EntityKeyId = "C1", DocumentType = 1, DocumentSerie = 1,
                    PeriodicityType = 3, PeriodicityValue = 1, PaymentMode = 1, PriceType = CovenantAgreementPrices.Indifferent, WithTax = true,
                    InitialDate = DateTime.Today.AddMonths(-1), FinalDate = DateTime.Today.AddYears(1), NextDate = DateTime.Today, NextDateOriginal = DateTime.Today,
                    ItemList = new List<CovenantAgreementItem> { new CovenantAgreementItem { ItemKeyId = "A", Description = "A", Quantity = 2, UnitPrice = 10, TaxIncludedPrice = 10 } }
                };
                Assert.True(new CovenantsAgreementPresenter("C1").Save(agreement, true));
                GlobalVars.LoadListEntities();
                IniFile.TerminalConfiguration.DefaultWarehouseId = 1;

                var screen = new CovenantsAgreementDebitViewModel();
                Assert.Single(screen.CovenantAgreements);
                var done = new ManualResetEventSlim();
                screen.ProgressBar += (sender, e) => { if ("WorkCompleted".Equals(sender)) done.Set(); };
                screen.GenerateDebits();
                Assert.True(done.Wait(30000));

                CovenantsAgreement debited = Assert.Single(screen.CovenantAgreements);
                Assert.True(debited.Validate == string.Empty, debited.Validate);
                Assert.Equal(DateTime.Today.AddMonths(1), new CovenantsAgreementPresenter("C1").GetCustomerCovenantAgreements().Single().NextDate.Date);
                Assert.Equal("A", database.Context.ExecuteScalarCommand("SELECT ItemKeyId FROM DocumentsBodys WHERE DocumentTypeId = 1;").ToString());
            }
        }

        /// <summary>
        /// C1's agreement on a template paid in mode 1, with C1's own payment mode 2, is listed for its debit with mode 2.
        /// </summary>
        [Fact]
        public void TheCustomersOwnPaymentModeIsTheOneDebited()
        {
            using (new SalesDatabase())
            {
                var agreement = new CovenantsAgreement
                {
                    Id = Guid.NewGuid(), CustomerCovenantAgreementId = Guid.NewGuid(), Name = "Monthly", Description = "Monthly", EntityKeyId = "C1", DocumentType = 1, DocumentSerie = 1,
                    PeriodicityType = 3, PeriodicityValue = 1, PaymentMode = 1, PriceType = CovenantAgreementPrices.Indifferent, WithTax = true,
                    InitialDate = DateTime.Today.AddMonths(-1), FinalDate = DateTime.Today.AddYears(1), NextDate = DateTime.Today, NextDateOriginal = DateTime.Today,
                    ItemList = new List<CovenantAgreementItem> { new CovenantAgreementItem { ItemKeyId = "A", Description = "A", Quantity = 2, UnitPrice = 10, TaxIncludedPrice = 10 } }
                };
                Assert.True(new CovenantsAgreementPresenter("C1").Save(agreement, true));
                agreement.PaymentMode = 2;
                Assert.True(new CovenantsAgreementProvider().Save(agreement, false, true));
                GlobalVars.LoadListEntities();

                Assert.Equal(2, Assert.Single(new CovenantsAgreementDebitViewModel().CovenantAgreements).PaymentMode);
            }
        }

        /// <summary>An agreement's line is copied with its item and quantity.</summary>
        [Fact]
        public void AnAgreementsLineIsCopied()
        {
            object copy = new CovenantAgreementItem { ItemKeyId = "A", Quantity = 2 }.Clone();
            var line = Assert.IsType<CovenantAgreementItem>(copy);
            Assert.Equal(("A", 2m), (line.ItemKeyId, line.Quantity));
        }
    }
}
