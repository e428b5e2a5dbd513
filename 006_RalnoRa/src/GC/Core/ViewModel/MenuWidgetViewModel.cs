using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Utils;
using RalnoRa.Utils;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// The menu widget of a dashboard (022 MenuWidgetView): the ribbon as a tree, from which the user's
    /// favourites (GlobalVars.MenuFavoritesConfig, keyed by command id) are added, removed and put in
    /// order. A position is the drop's (the grid's or MyDropTargetType): before the target when it is
    /// InsertRowsBefore, else after it; with no target among the favourites, at the end. Each change is
    /// saved and the ribbon's favourites page is shown again.
    /// </summary>
    public class MenuWidgetViewModel : BindableBase
    {
        public MenuWidgetViewModel()
        {
            if (GlobalVars.MenuFavoritesConfig == null)
                LoadConfig();
        }

        /// <summary>Reads the user's favourites again.</summary>
        public void LoadConfig()
        {
            FavoritesMenuConfig config = new FavoritesMenuConfig();
            new ConfigProvider().Get(config);
            GlobalVars.MenuFavoritesConfig = config;
        }

        public void AddToFavorites(string commandId, string targetCommandId, Enum position)
        {
            AddToFavorites(new List<string> { commandId }, targetCommandId, position);
        }

        /// <summary>The commands that are no favourites yet, in the order given, at the position.</summary>
        public void AddToFavorites(List<string> commandIds, string targetCommandId, Enum position)
        {
            FavoritesMenuConfig config = GlobalVars.MenuFavoritesConfig;
            MenuGroups menu = MainWindowViewModel.GetMainMenuDelegate?.Invoke();
            List<FavoriteMenu> added = commandIds.Where(x => !string.IsNullOrEmpty(x) && !config.Buttons.ContainsKey(x)).Distinct()
                .Select(x => new FavoriteMenu(x) { Caption = menu?.FindButtonByKey(x)?.Caption }).ToList();
            if (added.Count == 0)
                return;
            List<FavoriteMenu> ordered = Ordered();
            ordered.InsertRange(InsertIndex(ordered, targetCommandId, position), added);
            foreach (FavoriteMenu favorite in added)
                config.Buttons.Add(favorite.Key, favorite);
            Save(ordered);
        }

        /// <summary>Moves a favourite to the position of another.</summary>
        public void SwitchOrder(string targetCommandId, string commandId, Enum position)
        {
            FavoriteMenu moved;
            if (targetCommandId == commandId || !GlobalVars.MenuFavoritesConfig.Buttons.TryGetValue(commandId ?? string.Empty, out moved))
                return;
            List<FavoriteMenu> ordered = Ordered();
            ordered.Remove(moved);
            ordered.Insert(InsertIndex(ordered, targetCommandId, position), moved);
            Save(ordered);
        }

        public void RemoveFromFavorites(List<string> commandIds)
        {
            bool removed = false;
            foreach (string commandId in commandIds.Where(x => x != null))
                removed |= GlobalVars.MenuFavoritesConfig.Buttons.Remove(commandId);
            if (removed)
                Save(Ordered());
        }

        private static List<FavoriteMenu> Ordered()
        {
            return GlobalVars.MenuFavoritesConfig.Buttons.Values.OrderBy(x => x.Order).ToList();
        }

        private static int InsertIndex(List<FavoriteMenu> ordered, string targetCommandId, Enum position)
        {
            int index = ordered.FindIndex(x => x.Key == targetCommandId);
            if (index < 0)
                return ordered.Count;
            return position != null && position.ToString() == nameof(MyDropTargetType.InsertRowsBefore) ? index : index + 1;
        }

        /// <summary>Numbers the favourites in the order given, saves them and shows them on the ribbon.</summary>
        internal static void Save(List<FavoriteMenu> ordered)
        {
            for (int i = 0; i < ordered.Count; i++)
                ordered[i].Order = i + 1;
            new ConfigProvider().Save(GlobalVars.MenuFavoritesConfig);
            MenuGroups menu = MainWindowViewModel.GetMainMenuDelegate?.Invoke();
            if (menu == null)
                return;
            MainWindowViewModel.CreateFavoritesMenu(menu, menu.Items.FirstOrDefault(x => x.Key == "FavoritesPage"));
            MainWindowViewModel.OnMenuChanged(typeof(MenuWidgetViewModel), "FavoritesPage");
        }
    }
}
