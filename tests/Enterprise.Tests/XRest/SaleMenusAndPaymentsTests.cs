using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Enterprise.Tests.Core;
using RalnoRa.Business;
using RalnoRa.Business.Brazil.Tef;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Entities.Brazil.TEF.TefGeneric;
using RalnoRa.PosDevices.Brazil.Tef;
using RalnoRa.Utils;
using Xunit;

namespace Enterprise.Tests.XRest
{
    /// <summary>
    /// What the POS's order entry and payments rest on, on a SQLite sales database: a menu's price
    /// shared among its lines (outside Brazil) and a menu copied for more menus, the cancellation
    /// reasons, reservations, pizza prices, the last cash movement, the digital archive, who
    /// receives documents electronically, which payments go through the TEF and how SiTef menus read,
    /// the Guita account the back office reads.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class SaleMenusAndPaymentsTests : IDisposable
    {
        private readonly SalesDatabase _db = new SalesDatabase();

        public void Dispose() => _db.Dispose();

        private static MenuCompositionBE Line(string menuId, string itemId, int order, int quantity, decimal price)
        {
            return new MenuCompositionBE { MenuId = menuId, ItemId = itemId, ItemOrder = order, MenuQuantity = quantity, ItemPrice = price };
        }

        private static T WithItems<T>(bool brazil, Func<T> test)
        {
            var items = GlobalVars.GlobalDictionaryItems;
            bool isBrazil = GlobalVars.GlobalIsBrazil;
            try
            {
                GlobalVars.GlobalIsBrazil = brazil;
                GlobalVars.GlobalDictionaryItems = new Dictionary<string, ItemBE>(StringComparer.InvariantCultureIgnoreCase)
                {
                    ["M"] = new ItemBE { KeyId = "M", ItemType = 4, RetailPrice1 = 10m },
                    ["BURGER"] = new ItemBE { KeyId = "BURGER", ItemType = 0, RetailPrice1 = 6m },
                    ["DRINK"] = new ItemBE { KeyId = "DRINK", ItemType = 0, RetailPrice1 = 2m },
                    ["SAUCE"] = new ItemBE { KeyId = "SAUCE", ItemType = (int)ItemType.Complement, RetailPrice1 = 0m }
                };
                return test();
            }
            finally
            {
                GlobalVars.GlobalDictionaryItems = items;
                GlobalVars.GlobalIsBrazil = isBrazil;
            }
        }

        [Fact]
        public void MenuPriceIsSharedAmongItsLinesByTheirOwnPrices()
        {
            var menu = WithItems(false, () =>
            {
                var lines = new List<MenuCompositionBE>
                {
                    Line("M", "M", 3, 2, 10m),
                    Line("M", "BURGER", 3, 2, 0m),
                    Line("M", "DRINK", 3, 2, 0.50m),
                    Line("M", "SAUCE", 3, 2, 0m)
                };
                new DocumentBodyBO(_db.Context).ProcessMenu(lines);
                return lines;
            });

            // Two menus of 10.00: 20.00 shared 12:4 by the items' own prices (6 and 2, two of each),
            // the drink keeping its 0.50 supplement; the menu line itself charges nothing.
            Assert.Equal(0m, menu[0].ItemPrice);
            Assert.Equal(10m, menu[0].OriginalRetailPrice);
            Assert.Equal(7.50m, menu[1].ItemPrice);
            Assert.Equal(3.00m, menu[2].ItemPrice);
            Assert.Equal(0.50m, menu[2].OriginalRetailPrice);
            Assert.Equal(0m, menu[3].ItemPrice);
            Assert.Equal(6m, menu[1].RealItemPrice);
            Assert.Equal(21.00m, menu.Sum(x => x.ItemPrice * x.MenuQuantity));
        }

        [Fact]
        public void InBrazilTheMenuLineKeepsTheMenuPrice()
        {
            var menu = WithItems(true, () =>
            {
                var lines = new List<MenuCompositionBE> { Line("M", "M", 3, 1, 10m), Line("M", "BURGER", 3, 1, 0m), Line("M", "DRINK", 3, 1, 0.50m) };
                new DocumentBodyBO(_db.Context).ProcessMenu(lines);
                return lines;
            });

            Assert.Equal(10m, menu[0].ItemPrice);
            Assert.Equal(0m, menu[1].ItemPrice);
            Assert.Equal(0.50m, menu[2].ItemPrice);
        }

        [Fact]
        public void MenuOnATableIsCopiedForMoreMenus()
        {
            var header = new DocumentBodyBE { Guid = Guid.NewGuid(), SaleZoneAreaObjectId = 7, ItemKeyId = "M", ItemType = 4, SortLevel = 3, Quantity = 1, RetailPrice = 0m, EntityKeyId = "0", CurrencyId = 1, CurrencyRate = 1, SessionDate = DateTime.Today };
            var burger = new DocumentBodyBE { Guid = Guid.NewGuid(), ParentGuid = header.Guid, SaleZoneAreaObjectId = 7, ItemKeyId = "A", ItemType = 0, SortLevel = 3, Quantity = 1, RetailPrice = 7.5m, EntityKeyId = "0", CurrencyId = 1, CurrencyRate = 1, SessionDate = DateTime.Today };
            var drink = new DocumentBodyBE { Guid = Guid.NewGuid(), ParentGuid = header.Guid, SaleZoneAreaObjectId = 7, ItemKeyId = "B", ItemType = 0, SortLevel = 3, Quantity = 2, RetailPrice = 1.25m, EntityKeyId = "0", CurrencyId = 1, CurrencyRate = 1, SessionDate = DateTime.Today };
            var provider = new SalesDocumentProvider(_db.Context);
            foreach (var line in new[] { header, burger, drink })
                provider.DocumentBodyInsert(line, "TmpDocumentsTables");

            var bodies = new DocumentBodyBO(_db.Context);
            List<DocumentBodyBE> onTable = bodies.GetMenuItemsForSortLevel(3, 7, true);
            Assert.Equal(3, onTable.Count);
            Assert.Empty(bodies.GetMenuItemsForSortLevel(3, 8, true));

            var saved = new Dictionary<Guid, MenuAuxiliaryData> { [drink.Guid] = new MenuAuxiliaryData { Guid = drink.Guid, TableId = 7 } };
            saved[drink.Guid].Price.TaxIncludedPrice = 0.5m;
            List<DocumentBodyBE> copy = bodies.GetMenuCopy(3, 7, 5, 2m, null, saved);

            Assert.Equal(3, copy.Count);
            DocumentBodyBE copiedHeader = copy[0];
            Assert.Equal("M", copiedHeader.ItemKeyId);
            Assert.Equal(2m, copiedHeader.Quantity);
            Assert.True(copy.All(x => x.SortLevel > 3 && x.SortLevel == copiedHeader.SortLevel));
            Assert.True(copy.All(x => x.Guid != header.Guid && x.Guid != burger.Guid && x.Guid != drink.Guid));
            Assert.True(copy.Skip(1).All(x => x.ParentGuid == copiedHeader.Guid));
            Assert.Equal(4m, copy.Single(x => x.ItemKeyId == "B").Quantity);
            Assert.Equal(0.5m, copy.Single(x => x.ItemKeyId == "B").OriginalRetailPrice);
            Assert.Equal(7.5m, copy.Single(x => x.ItemKeyId == "A").OriginalRetailPrice);
            Assert.True(copy.All(x => x.CreationUserId == 5 && x.SaleZoneAreaObjectId == 7));
        }

        /// <summary>
        /// Items A and B added to an order as the sale panel adds them (DocumentControllerBO): B's line is found by its
        /// sort key among the order's lines, not only among A's.
        /// </summary>
        [Fact]
        public void LineOfTheSecondItemIsFoundByItsSortKey()
        {
            var order = new DocumentControllerBO();
            var bodies = new DocumentBodyBO(_db.Context);
            foreach (string item in new[] { "A", "B" })
            {
                DocumentBodyBE line = bodies.GetDocumentBody(1, GlobalVars.GlobalDictionaryItems[item], 1m, GlobalVars.GlobalDictionaryItems[item].RetailPrice1, GlobalVars.GlobalEmployeeNumber);
                line.SortLevel = 1;
                order.AddDocumentBody(line, bodies);
            }

            DocumentBodyBE b = order.GetList().Single(x => x.ItemKeyId == "B");
            Assert.Same(Assert.Single(b.ChildList), order.GetMainItemBodyWithSortKey(order.GetList(), b.SortKey));
        }

        [Fact]
        public void CancellationReasonIsKeptAndMayGoWhileNoLineUsesIt()
        {
            var reasons = new ReasonsCancellationProvider(_db.Context);
            int before = reasons.GetAll().Count;
            reasons.Insert(new ReasonsCancellationBE { Description = "Wrong item" });
            ReasonsCancellationBE reason = reasons.GetAll().Single(x => x.Description == "Wrong item");
            Assert.Equal(before + 1, reasons.GetAll().Count);
            Assert.True(reasons.VerifyDocumentsDeleted(reason.Id));

            new SalesDocumentProvider(_db.Context).DocumentBodyInsert(new DocumentBodyBE
            {
                Guid = Guid.NewGuid(), ItemKeyId = "A", Quantity = -1, RetailPrice = 10, ReasonsCancellation = reason.Id, EntityKeyId = "0", CurrencyId = 1, CurrencyRate = 1, SessionDate = DateTime.Today
            }, "DocumentsBodys");
            Assert.False(reasons.VerifyDocumentsDeleted(reason.Id));
        }

        [Fact]
        public void ReservationsAreListedAndRemoved()
        {
            var reservations = new ReservationProvider(_db.Context);
            DateTime day = DateTime.Today.AddDays(2);
            Assert.True(reservations.Save(new ReservationBE(day, day.AddHours(20), day.AddHours(22), 4, 1, 6, "Birthday"), true));
            ReservationBE saved = reservations.GetAll().Single(x => x.Observations == "Birthday");
            Assert.Equal(4, saved.TableNumber);
            Assert.Single(reservations.GetAll(day));
            Assert.Empty(reservations.GetAll(day.AddDays(1)));

            Assert.True(reservations.Delete(saved));
            Assert.Empty(reservations.GetAll());
        }

        [Fact]
        public void PizzasAnIngredientIsInAndItsPriceThere()
        {
            _db.Context.ExecuteCommand("INSERT INTO PizzaConfig (Id, ItemKeyId) VALUES (1, 'A');");
            _db.Context.ExecuteCommand("INSERT INTO PizzaConfigItem (PizzaConfigId, ItemKeyId, ItemDescription, Description, Price, Type) VALUES (1, 'B', 'Item B', 'Cheese', 1.5, 1);");
            var items = new ItemProvider(_db.Context);

            System.Data.DataTable related = items.GetRelatedPizza("B");
            Assert.Equal(1, related.Rows.Count);
            Assert.Equal("A", related.Rows[0]["KeyId"].ToString());
            Assert.Equal("Item A", related.Rows[0]["Description"].ToString());
            int configItemId = Convert.ToInt32(related.Rows[0]["Id"]);

            items.UpdatePizzaConfigItemPrice(configItemId, 2.25m);
            items.UpdatePizzaConfigItemDescription(configItemId, "Item B (extra)");
            related = items.GetRelatedPizza("B");
            Assert.Equal(2.25m, Convert.ToDecimal(related.Rows[0]["Price"]));
            Assert.Equal("Item B (extra)", related.Rows[0]["ItemDescription"].ToString());
        }

        [Fact]
        public void PizzaPricesStayWhenOnlyTheIngredientsDescriptionChanges()
        {
            _db.Context.ExecuteCommand("INSERT INTO PizzaConfig (Id, ItemKeyId) VALUES (1, 'A');");
            _db.Context.ExecuteCommand("INSERT INTO PizzaConfigItem (PizzaConfigId, ItemKeyId, ItemDescription, Description, Price, Type) VALUES (1, 'B', 'Item B', 'Cheese', 1.5, 1);");
            var items = new ItemProvider(_db.Context);

            items.UpdatePizzaItem(new ItemBE { KeyId = "B", Description = "Item B (new)", RetailPrice1 = 5m }, new ItemBE { KeyId = "B", Description = "Item B", RetailPrice1 = 5m });
            System.Data.DataTable related = items.GetRelatedPizza("B");
            Assert.Equal(1.5m, Convert.ToDecimal(related.Rows[0]["Price"]));
            Assert.Equal("Item B (new)", related.Rows[0]["ItemDescription"].ToString());
        }

        /// <summary>A pizza's rules are copied with its item and number of flavours.</summary>
        [Fact]
        public void PizzaRulesAreCopied()
        {
            object copy = new PizzaConfigBE { ItemKeyId = "A", NumberItems = 2 }.Clone();
            var rules = Assert.IsType<PizzaConfigBE>(copy);
            Assert.Equal(("A", 2), (rules.ItemKeyId, rules.NumberItems));
        }

        [Fact]
        public void LastCashMovementOfACashier()
        {
            var ledger = new BusinessAccountLedgerProvider(_db.Context);
            Assert.Null(ledger.GetLastCxMovement(9));
            ledger.Save(new BusinessAccountLedgerBE { BusinessAccountId = 9, MovementType = CashierMovementType.Opening, Amount = 50, CreationDate = DateTime.Now.AddHours(-2), EntityKeyId = "0", Comments = "", DocReferences = "" }, true);
            ledger.Save(new BusinessAccountLedgerBE { BusinessAccountId = 9, MovementType = CashierMovementType.Outlet, Amount = -10, CreationDate = DateTime.Now.AddHours(-1), EntityKeyId = "0", Comments = "", DocReferences = "" }, true);
            ledger.Save(new BusinessAccountLedgerBE { BusinessAccountId = 9, MovementType = CashierMovementType.sales, Amount = 30, CreationDate = DateTime.Now, EntityKeyId = "0", Comments = "", DocReferences = "" }, true);

            BusinessAccountLedgerBE last = ledger.GetLastCxMovement(9);
            Assert.NotNull(last);
            Assert.Equal(CashierMovementType.Outlet, last.MovementType);
        }

        [Fact]
        public void DocumentGoesToTheCustomersArchiveFolder()
        {
            var archive = new DigitalArchiveManager(_db.Context);
            DigitalArchiveDirectory folder = archive.GetFolder<Entity>("Entidades/C1/Documents/EInvoicing", "C1");
            Assert.Equal("Entidades/C1/Documents/EInvoicing", folder.Path);
            Assert.Equal(folder.Id, archive.GetFolder<Entity>("Entidades/C1/Documents/EInvoicing", "C1").Id);

            string file = Path.Combine(Path.GetTempPath(), "ft-" + Guid.NewGuid().ToString("N") + ".pdf");
            File.WriteAllBytes(file, new byte[] { 1, 2, 3 });
            DigitalArchive saved = archive.SaveDocument(file, folder, true);
            Assert.NotNull(saved);
            Assert.False(File.Exists(file));

            List<DigitalArchive> files = new DigitalArchiveProvider(_db.Context).GetAllFilesFromFolderAndSubfolders(typeof(Entity), 0, 0, "C1", "");
            Assert.Single(files);
            Assert.Equal(new byte[] { 1, 2, 3 }, files[0].Content);
        }

        [Fact]
        public void WhoReceivesDocumentsElectronically()
        {
            var invoice = GlobalVars.GlobalListXConfigDocumentsTypes.First(x => x.IsFiscalSaleDocument(true));
            var publicEntity = new Entity { KeyId = "P1", HoldingTaxType = (int)HoldingTaxTypes.Public, FEAPBroker = 2, Vat = "600000000" };
            var electronic = new Entity { KeyId = "E1", ElectronicInvoice = true, ContactEmail = "buyer@example.com" };
            var plain = new Entity { KeyId = "N1" };

            Assert.True(EInvoicingManager.IsElectronicInvoiceToPublicEntity(publicEntity, invoice));
            Assert.False(EInvoicingManager.IsElectronicInvoiceToPrivateEntity(publicEntity, invoice));
            Assert.True(EInvoicingManager.IsElectronicInvoiceToPrivateEntity(electronic, invoice));
            Assert.False(EInvoicingManager.IsElectronicInvoiceToPublicEntity(plain, invoice));
            Assert.False(EInvoicingManager.IsElectronicInvoiceToPrivateEntity(plain, invoice));

            EInvoicingConfig config = GlobalVars.GlobalEInvoicingConfig;
            try
            {
                var manager = new EInvoicingManager(_db.Context);
                XConfigDocumentsSeriesBE series = GlobalVars.GlobalListXConfigDocumentsSeries.First();

                GlobalVars.GlobalEInvoicingConfig = new EInvoicingConfig { SendEmail = false };
                Assert.False(manager.IsValidDocumentConfig(electronic, ref series, invoice).Success);

                GlobalVars.GlobalEInvoicingConfig = new EInvoicingConfig { SendEmail = false, SendSMS = true };
                Assert.False(manager.IsValidDocumentConfig(electronic, ref series, invoice).Success);

                GlobalVars.GlobalEInvoicingConfig = new EInvoicingConfig { SendEmail = true };
                Assert.True(manager.IsValidDocumentConfig(electronic, ref series, invoice).Success);
                Assert.False(manager.IsValidDocumentConfig(new Entity { HoldingTaxType = (int)HoldingTaxTypes.Public, FEAPBroker = 2 }, ref series, invoice).Success);
            }
            finally
            {
                GlobalVars.GlobalEInvoicingConfig = config;
            }
        }

        [Fact]
        public void CardAndPixPaymentsGoThroughTheTef()
        {
            Assert.Equal(Operation.Credit, TefTransactionManager.GetOperation(new PaymentTypeBE { BrPaymentTypeId = 3 }, "NU"));
            Assert.Equal(Operation.Debit, TefTransactionManager.GetOperation(new PaymentTypeBE { BrPaymentTypeId = 4 }, "NU"));
            Assert.Equal(Operation.Pix, TefTransactionManager.GetOperation(new PaymentTypeBE { BrPaymentTypeId = 17 }, "OU"));
            Assert.Null(TefTransactionManager.GetOperation(new PaymentTypeBE { BrPaymentTypeId = 17 }, "PX"));
            Assert.Equal(Operation.Credit, TefTransactionManager.GetOperation(new PaymentTypeBE(), "CC"));
            Assert.Equal(Operation.Debit, TefTransactionManager.GetOperation(null, "CD"));
            Assert.Null(TefTransactionManager.GetOperation(new PaymentTypeBE { BrPaymentTypeId = 1 }, "NU"));

            // With no TEF set up on the terminal no sale asks for it.
            var header = new DocumentHeaderBE();
            header.InvoicePaymentDetailsList.Add(new InvoicePaymentDetailsBE { PaymentMechanism = "CC", Total = 10m });
            Assert.False(TefTransactionManager.SaleRequestsTefProcessing(header));
        }

        [Fact]
        public void SiTefMenusAndValueLengths()
        {
            List<KeyValuePair<string, string>> menu = SiTefCommandProcessor.ParseMenu("1:Crédito;2:Débito;;x;3: Pix ;");
            Assert.Equal(new[] { "1", "2", "3" }, menu.Select(x => x.Key).ToArray());
            Assert.Equal(new[] { "Crédito", "Débito", "Pix" }, menu.Select(x => x.Value).ToArray());

            Assert.True(SiTefCommandProcessor.IsWithinLength("1234", 4, 6));
            Assert.False(SiTefCommandProcessor.IsWithinLength("123", 4, 6));
            Assert.False(SiTefCommandProcessor.IsWithinLength("1234567", 4, 6));
            Assert.True(SiTefCommandProcessor.IsWithinLength("", 0, 0));

            var processor = new SiTefCommandProcessor();
            Assert.Equal(TefCommandStatus.NotSupported, processor.ProcessCommand(new SiTefCommand(new Transaction()) { Command = "999" }).Status);
            Assert.Equal(TefCommandStatus.Processed, processor.ProcessCommand(new SiTefCommand(new Transaction()) { Command = "1", SiTefBuffer = "Insira o cartão" }).Status);
        }

        /// <summary>
        /// The Guita account as the POS's settings screen stores it (GuitaConfigUI: encrypted with
        /// the licence number, saved through ConfigProvider) is the one the back office's Guita
        /// settings screen reads back, and the one the POS's Guita payments read.
        /// </summary>
        [Fact]
        public void GuitaAccountStoredAtThePosIsReadByTheBackOffice()
        {
            var account = new RalnoRa.Entities.Guita.GuitaPaymentConfig
            {
                Token = SimpleCrypt.Encrypt("token", SolroMex.Number),
                ClientId = SimpleCrypt.Encrypt("shop-1", SolroMex.Number),
                SecretKey = SimpleCrypt.Encrypt("secret", SolroMex.Number)
            };
            Assert.True(new ConfigProvider().Save(account, true));

            Assert.Equal("shop-1", new RalnoRa.ViewModel.GuitaSettingViewModel().GetGuitaConfig().ClientId);
            Assert.True(new RalnoRa.Business.Guita.GuitaBusinessModel().UserIsLogged);
        }

        [Fact]
        public void PaymentGroupShowsItsOwnNameWhateverOtherNamesItsValueHas()
        {
            string cash = ((EnumDisplayNameAttribute)Attribute.GetCustomAttribute(typeof(PaymentTypeGroup).GetField("Cash"), typeof(EnumDisplayNameAttribute))).DisplayName;
            Assert.Equal(cash, PaymentTypeGroup.Undefined.GetEnumDisplayName());
            Assert.Equal(cash, new EnumTypeConverter(typeof(PaymentTypeGroup)).GetDisplayName(PaymentTypeGroup.Currency));
        }
    }
}
