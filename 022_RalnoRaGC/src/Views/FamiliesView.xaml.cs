/*
 * Runs the family tree editing screen. The constructor connects view-model requests to modal
 * dialogs and stores the docking layout defined in XAML as base64 default settings. On the first
 * Loaded event the view model is told the view is ready, and the saved layout is restored on top
 * of those defaults. Show loads list data, binds the view model, and then either selects the given
 * item group or starts a new one. Dragging rows into a tree node re-parents families: DragOver
 * allows only that kind of drop, and Drop checks every dragged row, asks for confirmation and then
 * calls UpdateIdFamily for each row.
 */
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.DragDrop;
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Utils;
using static RalnoRa.Utils.Localization;
using Key = System.Windows.Input.Key;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Lógica de interacción para FamiliesView.xaml
    /// </summary>
    public partial class FamiliesView : System.Windows.Controls.UserControl, IView<FamiliesViewModel>, IViewConfig
    {

        private FamiliesViewModel _viewModel;
        /// <summary>
        /// Layout snapshot taken in the constructor before any saved layout is applied;
        /// LoadSettings passes it to RestoreLayout as the fallback, and DefaultSettings exposes it.
        /// </summary>
        private EntityModelSettings _defaultSettings;

        public FamiliesView(FamiliesViewModel ViewModel)
        {
            this.InitializeComponent();
            this._viewModel = ViewModel;
            this._viewModel.NewPrintLayoutRequest += new EventHandler<NewPrintLayoutEventArgs>(this.viewModel_NewPrintLayoutRequest);
            this._viewModel.ShowSwiftImportRequest += new EventHandler<EventArgs>(this._viewModel_ShowSwiftImportRequest);
            this._viewModel.ScrollToSelectedRequest += _viewModel_ScrollToSelectedRequest;
            this._viewModel.ShowExtraDescriptionsRequest += ShowExtraDescriptions;

            // The snapshot is taken before View_Loaded restores stored settings, so it holds the
            // XAML layout. The bytes are base64-encoded so they can be kept as a string together
            // with the panel names and panel count.
            MemoryStream memStream = new MemoryStream();
            uiLayoutManager.SaveLayoutToStream(memStream);
            _defaultSettings = EntityModelSettings.SaveDefaultSettings(System.Convert.ToBase64String(memStream.ToArray()), uiLayoutManager.GetPanelsName(), uiLayoutManager.GetPanelsCount());

            this.Loaded += View_Loaded;
        }

        private void ShowExtraDescriptions(object sender, EventArgs e)
        {
            // The family id is passed as a string along with the Family description type; the
            // dialog is modal, so this handler returns only after it closes.
            ExtraDescriptionsView win = new ExtraDescriptionsView(_viewModel.ItemGroup.Id.ToString(), RalnoRa.Utils.ExtraDescriptionType.Family);
            win.ShowDialog();
        }

        private void _viewModel_ShowSwiftImportRequest(object sender, EventArgs e)
        {
            // BasePresenter is cast to ISwiftImport for the dialog, and the tree is rebuilt only
            // when ShowDialog returns true, not on false or null.
            SwiftImportApplyView win = new SwiftImportApplyView((ISwiftImport)this._viewModel.BasePresenter);
            if (win.ShowDialog() == true)
            {
                _viewModel.RebuildFamilyTree();
            }
        }
        ~FamiliesView()
        {
            // The null check covers an instance whose constructor never reached the view-model
            // assignment.
            if (this._viewModel == null) return;
            this._viewModel.NewPrintLayoutRequest -= new EventHandler<NewPrintLayoutEventArgs>(this.viewModel_NewPrintLayoutRequest);
            this._viewModel.ShowSwiftImportRequest -= new EventHandler<EventArgs>(this._viewModel_ShowSwiftImportRequest);
        }

        private void View_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing first makes the view-model setup and the layout restore run once, even
            // though WPF raises Loaded again whenever the control re-enters the visual tree.
            this.Loaded -= View_Loaded;
            _viewModel.OnViewLoaded();
            // Restore Layout
            LoadSettings();
        }

        private void viewModel_NewPrintLayoutRequest(object sender, NewPrintLayoutEventArgs e)
        {
            // The dialog receives the existing layouts. The event args are filled and marked
            // handled only when the user confirms, so on cancel the view model receives the args
            // untouched.
            LayoutNameRequestView win = new LayoutNameRequestView(_viewModel.Layouts);
            if (win.ShowDialog() == true)
            {
                e.Handled = true;
                e.Name = win.LayoutName;
                e.ProjectType = (RalnoRa.Utils.Printing.LayoutProjectType)win.ProjectType;
            }
        }

        public FamiliesViewModel ViewModel
        {
            get { return this._viewModel; }
        }

        public event EventHandler<ViewClosedEventArgs> ViewClosed;

        public object Ribbon
        {
            get { return this.MainRibbon; }
        }

        public string ViewId
        {
            get { return _viewModel.ViewId; }
        }

        public void SetBinding()
        {
            // List data is loaded before DataContext is set, so bindings see filled lists when the
            // context changes.
            _viewModel.LoadListData();
            DataContext = this._viewModel;
        }

        public void Show(object Entity)
        {

            SetBinding();
            this.Visibility = Visibility.Visible;
            // Any argument that is not an ItemGroupBE, including the null passed by Show(), falls
            // to the else branch and starts a new family entity.
            if (Entity != null && Entity is RalnoRa.Entities.ItemGroupBE)
            {
                this._viewModel.ItemGroup = (RalnoRa.Entities.ItemGroupBE)Entity;
            }
            else
            {
                this._viewModel.NewEntity(new CommandParameter("Families"));
            }
            return;
        }

        public void Show()
        {
            Show(null);
        }

        public void Close()
        {
            // Closing goes through the hosting DocumentPanel's Closed property; the cast works
            // only when Parent is a DocumentPanel, and any exception is discarded, so Close does
            // not throw.
            try
            {
                ((DocumentPanel)this.Parent).Closed = true;
            }
            catch (Exception ex)
            {
            }
        }


        #region IView<FamiliesViewModel> Members

        ViewModelBase IView.ViewModel
        {
            get { return _viewModel; }
        }

        #endregion

        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Enter moves focus to the next control, as Tab does.
                Utils.Utils.FocusNext();
            }
        }

        public RalnoRa.Utils.WindowTypes Type
        {
            get { return RalnoRa.Utils.WindowTypes.Entity; }
        }

        public IView Iview
        {
            get { return this; }
        }

        public object RootGroup
        {
            get
            {
                return uiRootGroup;
            }
        }

        public EntityModelSettings DefaultSettings
        {
            get { return _defaultSettings; }
        }

        public bool AllowIncludeReports
        {
            get { return true; }
        }

        public object DockLayoutManager
        {
            get { return (uiLayoutManager != null) ? uiLayoutManager : null; }
        }

        public ViewModelBase ViewModelBase
        {
            get { return _viewModel; }
        }
        public object ExtraFieldsPanel
        {
            get
            {
                // Looks up the panel named by Utils.Utils.ExtraFieldsPanelName among the layout
                // manager's items; the result is returned as object.
                return this.uiLayoutManager.GetItem(Utils.Utils.ExtraFieldsPanelName);                
            }
        }

        public void SaveSettings()
        {
            try
            {
                // The current layout is serialized the same way as the constructor's default
                // snapshot and handed over as base64; any exception is discarded, so a failed save
                // does not interrupt the caller.
                MemoryStream memStream = new MemoryStream();
                uiLayoutManager.SaveLayoutToStream(memStream);
                Utils.Utils.SaveViewSettings(uiLayoutManager, _viewModel, Convert.ToBase64String(memStream.ToArray()));
            }
            catch (Exception ex)
            {
            }
        }

        public void LoadSettings(LoadSettingsMode loadMode = LoadSettingsMode.All)
        {
            try
            {
                // By default all settings are restored, with _defaultSettings as the fallback; an
                // exception here is discarded so that loading the view continues.
                Utils.Utils.RestoreLayout(uiLayoutManager, _viewModel, loadMode, _defaultSettings);
            }
            catch (Exception ex)
            {
            }
        }

        public string GetSettingsId()
        {
            return String.Empty;
        }

        public bool UseViewId
        {
            get { return false; }
        }

        private void TreeListControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            _viewModel.SetFamilySelected();
        }

        private void TreeListDragDropManager_Drop(object sender, TreeListDropEventArgs e)
        {
            
            // Only a drop into a node, which makes the rows its children, is accepted; any other
            // drop target is marked handled so the grid does not perform it.
            if (e.DropTargetType != DropTargetType.InsertRowsIntoNode)
            {
                ((DropEventArgs)e).Handled = true;
                return;
            }

            if (e.DraggedRows.Count < 1)
            {
                ((DropEventArgs)e).Handled = true;
                return;
            }

            // The target node's content is cast to ItemGroupBE; a null target makes the first
            // dragged node cancel the drop below.
            RalnoRa.Entities.ItemGroupBE targetitemGroup = (RalnoRa.Entities.ItemGroupBE)e.TargetNode.Content;

            // First pass, before anything changes. A null group on either side, a row dropped onto
            // itself (message 41339), or a move flagged by VerifyIfToParent (message 41340)
            // cancels the whole drop. Rows that are not TreeListNode are skipped here and in the
            // update loop.
            foreach (var row in e.DraggedRows)
            {
                if (row is TreeListNode)
                {
                    RalnoRa.Entities.ItemGroupBE itemGroup = (RalnoRa.Entities.ItemGroupBE)((TreeListNode)row).Content;
                    if (itemGroup != null && targetitemGroup != null)
                    {
                        if (targetitemGroup.Id == itemGroup.Id)
                        {
                            Framework.MessageDispatcher.ViewMessage(ViewMessageImage.Error,
                                Language.Translate(41321),
                                Language.Translate(41339));
                            ((DropEventArgs)e).Handled = true;
                            return;
                        }
                    }
                    else
                    {
                        ((DropEventArgs)e).Handled = true;
                        return;
                    }
                    if (_viewModel.VerifyIfToParent(itemGroup, targetitemGroup))
                    {
                        Framework.MessageDispatcher.ViewMessage(ViewMessageImage.Error,
                                Language.Translate(41321),
                                Language.Translate(41340));
                        ((DropEventArgs)e).Handled = true;
                        return;
                    }
                }
            }

            // The question names the target's description and defaults to Yes. On Yes, each
            // dragged node is re-parented through UpdateIdFamily and the event stays unhandled; on
            // No it is marked handled so nothing moves. Example: dragging families 5 and 7 onto 3
            // calls UpdateIdFamily(5, 3) and then UpdateIdFamily(7, 3).
            if (RalnoRa.Framework.MessageDispatcher.Show(Language.Translate(41341, targetitemGroup.Description),
                                            Language.Translate(41342),
                                            RalnoRa.Framework.MessageButton.YesNo, RalnoRa.Framework.MessageImage.Question,
                                            RalnoRa.Framework.MessageResult.Yes)
                        == RalnoRa.Framework.MessageResult.Yes)
            {
                foreach (var row in e.DraggedRows)
                {
                    if (row is TreeListNode)
                    {                        
                        RalnoRa.Entities.ItemGroupBE itemGroup = (RalnoRa.Entities.ItemGroupBE)((TreeListNode)row).Content;
                        _viewModel.UpdateIdFamily(itemGroup.Id, targetitemGroup.Id);
                    }
                }
            }
            else
            {
                ((DropEventArgs)e).Handled = true;
            }
        }

        private void TreeListDragDropManager_DragOver(object sender, TreeListDragOverEventArgs e)
        {
            // While dragging, any target other than insertion into a node shows as not allowed;
            // Handled is always set so the grid's own drag-over logic does not replace this
            // AllowDrop value.
            if (e.Manager.ViewInfo.DropTargetType != DropTargetType.InsertRowsIntoNode)
            {                
                e.AllowDrop = false;
            }
            e.Handled = true;

        }

        private void TreeListView_NodeChanged(object sender, DevExpress.Xpf.Grid.TreeList.TreeListNodeChangedEventArgs e)
        {
            // When a node is added, its parent is expanded so the new child is visible; the work
            // is deferred through the dispatcher so it runs after the current change notification
            // has finished.
            if (e.ChangeType == DevExpress.Data.TreeList.NodeChangeType.Add)
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (e.Node.ParentNode != null)
                    {
                        e.Node.ParentNode.IsExpanded = true;
                    }
                }));
            }
        }

        private void _viewModel_ScrollToSelectedRequest(object sender, EventArgs e)
        {
            // The node is found by the selected family's Id used as the key value; when none
            // matches, nothing happens.
            var node = treeListView.GetNodeByKeyValue(_viewModel.SelectedFamily.Id);
            if (node != null)
            {
                treeListView.ScrollIntoView(node.RowHandle);
                // Walks up from the selected node and expands each ancestor until the root. For a
                // family under B, which sits under A, B is expanded and then A, so even a deeply
                // collapsed branch opens.
                while (node.ParentNode != null)
                {
                    if (node.ParentNode != null)
                    {
                        node.ParentNode.IsExpanded = true;
                        node = node.ParentNode;
                    }
                }
            }
        }
    }
}
