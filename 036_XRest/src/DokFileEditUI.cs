using System;
using System.IO;
using System.Linq;
using Gtk;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
    /// <summary>
    /// Picks one of the printer layouts (.dok files of the doclayout folder) and opens it in
    /// DokOptionsUI, where its optional regions are switched on or off.
    /// </summary>
    public class DokFileEditUI : CommonFormUI
    {
        private readonly TreeView _files = new TreeView { HeadersVisible = false };
        private readonly ListStore _names = new ListStore(typeof(string));

        public DokFileEditUI(Window parent) : base(parent, 400, 500, "XRest.DokFileEditUI", Language.Translate(43591))
        {
            Initialize(FormType.OkCancelForm, false);
            _files.AppendColumn(string.Empty, new CellRendererText(), "text", 0);
            _files.Model = _names;
            if (Directory.Exists(Constant.PathDocLayout))
            {
                foreach (string name in Directory.GetFiles(Constant.PathDocLayout, "*.dok").Select(System.IO.Path.GetFileName).OrderBy(n => n))
                    _names.AppendValues(name);
            }
            _files.RowActivated += (sender, args) => EditSelected();
            var scroll = new ScrolledWindow();
            scroll.Add(_files);
            Content.PackStart(scroll, true, true, 0);
            ShowAll();
        }

        public override void FormButtonOK_Clicked(XDctrButtonWT button)
        {
            EditSelected();
        }

        private void EditSelected()
        {
            if (_files.Selection.GetSelected(out TreeIter iter))
                new DokOptionsUI(this, Constant.PathDocLayout + (string)_names.GetValue(iter, 0));
        }
    }
}
