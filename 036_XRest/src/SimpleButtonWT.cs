/*
 * Builds a fixed-size menu button from layers placed on a Gtk.Fixed: a stretched background image,
 * a word-wrapped title at the top, a picture across the middle half and a price line at the
 * bottom. The two constructors differ only in where the picture comes from. Both hand everything
 * to buildIt, which uses wrapText to break the title.
 */
using Pango;
using Gtk;
using Gdk;
using System;
using System.ComponentModel;
using RalnoRa.Utils;
using Constant = RalnoRa.Utils.Constant;
using static RalnoRa.Utils.Localization;
using RalnoRa.Entities;

#pragma warning disable 612

namespace XRest
{
	[System.ComponentModel.ToolboxItem(true)]
	public class SimpleButtonWT : Gtk.Button
	{
        public int Width { get; set; }
        public int Height { get; set; }
        public MenuCompositionBE Item { get; set; }
        Gtk.Fixed main = new Gtk.Fixed();
        Gtk.Label mainLabel = new Gtk.Label();
        Gtk.Label secondLabel = new Gtk.Label();

        public SimpleButtonWT (int w, int h, string mainText, string secondaryText, bool altStyle)
        {
            this.Width = w;
            this.Height = h;
            // The picture is scaled to the button width minus 10 and half its height, keeping its
            // aspect ratio because the last Pixbuf argument is true.
            buildIt(new Pixbuf(Constant.PathImageMenuCombo + "default.png", this.Width - 10, (int)(this.Height * 0.5), true), mainText, secondaryText, altStyle);
        }
        public SimpleButtonWT(int w, int h, string mainText, string secondaryText, string fileName, bool altStyle)
        {
            this.Width = w;
            this.Height = h;
            buildIt(new Pixbuf(fileName, this.Width - 10, (int)(this.Height * 0.5), true), mainText, secondaryText, altStyle);
        }
        private void buildIt(Pixbuf pix, string mainText, string secondaryText, bool altStyle)
        {
            this.WidthRequest = Width;
            this.HeightRequest = Height;

            // Zero thickness, no relief and no border remove the button's own padding so the
            // background image can fill it edge to edge.
            Gtk.RcStyle myRc = new Gtk.RcStyle();
            myRc = this.ModifierStyle;
            myRc.Xthickness = 0;
            myRc.Ythickness = 0;
            this.ModifyStyle(myRc);
            this.Relief = ReliefStyle.None;
            this.BorderWidth = 0;
            main.WidthRequest = Width;
            main.HeightRequest = Height;
            Gtk.Image img = new Gtk.Image();
            // altStyle picks between the two background images. These are stretched without
            // keeping their aspect ratio, then placed at -3,-3 and made 3 pixels larger so they
            // cover the button's edges.
            if (altStyle)
            {
                img.Pixbuf = new Pixbuf(Constant.PathImageMenuCombo + "basebutton.png", this.Width + 3, this.Height + 3, false);
            }
            else
            {
                img.Pixbuf = new Pixbuf(Constant.PathImageMenuCombo + "basebutton2.png", this.Width + 3, this.Height + 3, false);
            }
            main.Put(img, -3, -3);

            mainLabel.WidthRequest = Width - 10;
            mainLabel.HeightRequest = (int)(Height * 0.25);
            mainLabel.ModifyFont(Pango.FontDescription.FromString("Sans 15"));
            mainLabel.LabelProp = wrapText(mainText);
            mainLabel.Xalign =0.5f;
            mainLabel.Justify= Justification.Center;

            secondLabel.WidthRequest = Width - 20;
            secondLabel.HeightRequest = (int)(Height * 0.25);
            secondLabel.ModifyFont(Pango.FontDescription.FromString("Sans 20"));
            // The secondary text is turned into a decimal, multiplied by the current currency's
            // conversion rate and shown with two decimals. For example, "2.5" at rate 2 shows
            // "5.00".
            secondLabel.LabelProp = (secondaryText.StringToDecimal() * GlobalVars.GlobalActualCurrency.EuroConvertionRate).ToString("0.00");
            secondLabel.Xalign = 1;

            Gtk.Image i = new Gtk.Image();
            i.WidthRequest = Width - 10;
            i.HeightRequest = (int)(Height * 0.5);
            i.Pixbuf = pix;
            // Vertical layout is fixed in quarters of the height: the title starts at the top, the
            // picture at 25% and the price at 75%.
            main.Put(mainLabel, 3, 3);
            main.Put(secondLabel, 3, (int)(Height * 0.75));
            main.Put(i, 3, (int)(Height * 0.25));
            this.Add(main);
            this.ShowAll();
        }
        /// <summary>
        /// Wraps by estimated width, assuming about 6 pixels per character against a limit of Width
        /// minus 25. The result always ends with a space. A first word that alone exceeds the limit
        /// still gets a line break in front of it.
        /// </summary>
        string wrapText(string s)
        {
            string toReturn = string.Empty;
            string auxString = string.Empty;
            foreach (string subS in s.Split(' '))
            {
                toReturn += subS;
                // With Width 100 the limit is 75, so 12 characters fit. "Chicken" (42) and then
                // "Chickencurry" (72) stay on one line. The joined text is measured without its
                // spaces.
                if (toReturn.Length * 6 < this.Width - 25)
                {
                    auxString += subS;
                    toReturn = auxString;
                }
                else
                {
                    // A word that would overflow starts a new line and resets the measured text.
                    // For example, "Chicken curry special" becomes "Chicken curry " plus a line
                    // break plus "special ".
                    auxString += "\n" + subS;
                    toReturn = "";
                }
                auxString += " ";
            }
            return auxString;
        }
    }
}
