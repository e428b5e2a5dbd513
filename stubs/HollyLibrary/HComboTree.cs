// Stand-in for HollyLibrary (not served): a combo whose list is an HTreeView, written from what the POS (036)
// calls. README: Stand-ins.
using Gtk;

namespace HollyLibrary
{
    /// <summary>
    /// Shows the text of the tree's selected node; its button drops the tree down (DropDownHeight high, or 200
    /// when 0), and activating a node (or clicking it) chooses it and closes the list.
    /// </summary>
    public class HComboTree : HBox
    {
        private readonly Entry _entry = new Entry { IsEditable = false };
        private Window _popup;

        public HComboTree() : base(false, 0)
        {
            Tree = new HTreeView();
            var button = new Button(new Arrow(ArrowType.Down, ShadowType.None));
            PackStart(_entry, true, true, 0);
            PackStart(button, false, false, 0);
            button.Clicked += (o, e) => DropDown();
            Tree.CursorChanged += (o, e) => _entry.Text = Tree.SelectedNode?.Text ?? string.Empty;
            Tree.RowActivated += (o, e) => Close();
            Tree.ButtonReleaseEvent += (o, e) => Close();
        }

        public HTreeView Tree { get; }

        public int DropDownHeight { get; set; }

        public string Text
        {
            get { return _entry.Text; }
        }

        private void DropDown()
        {
            if (_popup != null)
                return;
            _popup = new Window(WindowType.Popup) { TransientFor = Toplevel as Window, Modal = true };
            var scroll = new ScrolledWindow();
            scroll.SetSizeRequest(Allocation.Width, DropDownHeight > 0 ? DropDownHeight : 200);
            scroll.Add(Tree);
            _popup.Add(scroll);
            int x, y;
            GdkWindow.GetOrigin(out x, out y);
            _popup.Move(x + Allocation.X, y + Allocation.Y + Allocation.Height);
            _popup.ShowAll();
        }

        private void Close()
        {
            if (_popup == null)
                return;
            ((Container)Tree.Parent).Remove(Tree);
            _popup.Destroy();
            _popup = null;
        }
    }
}
