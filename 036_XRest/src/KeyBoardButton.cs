/*
 * A flat, non-focusable GTK button for an on-screen keyboard key that shows text or an image
 * scaled to a set size, optionally with ShiftCaracter drawn over it. SetImage builds the image
 * content and stores its size, and changeImage, used as a StateChanged handler, reloads Path2
 * while pressed and Path1 otherwise at that size. A failure in either one shows ShiftCaracter as
 * the plain button label instead.
 */
using System;
using Gtk;
using RalnoRa.Utils;
using Pango;

namespace XRest
{
	public class KeyBoardButton : Button
	{        
        private Image img;
        private Fixed fx;
        private int w, h;
        
        public string Caracter {get;set;}
        public string ShiftCaracter {get;set;}

        public string Path1 {get;set;}
        public string Path2 {get;set;}

        public Image GetImage
        {
            get{ return img; }
            set{ img = value; }
        }
        public bool ShowLabel{get;set;}

        public int FontSize{ get; set; }

		/// <summary>
		/// Zero thickness, no relief and no border let the content fill the key, and CanFocus false
		/// means a click does not take focus.
		/// </summary>
		public KeyBoardButton ()
		{
            RcStyle style = new RcStyle();
            style = ModifierStyle;
            style.Xthickness = 0;
            style.Ythickness = 0;
            ModifyStyle(style);
            Relief = ReliefStyle.None;            
            BorderWidth = 0;
            CanFocus=false;
            FontSize = 16;
        }

        public KeyBoardButton (int fontSize)
        {
            RcStyle style = new RcStyle();
            style = ModifierStyle;
            style.Xthickness = 0;
            style.Ythickness = 0;
            ModifyStyle(style);
            Relief = ReliefStyle.None;            
            BorderWidth = 0;
            CanFocus=false;
            FontSize = fontSize;
        }

        /// <summary>
        /// Uses w and h from the last SetImage, which are 0 until it has run; a sender that is not
        /// a KeyBoardButton makes the cast null, the state check throws, and the catch shows
        /// ShiftCaracter.
        /// </summary>
        public void changeImage(object sender, StateChangedArgs args){
            try{
                if(Path2 != null && (sender as KeyBoardButton).State == StateType.Active){
                    SetImage(Path2,w,h);
                }
                else if(Path1 != null && (sender as KeyBoardButton).State != StateType.Active){
                    SetImage(Path1,w,h);
                }
                else{
                    Label = ShiftCaracter;
                }
            }
            catch(Exception e){
                Label = ShiftCaracter;
            }
        }

		/// <summary>
		/// A button holds one child, so the old one is removed first; the Fixed stacks the label
		/// over the image at the same origin and size.
		/// </summary>
		public void SetImage(string imagePath1, int width, int height)
        {
            try{
                w = width;
                h = height;
                if(this.Child != null){
                    this.Remove(this.Child);
                }
                img = new Image();
                // Scales to exactly width by height without keeping the aspect ratio, and an
                // unreadable file throws into the catch.
                img.Pixbuf = new Gdk.Pixbuf(imagePath1, width, height, false);
                fx = new Fixed();
                fx.Put(img, 0, 0);
                if(!string.IsNullOrEmpty(ShiftCaracter) && ShowLabel){
                    Label lbl = new Label();
                    lbl.LabelProp = ShiftCaracter;
                    lbl.SetSizeRequest(w,h);
                    lbl.ModifyFont(FontDescription.FromString("sans "+ ViewUtils.scale(FontSize)));
                    fx.Put(lbl, 0, 0);

                }
        		this.Add (fx);
                this.ShowAll();
            }
            catch(Exception e){
                Label = ShiftCaracter;
            }
		}
		
	}

	/// <summary>
	/// Font sizes of the keyboard keys by kind (KeyBoardButton(int fontSize)): number keys are
	/// drawn as large as the other number pads draw theirs.
	/// </summary>
	public enum KeyBoardButtonType
	{
		TYPE_NUMBER = 30
	}
}
