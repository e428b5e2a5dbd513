/*
 * A button that lets the user pick a folder and shows a shortened form of the chosen path next to
 * an open icon. Clicking runs a modal folder dialog; on Accept the path goes through FolderName,
 * whose setter rewrites the label.
 */
using System;
using Mono.Unix;

namespace DiscoCardVerification
{
    public class FolderChooserWT : Gtk.Button
    {
        private Gtk.Label _label;
        private string _folderName;

        public string FolderName
        {
            get { return _folderName; }
            set
            {
                _folderName = value;
                if (FolderName.Length > 0)
                {
                    // Names over 15 characters show their first 15 followed by "...", so a
                    // 20-character path shows 15 characters and the ellipsis; an empty name shows
                    // only "...".
                    if (FolderName.Length > 15)
                        this._label.LabelProp = FolderName.Substring(0, 15) + "...";
                    else
                        this._label.LabelProp = FolderName.Substring(0, FolderName.Length);
                }
                else this._label.LabelProp = "...";
            }
        }

        public FolderChooserWT(string label = null)
        {
            this.Clicked += FolderChooserWT_Clicked;
            var hbCover = new Gtk.HBox();
          
            var open = new Gtk.Image(Stetic.IconLoader.LoadIcon(this, "gtk-open", Gtk.IconSize.Button));
            _label = new Gtk.Label();            
            _label.Xalign = 0;
            // The optional text stays until a folder is chosen; null gives an empty label.
            _label.LabelProp = label ?? string.Empty;
            
            hbCover.PackStart(_label, true, true, 2);
            hbCover.PackStart(new Gtk.VSeparator(), false, false, 1);
            hbCover.PackStart(open, false, false, 2);
            
            this.Add(hbCover);
        }

        void FolderChooserWT_Clicked(object sender, EventArgs e)
        {
            var chooser = new Gtk.FileChooserDialog(Catalog.GetString("Select A Folder"), null, Gtk.FileChooserAction.SelectFolder,
                                                    new object[] {"Cancel", Gtk.ResponseType.Cancel, "Open", Gtk.ResponseType.Accept});

            // Run blocks until the user answers, and the dialog is destroyed on either branch.
            if ((Gtk.ResponseType)chooser.Run() == Gtk.ResponseType.Accept)
            {
                FolderName = chooser.Filename;
                chooser.Destroy();
            }
            else chooser.Destroy();
        }
    }
}
