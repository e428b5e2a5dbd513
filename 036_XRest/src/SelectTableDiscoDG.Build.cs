namespace XRest
{
    public partial class SelectTableDiscoDG
    {
        /// <summary>
        /// The dialog's frame: the box that takes the tables' grid and its paginator, and the leave button.
        /// </summary>
        protected virtual void Build()
        {
            this.WindowPosition = Gtk.WindowPosition.CenterOnParent;
            this.Modal = true;
            this.vboxBase = new Gtk.VBox(false, 6) { BorderWidth = 6 };
            this.VBox.PackStart(this.vboxBase, true, true, 0);
            this.buttonLeave = new Gtk.Button(Gtk.Stock.Quit) { UseStock = true, CanDefault = true };
            this.AddActionWidget(this.buttonLeave, Gtk.ResponseType.Close);
            this.buttonLeave.Clicked += this.OnButtonLeaveClicked;
        }
    }
}
