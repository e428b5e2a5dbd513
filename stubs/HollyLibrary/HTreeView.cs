// Stand-in for HollyLibrary (a Gtk# widget library that no registry serves): its tree view with check boxes and
// icons, written from what the POS (036) calls. Compiled into xd (036_XRest/xd.csproj). README: Stand-ins.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Gtk;

namespace HollyLibrary
{
    /// <summary>
    /// A node of an HTreeView: its text, check box and icon, and its child nodes. Changes show in the tree
    /// that holds the node.
    /// </summary>
    public class HTreeNode
    {
        private bool _checked;
        private Gdk.Pixbuf _icon;

        public HTreeNode() : this(string.Empty)
        {
        }

        public HTreeNode(string text) : this(text, false)
        {
        }

        public HTreeNode(string text, bool isChecked)
        {
            Text = text;
            _checked = isChecked;
            Nodes = new HTreeNodeCollection(this);
        }

        public string Text { get; set; }

        public bool Checked
        {
            get { return _checked; }
            set { _checked = value; Tree?.Refresh(); }
        }

        public Gdk.Pixbuf Icon
        {
            get { return _icon; }
            set { _icon = value; Tree?.Refresh(); }
        }

        public HTreeNodeCollection Nodes { get; }

        public HTreeNode Parent { get; internal set; }

        internal HTreeView Tree
        {
            get { return Parent != null ? Parent.Tree : OwnerTree; }
        }

        internal HTreeView OwnerTree { get; set; }
    }

    /// <summary>The child nodes of a node, or the top nodes of a tree.</summary>
    public class HTreeNodeCollection : Collection<HTreeNode>
    {
        private readonly HTreeNode _owner;
        private readonly HTreeView _tree;

        internal HTreeNodeCollection(HTreeNode owner)
        {
            _owner = owner;
        }

        internal HTreeNodeCollection(HTreeView tree)
        {
            _tree = tree;
        }

        protected override void InsertItem(int index, HTreeNode item)
        {
            item.Parent = _owner;
            item.OwnerTree = _tree;
            base.InsertItem(index, item);
            Changed();
        }

        protected override void RemoveItem(int index)
        {
            this[index].Parent = null;
            this[index].OwnerTree = null;
            base.RemoveItem(index);
            Changed();
        }

        protected override void ClearItems()
        {
            foreach (HTreeNode node in this)
            {
                node.Parent = null;
                node.OwnerTree = null;
            }
            base.ClearItems();
            Changed();
        }

        private void Changed()
        {
            (_tree ?? _owner?.Tree)?.Refresh();
        }
    }

    /// <summary>
    /// A tree of HTreeNodes: one column with a check box (IsCheckBoxTree), an icon (NodeIconVisible) and the text.
    /// Clicking a check box checks or unchecks that node.
    /// </summary>
    public class HTreeView : TreeView
    {
        private const int CheckColumn = 0, IconColumn = 1, TextColumn = 2, NodeColumn = 3;
        private readonly TreeStore _store = new TreeStore(typeof(bool), typeof(Gdk.Pixbuf), typeof(string), typeof(object));
        private readonly CellRendererToggle _check = new CellRendererToggle();
        private readonly CellRendererPixbuf _icon = new CellRendererPixbuf();
        private readonly CellRendererText _text = new CellRendererText();
        private readonly Dictionary<HTreeNode, TreeIter> _iters = new Dictionary<HTreeNode, TreeIter>();

        public HTreeView()
        {
            Nodes = new HTreeNodeCollection(this);
            HeadersVisible = false;
            var column = new TreeViewColumn();
            column.PackStart(_check, false);
            column.AddAttribute(_check, "active", CheckColumn);
            column.PackStart(_icon, false);
            column.AddAttribute(_icon, "pixbuf", IconColumn);
            column.PackStart(_text, true);
            column.AddAttribute(_text, "text", TextColumn);
            AppendColumn(column);
            _check.Toggled += (o, args) =>
            {
                TreeIter iter;
                if (_store.GetIterFromString(out iter, args.Path))
                {
                    var node = (HTreeNode)_store.GetValue(iter, NodeColumn);
                    node.Checked = !node.Checked;
                }
            };
            _text.Edited += (o, args) =>
            {
                TreeIter iter;
                if (_store.GetIterFromString(out iter, args.Path))
                {
                    ((HTreeNode)_store.GetValue(iter, NodeColumn)).Text = args.NewText;
                    _store.SetValue(iter, TextColumn, args.NewText);
                }
            };
            IsCheckBoxTree = false;
            NodeIconVisible = false;
            Model = _store;
        }

        public HTreeNodeCollection Nodes { get; }

        public bool IsCheckBoxTree
        {
            get { return _check.Visible; }
            set { _check.Visible = value; }
        }

        public bool NodeIconVisible
        {
            get { return _icon.Visible; }
            set { _icon.Visible = value; }
        }

        public bool Editable
        {
            get { return _text.Editable; }
            set { _text.Editable = value; }
        }

        /// <summary>The node of the cursor, or null.</summary>
        public HTreeNode SelectedNode
        {
            get
            {
                TreeIter iter;
                return Selection.GetSelected(out iter) ? (HTreeNode)_store.GetValue(iter, NodeColumn) : null;
            }
        }

        /// <summary>The selected nodes; one null entry when none is selected.</summary>
        public HTreeNode[] SelectedNodes
        {
            get
            {
                var nodes = new List<HTreeNode>();
                foreach (TreePath path in Selection.GetSelectedRows())
                {
                    TreeIter iter;
                    if (_store.GetIter(out iter, path))
                        nodes.Add((HTreeNode)_store.GetValue(iter, NodeColumn));
                }
                return nodes.Count > 0 ? nodes.ToArray() : new HTreeNode[1];
            }
        }

        public void expandNode(HTreeNode node)
        {
            TreeIter iter;
            if (node != null && _iters.TryGetValue(node, out iter))
                ExpandToPath(_store.GetPath(iter));
        }

        public void selectNode(HTreeNode node)
        {
            TreeIter iter;
            if (node != null && _iters.TryGetValue(node, out iter))
            {
                TreePath path = _store.GetPath(iter);
                ExpandToPath(path);
                SetCursor(path, null, false);
            }
        }

        /// <summary>Shows the nodes as they are now.</summary>
        internal void Refresh()
        {
            var expanded = new HashSet<HTreeNode>();
            foreach (KeyValuePair<HTreeNode, TreeIter> pair in _iters)
                if (GetRowExpanded(_store.GetPath(pair.Value)))
                    expanded.Add(pair.Key);
            HTreeNode selected = SelectedNode;
            _store.Clear();
            _iters.Clear();
            foreach (HTreeNode node in Nodes)
                Append(node, null);
            foreach (HTreeNode node in expanded)
            {
                TreeIter iter;
                if (_iters.TryGetValue(node, out iter))
                    ExpandRow(_store.GetPath(iter), false);
            }
            TreeIter selectedIter;
            if (selected != null && _iters.TryGetValue(selected, out selectedIter))
                Selection.SelectIter(selectedIter);
        }

        private void Append(HTreeNode node, TreeIter? parent)
        {
            TreeIter iter = parent.HasValue
                ? _store.AppendValues(parent.Value, node.Checked, node.Icon, node.Text, node)
                : _store.AppendValues(node.Checked, node.Icon, node.Text, node);
            _iters[node] = iter;
            foreach (HTreeNode child in node.Nodes)
                Append(child, iter);
        }
    }
}
