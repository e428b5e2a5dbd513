/*
 * Lays out a button showing a magnifier image, loaded from an embedded resource, beside an
 * EntryWidget that takes the rest of the row. The inner entry is exposed as this widget's own
 * entry field.
 */
using BinContainer = XRest.BinContainer;
namespace AlriMex
{
	[System.ComponentModel.ToolboxItem(true)]
	public class SearchEntryWidget : BinContainer
	{
		private Gtk.HBox hbox5;
		private Gtk.Button button2;
		private EntryWidget entrywidget1;
		public Gtk.Entry entry;

		protected virtual void Build ()
		{
			this.Name = "AlriMex.SearchEntryWidget";
			this.hbox5 = new Gtk.HBox ();
			this.hbox5.Name = "hbox5";
			this.hbox5.Spacing = 6;
			this.button2 = new Gtk.Button ();
			this.button2.CanFocus = true;
			this.button2.Name = "button2";
			this.button2.UseUnderline = true;
			Gtk.Image w1 = new Gtk.Image ();
			w1.Pixbuf = Gdk.Pixbuf.LoadFromResource ("AlriMex.resources.images.magnifier.png");
			this.button2.Image = w1;
			this.hbox5.Add (this.button2);
			Gtk.Box.BoxChild w2 = (Gtk.Box.BoxChild)this.hbox5 [this.button2];
			w2.Position = 0;
			// With Expand and Fill off, the button keeps its natural size while the entry takes
			// the remaining width.
			w2.Expand = false;
			w2.Fill = false;
			this.entrywidget1 = new EntryWidget ();
			this.entrywidget1.Events = Gdk.EventMask.ButtonPressMask;
			this.entrywidget1.Name = "entrywidget1";
			this.entrywidget1.HorizontalAlign = 0f;
			this.entrywidget1.KeyboardEnabled = false;
			this.hbox5.Add (this.entrywidget1);
			Gtk.Box.BoxChild w3 = (Gtk.Box.BoxChild)this.hbox5 [this.entrywidget1];
			w3.Position = 1;
			this.Add (this.hbox5);
			if (this.Child != null) {
				this.Child.ShowAll ();
			}
			this.Hide ();
		}

		public string Value 
		{
			get {
				return this.entry.Text;
			}
			set {
				this.entry.Text = value;
			}
		}
		/// <summary>
		/// Forwards to the inner EntryWidget, so the focus-in behaviour is decided there.
		/// </summary>
		public bool KeyboardEnabled
		{
			set {
				this.entrywidget1.KeyboardEnabled = value;
			}
			get {
				return this.entrywidget1.KeyboardEnabled;
			}
		}

		public SearchEntryWidget ()
		{
			this.Build ();
			// Value reads and writes this entry, which exists only once Build has run.
			this.entry = entrywidget1.entry;
		}
	}
}
