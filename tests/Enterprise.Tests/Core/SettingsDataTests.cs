using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Entities.Brazil;
using RalnoRa.Utils;
using Xunit;

namespace Enterprise.Tests.Core
{
    /// <summary>
    /// Master data and settings the POS's screens keep through the core: payment modes
    /// (PaymentModeConfigUI), a series' code at the tax authority (XConfigDocumentsCountersUI),
    /// campaigns with their price rules (SalesPromoUI), items found by barcode (ItemBarcodeUI),
    /// the customer's detailed account (ManualCACustomerUI), voucher and document barcodes
    /// (VoucherUI), countries (TaxFreeGenerateUI, CustomerUI) and reference rules (CustomerDataUI).
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class SettingsDataTests : IDisposable
    {
        private readonly SalesDatabase _db = new SalesDatabase();

        public void Dispose() => _db.Dispose();

        [Fact]
        public void PaymentModesAreSavedChangedAndDeleted()
        {
            var modes = new PaymentModeProvider(_db.Context);
            var thirty = new PaymentModeBE { Description = "30 days", IncrementDays = 30 };
            Assert.True(modes.Save(thirty, true));
            Assert.True(thirty.Id > 0);

            thirty.IncrementDays = 60;
            thirty.Description = "60 days";
            Assert.True(modes.Save(thirty, false));
            PaymentModeBE stored = modes.Get(thirty.Id);
            Assert.Equal("60 days", stored.Description);
            Assert.Equal(60, stored.IncrementDays);

            Assert.True(modes.Delete(stored));
            Assert.Null(modes.Get(thirty.Id));
            Assert.False(modes.Delete(stored));
        }

        /// <summary>
        /// A terminal's price table priorities as ItemPriceTablePriorityUI edits them: the item's
        /// lines and the tables valid on the session date can be added, and the list is reordered.
        /// </summary>
        [Fact]
        public void PriceTablePrioritiesOfferTheValidTablesAndMove()
        {
            var tables = new PriceTableProvider(_db.Context);
            Assert.True(tables.Save(new PriceTable { Id = 6, Description = "Summer", StartDate = new DateTime(2026, 6, 1), EndDate = new DateTime(2026, 9, 1) }, true));
            Assert.True(tables.Save(new PriceTable { Id = 7, Description = "Old", StartDate = new DateTime(2020, 1, 1), EndDate = new DateTime(2020, 2, 1) }, true));
            var first = new PriceTablePriorities { PriceTableId = 6 };
            var second = new PriceTablePriorities { PriceTableId = 1 };
            var manager = new PriceTablePrioritiesManager(new List<PriceTablePriorities> { first, second }, new DateTime(2026, 7, 1));

            Assert.Equal(new[] { 1, 2, 3, 4, 5, 6 }, manager.AvailablePrioritiesList.Select(x => x.PriceTableId));
            Assert.Equal("Summer", first.DescriptionHolder);
            manager.MoveUp(second);
            manager.MoveUp(second);
            Assert.Equal(new[] { second, first }, manager.InUsePrioritiesList);
        }

        /// <summary>
        /// The exemption reasons XConfigTaxesUI offers: an empty choice, then "KeyId Description".
        /// </summary>
        [Fact]
        public void TaxExemptionReasonsAreListedByKey()
        {
            _db.Context.ExecuteCommand("INSERT INTO XConfigTaxesExemptions (KeyId, Description) VALUES ('M07', 'Isento artigo 9'), ('M01', 'Artigo 16');");
            Assert.Equal(new[] { "", "M01 Artigo 16", "M07 Isento artigo 9" }, new TaxProvider(_db.Context).GetTaxExemptions(true));
        }

        /// <summary>
        /// A warehouse as WarehouseUI creates it and lists it again.
        /// </summary>
        [Fact]
        public void WarehousesAreSavedAndListed()
        {
            var warehouses = new WarehouseProvider(_db.Context);
            var second = new WarehouseBE { Id = 2, Description = "Store room", AllowNegativeStock = true };
            Assert.True(warehouses.Save(second, true));
            second.Description = "Cellar";
            Assert.True(warehouses.Save(second, false));
            Assert.Equal("Cellar", warehouses.Get(2).Description);
            Assert.True(warehouses.GetAll().Single(x => x.Id == 2).AllowNegativeStock);
        }

        /// <summary>
        /// Eco-taxes as EcoTaxConfigUI keeps them: items of type 15, found again by KeyId.
        /// </summary>
        [Fact]
        public void EcoTaxesAreKeptAsItemsOfTheirType()
        {
            var items = new ItemProvider(_db.Context);
            var ecoTax = new ItemEcoTax { KeyId = "ECO1", Description = "Tyres", Tax = 1.5m, Formula = "Q*2", InformativeTax = true };
            Assert.True(items.Save(ecoTax, true));
            ecoTax.Tax = 2m;
            ecoTax.IgnoreTaxDeduction = true;
            Assert.True(items.Save(ecoTax, false));

            ItemEcoTax stored = items.GetAllEcoTax().Single(x => x.KeyId == "ECO1");
            Assert.Equal(2m, stored.Tax);
            Assert.Equal("Q*2", stored.Formula);
            Assert.True(stored.InformativeTax && stored.IgnoreTaxDeduction);
            Assert.False(items.Save(new ItemEcoTax { KeyId = "NONE" }, false));
        }

        /// <summary>
        /// Barcode masks as BarcodeMaskConfigUI keeps them (one configuration record each; the
        /// record's existence decides insert or update), loaded in mask order as the POS loads them
        /// (MainWindow.LoadGlobalBarcodeMasksList), changed and deleted.
        /// </summary>
        [Fact]
        public void BarcodeMasksAreKeptAsConfigurationRecords()
        {
            var config = new ConfigProvider(_db.Context);
            var weight = new BarcodeMaskBE { MaskId = 1, MaskOrder = 2, MaskName = "Weight", Mask = "21#####*", MaskType = MaskTypes.Item };
            var card = new BarcodeMaskBE { MaskId = 2, MaskOrder = 1, MaskName = "Card", Mask = "CARD*", MaskType = MaskTypes.Card, Prefix = "C", VariableLength = 6, UseCheckDigit = true };
            foreach (BarcodeMaskBE mask in new[] { weight, card })
                Assert.True(config.Save(mask, !config.Get(mask.Clone())));

            List<BarcodeMaskBE> masks = config.GetAll<BarcodeMaskBE>().OrderBy(x => x.MaskOrder).ToList();
            Assert.Equal(new[] { "Card", "Weight" }, masks.Select(x => x.MaskName).ToArray());
            Assert.Equal(MaskTypes.Card, masks[0].MaskType);
            Assert.Equal(new object[] { "C", 6, true }, new object[] { masks[0].Prefix, masks[0].VariableLength, masks[0].UseCheckDigit });
            Assert.True(masks[0].Active);

            weight.Active = false;
            weight.MaskOrder = 0;
            Assert.True(config.Save(weight, !config.Get(weight.Clone())));
            masks = config.GetAll<BarcodeMaskBE>();
            Assert.Equal(2, masks.Count);
            Assert.False(masks.Single(x => x.MaskId == 1).Active);

            Assert.True(config.Delete(card));
            Assert.Equal(1, Assert.Single(config.GetAll<BarcodeMaskBE>()).MaskId);
            Assert.Equal(MaskTypes.GenericsCode, (MaskTypes)7);
        }

        /// <summary>
        /// The Qero account as the smart connection screens save it, read back as the POS's Qero
        /// settings: active only once stored, active and keyed.
        /// </summary>
        [Fact]
        public void QeroAccountIsKeptAndActiveOnlyWithItsKey()
        {
            GlobalVars.GlobalQeroSettings = null;
            Assert.False(GlobalVars.IsQeroActive);
            var qero = new QeroCompany { StoreName = "Loja 1", Active = true, QeroApiKey = "K1", ExternalApiKey = "E1", IntegrateLocalPoints = true, MainConnect = true };
            qero.Fill(new BillingData { Email = "loja@x.pt", PhoneNumber = "910000000", Address = "Rua 1" });
            Assert.True(new ConfigProvider(_db.Context).Save(qero));

            GlobalVars.GlobalQeroSettings = null;
            QeroCompany stored = GlobalVars.GlobalQeroSettings;
            Assert.False(stored.IsNew);
            Assert.Equal(new[] { "Loja 1", "K1", "loja@x.pt", "910000000" }, new[] { stored.StoreName, stored.QeroApiKey, stored.Email, stored.Mobile });
            Assert.True(stored.IntegrateLocalPoints);
            Assert.False(stored.MainConnect);
            Assert.Equal(SmartConnectionType.Qero, stored.Type);
            Assert.True(GlobalVars.IsQeroActive);

            stored.QeroApiKey = null;
            Assert.False(GlobalVars.IsQeroActive);
            GlobalVars.GlobalQeroSettings = null;
        }

        /// <summary>
        /// Deliveries of the old delivery module (036 DeliveryModuleDG): a new one is open; closed,
        /// it moves to the closed list.
        /// </summary>
        [Fact]
        public void OldDeliveriesAreOpenUntilClosed()
        {
            var deliveries = new OldDeliveryProvider(_db.Context);
            Assert.Equal(1, deliveries.Insert(new DeliveryBE { TerminalId = 1, CustomerId = "C1", EmployeeId = 1, DocumentNumber = 7, Total = 12.5m, CreationDate = DateTime.Now, Status = (int)DeliveryStates.NEW }));
            DeliveryBE open = Assert.Single(deliveries.GetAllOpenDeliverys());
            Assert.Equal(12.5m, open.Total);
            Assert.Empty(deliveries.GetAllClosedDeliverys());

            open.Status = (int)DeliveryStates.CLOSED;
            open.CloseDate = DateTime.Now;
            Assert.Equal(1, deliveries.Update(open));
            Assert.Empty(deliveries.GetAllOpenDeliverys());
            Assert.Equal(7, Assert.Single(deliveries.GetAllClosedDeliverys()).DocumentNumber);
        }

        /// <summary>
        /// The customer remark templates as EntityObsConfigUI keeps them (three slots) and as the
        /// customer history screen fills them: the variables replaced, questions left for the screen.
        /// </summary>
        [Fact]
        public void RemarkTemplatesAreKeptAndFilled()
        {
            var templates = new EntityObsTemplateManager(_db.Context);
            Assert.All(templates.GetAll(), Assert.Null);

            templates.SaveAll(new EntityObsTemplate { UseTemplate = true, ButtonDescription = "Visit", TemplateString = "[date] visit at terminal [TERMINAL]: [?Result]" },
                              null,
                              new EntityObsTemplate { UseTemplate = false, ButtonDescription = "3", TemplateString = "Call" });
            EntityObsTemplate[] stored = templates.GetAll();
            Assert.Equal("Visit", stored[0].ButtonDescription);
            Assert.True(stored[0].UseTemplate);
            Assert.Null(stored[1]);
            Assert.Equal(3, stored[2].Number);
            Assert.False(stored[2].UseTemplate);

            Assert.Equal(DateTime.Now.ToString("yyyy-MM-dd") + " visit at terminal 1: [?Result]", templates.GetStringFromTemplate(stored[0].TemplateString));
            Assert.Equal(string.Empty, templates.GetStringFromTemplate(null));
            Assert.Contains("[USER]", templates.VarsDictionary.Keys);
        }

        /// <summary>
        /// The delivery screen's keyboard shortcuts as DeliveryShortcutConfigUI keeps them: none
        /// stored gives the defaults; a changed key and the active flag are kept per terminal.
        /// </summary>
        [Fact]
        public void DeliveryShortcutsAreKeptPerTerminal()
        {
            var config = new ConfigProvider(_db.Context);
            var shortcuts = new DeliveryShortcutConfig();
            Assert.False(config.Get(shortcuts));
            List<BindingKey> defaults = DeliveryShortcutConfig.GetDefault();
            Assert.Equal(Gdk.Key.F2, defaults.First(x => x.Name == "TabClientBtnT1FindByPhone").Key);

            defaults.First(x => x.Name == "TabClientBtnT1FindByPhone").Key = Gdk.Key.F9;
            defaults.First(x => x.Name == "TabClientBtnT1FindByPhone").KeyModifier = Gdk.ModifierType.ControlMask;
            Assert.True(config.Save(new DeliveryShortcutConfig { IsActive = true, BindingKeys = defaults }));

            var stored = new DeliveryShortcutConfig();
            Assert.True(config.Get(stored));
            Assert.True(stored.IsActive);
            BindingKey phone = stored.BindingKeys.Single(x => x.Name == "TabClientBtnT1FindByPhone");
            Assert.Equal(Gdk.Key.F9, phone.Key);
            Assert.Equal(Gdk.ModifierType.ControlMask, phone.KeyModifier);
            Assert.Equal(defaults.Count, stored.BindingKeys.Count);
        }

        [Fact]
        public void CounterKeepsItsSeriesCodeAtTheTaxAuthority()
        {
            var counters = new DocumentCounterProvider(_db.Context);
            XConfigDocumentsCountersBE counter = counters.Get(1, 1);
            Assert.True(string.IsNullOrEmpty(counter.DocumentSeriesId));

            counter.DocumentSeriesId = "AB12CD34";
            Assert.True(counters.UpdateDocumentSeriesId(counter));
            Assert.Equal("AB12CD34", counters.Get(1, 1).DocumentSeriesId);
            Assert.Equal("AB12CD34", counters.GetAll().First(x => x.DocumentId == 1 && x.SerieId == 1).DocumentSeriesId);
            Assert.False(counters.UpdateDocumentSeriesId(new XConfigDocumentsCountersBE { DocumentId = 99, SerieId = 1 }));
        }

        /// <summary>
        /// A campaign's lines keep how they change the price: A at a fixed 7.50 from two units, the
        /// family 1 at price line 2; a fixed-price line without its own price sells at the retail
        /// price less its percentage.
        /// </summary>
        [Fact]
        public void CampaignKeepsItsPriceRules()
        {
            var campaigns = new CampaignProvider(_db.Context);
            var promo = new SalesPromoBE
            {
                Id = campaigns.GetNextFreePromoId(),
                Description = "Summer",
                InitialDate = DateTime.Today,
                EndDate = DateTime.Today.AddDays(10),
                ShopDescription = string.Empty,
                TerminalList = new string[0],
                PromoItems = new List<PromoItemBE>
                {
                    new PromoItemBE { Type = PromoType.Item, Id = "A", Quantity = 2, AfterQuantity = true, DiscountType = CampaignsDiscountType.FixedPrice, FixedPrice = 7.5m },
                    new PromoItemBE { Type = PromoType.Family, Id = "1", DiscountType = CampaignsDiscountType.LineDiscount, PriceLine = PriceLines.Line2 }
                }
            };
            promo.PromoItems.ForEach(x => x.PromoId = promo.Id);
            Assert.True(campaigns.Save(promo, true, true));

            List<PromoItemBE> stored = campaigns.GetAllForPromo(promo.Id);
            PromoItemBE a = stored.Single(x => x.Type == PromoType.Item);
            Assert.Equal(CampaignsDiscountType.FixedPrice, a.DiscountType);
            Assert.Equal(7.5m, a.FixedPrice);
            Assert.Equal(7.5m, a.CampaignFixedPrice);
            PromoItemBE family = stored.Single(x => x.Type == PromoType.Family);
            Assert.Equal(CampaignsDiscountType.LineDiscount, family.DiscountType);
            Assert.Equal(PriceLines.Line2, family.PriceLine);

            var byPercentage = new PromoItemBE { Type = PromoType.Item, Id = "A", Percentage = 20m, DiscountType = CampaignsDiscountType.FixedPrice };
            Assert.Equal(byPercentage.NewPriceHolder, byPercentage.CampaignFixedPrice);
        }

        [Fact]
        public void ItemIsFoundByItsOwnAndItsOtherBarcodes()
        {
            _db.Context.ExecuteCommand("UPDATE Items SET Barcode = '5601234567890' WHERE KeyId = 'A';");
            Assert.True(new ItemBarcodeProvider(_db.Context).Save(new ItemBarcodeBE { ItemKeyId = "B", Barcode = "ABC-1", Quantity = 6 }, true));

            var barcodes = new ItemBarcodeProvider(_db.Context);
            Assert.Equal("A", barcodes.GetItemWithBarcode(" 5601234567890 ").KeyId);
            Assert.Equal("B", barcodes.GetItemWithBarcode("abc-1").KeyId);
            Assert.Null(barcodes.GetItemWithBarcode("999"));
            Assert.Null(barcodes.GetItemWithBarcode(""));

            Assert.True(barcodes.Delete(barcodes.Get("B", " abc-1")));
            Assert.Null(barcodes.GetItemWithBarcode("abc-1"));
        }

        /// <summary>
        /// The detailed extract shows the invoice on the account as its lines (two of A at 10.00,
        /// one of B at 5.00) with the invoice's debit; the summary shows the one movement.
        /// </summary>
        [Fact]
        public void DetailedAccountShowsTheDocumentsLines()
        {
            var manager = new SalesDocumentManager(_db.Context, EDocumentType.Sales);
            new SalesDocumentDetailManager(manager, true, _db.Context) { CanDisplayMessages = false, ValidateSalesBelowCostPrice = false };
            manager.UsePosMode = true;
            manager.Init(1, 1);
            manager.DefaultWarehouseId = 1;
            manager.SetEntity(new EntityProvider(_db.Context).Get("C1"), true);
            foreach (var line in new[] { Tuple.Create("A", 2m), Tuple.Create("B", 1m) })
            {
                SalesDocumentDetailManager lines = manager.DetailManager;
                lines.Init(false, true);
                lines.SetItem(GlobalVars.GlobalDictionaryItems[line.Item1], null, ItemDetailAdditionFlags.validate | ItemDetailAdditionFlags.validateStock | ItemDetailAdditionFlags.noValidateItemType);
                lines.SetQuantity(line.Item2, true, true);
                lines.Commit(false, true, false);
            }
            manager.SetPaymentType(GlobalVars.GlobalListPaymentType.Find(x => x.Id == 2));
            manager.Calculate();
            Assert.True(manager.Validate(false, false, true, false, false, false, false, true, false));
            Assert.True(manager.Save());

            var accounts = new CheckingAccountCustomerProvider(_db.Context);
            CheckingAccountCustomersBE movement = Assert.Single(accounts.GetAllFromCustomer("C1"));
            Assert.Equal(25m, movement.Total);

            List<CheckingAccountCustomersBE> detailed = accounts.GetAllDetailedFromCustomer("C1");
            Assert.Equal(new[] { "A", "B" }, detailed.Select(x => x.ItemKeyId).ToArray());
            Assert.Equal(new[] { 2m, 1m }, detailed.Select(x => x.Quantity).ToArray());
            Assert.Equal(new[] { 20m, 5m }, detailed.Select(x => x.Total).ToArray());
            Assert.All(detailed, x => Assert.Equal("D", x.Type));
            Assert.Empty(accounts.GetAllDetailedFromCustomer("nobody"));
        }

        [Fact]
        public void VoucherSlipBarcodeNamesItsDocument()
        {
            string barcode = BarcodeGenerator.GenerateDocumentBarcode(1, 1, 345);
            Assert.Equal(13, barcode.Length);
            Assert.StartsWith("101001000345", barcode);

            Assert.True(BarcodeGenerator.ParseDocumentBarcode(barcode, out DocumentIdentifier document));
            Assert.Equal(new[] { 1, 1, 345 }, new[] { document.Type, document.Series, document.Number });

            string wrongDigit = barcode.Substring(0, 12) + ((barcode[12] - '0' + 1) % 10);
            Assert.False(BarcodeGenerator.ParseDocumentBarcode(wrongDigit, out document));
            Assert.Null(document);
            Assert.False(BarcodeGenerator.ParseDocumentBarcode(BarcodeGenerator.GenerateDocumentBarcode(77, 1, 1), out document));
            Assert.Null(BarcodeGenerator.GenerateDocumentBarcode(1, 1, 1000000));

            var voucher = new Voucher { DocTypeId = 1, DocSerieId = 1, DocNumber = 345, TotalValue = 20m, SpentValue = 12.5m };
            Assert.Equal(barcode, voucher.Barcode);
            Assert.Equal(7.5m, voucher.RemainingValue);
            voucher.SpentValue = 25m;
            Assert.Equal(0m, voucher.RemainingValue);
        }

        [Fact]
        public void CountriesAndTaxFreeCountries()
        {
            CountryCodes portugal = Localization.CountryCodes.Single(x => x.ISO_3166_1_ALPHA_2 == "PT");
            Assert.Equal("351", portugal.PhonePrefix);
            Assert.Equal("PRT", portugal.ISO_3166_1_ALPHA_3);
            Assert.Equal("55", Localization.CountryCodes.Single(x => x.ISO_3166_1_ALPHA_2 == "BR").PhonePrefix);

            Assert.DoesNotContain(Localization.FreeTaxCountryCodes, x => x.ISO_3166_1_ALPHA_2 == "ES" || x.ISO_3166_1_ALPHA_2 == "PT");
            Assert.Contains(Localization.FreeTaxCountryCodes, x => x.ISO_3166_1_ALPHA_2 == "BR");

            Assert.Equal("BR", Localization.GetCountryISOAcronymFromInternationalCountryName("brazil"));
            Assert.Null(Localization.GetCountryISOAcronymFromInternationalCountryName("Atlantis"));
            Assert.Equal("AO", Localization.GetCountryISOAcronymFromClientCountryCode(244));
            Assert.Null(Localization.GetAddressFromPostalCode("1000-001", null, "XX"));
        }

        [Fact]
        public void ReferencesFollowTheDocumentsNatures()
        {
            Assert.True(DocumentNature.IsInAllowedReferenceOrConversionNatures("NC", "FT"));
            Assert.True(DocumentNature.IsInAllowedReferenceOrConversionNatures("NC", "ND"));
            Assert.False(DocumentNature.IsInAllowedReferenceOrConversionNatures("NC", "OR"));
            Assert.True(DocumentNature.IsInAllowedReferenceOrConversionNatures("FT", "OR"));
            Assert.True(DocumentNature.IsInAllowedReferenceOrConversionNatures("FT", "GR"));
            Assert.False(DocumentNature.IsInAllowedReferenceOrConversionNatures("FT", "FS"));
            Assert.False(DocumentNature.IsInAllowedReferenceOrConversionNatures("GT", "NC"));
            Assert.True(DocumentNature.IsInAllowedReferenceOrConversionNatures("", "NC"));
        }

        [Fact]
        public void PosDocumentTypesAndBrazilianTaxCodes()
        {
            List<XConfigDocumentsTypesBE> types = new DocumentTypeProvider(_db.Context).GetXDOnlyTypes();
            Assert.Equal(new[] { "FT", "FS", "FR", "NC" }, types.Select(x => x.KeyId).ToArray());

            _db.Context.ExecuteCommand("INSERT INTO FiscalTaxesBrazil (Code, Type, ShortDescription, InOrOut, FullDescription) VALUES " +
                                       "(1, 'PIS', 'p1', 'S', 'out'), (50, 'PIS', 'p50', 'E', 'in'), (99, 'PIS', 'p99', 'A', 'both');");
            List<FiscalTaxesBrazilBE> sales = new FiscalTaxesBrazilProvider(_db.Context).GetAll(FiscalOperationType.Sales);
            Assert.Equal(new[] { 1, 99 }, sales.Where(x => x.Type == FiscalTaxType.PIS).Select(x => x.Code).ToArray());
            Assert.Contains(sales, x => x.InOrOut != FiscalOperationType.TYPE_IN);
        }
    }
}
