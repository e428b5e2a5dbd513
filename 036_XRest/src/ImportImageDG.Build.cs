namespace XRest
{
    public partial class ImportImageDG
    {
        /// <summary>
        /// The dialog's widgets: the file's label and chooser, and the OK (enabled once a file is chosen) and
        /// Cancel buttons.
        /// </summary>
        protected virtual void Build()
        {
            this.WindowPosition = Gtk.WindowPosition.CenterOnParent;
            this.DefaultWidth = 420;

            this.table1 = new Gtk.Table(1, 2, false) { ColumnSpacing = 6, BorderWidth = 6 };
            this.labelFile = new Gtk.Label { Xalign = 0f };
            this.table1.Attach(this.labelFile, 0, 1, 0, 1, Gtk.AttachOptions.Fill, Gtk.AttachOptions.Fill, 0, 0);
            this.hbox1 = new Gtk.HBox(false, 6);
            this.filechooserbuttonImage = new Gtk.FileChooserButton(string.Empty, Gtk.FileChooserAction.Open);
            var images = new Gtk.FileFilter();
            foreach (string pattern in new[] { "*.png", "*.jpg", "*.jpeg", "*.gif", "*.bmp" })
                images.AddPattern(pattern);
            this.filechooserbuttonImage.Filter = images;
            this.filechooserbuttonImage.SelectionChanged += this.OnFilechooserbuttonImageSelectionChanged;
            this.hbox1.PackStart(this.filechooserbuttonImage, true, true, 0);
            this.label3 = new Gtk.Label(string.Empty);
            this.hbox1.PackStart(this.label3, false, false, 0);
            this.table1.Attach(this.hbox1, 1, 2, 0, 1);
            this.VBox.PackStart(this.table1, true, true, 0);

            this.buttonCancel = new Gtk.Button { CanDefault = true };
            this.AddActionWidget(this.buttonCancel, Gtk.ResponseType.Cancel);
            this.buttonCancel.Clicked += this.OnButtonCancelClicked;
            this.buttonOk = new Gtk.Button { CanDefault = true, Sensitive = false };
            this.AddActionWidget(this.buttonOk, Gtk.ResponseType.Ok);
            this.buttonOk.Clicked += this.OnButtonOkClicked;
            this.ShowAll();
        }
    }
}
