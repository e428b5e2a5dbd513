using System.Collections.Generic;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// The set-up of the dashboard's menu widget (022 MenuWidgetConfigView): the user's favourites, in
    /// their order, each checked to stay; Apply drops the unchecked ones, saves the rest and shows
    /// them on the ribbon.
    /// </summary>
    public class MenuWidgetConfigViewModel : BindableBase
    {
        private List<object> _checkedKeys;

        public MenuWidgetConfigViewModel()
        {
            if (GlobalVars.MenuFavoritesConfig == null)
            {
                GlobalVars.MenuFavoritesConfig = new FavoritesMenuConfig();
                new ConfigProvider().Get(GlobalVars.MenuFavoritesConfig);
            }
            Favorites = GlobalVars.MenuFavoritesConfig.Buttons.Values.OrderBy(x => x.Order).ToList();
            _checkedKeys = Favorites.Select(x => (object)x.Key).ToList();
        }

        public List<FavoriteMenu> Favorites { get; }

        /// <summary>The keys of the favourites that stay.</summary>
        public List<object> CheckedKeys
        {
            get { return _checkedKeys; }
            set { SetProperty(ref _checkedKeys, value ?? new List<object>(), nameof(CheckedKeys)); }
        }

        public void Apply()
        {
            foreach (FavoriteMenu favorite in Favorites.Where(x => !_checkedKeys.Contains(x.Key)))
                GlobalVars.MenuFavoritesConfig.Buttons.Remove(favorite.Key);
            MenuWidgetViewModel.Save(Favorites.Where(x => _checkedKeys.Contains(x.Key)).ToList());
        }
    }
}
