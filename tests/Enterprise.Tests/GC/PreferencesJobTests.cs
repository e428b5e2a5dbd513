using System.Collections.Generic;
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
    /// The user's settings screens: the favourites screen (FavoritesConfigViewModel over the main
    /// window's ribbon) stores the chosen buttons in the order shown; the preferences screen
    /// reads the stored preferences again, not the cached copy, and shows the dynamic dashboard
    /// chosen by its Guid; the AGT settings screen reads the stored settings, their keys included,
    /// and stores the environment chosen.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class PreferencesJobTests
    {
        private static MenuGroups Ribbon()
        {
            var tables = new MenuGroup("TablesMenu", "Tables");
            var items = new MenuGroup("ItemsGroup", "Items");
            items.Items.Add(new MenuButton("Items", "Items", "Items"));
            var split = new SplitMenuButton("Customers", "Customers");
            split.Items.Add(new MenuButton("CustomerGroups", "Customer groups", "CustomerGroups"));
            items.Items.Add(split);
            tables.Items.Add(items);
            var menu = new MenuGroups();
            menu.Items.Add(tables);
            return menu;
        }

        [Fact]
        public void FavouritesAreStoredInTheOrderShown()
        {
            using (new SalesDatabase())
            {
                SystemSettings.CurrentUser = new UserBE { Id = 1, IsAdmin = true, Preferences = new Preferences() };
                GlobalVars.MenuFavoritesConfig = null;
                var screen = new FavoritesConfigViewModel(Ribbon());
                Assert.Equal(new[] { "TablesMenu", "ItemsGroup", "Items", "Customers", "CustomerGroups" }, screen.MainMenuNodes.Select(x => x.Key));

                // Groups are not taken, a button already there is not added twice.
                screen.AddToFavorites(screen.MainMenuNodes.ToList(), null);
                screen.AddToFavorites(new List<FavoritesNode> { screen.MainMenuNodes[2] }, null);
                Assert.Equal(new[] { "Items", "Customers", "CustomerGroups" }, screen.FavoritesNodes.Select(x => x.Key));

                screen.SelectedFavorite = screen.FavoritesNodes[2];
                screen.MoveOrderUp();
                screen.MoveOrderUp();
                screen.MoveOrderUp();
                screen.RemoveFromFavorites(new List<FavoritesNode> { screen.FavoritesNodes[2] });
                Assert.True(screen.Save());

                var stored = new FavoritesMenuConfig();
                Assert.True(new ConfigProvider().Get(stored));
                Assert.Equal(new[] { "CustomerGroups", "Items" }, stored.Buttons.Values.OrderBy(x => x.Order).Select(x => x.Key));
                Assert.Equal(new[] { "CustomerGroups", "Items" }, new FavoritesConfigViewModel(Ribbon()).FavoritesNodes.Select(x => x.Key));
            }
        }

        [Fact]
        public void PreferencesAreReadAgainFromTheDatabase()
        {
            using (new SalesDatabase())
            {
                SystemSettings.CurrentUser = new UserBE { Id = 1, IsAdmin = true, Preferences = new Preferences() };
                var dashboard = System.Guid.NewGuid();
                ConfigHelper.Save(new Preferences { WelcomePanel = "false", DashboardOption = DashboardOption.DynamicDashboard, DefaultDynamicDashboard = dashboard }, SecondaryIdMode.User);
                var cached = ConfigHelper.Load<Preferences>(SecondaryIdMode.User);
                cached.WelcomePanel = "changed, not saved";

                var loaded = ConfigHelper.Load<Preferences>(SecondaryIdMode.User, false);
                Assert.Equal("false", loaded.WelcomePanel);
                var screen = new PreferencesViewModel { Preferences = loaded };
                Assert.Equal(dashboard.ToString(), screen.DashboardOption);
            }
        }

        [Fact]
        public void AgtSettingsAreReadWithTheirKeysAndStored()
        {
            using (new SalesDatabase())
            {
                SystemSettings.CurrentUser = new UserBE { Id = 1, IsAdmin = true, Preferences = new Preferences() };
                new ConfigProvider().Save(new AgtGeneralSettings { PrivateKey = "private-key", PublicKey = "public-key", IsBaseUrl = false });
                GlobalVars.GlobalAGTSettings = null;
                bool closed = false;
                var screen = new AgtGeneralSettingsViewModel();
                screen.CloseViewRequest += (s, e) => closed = true;
                Assert.False(screen.IsProduction);
                Assert.Equal("private-key", GlobalVars.GlobalAGTSettings.PrivateKey);

                screen.IsProduction = true;
                screen.SaveConfig();
                Assert.True(closed);
                var stored = new AgtGeneralSettings();
                Assert.True(new ConfigProvider().Get(stored));
                Assert.True(stored.IsBaseUrl);
                Assert.Equal("public-key", stored.PublicKey);
                GlobalVars.GlobalAGTSettings = null;
            }
        }
    }
}
