using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using RalnoRa.Framework;

namespace RalnoRa.GC.Core.Utils
{
    /// <summary>
    /// A node of the back office's trees: the permission tree built from the ribbon (its key is the
    /// permission identifier, checked when the user group has it) and the families tree (by the
    /// family's id).
    /// </summary>
    public class Node : BindableBase
    {
        private string _caption;
        private bool? _isChecked = false;
        private bool _isEnable = true;
        private bool _isSelected;
        private bool _isExpanded;

        public Node(string key, string caption)
        {
            Key = key;
            _caption = caption;
        }

        public Node(int idFamily, string caption)
        {
            IdFamily = idFamily;
            Key = idFamily.ToString();
            _caption = caption;
        }

        /// <summary>A node of a flat tree (the ribbon's command ids list): its parent's Id and the command it stands for.</summary>
        public Node(string parentId, string caption, string commandId)
        {
            ParentId = parentId;
            _caption = caption;
            CommandId = commandId;
        }

        /// <summary>The node's and its parent's ids in a flat tree (a tree list's key and parent fields).</summary>
        public string Id { get; set; }

        public string ParentId { get; set; }

        public string Key { get; set; }

        /// <summary>The ribbon command the node stands for.</summary>
        public string CommandId { get; set; }

        /// <summary>The parameter the command runs with (the ribbon button's).</summary>
        public CommandParameter CommandParameter { get; set; }

        public int IdFamily { get; set; }

        public string Caption
        {
            get { return _caption; }
            set { SetProperty(ref _caption, value, "Caption"); }
        }

        /// <summary>Checked, unchecked, or null when only some of its children are.</summary>
        public bool? IsChecked
        {
            get { return _isChecked; }
            set { SetIsChecked(value, true, true); }
        }

        /// <summary>Sets the node alone, without its children and parents following.</summary>
        public void SetIsChecked(bool? value)
        {
            SetIsChecked(value, false, false);
        }

        /// <summary>
        /// Checking a node checks its children; its parents become checked, unchecked or null
        /// (some of their children checked).
        /// </summary>
        private void SetIsChecked(bool? value, bool updateChildren, bool updateParent)
        {
            if (value == _isChecked)
                return;
            _isChecked = value;
            if (updateChildren && value.HasValue)
                foreach (Node child in Children)
                    child.SetIsChecked(value, true, false);
            if (updateParent)
                foreach (Node parent in Parent)
                    parent.SetIsChecked(parent.Children.All(x => x.IsChecked == true) ? true : parent.Children.All(x => x.IsChecked == false) ? false : (bool?)null, false, true);
            RaisePropertyChanged("IsChecked");
        }

        public bool IsEnable
        {
            get { return _isEnable; }
            set { SetProperty(ref _isEnable, value, "IsEnable"); }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set { SetProperty(ref _isSelected, value, "IsSelected"); }
        }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set { SetProperty(ref _isExpanded, value, "IsExpanded"); }
        }

        public List<Node> Parent { get; } = new List<Node>();

        public ObservableCollection<Node> Children { get; } = new ObservableCollection<Node>();
    }

    /// <summary>The widgets of the dashboards whose permissions the tree lists.</summary>
    public enum WidgetID
    {
        Document, OpenDocumentLines, OpenPurchaseOrderLines, OpenSupplierOrderLines, Chart, OpenDocumentCost, OpenOrderCost,
        OpenPurchaseOrderCost, Points, LatestSales, MostSoldItems, ItemsQuantityReservedInOrders, ItemAlert, CustomersRegisteredLastMonth,
        SuppliersRegisteredLastMonth, SalesCashFlow, PaymentsCashFlow, ApprovalSupplierOrder, CustomerSalesPermanences, ItemSalesPermanences,
        SalesComparison, WidgetList, WidgetSlideShow
    }
}
