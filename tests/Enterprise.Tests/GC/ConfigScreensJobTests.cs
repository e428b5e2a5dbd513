using System.Collections.Generic;
using System.Linq;
using Enterprise.Tests.Core;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.Utils;
using RalnoRa.ViewModel;
using Xunit;

namespace Enterprise.Tests.GC
{
    /// <summary>
    /// The back office's small configuration screens, through their view models on a test
    /// database: the address types screen adds the types typed (an address is then saved with
    /// one) and deletes the type selected; the document status screen adds, renames (refusing a
    /// repeat), orders and stores the statuses; the AT web services
    /// screen stores the series communication credentials, the password encrypted, and refuses an
    /// active communication without them; the digital archive's folder dialog refuses a name its
    /// parent folder already holds; the shortcut keys screen gives an operation a new combination,
    /// takes one away and puts a screen's defaults back; the export of resources packs the folders
    /// and files checked, with their paths below the installation folder; the treasury's starter
    /// records picked are made once, an account with the type it names; the generic scales screen
    /// stores the order of the scales and removes a scale with its settings.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class ConfigScreensJobTests
    {
        [Fact]
        public void TheSelectedAddressTypeIsDeleted()
        {
            using (new SalesDatabase())
            {
                SystemSettings.CurrentUser = new UserBE { Id = 1, IsAdmin = true, Preferences = new Preferences() };
                var provider = new AddressTypeProvider();
                provider.Save(new AddressType { Id = provider.GetNextFreeAddressTypeId(), Description = "Warehouse" }, true);
                provider.Save(new AddressType { Id = provider.GetNextFreeAddressTypeId(), Description = "Billing" }, true);

                var screen = new AddressTypeViewModel();
                Assert.Equal(new[] { "Billing", "Warehouse" }, screen.AddressTypes.Select(x => x.Description));
                screen.SelectedAddressType = screen.AddressTypes.First(x => x.Description == "Warehouse");
                screen.Delete();

                Assert.Equal(new[] { "Billing" }, screen.AddressTypes.Select(x => x.Description));
                Assert.Equal(new[] { "Billing" }, provider.GetAll().Select(x => x.Description));
            }
        }

        /// <summary>
        /// On a new MariaDB database, which has no address type: the address screen is open, its new-type button's screen
        /// refuses an empty description and adds two types typed in its description box (each joins the list, the box is
        /// emptied); the address screen reads the types again, as after that screen, and saves an address with one.
        /// </summary>
        [Fact]
        public void AddressTypesAddedInTheirScreenAreGivenToAnAddress()
        {
            if (!SalesDatabase.MySqlConfigured()) return;
            var previous = MessageDispatcher.Dispatcher;
            var dispatcher = new PlainMessageDispatcher();
            MessageDispatcher.Dispatcher = dispatcher;
            try
            {
                using (new SalesDatabase(DatabaseType.MySql))
                {
                    SystemSettings.CurrentUser = new UserBE { Id = 1, IsAdmin = true, Preferences = new Preferences() };
                    var address = new EntityAddressViewModel();
                    address.NewEntity();
                    var screen = new AddressTypeViewModel();
                    Assert.False(screen.Add());
                    Assert.Single(dispatcher.Messages);
                    foreach (string type in new[] { "Warehouse", "Billing" })
                    {
                        screen.Description = type;
                        Assert.True(screen.Add());
                        Assert.Equal(string.Empty, screen.Description);
                    }
                    Assert.Equal(new[] { "Billing", "Warehouse" }, screen.AddressTypes.Select(x => x.Description).OrderBy(x => x));

                    address.UpdateListAddressTypes();
                    address.EntityKeyId = "C1";
                    address.AddressTypeSelected = address.ListAddressTypes.Single(x => x.Description == "Billing");
                    address.AddressLine1 = "Rua 1";
                    address.SaveEntity();
                    Assert.Equal(screen.AddressTypes.Single(x => x.Description == "Billing").Id, new EntityAddressPresenter("C1", true, true).GetEntityList(true).Single().AddressType);
                }
            }
            finally
            {
                MessageDispatcher.Dispatcher = previous;
            }
        }

        [Fact]
        public void DocumentStatusesAreStoredInTheOrderShown()
        {
            using (new SalesDatabase())
            {
                SystemSettings.CurrentUser = new UserBE { Id = 1, IsAdmin = true, Preferences = new Preferences() };
                var screen = new ConfigDocStatusViewModel();
                foreach (var status in new[] { "Open", "Waiting", "Closed" })
                {
                    screen.EditedStatus = status;
                    Assert.True(screen.SaveDocStatus());
                }
                screen.EditedStatus = "Open";
                Assert.False(screen.SaveDocStatus());

                screen.SelectedRowDocStatus = screen.DocStatusRows[1];
                screen.EditSelectedStatus();
                screen.EditedStatus = "Closed";
                Assert.False(screen.SaveDocStatus());
                screen.EditedStatus = "On hold";
                Assert.True(screen.SaveDocStatus());
                screen.MoveToDown();
                screen.SaveAll();

                Assert.Equal(new[] { "Open", "Closed", "On hold" }, new ConfigDocStatusViewModel().DocStatusRows.Select(x => x.Status));
            }
        }

        [Fact]
        public void SeriesCommunicationCredentialsAreStoredEncrypted()
        {
            var previous = MessageDispatcher.Dispatcher;
            MessageDispatcher.Dispatcher = new PlainMessageDispatcher();
            try
            {
                using (new SalesDatabase())
                {
                    SystemSettings.CurrentUser = new UserBE { Id = 1, IsAdmin = true, Preferences = new Preferences() };
                    var screen = new XConfigViewModel();
                    screen.LoadingATCredentials();
                    screen.SeriesCommunicationConfig.Active = true;
                    screen.SeriesCommunicationConfig.Username = "599999993/1";
                    Assert.False(screen.ValidateCommunicationSeriesCredentials());
                    Assert.False(new ConfigProvider().Get(new SeriesCommunicationConfig()));

                    screen.SeriesCommunicationConfig.Password = "secret";
                    Assert.True(screen.ValidateCommunicationSeriesCredentials());
                    var stored = new SeriesCommunicationConfig();
                    Assert.True(new ConfigProvider().Get(stored));
                    Assert.NotEqual("secret", stored.Password);
                    Assert.Equal("secret", SimpleCrypt.Decrypt(stored.Password, "599999993/1"));

                    var other = new XConfigViewModel();
                    other.LoadingATCredentials();
                    Assert.True(other.SeriesCommunicationConfig.Active);
                    Assert.Equal("secret", other.SeriesCommunicationConfig.Password);
                }
            }
            finally
            {
                MessageDispatcher.Dispatcher = previous;
            }
        }

        [Fact]
        public void ANewArchiveFolderTakesANameItsParentLacks()
        {
            var previous = MessageDispatcher.Dispatcher;
            MessageDispatcher.Dispatcher = new PlainMessageDispatcher();
            try
            {
                using (new SalesDatabase())
                {
                    SystemSettings.CurrentUser = new UserBE { Id = 1, IsAdmin = true, Preferences = new Preferences() };
                    var provider = new DigitalArchiveDirectoryProvider();
                    var parent = new DigitalArchiveDirectory { Id = 1, FolderIdentifier = System.Guid.NewGuid(), Name = "Items", Caption = "Items", Path = "items", Type = typeof(ItemBE), CreationUserId = 1 };
                    provider.Save(parent, true);
                    provider.Save(new DigitalArchiveDirectory { Id = 2, FolderIdentifier = System.Guid.NewGuid(), Name = "Photos", Caption = "Photos", IdParent = 1, Path = "items/photos", Type = typeof(ItemBE), CreationUserId = 1 }, true);

                    var dialog = new AddNewDirectoryViewModel(parent, true);
                    dialog.DigitalArchiveDirectory.Caption = "Photos ";
                    Assert.False(dialog.Save());
                    dialog.DigitalArchiveDirectory.Caption = "Manuals";
                    Assert.True(dialog.Save());
                    Assert.Equal("Manuals", dialog.DigitalArchiveDirectory.Name);
                    Assert.Equal(1, dialog.DigitalArchiveDirectory.IdParent);
                    Assert.Equal(DigitalArchivePermissionType.AllUsers, dialog.DigitalArchiveDirectory.PermissionType);
                }
            }
            finally
            {
                MessageDispatcher.Dispatcher = previous;
            }
        }

        [Fact]
        public void ShortcutKeysAreChangedAndResetPerScreen()
        {
            var defaults = new Dictionary<string, ShortcutKeysBE>
            {
                { "Listing.Ctrl+N", new ShortcutKeysBE(WindowTypes.Listing, "new", "Ctrl+N") },
                { "Listing.Ctrl+D", new ShortcutKeysBE(WindowTypes.Listing, "delete", "Ctrl+D") },
                { "Sale.F2", new ShortcutKeysBE(WindowTypes.Sale, "pay", "F2") }
            };
            var screen = new ShortcutKeysViewModel { DictionaryShortcutKeys = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, ShortcutKeysBE>>(Newtonsoft.Json.JsonConvert.SerializeObject(defaults)) };
            Assert.Equal(WindowTypes.Sale, screen.WindowTypes[4]);
            screen.SelectedWindowType = WindowTypes.Listing;
            Assert.Equal(new[] { "new", "delete" }, screen.Operations.Select(x => x.Value));

            screen.SelectedOperation = screen.Operations[0];
            screen.SetSelectedShortcutKey();
            Assert.Equal("Ctrl+N", screen.ShortcutLabel);
            screen.ShortcutLabel = "Shift+Ctrl+N";
            screen.NewShortcutKey();
            screen.SelectedOperation = screen.Operations[1];
            screen.DeleteShortcutKey();
            Assert.Equal(new[] { "Listing.Shift+Ctrl+N", "Sale.F2" }, screen.DictionaryShortcutKeys.Keys.OrderBy(x => x));
            Assert.Equal(new[] { "new", "delete" }, screen.Operations.Select(x => x.Value));

            screen.DeleteAllShortcutKeysPOS();
            screen.ResetAllShortcutKeys(defaults);
            Assert.Equal(new[] { "Listing.Ctrl+D", "Listing.Ctrl+N" }, screen.DictionaryShortcutKeys.Keys.OrderBy(x => x));
        }

        [Fact]
        public void CheckedResourcesArePackedWithTheirPaths()
        {
            string root = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "ralnora-export-" + System.Guid.NewGuid().ToString("N"));
            string target = root + "-out";
            try
            {
                System.IO.Directory.CreateDirectory(System.IO.Path.Combine(root, "layouts", "sales"));
                System.IO.Directory.CreateDirectory(System.IO.Path.Combine(root, "images"));
                System.IO.Directory.CreateDirectory(target);
                System.IO.File.WriteAllText(System.IO.Path.Combine(root, "layouts", "sales", "invoice.lst"), "invoice");
                System.IO.File.WriteAllText(System.IO.Path.Combine(root, "images", "logo.png"), "logo");
                System.IO.File.WriteAllText(System.IO.Path.Combine(root, "xd.ini"), "ini");

                var screen = new ExportChooserViewModel(root);
                Assert.False(screen.CanExport(out string message));
                Assert.NotEmpty(message);
                screen.Resources.Single(x => x.Name == "layouts").IsChecked = true;
                screen.Resources.Single(x => x.Name == "xd.ini").IsChecked = true;
                Assert.Equal(screen.Resources.Single(x => x.Name == "sales").Id, screen.Resources.Single(x => x.Name == "invoice.lst").ParentId);
                Assert.True(screen.CanExport(out message));

                screen.Export(new System.ComponentModel.BackgroundWorker { WorkerReportsProgress = true }, target);
                using (var zip = System.IO.Compression.ZipFile.OpenRead(System.IO.Path.Combine(target, ExportChooserViewModel.PackageName)))
                    Assert.Equal(new[] { "layouts/sales/invoice.lst", "xd.ini" }, zip.Entries.Select(x => x.FullName).OrderBy(x => x));
            }
            finally
            {
                System.IO.Directory.Delete(root, true);
                System.IO.Directory.Delete(target, true);
            }
        }

        [Fact]
        public void PickedTreasuryStarterRecordsAreMadeOnce()
        {
            using (new SalesDatabase())
            {
                SystemSettings.CurrentUser = new UserBE { Id = 1, IsAdmin = true, Preferences = new Preferences() };
                var data = new List<TreasuryBaseDataObject>
                {
                    new TreasuryBaseDataObject("Bank", "", EnumTreasuryBaseData.Type),
                    new TreasuryBaseDataObject("Main bank", "Current account", EnumTreasuryBaseData.Account, "Bank"),
                    new TreasuryBaseDataObject("Till", "Cash", EnumTreasuryBaseData.Account, "Cash"),
                    new TreasuryBaseDataObject("Sales", "Sales income", EnumTreasuryBaseData.Heading),
                    new TreasuryBaseDataObject("Rent", "Office rent", EnumTreasuryBaseData.Heading),
                    new TreasuryBaseDataObject("Services", "Services", EnumTreasuryBaseData.Category)
                };
                bool closed = false;
                var screen = new BusinessAccountBaseDataSelectionViewModel(data, 1);
                screen.RequestDialogResult += (s, e) => closed = true;
                screen.GridBaseDataAccountsGridHeaderIsChecked = true;
                screen.GridBaseDataHeadingsGridHeaderIsChecked = true;
                screen.HeadingsData[1].Ispicked = false;
                screen.SaveBaseData();
                Assert.True(closed);
                new BusinessAccountBaseDataSelectionViewModel(data, 1).SaveBaseData();

                var types = new RalnoRa.GC.Core.Presenter.AccountTypePresenter().GetEntityList();
                // Beside the types a new database has (Caixa, Banco).
                Assert.Equal(new[] { "Banco", "Bank", "Caixa", "Cash" }, types.Select(x => x.Description).OrderBy(x => x));
                var accounts = new BusinessAccountProvider().GetAll();
                Assert.Equal(new[] { "Main bank", "Till" }, accounts.Select(x => x.Name).OrderBy(x => x));
                Assert.Equal(types.Single(x => x.Description == "Cash").Id, accounts.Single(x => x.Name == "Till").Type);
                Assert.Equal(new[] { "Sales" }, new RalnoRa.Business.AccountHeadingBO().GetAllAccountHeadings().Select(x => x.Name));
                Assert.Empty(new RalnoRa.Business.AccountCategoriesBO().GetAllAccountCategories() ?? new List<AccountCategoriesBE>());
            }
        }

        [Fact]
        public void GenericScalesAreOrderedAndRemoved()
        {
            using (new SalesDatabase())
            {
                SystemSettings.CurrentUser = new UserBE { Id = 1, IsAdmin = true, Preferences = new Preferences() };
                var manager = new RalnoRa.Scales.GenericScaleManager();
                var config = new ConfigProvider();
                foreach (var name in new[] { "Counter", "Deli", "Bakery" })
                    config.Save(new RalnoRa.Scales.ScaleDriverConfig { ScaleGuid = System.Guid.NewGuid(), IdDriver = "Dibal", ScaleName = name });
                manager.SetScales(null);
                try
                {
                    var screen = new ConfigGenericScalesViewModel();
                    Assert.Equal(3, screen.Scales.Count);
                    screen.SelectedScale = screen.Scales.Single(x => x.ScaleName == "Bakery");
                    screen.MoveUp();
                    screen.MoveUp();
                    screen.SaveScaleOrder();
                    manager.SetScales(null);
                    var order = new ConfigGenericScalesViewModel().Scales.Select(x => x.ScaleName).ToList();
                    Assert.Equal("Bakery", order[0]);
                    Assert.Equal(3, order.Count);

                    var other = new ConfigGenericScalesViewModel();
                    other.SelectedScale = other.Scales[0];
                    other.DeleteScale();
                    Assert.DoesNotContain(other.Scales, x => x.ScaleName == "Bakery");
                    manager.SetScales(null);
                    Assert.Equal(2, new ConfigGenericScalesViewModel().Scales.Count);
                }
                finally
                {
                    manager.SetScales(null);
                }
            }
        }
    }
}
