using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// An entry of the favourites screen: a group or button of the main window's ribbon (Key,
    /// Caption, the key of the group it is in), or one of the user's favourite buttons.
    /// </summary>
    public class FavoritesNode
    {
        public string Key { get; set; }
        public string Caption { get; set; }
        public string ParentKey { get; set; }
        /// <summary>A button (only buttons become favourites; groups only hold them).</summary>
        public bool IsButton { get; set; }
    }

    /// <summary>
    /// The favourites screen: the ribbon of the main window (MainMenuNodes, its groups and their
    /// buttons) beside the user's favourite buttons in their order (FavoritesNodes). Buttons are
    /// added and removed, the selected favourite moved up or down; Save stores them, in the order
    /// shown, as the user's FavoritesMenuConfig (GlobalVars.MenuFavoritesConfig).
    /// </summary>
    public class FavoritesConfigViewModel : BindableBase
    {
        private FavoritesNode _selectedFavorite;

        public FavoritesConfigViewModel() : this(MainWindowViewModel.GetMainMenuDelegate?.Invoke())
        {
        }

        public FavoritesConfigViewModel(MenuGroups menu)
        {
            if (menu != null)
                foreach (MenuGroup group in menu.Items)
                    AddMenuNodes(group, null);

            if (GlobalVars.MenuFavoritesConfig != null)
                foreach (FavoriteMenu favorite in GlobalVars.MenuFavoritesConfig.Buttons.Values.OrderBy(x => x.Order))
                    FavoritesNodes.Add(new FavoritesNode
                    {
                        Key = favorite.Key,
                        Caption = MainMenuNodes.FirstOrDefault(x => x.Key == favorite.Key)?.Caption ?? favorite.Caption,
                        IsButton = true
                    });
        }

        public ObservableCollection<FavoritesNode> MainMenuNodes { get; } = new ObservableCollection<FavoritesNode>();

        public ObservableCollection<FavoritesNode> FavoritesNodes { get; } = new ObservableCollection<FavoritesNode>();

        /// <summary>The favourite that MoveOrderUp and MoveOrderDown move.</summary>
        public FavoritesNode SelectedFavorite
        {
            get { return _selectedFavorite; }
            set { SetProperty(ref _selectedFavorite, value, "SelectedFavorite"); }
        }

        private void AddMenuNodes(MenuGroup group, string parentKey)
        {
            MainMenuNodes.Add(new FavoritesNode { Key = group.Key, Caption = group.Caption, ParentKey = parentKey });
            foreach (MenuItem item in group.Items)
            {
                if (item is MenuGroup subGroup)
                    AddMenuNodes(subGroup, group.Key);
                else if (item is MenuButton button)
                {
                    MainMenuNodes.Add(new FavoritesNode { Key = button.Key, Caption = button.Caption, ParentKey = group.Key, IsButton = true });
                    if (button is SplitMenuButton split)
                        foreach (MenuButton inner in split.Items.OfType<MenuButton>())
                            MainMenuNodes.Add(new FavoritesNode { Key = inner.Key, Caption = inner.Caption, ParentKey = button.Key, IsButton = true });
                }
            }
        }

        /// <summary>
        /// The buttons among the nodes that are not favourites yet become favourites, before the
        /// given favourite (at the end without one).
        /// </summary>
        public void AddToFavorites(List<FavoritesNode> nodes, FavoritesNode before)
        {
            int index = before == null ? FavoritesNodes.Count : FavoritesNodes.IndexOf(before);
            if (index < 0)
                index = FavoritesNodes.Count;
            foreach (FavoritesNode node in nodes.Where(x => x.IsButton))
            {
                if (FavoritesNodes.Any(x => x.Key == node.Key))
                    continue;
                FavoritesNodes.Insert(index++, new FavoritesNode { Key = node.Key, Caption = node.Caption, IsButton = true });
            }
        }

        public void RemoveFromFavorites(List<FavoritesNode> nodes)
        {
            foreach (FavoritesNode node in nodes)
                FavoritesNodes.Remove(node);
        }

        public void MoveOrderUp()
        {
            int index = FavoritesNodes.IndexOf(SelectedFavorite);
            if (index > 0)
                FavoritesNodes.Move(index, index - 1);
        }

        public void MoveOrderDown()
        {
            int index = FavoritesNodes.IndexOf(SelectedFavorite);
            if (index >= 0 && index < FavoritesNodes.Count - 1)
                FavoritesNodes.Move(index, index + 1);
        }

        /// <summary>
        /// Stores the favourites in the order shown (the first is 1); false when the store fails.
        /// </summary>
        public bool Save()
        {
            var config = GlobalVars.MenuFavoritesConfig ?? new FavoritesMenuConfig();
            config.Buttons = new Dictionary<string, FavoriteMenu>();
            foreach (FavoritesNode node in FavoritesNodes)
                config.Buttons[node.Key] = new FavoriteMenu(node.Key) { Order = config.Buttons.Count + 1, Caption = node.Caption };
            if (!new ConfigProvider().Save(config))
                return false;
            GlobalVars.MenuFavoritesConfig = config;
            return true;
        }
    }
}
