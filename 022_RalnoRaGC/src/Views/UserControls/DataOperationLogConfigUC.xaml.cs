/*
 * Shows a tree of data-operation log settings, built by the view model's BuilderDataLogTree when
 * the control is created, and hands load and save work to that view model. Validate wraps the view
 * model's Save result in a FunctionResponse and turns any exception into a failed response. A
 * text-search filter can be attached to uiMainMenuTreeView: while the view model's
 * SearchStringFind is not empty, a node stays visible if its Caption, or any descendant's Caption,
 * matches the tree's search text, and its ancestors are expanded. Once the search is empty, the
 * handler removes itself.
 */
using DevExpress.Data.Filtering;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.TreeList;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using RalnoRa.GC.Core.Utils;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Views.UserControls
{
    /// <summary>
    /// Interaction logic for DataOperationLogConfigUC.xaml
    /// </summary>
    /// 
    public partial class DataOperationLogConfigUC : UserControl
    {
        ViewModel.DataOperationLogConfigViewModel _viewModel;
        public DataOperationLogConfigUC(ViewModel.DataOperationLogConfigViewModel vm)
        {
            // DataContext is assigned before InitializeComponent, so the XAML bindings resolve
            // against the given view model from the start.
            DataContext = _viewModel = vm;
            InitializeComponent();

            // TreeList is created by InitializeComponent, so its ItemsSource can only be set after
            // that call.
            TreeList.ItemsSource=_viewModel.BuilderDataLogTree();
            Loaded += View_Loaded;
        }

        ~DataOperationLogConfigUC()
        {
        }

        void View_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded fires every time the control enters a visual tree, so unsubscribing here
            // makes OnViewLoaded run once per instance.
            Loaded -= View_Loaded;
            _viewModel.OnViewLoaded();
        }

        internal RalnoRa.Entities.FunctionResponse Validate()
        {
            try
            {
                var resp = _viewModel.Save();
                return new RalnoRa.Entities.FunctionResponse() { Success = resp };
            }
            catch (Exception)
            {
                // Any exception thrown by Save is reported as Success = false instead of being
                // passed to the caller.
                return new RalnoRa.Entities.FunctionResponse() { Success = false };
            }
        }

        private void OnMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Stores the Uid of the clicked CheckBox in the static CheckBoxId.checkBoxId.
            CheckBoxId.checkBoxId = ((CheckBox)sender).Uid;
        }

        // filtro do treelistview
        private void _viewModel_ActivateCustomeNodeFilterRequest(object sender, EventArgs e)
        {
            uiMainMenuTreeView.CustomNodeFilter += treeListViewCustomNodeFilter;
        }
        void treeListViewCustomNodeFilter(object sender, TreeListNodeFilterEventArgs e)
        {
            if (!string.IsNullOrEmpty(_viewModel.SearchStringFind))
            {

                // Wrapping the search text in % on both sides makes Like a contains match: the
                // search "log" matches the Caption "Data log settings".
                var filter = new DevExpress.Data.Filtering.BinaryOperator("Caption", "%" + uiMainMenuTreeView.SearchString + "%", BinaryOperatorType.Like);

                if (IsNodeVisible(e.Node, filter) || IsChildNodeVisible(e.Node, filter))
                {
                    MakeNodeVisible(e.Node);
                    e.Visible = true;
                }
                else
                {
                    e.Visible = false;
                }
                // Setting Handled makes the tree use the Visible value chosen here for this node.
                e.Handled = true;
            }
            else
            {
                uiMainMenuTreeView.CustomNodeFilter -= treeListViewCustomNodeFilter;
            }
        }        

        /// <summary>
        /// Searches the subtree depth first and stops at the first descendant whose content fits
        /// the filter. A node with no children returns false.
        /// </summary>
        public bool IsChildNodeVisible(TreeListNode node, CriteriaOperator filter)
        {
            foreach (TreeListNode childNode in node.Nodes)
            {
                if (IsNodeVisible(childNode, filter))
                {
                    return true;
                }
                else if (IsChildNodeVisible(childNode, filter))
                {
                    return true;
                }
            }
            return false;
        }
        public bool IsNodeVisible(TreeListNode node, CriteriaOperator filter)
        {
            // The evaluator reads properties from the runtime type of the node's content, so
            // Caption must be a property of that type.
            var evaluator = new DevExpress.Data.Filtering.Helpers.ExpressionEvaluator(TypeDescriptor.GetProperties(node.Content.GetType()), filter, false);
            return evaluator.Fit(node.Content);
        }
        public void MakeNodeVisible(TreeListNode node)
        {
            // The recursion stops at the root node. Every ancestor of the given node is expanded,
            // but the node itself is not.
            if (node.ParentNode == null)
                return;
            node.ParentNode.IsExpanded = true;
            MakeNodeVisible(node.ParentNode);
        }

    }
}
