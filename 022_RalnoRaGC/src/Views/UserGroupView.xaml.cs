/*
 * An entity view for editing a user group, hosted in a docking layout and exposed to the framework
 * through IView and IViewConfig. The constructor fills a tree from the given menu groups and
 * snapshots the XAML layout as the default settings. It also listens for the view model's request
 * to turn on custom filtering of the main menu tree. On first load the view model is told the view
 * is loaded, and saved layout settings are then restored. Show binds the view and opens it for a
 * new or a given entity. Close marks the hosting document panel closed and notifies the view
 * model, and row check boxes keep the view model's SelectedUsers in step with the user's choices.
 */
#pragma warning disable 1591

namespace RalnoRa.GC.Views {
    using System;
    using System.IO;
    using System.Collections.Generic;
    using System.ComponentModel;
    using DevExpress.Xpf.Editors;
    using DevExpress.Xpf.Grid;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using RalnoRa.Entities;
    using RalnoRa.Framework;
    using RalnoRa.GC.Core.Utils;
    using RalnoRa.GC.Core.ViewModel;
    using RalnoRa.GC.Utils;
    using RalnoRa.Utils;

    /// <summary>
    /// Interaction logic for UserGroupView.xaml
    /// </summary>
    public partial class UserGroupView : UserControl, IView<UserGroupViewModel>, IViewConfig {
        private UserGroupViewModel _viewModel;
        private EntityModelSettings _defaultSettings;

        #region Constructor

        public UserGroupView(UserGroupViewModel ViewModel, MenuGroups Menu) {
            InitializeComponent();
            _viewModel = ViewModel;
            // The tree's items come from the view model's TreeBuilder applied to the passed menu
            // groups.
            treeView.ItemsSource = _viewModel.TreeBuilder.BuilderTree(Menu);

            treeView.MouseDoubleClick += TreeView_MouseDoubleClick;
            
            
            // The layout is saved here, before View_Loaded restores stored settings, so
            // _defaultSettings holds the layout as defined in XAML. It is Base64 encoded together
            // with the panel names and count, and LoadSettings passes it to RestoreLayout.
            var ms = new System.IO.MemoryStream();
            uiLayoutManager.SaveLayoutToStream(ms);
            _defaultSettings = EntityModelSettings.SaveDefaultSettings(System.Convert.ToBase64String(ms.ToArray()),
                                                                       RalnoRa.GC.Utils.Extensions.GetPanelsName(
                                                                           uiLayoutManager),
                                                                       RalnoRa.GC.Utils.Extensions.GetPanelsCount(
                                                                           uiLayoutManager));
            _viewModel.ActivateCustomeNodeFilterRequest += _viewModel_ActivateCustomeNodeFilterRequest;
            this.Loaded += View_Loaded;
        }
        #endregion

        private void TreeView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Only a double-click with both Shift and Ctrl held does anything: it shows the
            // selected node's Key through MessageDispatcher. With no selected item nothing is
            // shown.
            bool shiftfKeyPressed = System.Windows.Input.Keyboard.IsKeyDown(Key.LeftShift) || System.Windows.Input.Keyboard.IsKeyDown(Key.RightShift);
            bool ctrlfKeyPressed = System.Windows.Input.Keyboard.IsKeyDown(Key.LeftCtrl) || System.Windows.Input.Keyboard.IsKeyDown(Key.RightCtrl);
            if (shiftfKeyPressed & ctrlfKeyPressed)
            {
                if (treeView.SelectedItem != null) RalnoRa.Framework.MessageDispatcher.Show(((Node)treeView.SelectedItem).Key);
            }
        }

        ~UserGroupView()
        {
            if (_viewModel == null) return;
            _viewModel.ActivateCustomeNodeFilterRequest -= _viewModel_ActivateCustomeNodeFilterRequest;
        }

        #region Commands
        private void View_Loaded(object sender, RoutedEventArgs e) {
            // Unhooked first so these steps run once; OnViewLoaded runs before the stored layout
            // is restored.
            this.Loaded -= View_Loaded;
            _viewModel.OnViewLoaded();
            this.LoadSettings(LoadSettingsMode.All);
        }
        #endregion

        #region Properties
        public UserGroupViewModel ViewModel {
            get { return _viewModel; }
        }
        #endregion

        #region Methods
        public void SetBinding() {
            this.DataContext = this._viewModel;
        }

        /// <summary>
        /// Binds the view, shows it and asks the view model to create a new UserGroup entity.
        /// </summary>
        public void Show() {
            SetBinding();
            this.Visibility = Visibility.Visible;
            _viewModel.NewEntity(new CommandParameter("UserGroup"));
        }

        #region IView<UserGroupViewModel> Members

        public event System.EventHandler<RalnoRa.Framework.ViewClosedEventArgs> ViewClosed;

        public object Ribbon
        {
            get { return MainRibbon; }
        }

        public string ViewId
        {
            get
            {
                return _viewModel.ViewId;
            }
        }

        /// <summary>
        /// Binds the view and shows it for an existing entity; Entity must be a UserGroupBE or the
        /// cast throws.
        /// </summary>
        public void Show(object Entity) {
            SetBinding();
            _viewModel.UserGroup = (UserGroupBE)Entity;
            this.Visibility = Visibility.Visible;
        }

        public void Close() {
            try {
                // The panel is closed only when this view sits in a ContentPresenter whose parent
                // is a DocumentPanel. Any exception here is swallowed, so OnViewClosed below still
                // runs.
                var container = this.Parent as System.Windows.Controls.ContentPresenter;
                if (container != null) {
                    var document = container.Parent as DevExpress.Xpf.Docking.DocumentPanel;
                    if (document != null) {
                        document.Closed = true;
                    }
                }
            } catch (Exception) {
            }
            _viewModel.OnViewClosed();
        }

        #endregion

        /// <summary>
        /// The check box's Tag must hold the UserBE it stands for. Unchecking removes that user
        /// from SelectedUsers and checking adds it.
        /// </summary>
        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            CheckBox box = (CheckBox)sender;
            this.ViewModel.SelectedUsers.Remove((UserBE)box.Tag);
        }
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            CheckBox box = (CheckBox)sender;
            this.ViewModel.SelectedUsers.Add((UserBE)box.Tag);
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Records the Uid of the pressed check box in a shared static field.
            RalnoRa.GC.Core.Utils.CheckBoxId.checkBoxId = ((CheckBox)sender).Uid;
        }

        #endregion //Methods

        #region IView implementation

        #region IView Members

        ViewModelBase IView.ViewModel
        {
            get
            {
                return _viewModel;
            }
        }

        public WindowTypes Type
        {
            get
            {
                return WindowTypes.Entity;
            }
        }

        public IView Iview
        {
            get
            {
                return this;
            }
        }

        public object RootGroup
        {
            get
            {
                return this.uiRootGroup;
            }
        }

        public Framework.EntityModelSettings DefaultSettings
        {
            get
            {
                return _defaultSettings;
            }
        }

        public bool AllowIncludeReports
        {
            get
            {
                return false;
            }
        }

        public object DockLayoutManager
        {
            get
            {
                return this.uiLayoutManager;
            }
        }

        public ViewModelBase ViewModelBase
        {
            get
            {
                return _viewModel;
            }
        }
        public object ExtraFieldsPanel
        {
            get
            {
                return DevExpress.Xpf.Docking.DockLayoutManagerExtension.GetItem(this.uiLayoutManager, RalnoRa.GC.Utils.Utils.ExtraFieldsPanelName);
            }
        }

        /// <summary>
        /// The current layout is saved as Base64 through SaveViewSettings; any exception is
        /// swallowed, so saving never throws to the caller.
        /// </summary>
        public void SaveSettings()
        {
            try
            {
                var ms = new System.IO.MemoryStream();
                uiLayoutManager.SaveLayoutToStream(ms);
                RalnoRa.GC.Utils.Utils.SaveViewSettings(uiLayoutManager, _viewModel, System.Convert.ToBase64String(ms.ToArray()));
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Restores the stored layout through RestoreLayout with the default settings captured in
        /// the constructor; exceptions are swallowed, so loading never throws to the caller.
        /// </summary>
        public void LoadSettings(LoadSettingsMode loadMode = LoadSettingsMode.All)
        {
            try
            {
                RalnoRa.GC.Utils.Utils.RestoreLayout(this.uiLayoutManager, this._viewModel, loadMode, _defaultSettings);
            }
            catch (Exception)
            { }
        }

        public string GetSettingsId()
        {
            return string.Empty;
        }

        public bool UseViewId
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Attaches the custom node filter, which stays attached until a filter pass finds
        /// SearchStringFind empty.
        /// </summary>
        private void _viewModel_ActivateCustomeNodeFilterRequest(object sender, EventArgs e)
        {
            uiMainMenuTreeView.CustomNodeFilter += treeListViewCustomNodeFilter;
        }

        /// <summary>
        /// While SearchStringFind is set, every node is decided here: it is shown if its Caption or
        /// any descendant's Caption matches, and its ancestors are then expanded. Once
        /// SearchStringFind is empty, the handler detaches itself without setting Handled, so the
        /// tree's own filtering decides that node.
        /// </summary>
        void treeListViewCustomNodeFilter(object sender, DevExpress.Xpf.Grid.TreeList.TreeListNodeFilterEventArgs e)
        {
            if (!string.IsNullOrEmpty(_viewModel.SearchStringFind))
            {
                // The pattern is built from the tree view's own SearchString. For "adm" the
                // criterion is Caption Like "%adm%", which matches any caption containing "adm".
                DevExpress.Data.Filtering.CriteriaOperator filter = new DevExpress.Data.Filtering.BinaryOperator("Caption", "%" + uiMainMenuTreeView.SearchString + "%", DevExpress.Data.Filtering.BinaryOperatorType.Like);

                if (IsNodeVisible(e.Node, filter) || IsChildNodeVisible(e.Node, filter))
                {
                    MakeNodeVisible(e.Node);
                    e.Visible = true;
                }
                else
                {
                    e.Visible = false;
                }
                e.Handled = true;
            }
            else
            {
                uiMainMenuTreeView.CustomNodeFilter -= treeListViewCustomNodeFilter;
            }
        }

        /// <summary>
        /// A depth-first search over all descendants that returns true at the first match. For A
        /// &gt; B &gt; C with only C matching, A is visible through B's subtree.
        /// </summary>
        public bool IsChildNodeVisible(DevExpress.Xpf.Grid.TreeListNode node, DevExpress.Data.Filtering.CriteriaOperator filter)
        {
            foreach (DevExpress.Xpf.Grid.TreeListNode subNode in node.Nodes)
            {
                if (IsNodeVisible(subNode, filter))
                {
                    return true;
                }
                if (IsChildNodeVisible(subNode, filter)) {
                    return true;
                }
            }
            return false;
        }

        public bool IsNodeVisible(DevExpress.Xpf.Grid.TreeListNode node, DevExpress.Data.Filtering.CriteriaOperator filter)
        {
            DevExpress.Data.Filtering.Helpers.ExpressionEvaluator eval;
            // The evaluator reads the property descriptors of the node content's runtime type, and
            // the Caption criterion is evaluated against that content.
            eval = new DevExpress.Data.Filtering.Helpers.ExpressionEvaluator(TypeDescriptor.GetProperties(node.Content.GetType()), filter);
            return eval.Fit(node.Content);
        }

        /// <summary>
        /// Expands every ancestor up to the root, but not the node itself, so a matching node deep
        /// in the tree can be seen.
        /// </summary>
        public void MakeNodeVisible(DevExpress.Xpf.Grid.TreeListNode node)
        {
            if (node.ParentNode == null)
            {
                return;
            }
            node.ParentNode.IsExpanded = true;
            MakeNodeVisible(node.ParentNode);
        }
        #endregion
        #endregion
    }
}
#pragma warning restore 1591
