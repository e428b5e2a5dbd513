/*
 * Wraps a single Gtk.Entry with bold black text in two nested HBoxes and exposes it through the
 * public entry field and the Value and HorizontalAlign properties. When KeyboardEnabled is set,
 * gaining focus opens a KeyboardWT window tied to the main controller's view and this entry.
 */
using System;
using BinContainer = XRest.BinContainer;

namespace AlriMex
{
	[System.ComponentModel.ToolboxItem(true)]
	public class EntryWidget : BinContainer
	{
		private Gtk.HBox hbox1;
		private Gtk.HBox hbox4;
		private Gtk.Entry entry6;
		public Gtk.Entry entry;
		private bool keyboardEnabled;
		public int Width;

		protected virtual void Build ()
		{
			this.Name = "AlriMex.EntryWidget";
			this.hbox1 = new Gtk.HBox ();
			this.hbox1.Name = "hbox1";
			this.hbox1.Spacing = 6;
			this.hbox4 = new Gtk.HBox ();
			this.hbox4.Name = "hbox4";
			this.hbox4.Spacing = 6;
			this.entry6 = new Gtk.Entry ();
			this.entry6.HeightRequest = 40;
			this.entry6.CanFocus = true;
			this.entry6.Name = "entry6";
			this.entry6.IsEditable = true;
			this.entry6.InvisibleChar = '●';
			this.hbox4.Add (this.entry6);
			Gtk.Box.BoxChild w1 = (Gtk.Box.BoxChild)this.hbox4 [this.entry6];
			w1.Position = 0;
			this.hbox1.Add (this.hbox4);
			Gtk.Box.BoxChild w2 = (Gtk.Box.BoxChild)this.hbox1 [this.hbox4];
			w2.Position = 0;
			this.Add (this.hbox1);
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
		public float HorizontalAlign
		{
			get {
				return this.entry.Alignment;
			}
			set {
				this.entry.Alignment = value;
			}
		}
		public bool KeyboardEnabled
		{
			get {
				return this.keyboardEnabled;
			}
			set {
				this.keyboardEnabled = value;
			}
		}
		public EntryWidget ()
		{
			this.Build ();
			// entry is assigned only after Build has created entry6, so Value and HorizontalAlign
			// cannot be used before this line.
			this.entry = this.entry6;
			this.entry.ModifyText(Gtk.StateType.Normal, new Gdk.Color(0, 0, 0));
			this.entry.ModifyFont(Pango.FontDescription.FromString("Bold 15"));

			this.entry.FocusInEvent += OnEntry6FocusInEvent;
			// Build leaves the container hidden, so this call is what makes the widget and its
			// children visible.
			this.ShowAll();
		}

		protected void OnButton1Clicked(object sender, EventArgs e)
		{
		}

		#region InputKeyboard
		protected void OnEntry6FocusInEvent (object o, Gtk.FocusInEventArgs args)
		{
			if(this.KeyboardEnabled)
			{
				OpenInputKeyboard();
			}
		}

		private void OpenInputKeyboard()
		{
			// entry is passed by reference, so KeyboardWT receives the field itself rather than a
			// copy of its value. A new window is created on every focus-in while KeyboardEnabled
			// is true.
			var Keyboard = new KeyboardWT(AlriMex.Controller.MainController.Singleton.View, ref entry);
			Keyboard.EnterNotifyEvent += delegate(object o, Gtk.EnterNotifyEventArgs args) {
				HideAll ();
				ShowAll ();
			};
			Keyboard.ShowAll();
		}
		#endregion
	}
}
