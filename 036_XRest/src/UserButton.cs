/*
 * Builds a flat, non-focusable button whose content is a vertical box with an optional centered
 * label that wraps by character. SetImage sets the button's size, loads an image scaled to that
 * size and packs it above the label.
 */
using System;
using Gdk;
using Gtk;
using Pango;

namespace XRest
{
	public class UserButton : Gtk.Button
	{
		public string TextLable { get; set; }

		public Gtk.Label DisplayLabel;

		public Gtk.Image img;

		private string _path;

		public string _Path {
			get {
				return _path;
			}
			set {
                _path = value;
			}
		}

		Gtk.VBox fx;

		public UserButton(string text)
		{
    		TextLable = text;
			DisplayLabel = new Gtk.Label();
			DisplayLabel.Text = text;
			DisplayLabel.Wrap = true;
			DisplayLabel.LineWrapMode = Pango.WrapMode.Char;
			DisplayLabel.Xalign = 0.5f;
			DisplayLabel.Justify = Justification.Center;

            SkinUtilsUI.Font.SetLabelFontColor(DisplayLabel, "");

			Gtk.RcStyle rc_style = new Gtk.RcStyle();
			rc_style = ModifierStyle;
			rc_style.Xthickness = 0;
			rc_style.Ythickness = 0;
			ModifyStyle(rc_style);

            Relief = ReliefStyle.None;
			BorderWidth = 2;
			CanFocus = false;

			fx = new Gtk.VBox();
			// The label is packed only for non-empty text, so null or empty text gives a button
			// that shows only its image, if any.
			if (!String.IsNullOrEmpty(text))
				fx.PackEnd(DisplayLabel, false, false, 0);
			Add(fx);
		}

		/// <summary>
		/// Call once per button: each call packs another image into the same box rather than
		/// replacing the earlier one.
		/// </summary>
		public void SetImage(string imagePath, int width, int height)
		{

            try
            {

                // The same width and height are used for the button's size request and for scaling
                // the image. For example, 80x60 gives an 80x60 button with an 80x60 image, since
                // the aspect ratio is not preserved.
                SetSizeRequest(width, height);
                _Path = imagePath;
                img = new Gtk.Image();

                img.Pixbuf = new Gdk.Pixbuf(imagePath, width, height, false);

                if (img != null)
                fx.PackStart(img, true, true, 0);
                ShowAll();
            }
            catch (Exception)
            {
                Label = Label;
            }


        }

	}
}
