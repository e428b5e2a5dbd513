/*
 * Wraps a multi-line Gtk.TextView in a scrolled window and exposes it as textView, with Value
 * reading and replacing the whole buffer text. Like EntryWidget, it opens a KeyboardWT window on
 * focus-in when KeyboardEnabled is set.
 */
using System;
using BinContainer = XRest.BinContainer;

namespace AlriMex
{
	[System.ComponentModel.ToolboxItem(true)]
	public class TextWidget : BinContainer
	{
		private Gtk.HBox hbox6;
		private Gtk.ScrolledWindow GtkScrolledWindow;
		private Gtk.TextView textview1;
		public Gtk.TextView textView;
		private bool keyboardEnabled;

		protected virtual void Build ()
		{
			this.Name = "AlriMex.TextWidget";
			this.hbox6 = new Gtk.HBox ();
			this.hbox6.Name = "hbox6";
			this.hbox6.Spacing = 6;
			this.GtkScrolledWindow = new Gtk.ScrolledWindow ();
			this.GtkScrolledWindow.Name = "GtkScrolledWindow";
			this.GtkScrolledWindow.ShadowType = Gtk.ShadowType.In;
			this.textview1 = new Gtk.TextView ();
			this.textview1.CanFocus = true;
			this.textview1.Name = "textview1";
			this.GtkScrolledWindow.Add (this.textview1);
			this.hbox6.Add (this.GtkScrolledWindow);
			Gtk.Box.BoxChild w1 = (Gtk.Box.BoxChild)this.hbox6 [this.GtkScrolledWindow];
			w1.Position = 0;
			this.Add (this.hbox6);
			if (this.Child != null) {
				this.Child.ShowAll ();
			}
			this.Hide ();
			// The handler is attached before textView is assigned. This works because focus can
			// only arrive after the constructor has finished.
			this.textview1.FocusInEvent += new Gtk.FocusInEventHandler (this.OnTextview1FocusInEvent);
		}

		public string Value 
		{
			get {
				return this.textView.Buffer.Text;
			}
			set {
				this.textView.Buffer.Text = value;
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
		public TextWidget ()
		{
			this.Build ();
			// textView and textview1 refer to the same widget; Value and OpenInputKeyboard use
			// textView.
			this.textView = textview1;
			this.textView.ModifyFont(Pango.FontDescription.FromString("Bold 15"));
		}

		protected void OnTextview1FocusInEvent (object o, Gtk.FocusInEventArgs args)
		{
			if(this.keyboardEnabled)
			{
				OpenInputKeyboard();
			}
		}

		private void OpenInputKeyboard()
		{
			// textView is passed by reference, and a new window is created on every focus-in while
			// the flag is true.
			var Keyboard = new KeyboardWT(AlriMex.Controller.MainController.Singleton.View, ref textView);
			Keyboard.EnterNotifyEvent += delegate(object o, Gtk.EnterNotifyEventArgs args) {
				HideAll ();
				ShowAll ();
			};
			Keyboard.ShowAll();
		}
	}
}
