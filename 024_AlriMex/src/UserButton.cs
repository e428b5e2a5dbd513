/*
 * Button that shows a user's name in a wrapped, centred label, with an optional picture above it.
 * The constructor places the label 30 pixels down in a Fixed. SetImage reads the picture first,
 * then rebuilds the Fixed with the image at the top-left and the label directly below it,
 * stretched to the image width, and records the path in _Path. Callers copy a button by reading
 * TextLable and _Path.
 */
using System;
using System.Collections.Generic;

using Gtk;
using Mono.Unix;

namespace AlriMex
{
    public class UserButton:Gtk.Button
    {
        private string _path;
        public string TextLable { get; set; }
        public Gtk.Label DisplayLabel;
        public Gtk.Image img;
        Fixed fx;
        public string _Path
        {
            get { return _path; }
            set { _path = value; }
        }
        public UserButton(string text) : base()
        {

            this.TextLable = text;
            DisplayLabel = new Label();
            DisplayLabel.SetSizeRequest(52, 15);
            DisplayLabel.Text =text;
            DisplayLabel.Wrap = true;
            DisplayLabel.LineWrapMode = Pango.WrapMode.Char;
            DisplayLabel.Xalign = 0.5f;
            DisplayLabel.Justify = Justification.Center;
            Gtk.RcStyle rc = new Gtk.RcStyle();
            rc = this.ModifierStyle;
            rc.Xthickness = 0;
            rc.Ythickness = 0;
            this.ModifyStyle(rc);
            this.Relief = ReliefStyle.None;
            this.BorderWidth = 2;
            this.CanFocus = false;
            fx = new Gtk.Fixed();
            fx.Put(DisplayLabel, 0, 30);
            this.Add(fx);
        }

        public void SetImage(string imagePath, int width, int height)
        {
            try
            {
                // The image is read first, so a file that does not load leaves the button as it was.
                Gdk.Pixbuf pixbuf = new Gdk.Pixbuf(imagePath, width, height, false);
                // Both children are removed before being placed again, so the same label can
                // return at its new offset under the new image.
                if (this.img != null)
                {
                    fx.Remove(this.img);
                }
                if (this.DisplayLabel != null)
                {
                    fx.Remove(DisplayLabel);
                }
                // _Path changes only after a successful load, so it names the picture actually
                // shown.
                _Path = imagePath;
                img = new Gtk.Image();
                img.Pixbuf = pixbuf;
                fx.Put(img, 0, 0);
                DisplayLabel.SetSizeRequest(width,15);
                fx.Put(DisplayLabel, 0, height);
                this.ShowAll();
            }
            catch (Exception)
            {
                this.Label = Label;
            }
        }
    }
}
