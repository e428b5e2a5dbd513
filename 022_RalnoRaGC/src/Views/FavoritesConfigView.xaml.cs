/*
 * Lets the user build a favorites list by copying nodes from a main-menu tree into a favorites
 * tree, removing or reordering them, and then confirming or cancelling as a dialog. The view
 * creates one FavoritesConfigViewModel and makes it the DataContext only once the window has
 * loaded. Each button handler calls a single view model method and then calls RefreshData on a
 * tree so the grid redraws the changed data. The dialog result is true only after the view model
 * reports a successful save.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using DevExpress.Data.TreeList;
using DevExpress.Xpf.Grid;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Utils;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for FavoritesConfigView.xaml
    /// </summary>
    public partial class FavoritesConfigView
    {
        /// <summary>
        /// View Model
        /// </summary>
        private FavoritesConfigViewModel _viewModel;

        /// <summary>
        /// Initialization
        /// </summary>
        public FavoritesConfigView()
        {
            // The tool-window wrapper is set up before InitializeComponent, and its icon is given
            // as an absolute pack URI into the resources assembly.
            new DXToolWindow(this, new DXToolWindowStyle { IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/panel_config.png", IconPathType = UriKind.Absolute });
            InitializeComponent();

            // The view model exists from construction, but bindings only see it after the Loaded
            // handler assigns it as DataContext.
            _viewModel = new FavoritesConfigViewModel();
            Loaded += CrmViewConfigView_Loaded;
        }

        /// <summary>
        /// This is a preview handler, so it runs before child controls receive the key. Enter moves
        /// focus to the next control, and the event is not marked handled.
        /// </summary>
        private void DXWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                Utils.Utils.FocusNext();
            }
        }

        /// <summary>
        /// Data Context
        /// </summary>
        private void CrmViewConfigView_Loaded(object sender, RoutedEventArgs e)
        {
            DataContext = _viewModel;
        }

        private void MoveUp_Click(object sender, RoutedEventArgs e)
        {
            // Reordering changes the view model, and then the main-menu tree is refreshed, not the
            // favorites tree.
            _viewModel.MoveOrderUp();
            this.uiMainMenuTree.RefreshData();
        }

        private void MoveDown_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.MoveOrderDown();
            this.uiMainMenuTree.RefreshData();
        }

        private void MoveLeft_Click(object sender, RoutedEventArgs e)
        {
            // Every selected item in the favorites tree must be a FavoritesNode, because the
            // foreach casts each one. An empty selection passes an empty list to the view model.
            var items = uiFavoritesTree.SelectedItems;
            List<FavoritesNode> nodesList = new List<FavoritesNode>();
            foreach (FavoritesNode item in items)
            {
                nodesList.Add(item);
            }

            _viewModel.RemoveFromFavorites(nodesList);
            this.uiFavoritesTree.RefreshData();
        }

        private void MoveRight_Click(object sender, RoutedEventArgs e)
        {
            // The main-menu tree yields nodes rather than rows. Nodes whose Content is null or is
            // not a FavoritesNode are skipped, so only real favorites candidates reach
            // AddToFavorites.
            var items = uiMainMenuTree.GetSelectedNodes();
            List<FavoritesNode> nodesList = new List<FavoritesNode>();
            foreach (var item in items)
            {
                if (item.Content != null && item.Content is FavoritesNode)
                {
                    FavoritesNode viewModelData = item.Content as FavoritesNode;
                    nodesList.Add(viewModelData);
                }                
            }

            _viewModel.AddToFavorites(nodesList, null);
            this.uiFavoritesTree.RefreshData();
        }

        /// <summary>
        /// Botón Aceptar
        /// </summary>
        private void btOk_Click(object sender, RoutedEventArgs e)
        {
            // The dialog closes with true only when Save succeeds. Otherwise the window stays open
            // for correction.
            if (this._viewModel.Save())
            {
                this.DialogResult = true;
            }
        }

        /// <summary>
        /// Botón Cancelar
        /// </summary>
        private void btCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closes the dialog with false, and no save is made from this handler.
            this.DialogResult = false;
        }
    }
}
