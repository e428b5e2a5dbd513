using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.Tests.Core;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Utils;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.Utils;
using Xunit;

namespace Enterprise.Tests.GC
{
    /// <summary>
    /// The dashboard's widgets. The menu widget (MenuWidgetViewModel, as MenuWidgetView drives it, and its
    /// set-up dialog's MenuWidgetConfigViewModel) over the main window's ribbon: ribbon commands become
    /// favourites at the place they are dropped, move and go; each change is saved for the user and the
    /// ribbon's favourites page shows them in order, as copies the widget takes drops onto. The news feed
    /// (NewsFeedViewModel) lists the news sent to this terminal.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class DashboardWidgetJobTests
    {
        [Fact]
        public void FavouritesArePlacedMovedAndDroppedOnTheRibbon()
        {
            if (!SalesDatabase.MySqlConfigured())
                return;
            using (new SalesDatabase(DatabaseType.MySql))
            {
                SystemSettings.CurrentUser = new UserBE { Id = 1, IsAdmin = true, Preferences = new Preferences() };
                GlobalVars.MenuFavoritesConfig = null;
                var main = new MainWindowViewModel(null, new RalnoRa.ViewModel.SchedulerViewModel(), new RalnoRa.ViewModel.UserTasksViewModel());
                var changed = new List<string>();
                EventHandler<MenuChangedEventArgs> onChanged = (sender, e) => changed.Add(e.GroupName);
                MainWindowViewModel.MenuChanged += onChanged;
                try
                {
                    string[] ids = main.Menu.Items.SelectMany(page => page.Items.OfType<MenuGroup>()).SelectMany(group => group.Items.OfType<MenuButton>())
                        .Where(x => !(x is SplitMenuButton) && main.Menu.FindButtonByKey(x.CommandID) == x).Select(x => x.CommandID).Distinct().Take(3).ToArray();
                    Assert.Equal(3, ids.Length);

                    var widget = new MenuWidgetViewModel();
                    widget.AddToFavorites(new List<string> { ids[0], ids[1] }, string.Empty, MyDropTargetType.AfterItem);
                    widget.AddToFavorites(ids[2], ids[0], MyDropTargetType.InsertRowsBefore);
                    widget.SwitchOrder(ids[2], ids[1], MyDropTargetType.InsertRowsAfter);
                    Assert.Equal(new[] { ids[2] + "_favorite", ids[1] + "_favorite", ids[0] + "_favorite" },
                        main.FavoritesPage.Items.OfType<MenuGroup>().Single().Items.OfType<MenuButton>().Select(x => x.Key));
                    Assert.Contains("FavoritesPage", changed);

                    var setup = new MenuWidgetConfigViewModel();
                    setup.CheckedKeys = new List<object> { ids[0], ids[2] };
                    setup.Apply();
                    widget.LoadConfig();
                    Assert.Equal(new[] { ids[2], ids[0] }, GlobalVars.MenuFavoritesConfig.Buttons.Values.OrderBy(x => x.Order).Select(x => x.Key));
                }
                finally
                {
                    MainWindowViewModel.MenuChanged -= onChanged;
                    MainWindowViewModel.GetMainMenuDelegate = null;
                    GlobalVars.MenuFavoritesConfig = null;
                }
            }
        }

        [Fact]
        public void TheNewsFeedListsTheNewsSentToThisTerminal()
        {
            int terminal = IniFile.Terminal;
            using (new SalesDatabase())
            {
                try
                {
                    IniFile.Terminal = 3;
                    InboxBO inbox = InboxBO.GetInstance();
                    inbox.DbInsert(new InboxBE { Receiver = "3", Message = "Stock count at six", MessageType = InboxBE.InboxMessageType.InboxMessageType_News, MessageStatus = InboxBE.InboxMessageStatus.InboxMessageStatus_Sent });
                    inbox.DbInsert(new InboxBE { Receiver = "4", Message = "For another till", MessageType = InboxBE.InboxMessageType.InboxMessageType_News, MessageStatus = InboxBE.InboxMessageStatus.InboxMessageStatus_Sent });

                    var feed = new NewsFeedViewModel();
                    Assert.Equal("Stock count at six", Assert.Single(feed.Presenter.News).Message);
                }
                finally
                {
                    IniFile.Terminal = terminal;
                }
            }
        }
    }
}
