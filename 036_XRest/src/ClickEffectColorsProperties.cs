/*
 * Holds the text, background and border colours ButtonXD uses for a pressed or toggled-on button.
 * They default to the skin's second font colour and its mouse-over button colours. Setting them
 * raises no event, so new values appear only at ButtonXD's next recolour.
 */
using Gdk;
using Color=Gdk.Color;
using XRest;

namespace XRest
{
	public class ClickEffectColorsProperties
	{
		private Gdk.Color _text;
		private Gdk.Color _background;
		private Gdk.Color _border;
		
		public ClickEffectColorsProperties()
		{
			_text = SkinUtilsUI.LoadedSkin.SkinFontColor2;
			_background = SkinUtilsUI.LoadedSkin.SkinButton.ImageBackgroundColorMouseOver;
			_border = SkinUtilsUI.LoadedSkin.SkinButton.BorderColorMouseOver;				
		}
		public ClickEffectColorsProperties(Gdk.Color text, Gdk.Color background, Gdk.Color border){
			this._text = text;
			this._background = background;
			this._border = border;
		}
		
		public Gdk.Color Text{
			get{return _text;} 
			set{_text=value;}
		}
		public Gdk.Color Background{
			get{return _background;} 
			set{_background=value;}
		}
		public Gdk.Color Border{
			get{return _border;} 
			set{_border=value;}
		}
		
	}
}
