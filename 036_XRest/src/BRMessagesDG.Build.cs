namespace XRest
{
    public partial class BRMessagesDG
    {
        /// <summary>
        /// The dialog's widgets: the message in a scrolled area and an OK button that closes it.
        /// </summary>
        protected virtual void Build()
        {
            this.WindowPosition = Gtk.WindowPosition.CenterOnParent;
            this.DefaultWidth = 420;
            this.DefaultHeight = 240;

            this.scrolledwindow1 = new Gtk.ScrolledWindow { ShadowType = Gtk.ShadowType.In };
            this.scrolledwindow1.SetPolicy(Gtk.PolicyType.Automatic, Gtk.PolicyType.Automatic);
            this.labelMessage = new Gtk.Label { Wrap = true, Xalign = 0f, Yalign = 0f, Xpad = 6, Ypad = 6 };
            this.scrolledwindow1.AddWithViewport(this.labelMessage);
            this.VBox.PackStart(this.scrolledwindow1, true, true, 0);

            this.buttonOk = new Gtk.Button(Gtk.Stock.Ok) { UseStock = true, CanDefault = true };
            this.AddActionWidget(this.buttonOk, Gtk.ResponseType.Ok);
            this.buttonOk.Clicked += this.OnButtonOkClicked;
        }
    }
}
