/*
 * Shows a message in a borderless window: a bold "Info" heading above a row that holds the message
 * text and a toggle button labelled "Fechar", which destroys the window when clicked. Build lays
 * out the widgets and shows the window before the constructor sets the font and the text, so the
 * message is filled in after the window is already visible.
 */
using System;
using Gtk;
using Pango;

namespace DalnoTo
{
	public class InfoMessage : Gtk.Window
	{
		private Gtk.VBox vbox1;
		private Gtk.Label label1;
		private Gtk.HBox hbox2;
		private Gtk.Label label2;
		private Gtk.ToggleButton togglebutton1;

		public InfoMessage (String message) :
				base (Gtk.WindowType.Toplevel)
		{
			this.Build ();

			// "Bold 10" is a Pango font description, a weight followed by a point size, and it is
			// applied only to the heading label.
			label1.ModifyFont(FontDescription.FromString("Bold 10"));
			label2.Text = message;
			// The message replaces the title Build set, although with Decorated false the window
			// manager draws no title bar.
			this.Title = message;
			this.Decorated = false;
		}

		/// <summary>
		/// Any click closes the window, whatever state the toggle is in.
		/// </summary>
		protected void OnTogglebutton1Clicked (object sender, System.EventArgs e)
		{
			this.Destroy();
		}

		protected virtual void Build ()
		{
			Stetic.Gui.Initialize (this);
			// Sets a minimum height of 50 pixels, and AllowGrow false keeps the user from
			// enlarging the window.
			this.HeightRequest = 50;
			this.Name = "DalnoTo.InfoMessage";
			this.Title = Mono.Unix.Catalog.GetString ("InfoMessage");
			this.WindowPosition = Gtk.WindowPosition.CenterAlways;
			this.AllowGrow = false;
			
			this.vbox1 = new Gtk.VBox ();
			this.vbox1.Name = "vbox1";
			this.vbox1.Spacing = 6;
			this.vbox1.BorderWidth = 5;
			
			this.label1 = new Gtk.Label ();
			this.label1.Name = "label1";
			this.label1.Xalign = 0.02F;
			this.label1.LabelProp = Mono.Unix.Catalog.GetString ("Info");
			this.vbox1.Add (this.label1);
			Gtk.Box.BoxChild label1Child = (Gtk.Box.BoxChild)this.vbox1 [this.label1];
			label1Child.Position = 0;
			label1Child.Expand = false;
			label1Child.Fill = false;
			
			this.hbox2 = new Gtk.HBox ();
			this.hbox2.Name = "hbox2";
			this.hbox2.Spacing = 6;
			
			this.label2 = new Gtk.Label ();
			this.label2.Name = "label2";
			this.label2.Xalign = 0.05F;
			this.hbox2.Add (this.label2);
			Gtk.Box.BoxChild label2Child = (Gtk.Box.BoxChild)this.hbox2 [this.label2];
			label2Child.Position = 0;
			label2Child.Expand = false;
			label2Child.Fill = false;
			
			this.togglebutton1 = new Gtk.ToggleButton ();
			this.togglebutton1.CanFocus = true;
			this.togglebutton1.Name = "togglebutton1";
			this.togglebutton1.UseUnderline = true;
			this.togglebutton1.Label = Mono.Unix.Catalog.GetString ("Fechar");
			this.hbox2.Add (this.togglebutton1);
			Gtk.Box.BoxChild buttonChild = (Gtk.Box.BoxChild)this.hbox2 [this.togglebutton1];
			buttonChild.Position = 1;
			buttonChild.Expand = false;
			buttonChild.Fill = false;
			
			this.vbox1.Add (this.hbox2);
			Gtk.Box.BoxChild hbox2Child = (Gtk.Box.BoxChild)this.vbox1 [this.hbox2];
			// PackType End packs the button row from the bottom of the vertical box, so it stays
			// under the heading even when the box has spare space.
			hbox2Child.PackType = Gtk.PackType.End;
			hbox2Child.Position = 2;
			hbox2Child.Expand = false;
			hbox2Child.Fill = false;
			
			this.Add (this.vbox1);
			if ((this.Child != null)) {
				this.Child.ShowAll ();
			}
			this.DefaultWidth = 319;
			this.DefaultHeight = 59;
			this.Show ();
			this.togglebutton1.Clicked += new System.EventHandler (this.OnTogglebutton1Clicked);
		}
	}
}
