/*
 * Holds the text, background and border colours a button shows at rest. The defaults come from the
 * loaded skin's font colour and its mouse-out button colours. Assigning any of the three
 * properties raises Change so a listener can repaint.
 */
using Gdk;
using Color=Gdk.Color;
using XRest;

namespace XRest
{
	public class ButtonColorsProprertie
	{
		private Gdk.Color _text;
		private Gdk.Color _background;
		private Gdk.Color _border;
		
		public delegate void changed();
		public event changed Change;
		
		public ButtonColorsProprertie()
		{
			_text = SkinUtilsUI.LoadedSkin.SkinFontColor;
			_background = SkinUtilsUI.LoadedSkin.SkinButton.ImageBackgroundColorMouseOut;
			// The border uses the skin's mouse-out border colour, matching the resting state.
			_border = SkinUtilsUI.LoadedSkin.SkinButton.BorderColorMouseOut;
		}
		/// <summary>
		/// Assigns the fields directly, so no Change event fires while the object is being built.
		/// </summary>
		public ButtonColorsProprertie(Gdk.Color text, Gdk.Color background, Gdk.Color border){
			this._text = text;
			this._background = background;
			this._border = border;
		}
		
		public Gdk.Color Text{
			get{return _text;} 
			set{
				_text=value;
				if(Change != null){
					Change();
				}
			}
		}
		public Gdk.Color Background{
			get{return _background;} 
			set{
				_background=value;
				if(Change != null){
					Change();
				}
			}			
		}
		public Gdk.Color Border{
			get{return _border;} 
			set{
				_border=value;
				if(Change != null){
					Change();
				}
			}
		}
		
	}
}
