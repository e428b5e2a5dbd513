using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection.Metadata;
using System.Reflection.Metadata.Ecma335;
using System.Reflection.PortableExecutable;
using Enterprise.Tests.Core;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Reports.Model;
using RalnoRa.Utils;
using Xunit;

namespace Enterprise.Tests.GC
{
    /// <summary>
    /// A sale made in the back office's sales document screen (SalesDocumentViewModel on
    /// SalesDocumentPresenter), its lines entered as the screen's grid enters them: the customer by
    /// code, two lines priced from the items, saved, and read back in another screen and in the
    /// customer's CRM sales tab (CrmSalesViewModel); on a new database, as the database gives its
    /// warehouse and document types.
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
                    AddLines(screen, dispatcher, ("A", 2m), ("B", 1m));
                    var saved = Guid.Empty;
                    screen.DocumentFinished += (s, e) => saved = screen.PresenterRetail.CurrentDocument.Guid;
                    screen.SaveDocument(new CommandParameter("save"));
                    Assert.True(saved != Guid.Empty, string.Join("\n", dispatcher.Messages));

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

        /// <summary>
        /// A sale saved in the screen on MariaDB (through the core's SalesDocumentManager, as the POS's split bill saves)
        /// is closed when it is issued: the customer's account entry is registered that day, and the ribbon's "Issued
        /// sales" (IssuedSalesReport, opened as its button opens it), which lists the documents by their close date, lists
        /// it among today's.
        /// </summary>
        [Fact]
        public void ASaleSavedInTheScreenIsListedInTheIssuedSalesOfTheDay()
        {
            if (!SalesDatabase.MySqlConfigured())
                return;
            IMessageDispatcher previous = MessageDispatcher.Dispatcher;
            var dispatcher = new PlainMessageDispatcher();
            MessageDispatcher.Dispatcher = dispatcher;
            try
            {
                using (var database = new SalesDatabase(DatabaseType.MySql))
                {
                    SystemSettings.CurrentUser = new UserBE { Id = 1, IsAdmin = true, Preferences = new Preferences { ShowInfoMessages = true, AskUpdateConfirmation = true } };
                    var screen = new SalesDocumentViewModel(EDocumentType.Sales);
                    screen.AccountId = "C1";
                    AddLines(screen, dispatcher, ("A", 2m));
                    var saved = Guid.Empty;
                    screen.DocumentFinished += (s, e) => saved = screen.PresenterRetail.CurrentDocument.Guid;
                    screen.SaveDocument(new CommandParameter("save"));
                    Assert.True(saved != Guid.Empty, string.Join("\n", dispatcher.Messages));
                    var sale = new SalesDocumentProvider().Get<SalesDocument>(saved);

                    object registered = database.Context.ExecuteScalarCommand("SELECT RegisterDate FROM CheckingAccountCustomers WHERE DocumentTypeId = @p_type AND DocNumber = @p_number;",
                        database.Context.CreateParameter("@p_type", sale.Type), database.Context.CreateParameter("@p_number", sale.Number));
                    Assert.Equal(DateTime.Today, Convert.ToDateTime(registered).Date);
                    var viewModel = new ReportViewModel(typeof(IssuedSalesReport), EDocumentType.SalesDocument);
                    var report = (IssuedSalesReport)viewModel.BaseModel;
                    using (var refreshed = new System.Threading.ManualResetEventSlim())
                    {
                        report.ReportRefreshed += (s, e) => refreshed.Set();
                        viewModel.Refresh(null);
                        Assert.True(refreshed.Wait(TimeSpan.FromSeconds(30)));
                    }
                    Assert.Equal(new[] { $"FT 1/{sale.Number} C1 20.00" }, report.Values.Cast<IssuedDocumentData>().Select(x => $"{x.DocTypeKeyId} {x.SerieId}/{x.Number} {x.EntityKeyId} {x.Total:0.00}"));
                }
            }
            finally
            {
                MessageDispatcher.Dispatcher = previous;
            }
        }

        /// <summary>
        /// A cash invoice-receipt (FR) saved in the screen with no payment chosen: the save asks for the payment
        /// (SalesDocumentPresenter.DocumentPaymentDetailsRequest), which 022's SalesDocumentView answers with its payment
        /// dialog, joined as PointOfSaleView joins it (with the status reason and reference requests); the dialog is
        /// answered with cash for the total, and the invoice is saved with that payment.
        /// </summary>
        [Fact]
        public void ACashInvoiceIsSavedWithThePaymentTheScreenAsksFor()
        {
            Assert.Equal(new[] { "DocumentPaymentDetailsRequest", "DocumentReferenceDetailsRequest", "DocumentStatusReasonRequest" }, RequestsTheViewJoins());
            IMessageDispatcher previous = MessageDispatcher.Dispatcher;
            var dispatcher = new PlainMessageDispatcher();
            MessageDispatcher.Dispatcher = dispatcher;
            try
            {
                using (var database = new SalesDatabase())
                {
                    SystemSettings.CurrentUser = new UserBE { Id = 1, Name = "Administrador", IsAdmin = true, Preferences = new Preferences { ShowInfoMessages = true, AskUpdateConfirmation = true } };
                    // The cashier that takes the cash, opened by the first sale.
                    new BusinessAccountProvider().Save(new BusinessAccount
                    {
                        Id = 1, Name = "Cashier 1", Description = "Cashier 1", CreditorSchemeId = "", Type = (int)BusinessAccountType.Cashier, CashierControl = (int)CashierControl.AutomaticOpening
                    }, true);
                    GlobalVars.LoadListBusinessAccount();
                    var screen = new SalesDocumentViewModel(EDocumentType.Sales, "FR");
                    screen.AccountId = "C1";
                    AddLines(screen, dispatcher, ("A", 1m), ("B", 1m));
                    PayInCashAsTheViewAsks(screen);
                    var saved = Guid.Empty;
                    screen.DocumentFinished += (s, e) => saved = screen.PresenterRetail.CurrentDocument.Guid;
                    screen.SaveDocument(new CommandParameter("save"));
                    Assert.True(saved != Guid.Empty, string.Join("\n", dispatcher.Messages));

                    var sale = new SalesDocumentProvider().Get<SalesDocument>(saved);
                    Assert.Equal("FR", sale.TypeEntity.KeyId);
                    var payments = database.Context.GetDataTable("SELECT PaymentTypeId, Total FROM InvoicePaymentDetails WHERE DocumentTypeId = @p_type AND InvoiceNumber = @p_number;",
                        database.Context.CreateParameter("@p_type", sale.Type), database.Context.CreateParameter("@p_number", sale.Number));
                    Assert.Equal(new[] { "1 15.00" }, payments.Rows.Cast<System.Data.DataRow>().Select(x => $"{x["PaymentTypeId"]} {Convert.ToDecimal(x["Total"]):0.00}"));
                }
            }
            finally
            {
                MessageDispatcher.Dispatcher = previous;
            }
        }

        /// <summary>
        /// The purchases screen as the ribbon's button opens it (MainWindowViewModel.ShowPurchaseDocument) on a new
        /// database: it opens on the supplier invoice (FTF) the database has, and a purchase of two of A from a supplier
        /// is entered and saved on it, paid in cash.
        /// </summary>
        [Fact]
        public void APurchaseIsEnteredOnTheScreenOfANewDatabase()
        {
            IMessageDispatcher previous = MessageDispatcher.Dispatcher;
            var dispatcher = new PlainMessageDispatcher();
            MessageDispatcher.Dispatcher = dispatcher;
            try
            {
                using (new SalesDatabase())
                {
                    SystemSettings.CurrentUser = new UserBE { Id = 1, IsAdmin = true, Preferences = new Preferences { ShowInfoMessages = true, AskUpdateConfirmation = true } };
                    new EntityProvider().Save(new Entity { KeyId = "S1", Name = "Supplier", Vat = "987654321", TypeHolder = EntityTypes.SUPPLIER.ToString() }, true);
                    var screen = new SalesDocumentViewModel(EDocumentType.Purchase);
                    Assert.Equal("FTF", screen.PresenterRetail.CurrentDocument.TypeEntity.KeyId);
                    screen.AccountId = "S1";
                    AddLines(screen, dispatcher, ("A", 2m));
                    var saved = Guid.Empty;
                    screen.DocumentFinished += (s, e) => saved = screen.PresenterRetail.CurrentDocument.Guid;
                    PayInCashAsTheViewAsks(screen);
                    screen.SaveDocument(new CommandParameter("save"));
                    Assert.True(saved != Guid.Empty, string.Join("\n", dispatcher.Messages));
                    var purchase = new SalesDocumentProvider().Get<SalesDocument>(saved);
                    Assert.Equal(new[] { "S1", "FTF" }, new[] { purchase.Account.KeyId, purchase.TypeEntity.KeyId });
                }
            }
            finally
            {
                MessageDispatcher.Dispatcher = previous;
            }
        }

        /// <summary>
        /// A purchase's shipment cost spread by value over its lines as the distribute costs wizard spreads it
        /// (DistributeCostsDetailsObject, filled as DistributeCostsWizardManager fills it): lines whose net amounts add up
        /// to nothing keep their costs.
        /// </summary>
        [Fact]
        public void AShipmentCostSpreadByValueOverLinesWithoutNetAmountLeavesTheirCosts()
        {
            using (new SalesDatabase())
            {
                var details = new RalnoRa.GC.Views.DistributeCostsDetailsObject(new RalnoRa.GC.Views.Wizard.WizardBarItem("distributeByDetails"));
                details.SelectedOption = RalnoRa.GC.Core.Model.DistributeCostsWizardOption.ShipmentCost;
                details.AllDetails = new System.Collections.ObjectModel.ObservableCollection<SalesDocumentDetail> { new SalesDocumentDetail { Quantity = 1m }, new SalesDocumentDetail { Quantity = 2m } };
                details.TotalCost = 10m;
                details.DistributeCostsSettings = new DistributeCostsSettings { DistributeCostsOption = 0 };
                Assert.Equal(new[] { 0m, 0m }, details.AllDetails.Select(x => x.ExtraCost));
            }
        }

        /// <summary>
        /// A document with a bundle line and its child, duplicated as the screen duplicates it (Clone with lines and new
        /// Guids): the copy's child points at the copy's bundle line and the original's child still at the original's.
        /// </summary>
        [Fact]
        public void DuplicatingADocumentWithABundleLeavesTheOriginalsChildOnItsBundle()
        {
            var bundle = new SalesDocumentDetail { Guid = Guid.NewGuid(), Item = new ItemBE { ItemType = (int)ItemTypeEnum.BundleRelationship } };
            var child = new SalesDocumentDetail { Guid = Guid.NewGuid(), ParentGuid = bundle.Guid, Item = new ItemBE { ItemType = (int)ItemTypeEnum.BundleChildren } };
            var original = new SalesDocument();
            original.Details.Add(bundle);
            original.Details.Add(child);

            ItemTransactionDocument duplicate = original.Clone(true, true, false);

            Assert.Equal(bundle.Guid, child.ParentGuid);
            Assert.Equal(duplicate.Details[0].Guid, duplicate.Details[1].ParentGuid);
        }

        /// <summary>
        /// The payment request answered as SalesDocumentView's handler answers it: the payment dialog on the screen's
        /// document, where cashier 1 and cash (payment type 1) are chosen, which fills in what is missing, and confirmed.
        /// </summary>
        private static void PayInCashAsTheViewAsks(SalesDocumentViewModel screen)
        {
            screen.PresenterRetail.DocumentPaymentDetailsRequest += (s, e) =>
            {
                var payment = new PaymentDetailsViewModel(screen.Model) { SelectedCurrency = screen.Model.Currency, PhoneNumber = screen.Model.Entity.MobilePhone1 };
                payment.CashierAccountId = 1;
                payment.PaymentDetail = payment.PaymentDetailsList.Single(x => x.PaymentTypeId == 1);
                payment.PaymentDetail.Total = payment.Missing;
                e.Handled = true;
                e.PaymentDetails = payment.PaymentDetailsList;
                e.ViewModel = payment;
            };
        }

        /// <summary>
        /// The presenter's requests that 022's SalesDocumentView joins (its code stores a handler in them), read from
        /// the back office's assembly, which Mono cannot load.
        /// </summary>
        private static List<string> RequestsTheViewJoins()
        {
            var joined = new List<string>();
            using (var stream = File.OpenRead(RibbonScreensJobTests.BackOfficeAssembly()))
            using (var pe = new PEReader(stream))
            {
                MetadataReader metadata = pe.GetMetadataReader();
                TypeDefinition view = metadata.TypeDefinitions.Select(metadata.GetTypeDefinition)
                    .Single(t => metadata.GetString(t.Namespace) == "RalnoRa.GC.Views" && metadata.GetString(t.Name) == "SalesDocumentView");
                foreach (MethodDefinition method in view.GetMethods().Select(metadata.GetMethodDefinition).Where(m => m.RelativeVirtualAddress != 0))
                {
                    byte[] il = pe.GetMethodBody(method.RelativeVirtualAddress).GetILBytes();
                    // stfld (0x7D) of a member reference (token table 0x0A) of the presenter
                    for (int i = 0; i + 4 < il.Length; i++)
                    {
                        int row = il[i + 1] | il[i + 2] << 8 | il[i + 3] << 16;
                        if (il[i] != 0x7D || il[i + 4] != 0x0A || row == 0 || row > metadata.GetTableRowCount(TableIndex.MemberRef))
                            continue;
                        MemberReference field = metadata.GetMemberReference(MetadataTokens.MemberReferenceHandle(row));
                        if (field.Parent.Kind == HandleKind.TypeReference && metadata.GetString(metadata.GetTypeReference((TypeReferenceHandle)field.Parent).Name) == nameof(SalesDocumentPresenter))
                            joined.Add(metadata.GetString(field.Name));
                    }
                }
            }
            return joined.Distinct().OrderBy(x => x).ToList();
        }

        /// <summary>The lines entered as the screen's grid enters them: the item's code, then the quantity.</summary>
        private static void AddLines(SalesDocumentViewModel screen, PlainMessageDispatcher dispatcher, params (string item, decimal quantity)[] lines)
        {
            SalesDocumentDetailManager details = screen.PresenterRetail.SalesManager.DetailManager;
            foreach (var (item, quantity) in lines)
            {
                screen.SelectNewDetail();
                Assert.True(details.SetItemID(item), string.Join("\n", dispatcher.Messages));
                screen.NumericDataRequest = (s, e) => e.Value = quantity;
                screen.GetNumericValue(new CommandParameter("numericQuantityValue"));
                Assert.True(details.ValidateDetail(true), string.Join("\n", dispatcher.Messages));
                details.Commit(true, false, true);
            }
        }
    }
}
