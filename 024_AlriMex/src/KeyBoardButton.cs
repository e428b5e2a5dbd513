/*
 * Image-backed on-screen key button that holds the text it types (Caracter) and a second text
 * (ShiftCaracter), which SetImage draws over the picture when ShowLabel is set. SetImage loads the
 * picture at a given size, stores that size, and replaces the button's child with a Fixed holding
 * the image and the optional label. changeImage, wired to StateChanged, calls SetImage again with
 * Path2 while the button is pressed and Path1 otherwise, reusing the stored size. Failures fall
 * back to showing ShiftCaracter as plain button text.
 */
using System;
using System.Collections.Generic;
using Gtk;


namespace AlriMex
{
    public class KeyBoardButton : Gtk.Button
    {
        Gtk.Image img;
        Gtk.Fixed fx;
        public string Caracter { get; set; }
        public string ShiftCaracter { get; set; }
        public string Path1 { get; set; }
        public string Path2 { get; set; }
        /// <summary>
        /// Size from the last SetImage call, which changeImage reuses; both are 0 until SetImage
        /// has run.
        /// </summary>
        int w, h;
        public Gtk.Image GetImage
        {
            get { return img; }
            set { img = value; }
        }
        public bool ShowLabel { get; set; }
        public int FontSize { get; set; }
        public KeyBoardButton()
            : base()
        {
            Gtk.RcStyle rc = new Gtk.RcStyle();
            rc = this.ModifierStyle;
            rc.Xthickness = 0;
            rc.Ythickness = 0;
            this.ModifyStyle (rc);
            this.Relief = ReliefStyle.None;
            this.BorderWidth = 0;
			this.CanFocus = false; 
            FontSize = 16;
        }

        public KeyBoardButton(int fontSize)
            : base()
        {
            Gtk.RcStyle rc = new Gtk.RcStyle();
            rc = this.ModifierStyle;
            rc.Xthickness = 0;
            rc.Ythickness = 0;
            this.ModifyStyle(rc);
            this.Relief = ReliefStyle.None;
            this.BorderWidth = 0;
            this.CanFocus = false;
            FontSize = fontSize;
        }

        /// <summary>
        /// Active state loads Path2 and every other state loads Path1; if the matching path is null
        /// the key shows ShiftCaracter as text. If sender is not a KeyBoardButton the cast yields
        /// null, the State access throws, and the catch applies the same text fallback.
        /// </summary>
        public void changeImage(object sender, Gtk.StateChangedArgs args)
        {
            try
            {
                if (this.Path2 != null && (sender as KeyBoardButton).State == Gtk.StateType.Active)
                {
                    SetImage(this.Path2, w, h);
                }
                else if (this.Path1 != null && (sender as KeyBoardButton).State != Gtk.StateType.Active)
                {
                    SetImage(this.Path1, w, h);
                }
                else
                {
                    this.Label = ShiftCaracter;
                }
            }
            catch (Exception)
            {
                this.Label = ShiftCaracter;
            }
        }
        public void SetImage(string imagePath1, int width, int height)
        {
            try
            {
                w = width;
                h = height;
                // img is null only before the first call, so later calls take the previous Fixed
                // out before adding a new one.
                if (this.img != null)
                {
                    this.Remove(fx);
                }
                img = new Gtk.Image();
                if (System.IO.File.Exists(imagePath1))
                {
                    img.Pixbuf = new Gdk.Pixbuf(imagePath1, width, height, false);
                }
                else
                {
                    // A missing file is only logged; the button still gets an empty Image plus the
                    // label, if one is enabled.
                    RalnoRa.Utils.Log.Write("File Not Found : "+imagePath1);
                }
                fx = new Gtk.Fixed();
                fx.Put(img, 0, 0);
                if (!string.IsNullOrEmpty(ShiftCaracter) && ShowLabel)
                {
                    Gtk.Label label = new Gtk.Label();
                    label.LabelProp = ShiftCaracter;
                    label.SetSizeRequest(w, h);
                    fx.Put(label, 0, 0);
                }
                this.Add(fx);
                this.ShowAll();
            }
            catch (Exception)
            {
                this.Label = ShiftCaracter;
            }
        }
    }
}
