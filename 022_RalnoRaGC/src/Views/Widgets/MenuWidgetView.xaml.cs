/*
 * Flattens the main menu into a list of ExtendedNode rows for the uiMenuTree tree list, each
 * carrying the Id of its parent. Users can run a row's command with Enter or a double-click, and
 * can add, remove or reorder favorites through a context menu or by drag and drop. The tree is
 * rebuilt whenever the ribbon refreshes. Favorite changes go to MenuWidgetViewModel, while
 * GlobalVars.MenuFavoritesConfig.Buttons decides whether a command is already a favorite.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using DevExpress.Xpf.Grid.DragDrop;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Core.Utils;
using System;
using DevExpress.Xpf.Grid;
using RalnoRa.GC.Utils;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using Key = System.Windows.Input.Key;
using MenuItem = RalnoRa.Framework.MenuItem;

namespace RalnoRa.GC.Views.Widgets
{
    /// <summary>
    /// Interaction logic for MenuWidgetView.xaml
    /// </summary>
    public partial class MenuWidgetView : UserControl
    {
        #region Variables

        private MenuWidgetViewModel _viewModel;
        private MenuGroups _menu;
        /// <summary>
        /// Maps the Id of each non-empty MenuGroup or SplitMenuButton to the MenuButton nodes
        /// directly beneath it. It lets a parent row stand for all its child commands when
        /// favoriting or dragging, and is replaced on every rebuild.
        /// </summary>
        private Dictionary<string, List<ExtendedNode>> _nodesByParent;
        #endregion // Variables

        #region Contructors

        public MenuWidgetView()
        {
            InitializeComponent();
            // Any failure while reading the menu or building nodes is swallowed and leaves the
            // tree without items. The DataContext and event subscriptions below still run.
            try
            {
                _viewModel = new MenuWidgetViewModel();
                _nodesByParent = new Dictionary<string, List<ExtendedNode>>();
                _menu = MainWindowViewModel.GetMainMenuDelegate.Invoke();
                // Top-level items get the parent Id "root", which is never a key of
                // _nodesByParent, so top-level buttons belong to no child list.
                uiMenuTree.ItemsSource = AddToList(_menu.Items.ToList(), new List<ExtendedNode>(), "root");
            }
            catch { }
            
            this.DataContext = _viewModel;
            
            // Every ribbon refresh rebuilds the tree through Rebuild(true).
            RibbonBuilder.RibbonRefreshed += RibbonBuilder_RibbonRefreshed;
            uiMenuTree.FilterChanged += uiMenuTree_FilterChanged;
        }

        #endregion // Constructors

        /// <summary>
        /// Reloads the view model config unless the call follows a ribbon refresh, then rereads the
        /// main menu and regenerates every node. _nodesByParent must be replaced first: AddToList
        /// only adds missing keys, so old child lists would otherwise keep nodes from the previous
        /// build.
        /// </summary>
        public void Rebuild(bool fromRibbon = false)
        {
            if(!fromRibbon)
                _viewModel.LoadConfig();
            uiMenuTree.ShowLoadingPanel = true;
            _menu = MainWindowViewModel.GetMainMenuDelegate.Invoke();
            _nodesByParent = new Dictionary<string, List<ExtendedNode>>();
            uiMenuTree.ItemsSource = AddToList(_menu.Items.ToList(), new List<ExtendedNode>(), "root");
            
            uiMenuTree.RefreshData();
            uiMenuTree.ShowLoadingPanel = false;
        }

        private void uiMenuTree_FilterChanged(object sender, RoutedEventArgs e)
        {
            // After filtering, the first visible row is focused and selected, so Enter runs its
            // command at once.
            if (uiMenuTree.VisibleRowCount > 0)
            {
                uiMenuTree.View.FocusedNode = uiMenuTree.View.GetNodeByVisibleIndex(0);
                uiMenuTree.SelectedItem = uiMenuTree.View.FocusedRowData.Row;
                uiMenuTree.View.Focus();
            }
        }

        private void RibbonBuilder_RibbonRefreshed(object sender, EventArgs e)
        {
            this.Rebuild(true);
        }

        private void uiMenuTreeView_KeyDown(object sender, KeyEventArgs e)
        {
            // Only a selected row with a non-empty CommandId runs a command. The key is marked
            // handled only in that case, so Enter on a group row passes through.
            if (e.Key == Key.Enter || e.Key == Key.Return)
            {
                if (uiMenuTree.SelectedItem != null)
                {
                    Node node = (Node)uiMenuTree.SelectedItem;
                    if (!string.IsNullOrEmpty(node.CommandId))
                    {
                        e.Handled = true;
                        CommandBroker.Execute(node.CommandId, node.CommandParameter);
                    }
                }
            }
        }
        private void uiMenuTreeView_RowDoubleClick(object sender, RowDoubleClickEventArgs e)
        {
            Node node = (Node)uiMenuTree.SelectedItem;
            CommandBroker.Execute(node.CommandId, node.CommandParameter);
        }

        /// <summary>
        /// Walks the items depth-first, appending to the same list and returning it. Example: a
        /// group G holding buttons A and B under root yields G (parent "root"), then A and B
        /// (parent G's Id), and _nodesByParent[G.Id] = [A, B]. Empty groups, and split buttons with
        /// no items and no main button, produce no node, and neither do their children.
        /// </summary>
        private List<ExtendedNode> AddToList(IEnumerable<MenuItem> items, List<ExtendedNode> list, string parentId)
        {

            foreach (MenuItem item in items)
            {

                if (item is MenuGroup)
                {
                    MenuGroup menugroup = (MenuGroup)item;
                    if (menugroup.Items.Count > 0)
                    {
                        // The FavoritesPage group gets no row of its own, but its children are
                        // still added with its Id as their parent. The FavoritesGroup row shows a
                        // translated caption instead of its own.
                        if (menugroup.Key != "FavoritesPage")
                        {
                            if (menugroup.Key == "FavoritesGroup")
                            {
                                list.Add(new ExtendedNode(parentId, RalnoRa.Utils.Localization.Language.Translate(38066), menugroup.Key) { Id = menugroup.Id.ToString(), IsExpanded = true, IsParent = true });
                            }
                            else
                            {
                                list.Add(new ExtendedNode(parentId, menugroup.Caption, menugroup.Key) { Id = menugroup.Id.ToString(), IsExpanded = true, IsParent = true });
                            }
                        }

                        // The key is registered before recursing, so the MenuButton children found
                        // below are collected into it.
                        if (!_nodesByParent.ContainsKey(menugroup.Id.ToString()))
                        {
                            _nodesByParent.Add(menugroup.Id.ToString(), new List<ExtendedNode>());
                        }

                        AddToList(menugroup.Items, list, menugroup.Id.ToString());
                    }
                }

                // This test is a plain if after the MenuGroup test, so every item is checked here
                // too. A SplitMenuButton is handled in this branch and skips the MenuButton
                // branch.
                if (item is SplitMenuButton)
                {
                    SplitMenuButton button = (SplitMenuButton)item;
                    // Permission only sets IsEnable; commands the user may not run still get a
                    // node.
                    bool enable = SystemSettings.CurrentUser.CheckActionPermission(button.CommandID);

                    if (button.Items.Count > 0 || button.HaveMainButton)
                    {
                        // IncludeSelf marks a split button with its own main command, so
                        // favoriting this row includes its CommandId as well as its children's.
                        list.Add(new ExtendedNode(parentId, button.Caption, button.Key) { Id = button.Id.ToString(), IsExpanded = true, IsParent = true, CommandId = button.CommandID, CommandParameter = button.CommandParameter, IconPath = button.SmallIcon, IsEnable = enable, IncludeSelf = button.HaveMainButton });

                        if (!_nodesByParent.ContainsKey(button.Id.ToString()))
                        {
                            _nodesByParent.Add(button.Id.ToString(), new List<ExtendedNode>());
                        }

                        AddToList(button.Items, list, button.Id.ToString());
                    }
                }
                else if (item is MenuButton)
                {
                    MenuButton button = (MenuButton)item;
                    bool enable = SystemSettings.CurrentUser.CheckActionPermission(button.CommandID);
                    var node = new ExtendedNode(parentId, button.Caption, button.Key) { Id = button.Id.ToString(), IsExpanded = false, CommandId = button.CommandID, CommandParameter = button.CommandParameter, IconPath = button.SmallIcon, IsEnable = enable };

                    // Buttons whose Key contains "_favorite" are flagged IsFavorites, and DragOver
                    // lets only rows with that flag receive a drop.
                    if (button.Key.Contains("_favorite"))
                    {
                        node.IsFavorites = true;
                    }
                    // A button whose parent Id is not a key (for example "root") is still listed
                    // but joins no child list.
                    if (_nodesByParent.ContainsKey(parentId))
                    {
                        _nodesByParent[parentId].Add(node);
                    }

                    list.Add(node);
                }
            }

            return list;
        }

        /// <summary>
        /// Builds a one-item context menu for the selected row each time the grid menu opens. If
        /// the row's CommandId is already a key of MenuFavoritesConfig.Buttons, the item removes it
        /// from favorites; otherwise the item adds it. A null CommandId always gets the add item.
        /// </summary>
        private void uiMenuTreeView_ShowGridMenu(object sender, GridMenuEventArgs e)
        {
            System.Windows.Controls.MenuItem favoriteMenuItem;
            ImageSource icon = null;
            var node = (Node)uiMenuTree.SelectedItem;
            // With nothing selected, the existing ContextMenu is left as it is.
            if (node == null)
                return;
            if(node.CommandId != null && GlobalVars.MenuFavoritesConfig.Buttons.ContainsKey(node.CommandId))
            {
                icon = new System.Windows.Media.Imaging.BitmapImage(RalnoRa.Resources.ResourceManager.GetImage("16x16/favorite_remove.png"));
                var image = new Image();

                image.Source = icon;
                favoriteMenuItem = new System.Windows.Controls.MenuItem()
                {
                    Name = "removeFromFavoritesCommandId",
                    Tag = node.Key,
                    Header = RalnoRa.Utils.Localization.Language.Translate(38065),
                    Icon = image
                };
                favoriteMenuItem.Click += removeFromFavoritesCommandId_ItemClick;
                
            }
            else
            {
                icon = new System.Windows.Media.Imaging.BitmapImage(RalnoRa.Resources.ResourceManager.GetImage("16x16/favorite.png"));
                var image = new Image();

                image.Source = icon;
                favoriteMenuItem = new System.Windows.Controls.MenuItem()
                {
                    Name = "addToFavoritesCommandId",
                    Tag = node.Key,
                    Header = RalnoRa.Utils.Localization.Language.Translate(38064),
                    Icon = image
                };
                favoriteMenuItem.Click += addToFavoritesCommandId_ItemClick;
            }

            if (favoriteMenuItem != null)
            {
                // A new ContextMenu is created on each opening, so it holds only the item just
                // built.
                uiMenuTree.ContextMenu = new System.Windows.Controls.ContextMenu();
                uiMenuTree.ContextMenu.Items.Add(favoriteMenuItem);
            }
        }

        /// <summary>
        /// Acts on every selected row, not only the one clicked. A parent row with a child list
        /// expands into its children's commands, plus its own when IncludeSelf is set. Every other
        /// row contributes its own CommandId.
        /// </summary>
        private void addToFavoritesCommandId_ItemClick(object sender, RoutedEventArgs e)
        {
            List<string> commands = new List<string>();
            foreach (TreeListNode selectedNode in uiMenuTree.GetSelectedNodes())
            {
                if (selectedNode.Content != null && selectedNode.Content is ExtendedNode)
                {
                    ExtendedNode node = (ExtendedNode)selectedNode.Content;
                    if (node.IsParent && _nodesByParent.ContainsKey(node.Id))
                    {
                        if (node.IncludeSelf)
                            commands.Add(node.CommandId);
                        commands.AddRange(_nodesByParent[node.Id].Select(x => x.CommandId));
                    }
                    else
                        commands.Add(node.CommandId);
                }
            }
            // A menu click has no target row, so an empty target Id is passed.
            _viewModel.AddToFavorites(commands, string.Empty, MyDropTargetType.AfterItem);
        }

        /// <summary>
        /// Unlike adding, parent rows are not expanded: each selected row contributes only its own
        /// CommandId.
        /// </summary>
        private void removeFromFavoritesCommandId_ItemClick(object sender, RoutedEventArgs e)
        {
            List<string> commands = new List<string>();
            foreach (TreeListNode selectedNode in uiMenuTree.GetSelectedNodes())
            {
                if (selectedNode.Content != null && selectedNode.Content is ExtendedNode)
                {
                    ExtendedNode node = (ExtendedNode)selectedNode.Content;
                    commands.Add(node.CommandId);
                }
            }
            _viewModel.RemoveFromFavorites(commands);
        }

        /// <summary>
        /// Handles a drop onto a favorites row. Each dragged row is treated in one of three ways. A
        /// parent with a child list contributes its children's commands, plus its own with
        /// IncludeSelf. A command not yet a favorite is collected for adding. A command that is
        /// already a favorite is reordered against the target at once through SwitchOrder. Example:
        /// dragging favorite X and new command Y onto T calls SwitchOrder(T, X, type), then
        /// AddToFavorites("Y", T, type).
        /// </summary>
        private void TreeListDragDropManager_Drop(object sender, TreeListDropEventArgs e)
        {
            if (e.DraggedRows.Count > 0 && e.TargetNode != null)
            {
                ExtendedNode node = ((ExtendedNode)e.TargetNode.Content);

                if (e.DraggedRows.Count > 1)
                {
                    List<string> commands = new List<string>();
                    for (int i = 0; i < e.DraggedRows.Count; i++)
                    {
                        var srcNode = (ExtendedNode)(e.DraggedRows[i] as TreeListNode).Content;
                        if (srcNode.IsParent && _nodesByParent.ContainsKey(srcNode.Id))
                        {
                            if (srcNode.IncludeSelf)
                                commands.Add(srcNode.CommandId);
                            commands.AddRange(_nodesByParent[srcNode.Id].Select(x => x.CommandId));
                        }
                        else if (!GlobalVars.MenuFavoritesConfig.Buttons.ContainsKey(srcNode.CommandId))
                            commands.Add(srcNode.CommandId);
                        else
                            _viewModel.SwitchOrder(node.CommandId, srcNode.CommandId, e.DropTargetType);
                    }
                    // Collected commands are added in a single call after the loop; exactly one
                    // uses the single-command overload.
                    if (commands.Count == 1)
                        _viewModel.AddToFavorites(commands[0], node.CommandId, e.DropTargetType);
                    else if (commands.Count > 1)
                        _viewModel.AddToFavorites(commands, node.CommandId, e.DropTargetType);
                }
                else
                {
                    // A single dragged row follows the same rules as each row in the loop above.
                    List<string> commands = new List<string>();
                    var srcNode = (ExtendedNode)(e.DraggedRows[0] as TreeListNode).Content;
                    if (srcNode.IsParent && _nodesByParent.ContainsKey(srcNode.Id))
                    {
                        if (srcNode.IncludeSelf)
                            commands.Add(srcNode.CommandId);
                        commands.AddRange(_nodesByParent[srcNode.Id].Select(x => x.CommandId));
                    }
                    else if(!GlobalVars.MenuFavoritesConfig.Buttons.ContainsKey(srcNode.CommandId))
                        commands.Add(srcNode.CommandId);
                    else
                        _viewModel.SwitchOrder(node.CommandId, srcNode.CommandId, e.DropTargetType);
                    if (commands.Count == 1)
                        _viewModel.AddToFavorites(commands[0], node.CommandId, e.DropTargetType);
                    else if (commands.Count > 1)
                        _viewModel.AddToFavorites(commands, node.CommandId, e.DropTargetType);
                }

            }
            // The drop is marked handled in every case, even without a target, so the drag-drop
            // manager does not move rows itself.
            e.Handled = true;
        }

        /// <summary>
        /// A drop is allowed only over a row whose node is flagged IsFavorites. Empty space or any
        /// other row rejects it.
        /// </summary>
        private void TreeListDragDropManager_DragOver(object sender, TreeListDragOverEventArgs e)
        {
            var node = uiMenuTreeView.GetNodeByRowHandle(e.HitInfo.RowHandle);
            if (node == null)
            {
                e.AllowDrop = false;
                e.Handled = true;
                return;
            }

            if(!((ExtendedNode)node.Content).IsFavorites)
            {
                e.AllowDrop = false;
                e.Handled = true;
            }
        }
    }
}
