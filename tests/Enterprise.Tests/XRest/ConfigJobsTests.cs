using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Enterprise.Tests.Core;
using Newtonsoft.Json;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using RalnoRa.ViewModel;
using XRest.ViewModel;
using Xunit;

namespace Enterprise.Tests.XRest
{
    /// <summary>
    /// Jobs of the POS's configuration screens, on a SQLite sales database: the Angola VAT
    /// migration the wizard runs, new user groups with their permissions, the data operation log of the data
    /// protection settings, and the password of a business account.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class ConfigJobsTests : IDisposable
    {
        private readonly SalesDatabase _db = new SalesDatabase();

        public void Dispose() => _db.Dispose();

        private object Scalar(string sql) => _db.Context.ExecuteScalarCommand(sql);

        [Fact]
        public void AngolanVatMigrationMovesTheDefaultSeriesAndStoresTheRegime()
        {
            var provider = new DocumentSeriesProvider(_db.Context);
            var old = provider.Get(1) ?? new XConfigDocumentsSeriesBE { Id = 1, Description = "Old" };
            if (provider.Get(1) == null)
                provider.Save(old, true);
            _db.Context.ExecuteCommand("UPDATE XConfigTerminals SET DefaultSerieId = 1;");
            old.Inactive = true;
            var data = new UpdateAOData
            {
                Series = new List<Tuple<bool, XConfigDocumentsSeriesBE>> { Tuple.Create(false, old), Tuple.Create(true, new XConfigDocumentsSeriesBE { Id = 9, Description = "AO 2019" }) },
                SeriesMatch = new Dictionary<int, int> { { 1, 9 } },
                Tax = AOTaxRegime.RegimeGeral
            };
            Assert.False(new UpdateAOData { SeriesMatch = data.SeriesMatch }.Validate());
            Assert.True(data.Validate());

            var task = new UpdateAODataTask { TaskGuid = Guid.NewGuid(), TaskData = JsonConvert.SerializeObject(data) };
            task.Run();

            Assert.Equal(AppTaskStatus.Executed, task.Status);
            Assert.Equal(9L, Convert.ToInt64(Scalar("SELECT DefaultSerieId FROM XConfigTerminals WHERE Id = 1;")));
            Assert.True(provider.Get(1).Inactive);
            Assert.Equal("AO 2019", provider.Get(9).Description);
            Assert.False(new UpdateAODataProvider().MigrationNeeded());
            var settings = new XConfigMisc();
            new ConfigProvider(_db.Context).Get(settings);
            Assert.Equal(14m, settings.DeductibleTax);
        }

        /// <summary>
        /// The item VAT change screen's apply (ItemVatChangeUI, on copies of the items) that fails at item B leaves item A
        /// in the POS's item list as the database still holds it.
        /// </summary>
        [Fact]
        public void ItemTaxChangeThatFailsLeavesTheEarlierItemsAsStored()
        {
            XConfigTaxCodeBE other = GlobalVars.GlobalListTaxesCodes.First(code => code.Id != 1);
            ItemBE b = GlobalVars.GlobalDictionaryItems["B"].Clone();
            b.ExtraInfo = null;
            var items = new List<ItemBE> { GlobalVars.GlobalDictionaryItems["A"].Clone(), b };

            Assert.ThrowsAny<Exception>(() => new RalnoRa.Business.ItemTempTaxCodesManager().UpdateItemsTaxCodes(items, other, false));

            ItemBE a = GlobalVars.GlobalListItemBE.Single(item => item.KeyId == "A");
            Assert.Equal((1, 10m), (a.Tax1, a.RetailPrice1));
            Assert.Equal(1L, Convert.ToInt64(Scalar("SELECT Tax1 FROM Items WHERE KeyId = 'A';")));
        }

        [Fact]
        public void NewUserGroupsAreNumberedWithTheirOwnPermissions()
        {
            // As the POS's user group form saves a new group (UserGroupEditUI: a provider on a clone of the database).
            var groups = new UserGroupProvider(_db.Context.Clone());
            int admins = groups.GetAll().Count;
            var cashiers = new UserGroupBE { Description = "Caixas" };
            cashiers.Permissions["Sales"] = new UserActionConfigBE { ActionId = 7, ActionKey = "Sales" };
            var waiters = new UserGroupBE { Description = "Empregados" };
            Assert.True(groups.Save(cashiers, true));
            Assert.True(groups.Save(waiters, true));

            Assert.NotEqual(0, cashiers.Id);
            Assert.NotEqual(cashiers.Id, waiters.Id);
            Assert.Equal(admins + 2, groups.GetAll().Count);
            Assert.Equal("Caixas", groups.Get(cashiers.Id).Description);
            Assert.Equal(new[] { "Sales" }, groups.Get(cashiers.Id).Permissions.Keys);
            Assert.Empty(groups.Get(waiters.Id).Permissions);
        }

        [Fact]
        public void OperationLogKeepsTheConfiguredOperationsOfARecordType()
        {
            bool active = GlobalVars.GDPR.UseOperationLog;
            try
            {
                GlobalVars.GDPR.UseOperationLog = true;
                Assert.Contains(typeof(Entity), DataOperationLogManager.AvailableLogTypes);
                new ConfigProvider().Save(new DataOperationLogConfig { EntityType = typeof(Entity), OperationFlags = (int)(DataOperations.Create | DataOperations.Update), FullOperationLog = true });
                DataOperationLogManager.RegisterFromConfig();

                var customer = new Entity { KeyId = "C1", Name = "Customer" };
                DataOperationsManager.OnUpdate(customer);
                DataOperationsManager.OnDelete(customer);

                DataTable log = _db.Context.GetDataTable("SELECT DataType, OperationFlags, KeyId, ObjectState FROM DataOperationLog;");
                Assert.Equal(1, log.Rows.Count);
                Assert.Equal(("Entity", 4L, "C1"), (log.Rows[0]["DataType"].ToString(), Convert.ToInt64(log.Rows[0]["OperationFlags"]), log.Rows[0]["KeyId"].ToString()));
                Assert.Contains("Customer", log.Rows[0]["ObjectState"].ToString());
            }
            finally
            {
                GlobalVars.GDPR.UseOperationLog = false;
                DataOperationLogManager.RegisterFromConfig();
                GlobalVars.GDPR.UseOperationLog = active;
            }
        }

        /// <summary>
        /// A record type's operation log configured without the full log (Create and Update) is kept as it is when its
        /// screen (DataOperationLogConfigUI) is confirmed unchanged.
        /// </summary>
        [Fact]
        public void OperationLogSettingsAreKeptWhenTheirScreenIsConfirmed()
        {
            OnPosScreens(pos =>
            {
                new ConfigProvider().Save(new DataOperationLogConfig { EntityType = typeof(Entity), OperationFlags = (int)(DataOperations.Create | DataOperations.Update), FullOperationLog = false });
                var screen = new global::XRest.DataOperationLogConfigUI(pos);
                screen.FormButtonOK.Click();

                DataOperationLogConfig kept = Assert.Single(new ConfigProvider().GetAll<DataOperationLogConfig>("DataOperationLog"), c => c.EntityType == typeof(Entity));
                Assert.Equal(((int)(DataOperations.Create | DataOperations.Update), false), (kept.OperationFlags, kept.FullOperationLog));
            });
        }

        [Fact]
        public void BusinessAccountWithAPasswordOpensOnlyWithIt()
        {
            new BusinessAccountProvider(_db.Context).Save(new BusinessAccount { Id = 5, Name = "Safe", Description = "", CreditorSchemeId = "", Type = (int)BusinessAccountType.Cashier, Password = Hash.GetHash("1234", Hash.HashType.SHA1) }, true);
            var screen = new BusinessAccountViewModel();
            string typed = "0000";
            screen.AuthorizationRequest += (sender, e) => { e.Handled = true; e.Result = Hash.CheckHash(typed, e.HashedCorrectPassword[0], Hash.HashType.SHA1); };

            Assert.False(screen.Open(new BusinessAccountProvider(_db.Context).Get(5)));
            Assert.True(screen.IsNew);
            typed = "1234";
            Assert.True(screen.Open(new BusinessAccountProvider(_db.Context).Get(5)));
            Assert.Equal(("Safe", false, true), (screen.Name, screen.IsNew, screen.CanDeleteBusinessAccountPassword));

            // A new password is taken only with the current one right and typed twice the same.
            var request = new PasswordSelectionEventArgs(new List<string> { Hash.GetHash("1234", Hash.HashType.SHA1) });
            var choice = new PasswordSelectionViewModel(request) { PasswordOld = "9999", Password = "5678", PasswordConfirmation = "5678" };
            Assert.False(choice.SubmitPassword());
            choice.PasswordOld = "1234";
            choice.PasswordConfirmation = "567";
            Assert.False(choice.SubmitPassword());
            choice.PasswordConfirmation = "5678";
            Assert.True(choice.SubmitPassword());
            Assert.Equal(Hash.GetHash("5678", Hash.HashType.SHA1), request.HashedNewPassword);
        }

        /// <summary>
        /// The general settings screen's save (XConfigMemoryHelper, as XConfigUI saves) keeps its other settings: sales with
        /// eco tax allowed are still allowed when the configuration is read again, as at the next start.
        /// </summary>
        [Fact]
        public void GeneralSettingsKeepTheirOtherSettings()
        {
            var helper = new XConfigMemoryHelper();
            XConfigBE config = helper.Get(IniFile.ConfigID);
            config.OtherConfigurations.AllowSalesWithEcoTax = true;
            helper.Save(config, false);
            Assert.True(helper.Get(IniFile.ConfigID).OtherConfigurations.AllowSalesWithEcoTax);
        }

        /// <summary>
        /// The cashier accounts screen deletes an account nothing uses after its Yes/No question and refuses (37264)
        /// one that terminal 1 uses, on SQLite and on MariaDB.
        /// </summary>
        [Fact]
        public void UnusedCashierAccountIsDeletedAndTheTerminalsIsKept()
        {
            IMessageDispatcher previous = MessageDispatcher.Dispatcher;
            var dispatcher = new GC.PlainMessageDispatcher();
            MessageDispatcher.Dispatcher = dispatcher;
            try
            {
                _db.CheckAlsoOnMariaDb(database =>
                {
                    var accounts = new BusinessAccountProvider();
                    foreach (int id in new[] { 6, 7 })
                        accounts.Save(new BusinessAccount { Id = id, Name = "Caixa " + id, Description = "", CreditorSchemeId = "", Type = (int)BusinessAccountType.Cashier }, true);
                    _db.Context.ExecuteCommand("UPDATE XConfigTerminals SET DefaultAccountId = 7 WHERE Id = 1;");
                    var screen = new BusinessAccountViewModel();
                    dispatcher.Messages.Clear();
                    Assert.True(screen.Open(accounts.Get(6)) && screen.Delete() && accounts.Get(6) == null, database);
                    Assert.True(screen.Open(accounts.Get(7)) && !screen.Delete() && accounts.Get(7) != null, database);
                    Assert.Equal(new[] { Localization.Language.Translate(36178) + ": " + Localization.Language.Translate(36177),
                        ViewMessageImage.Information + " " + Localization.Language.Translate(36182) + ": " + Localization.Language.Translate(37264) }, dispatcher.Messages);
                });
            }
            finally
            {
                MessageDispatcher.Dispatcher = previous;
            }
        }
    

        [Fact]
        public void CardSeriesMayNotShareCardNumbersWhileActive()
        {
            var loaded = GlobalVars.GlobalListSeriesDiscount;
            try
            {
                GlobalVars.GlobalListSeriesDiscount = new List<SeriesDiscountBE> { new SeriesDiscountBE { Id = 1, Name = "Door", StartSerie = 1, EndSerie = 100, Active = true } };
                var rules = new RalnoRa.Business.SeriesDiscountBO();
                Assert.Equal(2, rules.GetNewIdFromGlobalList());
                Assert.Throws<Exception>(() => rules.ValidateSerie(new SeriesDiscountBE { Id = 2, Name = "Bar", StartSerie = 100, EndSerie = 150, Active = true }));
                Assert.Throws<Exception>(() => rules.ValidateSerie(new SeriesDiscountBE { Id = 2, Name = "Bar", StartSerie = 150, EndSerie = 101, Active = true }));
                rules.ValidateSerie(new SeriesDiscountBE { Id = 2, Name = "Bar", StartSerie = 101, EndSerie = 150, Active = true });
                rules.ValidateSerie(new SeriesDiscountBE { Id = 2, Name = "Old", StartSerie = 50, EndSerie = 60, Active = false });
            }
            finally
            {
                GlobalVars.GlobalListSeriesDiscount = loaded;
            }
        }
    

        [Fact]
        public void AccountancyMapSumsTheSalesPerTaxLessTheCredits()
        {
            DbUniversal db = _db.Context;
            db.ExecuteCommand("INSERT INTO XConfigDocumentsTypes (Id, KeyId, Description, CashierFlow) VALUES (901, 'FX', 'Sale', 1), (902, 'NX', 'Credit', 2);");
            var day = new DateTime(2025, 5, 2, 12, 0, 0);
            foreach (var (type, number, net, tax) in new[] { (901, 1, 100m, 14m), (901, 2, 50m, 7m), (902, 1, 20m, 2.8m) })
            {
                db.ExecuteCommand("INSERT INTO DocumentsHeaders (Guid, DocumentTypeId, SerieId, Number, CreationDate, CloseDate, Total) VALUES (@g, @t, 1, @n, @d, @d, 0);",
                    db.CreateParameter("@g", Guid.NewGuid().ToString()), db.CreateParameter("@t", type), db.CreateParameter("@n", number), db.CreateParameter("@d", day));
                db.ExecuteCommand("INSERT INTO DocumentsBodys (Guid, DocumentTypeId, SerieId, Number, CloseDate, TaxValue, TotalNetAmount, TotalTaxAmount, TotalAmount, Deleted) VALUES (@g, @t, 1, @n, @d, 14, @b, @x, @a, 0);",
                    db.CreateParameter("@g", Guid.NewGuid().ToString()), db.CreateParameter("@t", type), db.CreateParameter("@n", number), db.CreateParameter("@d", day),
                    db.CreateParameter("@b", net), db.CreateParameter("@x", tax), db.CreateParameter("@a", net + tax));
            }
            string pdf = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".pdf");
            var map = new RalnoRa.Business.GenerateAccountancyMapForSaft(pdf, day.Date, day.Date);

            DataTable rows = map.GetMap();
            Assert.Equal(150m, Convert.ToDecimal(rows.Select("DocumentType = 'FX'")[0]["Base"]));
            Assert.Equal(-2.8m, Convert.ToDecimal(rows.Select("DocumentType = 'NX'")[0]["Tax"]));
            Assert.True(map.ExportAccountancyMap() && new System.IO.FileInfo(pdf).Length > 0);
            System.IO.File.Delete(pdf);
        }

        /// <summary>
        /// A payment type's row of the payment types screen (XConfigPaymentTypesUI), activated on its grid as GTK does on a
        /// double click or Return, is loaded into the screen's fields.
        /// </summary>
        [Fact]
        public void ActivatedPaymentTypeRowIsLoadedIntoTheFields()
        {
            OnPosScreens(pos =>
            {
                var screen = new global::XRest.XConfigPaymentTypesUI(pos);
                var grid = PosSessionJobTests.Field<global::DalnoTo.DataGridList<PaymentTypeBE>>(screen, "gridPaymentTypes");
                PaymentTypeBE first = grid.DocumentList[0];
                Activate(grid, first);
                Assert.Equal((first.Id.ToString(), first.Description),
                    (PosSessionJobTests.Field<global::XRest.EntryXD>(screen, "txtId").Text, PosSessionJobTests.Field<Gtk.Entry>(screen, "txtDescription").Text));
                screen.Destroy();
            });
        }

        /// <summary>
        /// A payment type saved on the payment types screen with a mechanism whose name is longer than two letters (mobile
        /// online payment) is stored with that mechanism.
        /// </summary>
        [Fact]
        public void PaymentTypeIsSavedWithItsLongMechanism()
        {
            OnPosScreens(pos =>
            {
                var screen = new global::XRest.XConfigPaymentTypesUI(pos);
                var mechanisms = PosSessionJobTests.Field<Dictionary<PaymentMechanism, string>>(screen, "_paymentMechanisms");
                PosSessionJobTests.Field<global::XRest.EntryXD>(screen, "txtId").Text = "90";
                PosSessionJobTests.Field<Gtk.Entry>(screen, "txtDescription").Text = "MB Way";
                PosSessionJobTests.Field<global::XRest.ComboBoxXD>(screen, "cbPaymentMechanism").Active = mechanisms.Keys.ToList().IndexOf(PaymentMechanism.MobileOnlinePayment);
                PosSessionJobTests.Field<global::XRest.XDctrButtonWT>(screen, "buttonSave").Click();
                Assert.Equal(PaymentMechanism.MobileOnlinePayment.ToString(), new PaymentTypeProvider().Get(90).PaymentMechanism);
                screen.Destroy();
            });
        }

        /// <summary>
        /// The regions screen (XConfigRegionUI) of a new database shows its region PT in its country (351, which a new
        /// database has); the row activated loads its code, country and description, and a description changed and saved
        /// updates the row.
        /// </summary>
        [Fact]
        public void RegionOfANewDatabaseIsLoadedWithItsCountryAndSaved()
        {
            OnPosScreens(pos =>
            {
                var screen = new global::XRest.XConfigRegionUI(pos);
                var grid = PosSessionJobTests.Field<global::DalnoTo.DataGridList<XConfigRegionBE>>(screen, "gridList");
                Activate(grid, grid.DocumentList.Single(r => r.KeyId == "PT"));
                var description = PosSessionJobTests.Field<global::XRest.EntryXD>(screen, "txtDescription");
                Assert.Equal(("PT", "351-Portugal", "Portugal Continental"), (PosSessionJobTests.Field<global::XRest.EntryXD>(screen, "txtKeyId").Text,
                    PosSessionJobTests.Field<Gtk.ComboBox>(screen, "comboCountry").ActiveText, description.Text));
                description.Text = "Continente";
                PosSessionJobTests.Field<global::XRest.XDctrButtonWT>(screen, "buttonSave").Click();
                Assert.Equal("Continente", new TaxRegionProvider().Get("PT", 351).Description);
                screen.Destroy();
            });
        }

        /// <summary>
        /// A country saved on the countries screen (XConfigCountryUI) is loaded whole when its row is activated, and the
        /// regions screen opened after offers it and loads a region saved in it, without a restart.
        /// </summary>
        [Fact]
        public void CountrySavedOnItsScreenIsLoadedAndOfferedToTheRegions()
        {
            OnPosScreens(pos =>
            {
                var countries = new global::XRest.XConfigCountryUI(pos);
                string[] fields = { "txtId", "txtKeyId", "txtShortDescription", "txtDescription" };
                string[] egypt = { "20", "EG", "EGY", "Egypt" };
                for (int i = 0; i < fields.Length; i++)
                    PosSessionJobTests.Field<global::XRest.EntryXD>(countries, fields[i]).Text = egypt[i];
                PosSessionJobTests.Field<global::XRest.XDctrButtonWT>(countries, "buttonSave").Click();
                var countryGrid = PosSessionJobTests.Field<global::DalnoTo.DataGridList<XConfigCountryBE>>(countries, "gridList");
                Activate(countryGrid, countryGrid.DocumentList.Single(c => c.Id == 20));
                Assert.Equal(egypt, fields.Select(f => PosSessionJobTests.Field<global::XRest.EntryXD>(countries, f).Text));
                countries.Destroy();

                var regions = new global::XRest.XConfigRegionUI(pos);
                var combo = PosSessionJobTests.Field<Gtk.ComboBox>(regions, "comboCountry");
                combo.Active = regions.GetCountryPosition(20);
                PosSessionJobTests.Field<global::XRest.EntryXD>(regions, "txtKeyId").Text = "CAI";
                PosSessionJobTests.Field<global::XRest.EntryXD>(regions, "txtDescription").Text = "Cairo";
                PosSessionJobTests.Field<global::XRest.XDctrButtonWT>(regions, "buttonSave").Click();
                combo.Active = regions.GetCountryPosition(351);
                var regionGrid = PosSessionJobTests.Field<global::DalnoTo.DataGridList<XConfigRegionBE>>(regions, "gridList");
                Activate(regionGrid, regionGrid.DocumentList.Single(r => r.KeyId == "CAI"));
                Assert.Equal(("CAI", "20-Egypt", "Cairo"), (PosSessionJobTests.Field<global::XRest.EntryXD>(regions, "txtKeyId").Text, combo.ActiveText,
                    PosSessionJobTests.Field<global::XRest.EntryXD>(regions, "txtDescription").Text));
                regions.Destroy();
            });
        }

        /// <summary>
        /// The delivery regions screen (DeliveryRegionUI): NORTE's row activated, then SUL's row selected before NORTE's
        /// fee, changed, is saved. The regions the POS takes its delivery fees from (GlobalListDeliveryRegion) hold NORTE,
        /// with its new fee, and SUL, each once.
        /// </summary>
        [Fact]
        public void DeliveryRegionSavedWithAnotherRowSelectedKeepsEachRegionOnce()
        {
            var stored = new RalnoRa.Data.Providers.DeliveryRegionProvider();
            stored.Insert(new DeliveryRegionBE { Description = "NORTE", Value = 2m, Type = 0 });
            stored.Insert(new DeliveryRegionBE { Description = "SUL", Value = 3m, Type = 0 });
            List<DeliveryRegionBE> regions = GlobalVars.GlobalListDeliveryRegion;
            try
            {
                OnPosScreens(pos =>
                {
                    var screen = new global::XRest.DeliveryRegionUI(string.Empty, pos, Gtk.DialogFlags.DestroyWithParent);
                    var grid = screen.gridRegion;
                    Activate(grid, grid.DocumentList.Single(r => r.Description == "NORTE"));
                    grid.SelectedRow = grid.DocumentList.FindIndex(r => r.Description == "SUL");
                    PosSessionJobTests.Field<Gtk.Entry>(screen, "entryValue").Text = "2.50";
                    typeof(global::XRest.DeliveryRegionUI).GetMethod("OnButtonSaveClicked", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(screen, new object[] { null });
                    Assert.Equal(new[] { ("NORTE", 2.5m), ("SUL", 3m) }, GlobalVars.GlobalListDeliveryRegion.Select(r => (r.Description, r.Value)));
                    screen.Destroy();
                });
            }
            finally
            {
                GlobalVars.GlobalListDeliveryRegion = regions;
            }
        }

        /// <summary>
        /// A stored remote manager connection opened in the smart connection form (SmartConnectNewConnectionUI) and
        /// confirmed as it is keeps its type.
        /// </summary>
        [Fact]
        public void RemoteManagerConnectionConfirmedAsItIsKeepsItsType()
        {
            GlobalVars.LoadListTerminals();
            OnPosScreens(parent =>
            {
                var connection = new TorveVoSmartConnectionConfiguration
                {
                    Credentials = new TorveVoCredentials { Type = SmartConnectionType.REMOTE_MANAGER, Password = "secret", Terminal = IniFile.Terminal }
                };
                var form = new global::XRest.SmartConnectNewConnectionUI(parent, 600, 400, "SmartConnect", "SmartConnect", connection);
                SmartConnectionType? saved = null;
                form.OnDataEnter += config => saved = config.Credentials.Type;
                form.FormButtonOK_Clicked(null);
                Assert.Equal(SmartConnectionType.REMOTE_MANAGER, saved);
            });
        }

        /// <summary>
        /// The table-ordering settings (XDSobaConfigurationProvider) filled before any were saved keep what they hold.
        /// </summary>
        [Fact]
        public void TableOrderingSettingsFilledBeforeAnyAreSavedKeepTheirValues()
        {
            var settings = new XDSobaConfiguration(true) { TenantName = "Loja" };
            new RalnoRa.Entities.XDSoba.XDSobaConfigurationProvider().Fill(settings);
            Assert.Equal("Loja", settings.TenantName);
        }

        /// <summary>
        /// On the general settings screen (XConfigUI), with the session date filled in, a letter typed after a digit into
        /// its day is taken out of the field, and no Gtk callback throws (which ends the POS).
        /// </summary>
        [Fact]
        public void LetterTypedIntoTheSessionDayIsTakenOut()
        {
            OnPosScreens(pos =>
            {
                var screen = new global::XRest.XConfigUI(pos);
                try
                {
                    Gtk.Entry day = PosSessionJobTests.Field<global::XRest.XDctrDateWT>(screen, "txtSessionDate").EntryDay;
                    day.Text = "";
                    int position = 0;
                    day.InsertText("1", ref position);
                    day.InsertText("a", ref position);
                    Assert.Equal("1", day.Text);
                }
                finally
                {
                    screen.Destroy();
                }
            });
        }

        /// <summary>
        /// The printers of the invoice type (DocumentsPrintersUI) on terminal 1's bill printer: a.dok, whose documents are saved
        /// too, and b.dok, whose are not. B.dok's row activated and saved with three copies leaves a.dok saving its documents.
        /// </summary>
        [Fact]
        public void PrinterOfADocumentTypeSavedLeavesTheOtherPrintersSavingOfDocuments()
        {
            int code = RalnoRa.Business.PrinterFixedBO.GetInstance().GetPrinterCode(1, "FCONTA_N");
            _db.Context.ExecuteCommand("INSERT INTO XConfigPrinters (Id, ConfigId, Driver, Port, ReportConfiguration, UsePrinter, InvertPrinting, Terminal, DriverId) VALUES (" + code + ", 1, 'EPSONTM', 'bill', '', 1, 0, 1, 1);");
            XConfigDocumentsTypesBE invoice = new DocumentTypeProvider().Get("FT");
            var printers = new RalnoRa.Data.Providers.DocumentsPrintersProvider(_db.Context);
            foreach (var (report, save) in new[] { ("A.DOK", true), ("B.DOK", false) })
                printers.Insert(new XConfigDocumentsPrintersBE { FunctionName = "FCONTA_N", FunctionParameter = invoice.Id.ToString(), PrinterId = code, TerminalId = 1, Report = report,
                    PrinterDriver = "EPSONTM", PrinterDriverId = Array.IndexOf(GlobalVars.KitchenPrintersDriversList, "EPSONTM"), PrinterPort = "bill", SaveDocuments = save });
            OnPosScreens(pos =>
            {
                var screen = new global::XRest.DocumentsPrintersUI(pos, invoice);
                var grid = PosSessionJobTests.Field<global::DalnoTo.DataGridList<XConfigDocumentsPrintersBE>>(screen, "_datagridPrinters");
                Activate(grid, grid.DocumentList.Single(p => p.Report == "B.DOK"));
                PosSessionJobTests.Field<global::XRest.EntryXD>(screen, "txtCopies").Text = "3";
                PosSessionJobTests.Field<global::XRest.XDctrButtonWT>(screen, "buttonSavePrinter").Click();
                screen.Destroy();
            });
            Assert.Equal(new[] { "A.DOK 1 True", "B.DOK 3 False" },
                printers.GetDocumentsPrinters("FCONTA_N", invoice.Id.ToString(), 1).OrderBy(p => p.Report).Select(p => p.Report + " " + p.NumberCopiesHolder + " " + p.SaveDocuments));
        }

        /// <summary>
        /// The job on the POS's screens (the shipped images, the skin), with a window as their parent; a Gtk callback that
        /// throws (which ends the POS) fails the test.
        /// </summary>
        private static void OnPosScreens(Action<Gtk.Window> job)
        {
            string images = Constant.PathImage;
            Constant.PathImage = System.IO.Path.Combine(SalesDatabase.PartFolder("036_XRest"), "images") + System.IO.Path.DirectorySeparatorChar;
            var faults = new List<string>();
            GLib.UnhandledExceptionHandler caught = e => { faults.Add(e.ExceptionObject.ToString()); e.ExitApplication = false; };
            GLib.ExceptionManager.UnhandledException += caught;
            try
            {
                Gtk.Application.Init();
                global::XRest.SkinBO.GetInstance().LoadSkin();
                job(new Gtk.Window("POS"));
            }
            finally
            {
                GLib.ExceptionManager.UnhandledException -= caught;
                Constant.PathImage = images;
            }
            Assert.True(faults.Count == 0, string.Join("\n", faults));
        }

        /// <summary>The row of the document activated on its grid as GTK does on a double click or Return (the cursor on the row, then the tree's row activation).</summary>
        private static void Activate<T>(global::DalnoTo.DataGridList<T> grid, T document)
        {
            var row = new Gtk.TreePath(grid.DocumentList.IndexOf(document).ToString());
            grid.TreeView.SetCursor(row, null, false);
            grid.TreeView.ActivateRow(row, grid.TreeView.Columns[0]);
        }
    }
}
