/*
 * A WPF user control for browsing and editing print layouts. The constructor subscribes to
 * view-model events and builds a tree of nodes by splitting each layout's dot-separated
 * VisualPath. It also saves the untouched docking layout as the default settings. Choosing a tree
 * node asks the view model for the layouts under that key, which the list box then shows. Choosing
 * a layout in the list sets which Layout properties the property grid may edit. Grid edits, dialog
 * answers, key presses and dropped .xdl files go back to the view model.
 */
using DevExpress.Data.TreeList;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Internal;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.PropertyGrid;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Reports.Data;
using RalnoRa.GC.Reports.Model;
using RalnoRa.GC.Utils;
using RalnoRa.GC.Utils.WaitingDialog;
using RalnoRa.GC.Widgets;
using RalnoRa.Presenter;
using DataFormats = System.Windows.DataFormats;
using Extensions = RalnoRa.Framework.Extensions;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using Key = System.Windows.Input.Key;
using RalnoRa.Utils.Printing;

using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RalnoRa.GC.Views
{
    public partial class LayoutView : UserControl, IView<LayoutViewModel>, IView, IViewConfig
    {
        /// <summary>
        /// Flat list of tree nodes, one per distinct dot-joined path prefix, linked to parents by
        /// ParentKey. It is rebuilt whenever the view model reports a new LayoutList, and it is
        /// searched by Key to keep the tree in step with the view model's selected layout.
        /// </summary>
        private List<TreeNode<Layout>> _layoutNodeList;
        private LayoutViewModel _viewModel;
        /// <summary>
        /// Docking layout as it stood right after InitializeComponent, before any saved settings
        /// were applied. LoadSettings hands it to RestoreLayout as the fallback.
        /// </summary>
        private EntityModelSettings _defaultSettings;
        private DevExpress.Xpf.Docking.TabbedGroup _reportsPanel;

        public LayoutViewModel ViewModel
        {
            get { return _viewModel; }
        }

        public object Ribbon
        {
            get { return MainRibbon; }
        }

        public string ViewId
        {
            get { return _viewModel.ViewId; }
        }


        public event EventHandler<ViewClosedEventArgs> ViewClosed;

        /// <summary>
        /// Order matters here: treeView and uiLayoutManager exist only after InitializeComponent,
        /// and the default snapshot must be taken before View_Loaded restores saved settings over
        /// it.
        /// </summary>
        public LayoutView(LayoutViewModel viewModel)
        {
            _viewModel = viewModel;
            // These subscriptions come before the tree is built, so a LayoutList change during
            // construction still rebuilds the tree.
            _viewModel.PropertyChanged += ViewModel_PropertyChanged;
            _viewModel.NewPrintLayoutRequest += viewModel_NewPrintLayoutRequest;
            _viewModel.SelectedLayoutChanged += viewModel_OnSelectedLayoutChanged;
            InitializeComponent();

            treeView.ColumnsSource = _viewModel.ColumnList;
            UpdateLayoutNodeList();

            KeyDown += LayoutView_KeyDown;
            _viewModel.RequestImportExportFilename += RequestImportExport;

            // Saves the docking layout into memory and encodes it as base64, the same form
            // SaveSettings uses, so default and saved layouts can be handled alike.
            var contents = new MemoryStream();
            uiLayoutManager.SaveLayoutToStream(contents);
            this._defaultSettings = EntityModelSettings.SaveDefaultSettings(Convert.ToBase64String(contents.ToArray()), this.uiLayoutManager.GetPanelsName(), this.uiLayoutManager.GetPanelsCount());
            this.Loaded += View_Loaded;
        }

        ~LayoutView()
        {
            _viewModel.PropertyChanged -= ViewModel_PropertyChanged;
            _viewModel.NewPrintLayoutRequest -= viewModel_NewPrintLayoutRequest;
            _viewModel.RequestImportExportFilename -= RequestImportExport;
        }

        #region IView

        ViewModelBase IView.ViewModel
        {
            get { return _viewModel; }
        }

        public IView Iview
        {
            get { return this; }
        }

        public EntityModelSettings DefaultSettings
        {
            get { return _defaultSettings; }
        }

        #region hiding report panels
        public bool AllowIncludeReports
        { 
            get { return false; }
        }
        #endregion hiding report panels

        public ViewModelBase ViewModelBase
        {
            get
            {
                return this._viewModel;
            }
        }

        /// <summary>
        /// Looks up the docking item under the shared extra-fields panel name; the result is
        /// whatever the layout manager returns for that name.
        /// </summary>
        public object ExtraFieldsPanel
        {
            get
            {
                return uiLayoutManager.GetItem(Utils.Utils.ExtraFieldsPanelName);
            }
        }

        /// <summary>
        /// Saves the current docking layout as base64 through the shared settings helper. Any
        /// exception is discarded, so the caller gets no sign that the save failed.
        /// </summary>
        public void SaveSettings()
        {
            try
            {
                var contents = new MemoryStream();
                uiLayoutManager.SaveLayoutToStream(contents);
                Utils.Utils.SaveViewSettings(this.uiLayoutManager, this._viewModel, Convert.ToBase64String(contents.ToArray()), false, null);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Restores the docking layout for the given mode, with the constructor's snapshot as the
        /// fallback, then empties the report panel's items if that panel is set. Errors are
        /// discarded, as in SaveSettings.
        /// </summary>
        public void LoadSettings(LoadSettingsMode loadMode = LoadSettingsMode.All)
        {
            try
            {
                Utils.Utils.RestoreLayout(
                    uiLayoutManager
                    , _viewModel
                    , loadMode
                    , _defaultSettings
                    , false
                    , null
                );

                if (_reportsPanel != null)
                {
                    _reportsPanel.Items.Clear();
                }
            }
            catch (Exception)
            {
            }
        }

        public string GetSettingsId()
        {
            return string.Empty;
        }

        public bool UseViewId
        {
            get { return false; }
        }
        #endregion

        /// <summary>
        /// Removes itself first so this runs once, even though WPF can raise Loaded again when the
        /// control is re-hosted. The view model is told about the load before saved settings are
        /// applied.
        /// </summary>
        private void View_Loaded(object sender, RoutedEventArgs e)
        {
            this.Loaded -= View_Loaded;
            _viewModel.OnViewLoaded();
            LoadSettings(LoadSettingsMode.All);
        }

        /// <summary>
        /// Export and CreateEmptyLayout get a save dialog seeded with the suggested name; every
        /// other operation gets an open dialog. Handled and Filename are set only when the user
        /// presses OK, so a cancel leaves the arguments as they came in. FileExtension is written
        /// without a dot: "xdl" gives the filter "&lt;text&gt; (.xdl)|*.xdl|All Files (*.*)|*.*".
        /// </summary>
        private void RequestImportExport(object sender, ImportExportRequestEventArgs e)
        {
            if(e.Operation == ImportExportOperation.Export || e.Operation == ImportExportOperation.CreateEmptyLayout)
            {
                var dialog = new System.Windows.Forms.SaveFileDialog();
                dialog.CheckPathExists = true;
                dialog.Filter = Language.Translate(44190) + " (." + e.FileExtension + ")|*." + e.FileExtension + "|All Files (*.*)|*.*";
                dialog.FilterIndex = 1;
                dialog.FileName = e.Filename;
                if(dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    e.Handled = true;
                    e.Filename = dialog.FileName;
                }
            }
            else
            {
                var dialog = new System.Windows.Forms.OpenFileDialog();
                dialog.Filter = Language.Translate(44190) + " (." + e.FileExtension + ")|*." + e.FileExtension + "|All Files (*.*)|*.*";
                dialog.FilterIndex = 1;

                if(dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    e.Handled = true;
                    e.Filename = dialog.FileName;
                }
            }
        }

        /// <summary>
        /// Delete removes the layout the view model has loaded. Nothing happens while Model is
        /// null.
        /// </summary>
        private void LayoutView_KeyDown(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Delete)
            {
                if(_viewModel.Model != null)
                {
                    this._viewModel.DeleteLayout(null);
                }
            }
        }

        /// <summary>
        /// When a model is loaded, the naming dialog opens preset with the requested project and
        /// layout types; otherwise it gets only the existing layouts. The answers are copied back
        /// and Handled is set only if the dialog returns true.
        /// </summary>
        void viewModel_NewPrintLayoutRequest(object sender, NewPrintLayoutEventArgs e)
        {
            LayoutNameRequestView window;

            if(_viewModel.Model != null)
            {
                window = new LayoutNameRequestView(_viewModel.LayoutList, e.ProjectType, e.LayoutType);
            }
            else
            {
                window = new LayoutNameRequestView(_viewModel.LayoutList);
            }

            if(window.ShowDialog() == true)
            {
                e.Handled = true;
                e.Name = window.LayoutName;
                e.ProjectType = (LayoutProjectType)window.ProjectType;
                e.LayoutType = (LayoutTypes)window.LayoutType;
            }
        }

        /// <summary>
        /// Brings the tree in line with the view model's selected layout. It finds the node whose
        /// Key equals the layout's VisualPath, selects it, scrolls to it, then collapses everything
        /// and expands each ancestor, so only the path to the selection stays open. When the node
        /// is already selected, nothing changes. Exceptions are logged rather than raised.
        /// </summary>
        void viewModel_OnSelectedLayoutChanged(object sender, EventArgs e)
        {
            try
            {
                if(_viewModel == null || _viewModel.Layout == null)
                    return;

                // Null when no node has this key; the tree selection is then cleared.
                var l = _layoutNodeList.FirstOrDefault(x => x.Key == _viewModel.Layout.VisualPath);

                if(l != treeView.SelectedItem)
                {
                    treeView.SelectedItem = l;

                    var node = treeListView.GetNodeByKeyValue(_viewModel.Layout.VisualPath);
                    if(node != null)
                    {
                        treeListView.ScrollIntoView(node.RowHandle);

                        treeListView.CollapseAllNodes();
                        // Walks upward from the selected node. For "Documents.SalesDocument.X" it
                        // expands "Documents.SalesDocument" and then "Documents", stopping at the
                        // node whose ParentNode is null.
                        while(node.ParentNode != null)
                        {
                            if(node.ParentNode != null)
                            {
                                node.ParentNode.IsExpanded = true;
                                node = node.ParentNode;
                            }
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                RalnoRa.Utils.Log.Write(ex);
            }
        }

        public void Show()
        {
            this.SetBinding();
            this.Visibility = Visibility.Visible;
        }

        private void SetBinding()
        {
            DataContext = _viewModel;
        }

        /// <summary>
        /// Same as Show(), but also gives the entity to the view model as its model after the view
        /// becomes visible.
        /// </summary>
        public void Show(Object Entity)
        {
            this.SetBinding();
            this.Visibility = Visibility.Visible;
            this.ViewModel.BaseSetModel(Entity);
        }

        /// <summary>
        /// Marks the hosting DocumentPanel as closed when the control sits in a ContentPresenter
        /// inside one. Any other host makes the cast chain fail, and the catch ignores that. The
        /// presenter is then detached, the view model is told, and ViewClosed is raised with the
        /// view's id.
        /// </summary>
        public void Close()
        {
            try
            {
                (((this.Parent as ContentPresenter).Parent) as DocumentPanel).Closed = true;
            }
            catch
            {
            }
            SubscriberManager.Detach((IProvider)_viewModel.Presenter);
            _viewModel.OnViewClosed();
            if (ViewClosed != null)
            {
                var args = new ViewClosedEventArgs(_viewModel.ViewId);
                ViewClosed(this, args);
            }
        }

        /// <summary>
        /// Rebuilds the tree from LayoutList. Each VisualPath is split on '.', and every prefix
        /// becomes a node once. "Documents.SalesDocument.Invoice" yields "Documents" (parent
        /// "AllLayouts"), "Documents.SalesDocument" (parent "Documents") and
        /// "Documents.SalesDocument.Invoice" (parent "Documents.SalesDocument"). A prefix shared by
        /// many layouts takes its Path and caption from the first layout that creates it.
        /// </summary>
        private void UpdateLayoutNodeList()
        {
            _layoutNodeList = new List<TreeNode<Layout>>
            {
                new TreeNode<Layout>
                {
                    Caption = Language.Translate(35848), Key = "AllLayouts", ParentKey = "", NodeContent = null, Path = "AllLayouts"
                }
            };

            foreach(var layout in _viewModel.LayoutList)
            {
                try
                {
                    if(layout == null)
                        continue;

                    var path = layout.VisualPath;
                    // A null VisualPath throws here and lands in the catch below, which logs it
                    // and moves on to the next layout.
                    var splitedPath = path.Split(new[] { '.' });

                    for(int i = 0; i < splitedPath.Length; i++)
                    {
                        string currentKey = "";

                        for(int j = 0; j <= i; j++)
                        {
                            currentKey += splitedPath[j] + ".";
                        }

                        // Drops the trailing '.' left by the loop above: "Documents." becomes
                        // "Documents".
                        currentKey = currentKey.Remove(currentKey.LastIndexOf('.'), 1);

                        // An empty VisualPath splits into one empty segment; the emptiness test
                        // stops it from adding a node with an empty key.
                        if(!_layoutNodeList.Any(x => x.Key == currentKey) && !string.IsNullOrEmpty(path))
                        {
                            var node = new TreeNode<Layout>();
                            node.Key = currentKey;
                            node.Order = this.GetNodeOrder(currentKey);
                            node.Caption = GetNodeTranslation(splitedPath, currentKey, layout, i);
                            node.Path = layout.Path;
                            node.NodeContent = null;
                            // Only the last segment, the node for the layout itself, carries the
                            // entity type; intermediate folder nodes get null.
                            node.NodeType = (i == splitedPath.Length - 1 ? layout.EntityType : null);

                            // For depth i the parent key is the first i segments joined by '.': at
                            // i = 2 in "A.B.C" the loop builds "A.B." and the trailing dot is
                            // trimmed to "A.B".
                            if(i != 0)
                            {
                                node.ParentKey = "";

                                for(int n = 0; n < i; n++)
                                {
                                    node.ParentKey += splitedPath[n] + ".";
                                }

                                node.ParentKey = node.ParentKey.Remove(node.ParentKey.Length - 1, 1);
                            }
                            else
                            {
                                // Top-level segments hang under the "AllLayouts" root added at the
                                // start of the list.
                                if(string.IsNullOrWhiteSpace(node.ParentKey))
                                {
                                    node.ParentKey = "AllLayouts";
                                }
                            }

                            _layoutNodeList.Add(node);
                        }
                    }
                }
                catch(Exception ex)
                {
                    if(layout != null)
                        Log.Write("Error Loading " + layout.Name);
                    Log.Write(ex);
                }
            }

            // Nodes with a fixed order sort by their four-digit padded number, so "0002" comes
            // before "0010" in string order. Nodes left at 9999 sort by caption instead.
            _layoutNodeList = _layoutNodeList.OrderBy(x =>
            {
                if(x.Order >= 9999)
                {
                    return x.Caption;
                }

                return x.Order.ToString("0000");
            }).ToList();

            // When user-task items are hidden, nodes whose Path starts with "UserTasksDataSet" are
            // left out. The root's Path is "AllLayouts", so it always stays. The filter is lazy
            // and runs when the control enumerates it.
            if(!MainWindowViewModel.ShowUserTasksThings)
            {

                treeView.ItemsSource = _layoutNodeList.Where(x => !x.Path.StartsWith("UserTasksDataSet"));
            }
            else
            {
                treeView.ItemsSource = _layoutNodeList;
            }
            treeView.RefreshData();

            //Force treelist control to calculate the nodes
            treeListView.UpdateLayout();

            //Collapse unnecessary nodes
            var foundNode = treeListView.GetNodeByKeyValue("AllLayouts");
            // Everything is collapsed only when the root is found. The root and a fixed set of
            // document branches are then opened, each one only if it exists.
            if(foundNode != null)
            {
                treeListView.CollapseAllNodes();
                foundNode.IsExpanded = true;
            }

            foundNode = treeListView.GetNodeByKeyValue("Documents");
            if(foundNode != null)
            {
                foundNode.IsExpanded = true;
            }

            foundNode = treeListView.GetNodeByKeyValue("Documents.SalesDocument");
            if(foundNode != null)
            {
                foundNode.IsExpanded = true;
            }

            foundNode = treeListView.GetNodeByKeyValue("Documents.CheckingAccount");
            if(foundNode != null)
            {
                foundNode.IsExpanded = true;
            }

            foundNode = treeListView.GetNodeByKeyValue("Documents.StockDocument");
            if(foundNode != null)
            {
                foundNode.IsExpanded = true;
            }

            foundNode = treeListView.GetNodeByKeyValue("Documents.BankMovements");
            if(foundNode != null)
            {
                foundNode.IsExpanded = true;
            }

            foundNode = treeListView.GetNodeByKeyValue("Documents.SAT");
            if(foundNode != null)
            {
                foundNode.IsExpanded = true;
            }
        }

        /// <summary>
        /// Builds a node's caption. Fixed keys map to translation ids. Any other key takes its name
        /// from the entity type of the layout that created the node, so an intermediate folder gets
        /// its caption from a leaf's type unless its key is listed here. Returns null when that
        /// layout has no EntityType.
        /// </summary>
        private string GetNodeTranslation(
            string[] splitedPath,
            string currentKey,
            Layout currentLayout,
            int pathIndex
        )
        {
            string result = null;

            if(currentKey == "ServiceOrders.Reports")
            {
                result = Language.Translate(44198);
            }
            else if(currentKey == "Documents")
            {
                result = Language.Translate(44199);
            }
            else if(currentKey == "Documents.CheckingAccount")
            {
                result = Language.Translate(44200);
            }
            else if(currentKey == "Documents.CheckingAccount.ManualCheckingAccount")
            {
                result = Language.Translate(44201);
            }
            else if(currentKey == "Documents.SalesDocument.PointsDiscountDocument")
            {
                result = Language.Translate(44203);
            }
            else if(currentKey == "Documents.BankMovements")
            {
                result = Language.Translate(44204);
            }
            else if(currentKey == "Documents.SAT")
            {
                result = Language.Translate(44205);
            }
            else if(currentKey == "UserTasksDataSet")
            {
                result = Language.Translate(37540);
            }
            else if(currentKey == "Documents.Stock")
            {
                result = Language.Translate(44206);
            }
            else if(currentKey == "Reports")
            {
                result = Language.Translate(44207);
            }
            else if(currentKey == "Others")
            {
                result = Language.Translate(44208);
            }
            else if(currentLayout.EntityType != null)
            {
                // List<T> shows T's display name; for GenericReport<,> the second type argument is
                // named instead.
                if(currentLayout.EntityType.IsGenericType && currentLayout.EntityType.GetGenericTypeDefinition() == typeof(List<>))
                {
                    var layoutEntityType = currentLayout.EntityType.GetGenericArguments()[0];
                    result = layoutEntityType.GetClassDisplayName();
                }
                else if(currentLayout.EntityType.IsGenericType && currentLayout.EntityType.GetGenericTypeDefinition() == typeof(GenericReport<,>))
                {
                    var layoutEntityType = currentLayout.EntityType.GetGenericArguments()[1];
                    result = layoutEntityType.GetClassDisplayName();
                }
                else if(currentLayout.EntityType == typeof(DataView))
                {
                    // For a DataView layout, the segment at this depth is used as a dynamic report
                    // id, and the caption is that report's Name. For "Reports.<id>" at depth 1,
                    // "<id>" is the id looked up. At depth 0 a fixed translation is used.
                    if(pathIndex > 0)
                    {
                        var dynamicReportId = splitedPath.Length > (pathIndex - 1) ? splitedPath[pathIndex] : "";
                        DynamicReportPresenter presenter = new DynamicReportPresenter();
                        var dynamicReport = (DynamicReportBase)presenter.Get(dynamicReportId);
                        result = dynamicReport.Name;
                    }
                    else
                    {
                        result = Language.Translate(44209);
                    }
                }
                else if(currentKey == "Documents.SalesDocument"
                 || currentKey == "Documents.PurchaseDocument"
                 || currentKey == "Documents.StockDocument"
                 || currentKey == "Documents.ReceiptDocument")
                {
                    // Keeps only the text after the last space of the display name, so "A B"
                    // becomes "B".
                    result = currentLayout.EntityType.GetClassDisplayName();
                    result = result.Split(' ').Last();
                }
                else
                {
                    result = currentLayout.EntityType.GetClassDisplayName();
                }
            }

            return result;
        }

        /// <summary>
        /// Gives fixed sort positions 1 to 11 to the known top-level and document keys. Every other
        /// key gets 9999, which the sort in UpdateLayoutNodeList treats as "order by caption".
        /// </summary>
        private int GetNodeOrder(string currentKey)
        {
            int order = 9999;
            try
            {
                if(currentKey == "Documents")
                {
                    order = 1;
                }
                else if(currentKey == "Documents.SalesDocument")
                {
                    order = 2;
                }
                else if(currentKey == "Documents.PurchaseDocument")
                {
                    order = 3;
                }
                else if(currentKey == "Documents.CheckingAccount")
                {
                    order = 4;
                }
                else if(currentKey == "Documents.StockDocument")
                {
                    order = 5;
                }
                else if(currentKey == "Documents.BankMovements")
                {
                    order = 6;
                }
                else if(currentKey == "Documents.SAT")
                {
                    order = 7;
                }
                else if(currentKey == "Listings")
                {
                    order = 8;
                }
                else if(currentKey == "Reports")
                {
                    order = 9;
                }
                else if(currentKey == "UserTasksDataSet")
                {
                    order = 10;
                }
                else if(currentKey == "Others")
                {
                    order = 11;
                }

                return order;
            }
            catch(Exception)
            {
                throw;
            }
        }

        private void OnTreeListViewRowDoubleClick(object sender, RowDoubleClickEventArgs e)
        {
            _viewModel.EditLayout(null);
        }

        /// <summary>
        /// Only a LayoutList change rebuilds the tree; other property changes are ignored here.
        /// </summary>
        void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if(e.PropertyName == "LayoutList")
            {
                UpdateLayoutNodeList();
            }
        }

        /// <summary>
        /// Loads the layouts under the chosen node's key and records its NodeType and Path on the
        /// view model. The list is refreshed even when no item is current, and then shows whatever
        /// LayoutsPreview already holds.
        /// </summary>
        void treeView_CurrentItemChanged(object sender, DevExpress.Xpf.Grid.CurrentItemChangedEventArgs e)
        {
            if(treeView.CurrentItem != null)
            {
                _viewModel.SetLayoutsPreview((treeView.CurrentItem as TreeNode<Layout>).Key);
                TreeNode<Layout> item = treeView.CurrentItem as TreeNode<Layout>;

                _viewModel.CurrentPathType = item.NodeType;
                _viewModel.CurrentPath = item.Path;
            }

            if(!MainWindowViewModel.ShowUserTasksThings)
            {
                LayoutListBox.ItemsSource = _viewModel.LayoutsPreview.Where(x => !x.Path.StartsWith("UserTasksDataSet"));
            }
            else
            {
                LayoutListBox.ItemsSource = _viewModel.LayoutsPreview;
            }
        }

        /// <summary>
        /// The chosen layout's entity type becomes the current path type, and the property grid's
        /// read-only rules are reset for it.
        /// </summary>
        void LayoutListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if(LayoutListBox.SelectedItem != null)
            {
                Layout selectedLayout = LayoutListBox.SelectedItem as Layout;
                _viewModel.CurrentPathType = selectedLayout.EntityType;

                SetReadOnlyAttribute(selectedLayout);
            }
        }

        /// <summary>
        /// Uses reflection to change the private isReadOnly field of the ReadOnlyAttribute
        /// instances that TypeDescriptor returns for Layout's properties. Because these are the
        /// descriptors' own attribute objects, the change applies to every reader of them, not only
        /// this grid, until the next selection. MultipleJobPrinting is locked unless the layout is
        /// a plain Layout whose entity type inherits from Document and is not internal. Name and
        /// IsDefault are locked for internal layouts, and Inactive is locked when DefaultInactive
        /// is set.
        /// </summary>
        void SetReadOnlyAttribute(Layout layout)
        {
            ReadOnlyAttribute attribute = (ReadOnlyAttribute)TypeDescriptor.GetProperties(typeof(Layout))["MultipleJobPrinting"].Attributes[typeof(ReadOnlyAttribute)];
            FieldInfo isReadOnly = attribute.GetType().GetField("isReadOnly", BindingFlags.NonPublic | BindingFlags.Instance);
            // The || stops at the first true operand, so EntityType is not checked when LayoutType
            // is not Layout.
            bool notApplicable = layout.LayoutType != LayoutTypes.Layout || !layout.EntityType.InheritsFrom(typeof(Document));
            isReadOnly.SetValue(attribute, notApplicable || layout.Internal);
            attribute = (ReadOnlyAttribute)TypeDescriptor.GetProperties(typeof(Layout))["Name"].Attributes[typeof(ReadOnlyAttribute)];
            isReadOnly = attribute.GetType().GetField("isReadOnly", BindingFlags.NonPublic | BindingFlags.Instance);
            isReadOnly.SetValue(attribute, layout.Internal);
            attribute = (ReadOnlyAttribute)TypeDescriptor.GetProperties(typeof(Layout))["IsDefault"].Attributes[typeof(ReadOnlyAttribute)];
            isReadOnly = attribute.GetType().GetField("isReadOnly", BindingFlags.NonPublic | BindingFlags.Instance);
            isReadOnly.SetValue(attribute, layout.Internal);
            attribute = (ReadOnlyAttribute)TypeDescriptor.GetProperties(typeof(Layout))["Inactive"].Attributes[typeof(ReadOnlyAttribute)];
            isReadOnly = attribute.GetType().GetField("isReadOnly", BindingFlags.NonPublic | BindingFlags.Instance);
            isReadOnly.SetValue(attribute, layout.DefaultInactive);
        }

        /// <summary>
        /// ClickCount of 2 or more counts as a double click and opens the selected layout for
        /// editing.
        /// </summary>
        void StackPanel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if(e.ClickCount >= 2)
            {
                _viewModel.EditLayout(null);
            }
        }

        /// <summary>
        /// Shows the search results in the list, leaving out "UserTasksDataSet" items when those
        /// are hidden, the same filter used for the tree and the preview.
        /// </summary>
        void searchLayout_Search(object sender, RoutedEventArgs e)
        {
            if(!MainWindowViewModel.ShowUserTasksThings)
            {
                LayoutListBox.ItemsSource = _viewModel.SearchLayout(SearchLayoutTextBox.Text).Where(x => !x.Path.StartsWith("UserTasksDataSet"));
            }
            else
            {
                LayoutListBox.ItemsSource = _viewModel.SearchLayout(SearchLayoutTextBox.Text);
            }
        }

        /// <summary>
        /// Return runs the same search as the search button.
        /// </summary>
        private void SearchLayoutTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Return)
            {
                if(!MainWindowViewModel.ShowUserTasksThings)
                {
                    LayoutListBox.ItemsSource = _viewModel.SearchLayout(SearchLayoutTextBox.Text).Where(x => !x.Path.StartsWith("UserTasksDataSet"));
                }
                else
                {
                    LayoutListBox.ItemsSource = _viewModel.SearchLayout(SearchLayoutTextBox.Text);
                }
            }
        }

        /// <summary>
        /// Any mouse press that reaches the list clears the view model's selected layout.
        /// </summary>
        private void LayoutListBox_MouseDown(object sender, MouseButtonEventArgs e)
        {
            _viewModel.Layout = null;
        }

        /// <summary>
        /// Each edited property-grid row is passed to the matching view-model updater by property
        /// path; paths not listed are ignored. Boolean rows pass bool?, so a value that is not a
        /// bool arrives as null.
        /// </summary>
        private void propertieGridControl_CellValueChanged(object sender, DevExpress.Xpf.PropertyGrid.CellValueChangedEventArgs args)
        {
            if(args.Row.Path.Equals("Name"))
            {
                _viewModel.UpdateSelectedLayoutName(args.NewValue as string);
            }
            else if(args.Row.Path.Equals("IsDefault"))
            {
                _viewModel.UpdateSelectedDefaultValue(args.NewValue as bool?);
            }
            else if(args.Row.Path.Equals("HashTag"))
            {
                _viewModel.UpdateSelectedHashTag(args.NewValue as string);
            }
            else if(args.Row.Path.Equals("Inactive"))
            {
                _viewModel.UpdateSelectedInactive(args.NewValue as bool?);
            }
            else if(args.Row.Path.Equals("MultipleJobPrinting"))
            {
                _viewModel.UpdateSelectedMultipleJobPrinting(args.NewValue as bool?);
            }
        }
        #region IViewConfig
        public WindowTypes Type
        {
            get
            {
                return WindowTypes.Entity;
            }
        }
        #endregion

        /// <summary>
        /// Handles two drop sources. Ordinary files are imported from where they lie. Virtual files
        /// in the FileGroupDescriptorW format carry names and FileContents streams; these are
        /// written to the temp folder and then imported. The extension test is an exact string
        /// comparison, so only a lowercase ".xdl" is accepted.
        /// </summary>
        private void LayoutListBox_Drop(object sender, DragEventArgs e)
        {
            //try to get the file.
            if(e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                var files = (string[])e.Data.GetData(DataFormats.FileDrop);

                // One file uses single-file messages. With several files, any one that is not .xdl
                // rejects the whole drop before the confirmation appears, so nothing is imported.
                if(files.Length == 1)
                {
                    if(Path.GetExtension(files[0]) != ".xdl")
                    {
                        MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(35858), Language.Translate(35859));
                        return;
                    }

                    var result = MessageDispatcher.Show(Language.Translate(35860), Language.Translate(35861), MessageButton.YesNo, MessageImage.Information);
                    if(result == MessageResult.Yes)
                    {
                        _viewModel.ImportLayout(files[0]);
                    }
                }
                else
                {
                    foreach(var file in files)
                    {
                        if(Path.GetExtension(file) != ".xdl")
                        {
                            MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(35858), Language.Translate(35862));
                            return;
                        }
                    }

                    var result = MessageDispatcher.Show(Language.Translate(35863), Language.Translate(35861), MessageButton.YesNo, MessageImage.Information);
                    if(result == MessageResult.Yes)
                    {
                        foreach(var file in files)
                        {
                            _viewModel.ImportLayout(file);
                        }
                    }
                }
            }
            else if(e.Data.GetDataPresent("FileGroupDescriptorW"))
            {
                var outlookDataObject = new OutlookDataObject(e.Data);

                var filenames = (string[])outlookDataObject.GetData("FileGroupDescriptorW");

                // Dropped contents are written to the temp folder under their own file names and
                // then imported from there.
                string path = Path.GetTempPath();

                if(filenames.Length == 1)
                {
                    if(Path.GetExtension(filenames[0]) != ".xdl")
                    {
                        MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(35858), Language.Translate(35859));
                        return;
                    }

                    var result = MessageDispatcher.Show(Language.Translate(35860), Language.Translate(35861), MessageButton.YesNo, MessageImage.Information);
                    if(result == MessageResult.Yes)
                    {
                        // Only the first stream is used; it matches the single name checked above.
                        var fileStreams = (MemoryStream[])outlookDataObject.GetData("FileContents");
                        var filePath = Path.Combine(path, Path.GetFileName(filenames[0]));
                        var file = File.Create(filePath);

                        fileStreams[0].WriteTo(file);
                        file.Close();

                        _viewModel.ImportLayout(filePath);
                    }
                }
                else
                {

                    // Unlike ordinary files, several virtual files are not checked before
                    // confirmation; inside the waiting dialog, names that are not .xdl are skipped
                    // and the rest are imported. Index i pairs each name with the stream at the
                    // same position.
                    var result = MessageDispatcher.Show(Language.Translate(35863), Language.Translate(35861), MessageButton.YesNo, MessageImage.Information);
                    if(result == MessageResult.Yes)
                    {
                        WaitingDialog.ShowWaitingDialog(Language.Translate(38069), new Action(() =>
                        {
                            var fileStreams = (MemoryStream[])outlookDataObject.GetData("FileContents");

                            for(int i = 0; i < filenames.Length; i++)
                            {
                                if(Path.GetExtension(filenames[i]) == ".xdl")
                                {
                                    var filePath = Path.Combine(path, Path.GetFileName(filenames[i]));

                                    var ms = fileStreams[i];
                                    var file = File.Create(filePath);

                                    ms.WriteTo(file);
                                    file.Close();

                                    _viewModel.ImportLayout(filePath);
                                }
                            }
                        }));
                    }
                }
            }
        }

        /// <summary>
        /// Exposes the docking manager and root group untyped, so callers need no DevExpress types.
        /// </summary>
        public object DockLayoutManager {  get { return uiLayoutManager; } }

        public object RootGroup {  get { return uiRootGroup; } }
    }
}
