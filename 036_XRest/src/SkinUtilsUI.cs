/*
 * Applies the loaded skin's colours and font to GTK widgets. Background places a new Fixed at
 * (0,0) inside a given Fixed and paints it from that child's expose handler. Its Window overload
 * hooks the window's own expose event instead. The painting is a Cairo rectangle with an optional
 * stroked border, filled with a gradient, one solid colour or a tiled image. Font turns a FontSize
 * value into a point size, builds a Pango font string from the skin font name and sets it and the
 * skin font colour on labels. Button and SkinExtensions are thin wrappers over these calls, and
 * every skin value is read from the static LoadedSkin.
 */
using System;
using Gtk;
using Gdk;
using Cairo;
using RalnoRa.Utils;
using Pango;
using System.Drawing;
namespace XRest
{
	public class SkinUtilsUI
	{
		public SkinUtilsUI ()
		{
		}

		#region SKin Options
		/// <summary>
		/// Read from the SkinBO instance when SkinUtilsUI's statics are initialised. The expose
		/// handlers read it again on every redraw, so they use whatever SkinBE this field refers to
		/// at draw time.
		/// </summary>
		public static SkinBE LoadedSkin =
			SkinBO.GetInstance().SkinBE;

		#region Static classes methods for Background, Font and Button

		public static class Background
		{
			/// <summary>
			/// Fills with the skin gradient, from BackgroundColor to ForegroundColor, and draws the
			/// border.
			/// </summary>
			public static void SetFixedBackgroundColor(Fixed fxd, int width, int height)
			{
				setFixedBackgroundColor(fxd, width, height, LoadedSkin.SkinBox.BackgroundColor);
			}

			/// <summary>
			/// Same skin gradient as the overload above, but the caller decides whether the
			/// 15-pixel border is stroked.
			/// </summary>
			public static void SetFixedBackgroundColor(Fixed fxd, int width, int height, bool hasBorder = true)
			{
				setFixedBackgroundColor(fxd, width, height, LoadedSkin.SkinBox.BackgroundColor, 
				                        false, hasBorder);
			}

			/// <summary>
			/// Passes isMessage as true, so both gradient stops are bgColor and the fill is one
			/// solid colour.
			/// </summary>
			public static void SetFixedBackgroundColor(Fixed fxd, int width, int height, Gdk.Color bgColor, bool hasBorder = true)
			{
				setFixedBackgroundColor(fxd, width, height, bgColor, true, hasBorder);
			}

			public static void SetFixedBackgroundImage(Fixed fxd, int width, int height, string imageUri)
			{
				setFixedBackgroundImage(fxd, width, height, imageUri);
			}

			/// <summary>
			/// The handler is attached to the window itself, not to a child Fixed. On every expose
			/// it replaces the captured width and height with the window's current allocation, so
			/// the drawing follows resizes. Both branches below give two equal gradient stops, so
			/// the result is always a solid fill with a 15-pixel skin-coloured border.
			/// </summary>
			public static void SetFixedBackgroundColor(Gtk.Window fxd, int width, int height, Gdk.Color bgColor)
			{
				fxd.ExposeEvent += delegate(object o, ExposeEventArgs args) 
				{
					using (Cairo.Context cr = Gdk.CairoHelper.Create (fxd.GdkWindow))
					{
						int border = 15;
						int x = border / 2;
						int y = border / 2;
						width = fxd.Allocation.Width;
						height = fxd.Allocation.Height;
						int rw = width - (border) +1;
						int rh = height - (border) +1;
						
						cr.Color = GTKViewUtils.ToCairoColor(LoadedSkin.SkinBox.BorderColor);
						cr.LineWidth  = border;
						cr.Rectangle(x, y, rw, rh);
						
						cr.Rectangle(x, y, rw, rh);
						cr.StrokePreserve();			
						
						Cairo.Gradient section = new Cairo.LinearGradient (0, 0, width, height);
						section.Extend = Cairo.Extend.Reflect;
						
						if(bgColor.Equal(LoadedSkin.SkinBox.BackgroundColor))
						{
							section.AddColorStop(0, GTKViewUtils.ToCairoColor(LoadedSkin.SkinBox.BackgroundColor));
							section.AddColorStop(1, GTKViewUtils.ToCairoColor(LoadedSkin.SkinBox.BackgroundColor));
						}
						else
						{
							section.AddColorStop(0, GTKViewUtils.ToCairoColor(bgColor));
							section.AddColorStop(1, GTKViewUtils.ToCairoColor(bgColor));
						}

						cr.Pattern = section;
						
						cr.Fill();
						
						((IDisposable)cr.Target).Dispose ();
						((IDisposable)cr).Dispose ();
					}
				};
			}

			/// <summary>
			/// Builds the painted child at the requested size. With isMessage false it fills with
			/// the skin gradient; with isMessage true it fills with bgColor alone.
			/// </summary>
			static void setFixedBackgroundColor(Fixed fxd, int width, 
			                                    int height, Gdk.Color bgColor, bool isMessage = false,
			                                    bool hasBorder = true)
			{
				Fixed fxdCairoBackground = new Fixed();
				fxdCairoBackground.WidthRequest = width;
				fxdCairoBackground.HeightRequest = height;
				
				fxdCairoBackground.ExposeEvent += delegate(object o, ExposeEventArgs args) 
				{
					using (Cairo.Context cr = Gdk.CairoHelper.Create (fxdCairoBackground.GdkWindow))
					{
						// Worked example: for width 400 with a border, x = y = 7 (integer
						// division) and rw = 400 - 15 + 1 = 386. Half of the 15-pixel stroke then
						// lies outside the path. Without a border, x and y are 0, rw is 401 and
						// nothing is stroked.
						int border = hasBorder ? 15 : 0;
						int x = border / 2;
						int y = border / 2;
						int rw = width - border + 1;
						int rh = height - border + 1;
						
						cr.Color = GTKViewUtils.ToCairoColor(LoadedSkin.SkinBox.BorderColor);
						cr.LineWidth  = border;
						// The path is kept by StrokePreserve, or left unstroked, so the Fill below
						// paints this same rectangle.
						cr.Rectangle(x, y, rw, rh);

						if(hasBorder)
							cr.StrokePreserve();			
						
						Cairo.Gradient section = new Cairo.LinearGradient (0, 0, width, height);
						// Reflect mirrors the gradient beyond the line from (0,0) to
						// (width,height) rather than padding it.
						section.Extend = Cairo.Extend.Reflect;

						if(!isMessage)						
						{
							section.AddColorStop(0, GTKViewUtils.ToCairoColor(LoadedSkin.SkinBox.BackgroundColor));
							section.AddColorStop(1, GTKViewUtils.ToCairoColor(LoadedSkin.SkinBox.ForegroundColor));
						}
						else
						{
							section.AddColorStop(0, GTKViewUtils.ToCairoColor(bgColor));
							section.AddColorStop(1, GTKViewUtils.ToCairoColor(bgColor));
						}
						
						cr.Pattern = section;
						
						cr.Fill();
						
						((IDisposable)cr.Target).Dispose ();
						((IDisposable)cr).Dispose ();
					}
				};
				
				fxd.Put(fxdCairoBackground,0,0);
			}

			static void setFixedBackgroundImage(Fixed fxd, int width, int height, string image)
			{
				Fixed fxdCairoBackground = new Fixed();
				fxdCairoBackground.WidthRequest = width;
				fxdCairoBackground.HeightRequest = height;
				
				fxdCairoBackground.ExposeEvent += delegate(object o, ExposeEventArgs args) 
				{
					using (Cairo.Context cr = Gdk.CairoHelper.Create (fxdCairoBackground.GdkWindow))
					{
						// Unlike the colour version, the rectangle does not use width and height;
						// those only size the widget. The rectangle is a scaled 700 by 350 box
						// less the border, offset by the exposed area's origin.
						int border = ViewUtils.scale(17);
						int x = args.Event.Area.X + (border / 2);
						int y = args.Event.Area.Y + (border / 2);
						int rw = ViewUtils.scale(700) - border;
						int rh = ViewUtils.scaleHeight(350) - border;
						
						cr.Color = GTKViewUtils.ToCairoColor(LoadedSkin.SkinBox.BorderColor);
						cr.LineWidth  = border;
						cr.Rectangle(x, y, rw, rh);
						cr.StrokePreserve();			
						
						// The image is loaded from the given path on every expose. Repeat tiles it
						// across the filled rectangle.
						Cairo.Surface surface = new Cairo.ImageSurface(image);
						cr.SetSource(surface);
						cr.Pattern.Extend = Cairo.Extend.Repeat;
						
						cr.Fill();
						
						((IDisposable)cr.Target).Dispose ();
						((IDisposable)cr).Dispose ();
					}
				};
				
				fxd.Put(fxdCairoBackground,0,0);
			}
		}

		public static class Font
		{
			/// <summary>
			/// Point sizes per FontSize value. On Mac every size is raised by 5, so H1 becomes 22
			/// and Paragraph4 becomes 11.
			/// </summary>
			internal class FontSizes
			{
                public int H1 = 17;
                public int H2 = 15;
                public int H3 = 12;
                public int H4 = 11;
                public int Paragraph1 = 10;
                public int Paragraph2 = 8;
                public int Paragraph3 = 7;
                public int Paragraph4 = 6;

                public FontSizes()
                {
                    if (Platform.IsMac)
                    {
                        H1 += 5;
                        H2 += 5;
                        H3 += 5;
                        H4 += 5;
                    
                        Paragraph1 += 5;
                        Paragraph2 += 5;
                        Paragraph3 += 5;
                        Paragraph4 += 5;
                     
                    }
                }
			}

			public enum FontSize
			{
				H1,
				H2,
				H3,
				H4,
				Paragraph1,
				Paragraph2,
				Paragraph3,
				Paragraph4,
			}

			/// <summary>
			/// Created once, so the Mac adjustment is applied a single time for all calls.
			/// </summary>
			private static FontSizes fontSizes = new FontSizes();

			public static void SetLabelFont(Label lbl)
			{
				SetLabelsFont(new Label[]{lbl}, false, FontSize.Paragraph1);
			}
			public static void SetLabelFont(Label lbl, FontSize fontSize)
			{
				SetLabelFont(lbl, false, fontSize);
			}

			public static void SetLabelFont(Label lbl, bool bold, FontSize fontSize)
			{
				SetLabelsFont(new Label[]{lbl} , bold, fontSize);
			}

			/// <summary>
			/// A null array is logged and ignored. For each label the size comes from fontSizes, or
			/// 10 for a value outside the enum. For example, bold H2 off Mac with ignoreScale set
			/// and a skin font named Sans gives "Sans Bold 15".
			/// </summary>
			public static void SetLabelsFont(Label[] lbls, bool bold, FontSize fontSize = FontSize.Paragraph1, bool ignoreScale = false)
			{
				if(lbls == null)
				{
					Log.Write("UI labels are null references");
					return;
				}

				for(int i = 0 ; i < lbls.Length ; i++)
				{
					int size = 10;

					switch(fontSize)
					{
						case FontSize.H1:
							size = fontSizes.H1;
							break;

						case FontSize.H2:
							size = fontSizes.H2;
							break;

						case FontSize.H3:
							size = fontSizes.H3;
							break;

						case FontSize.H4:
							size = fontSizes.H4;
							break;

						case FontSize.Paragraph1:
							size = fontSizes.Paragraph1;
							break;

						case FontSize.Paragraph2:
							size = fontSizes.Paragraph2;
							break;

						case FontSize.Paragraph3:
							size = fontSizes.Paragraph3;
							break;

						case FontSize.Paragraph4:
							size = fontSizes.Paragraph4;
							break;
					}

					if(ignoreScale)
					{
						lbls[i].ModifyFont(FontDescription.FromString(
							                   LoadedSkin.SkinFontName +
							                   (bold ? " Bold" : "")  + " " + size.ToString()));
					}	
					else
					{						
						// Without ignoreScale, the point size first goes through
						// ViewUtils.scaleHeight.
						lbls[i].ModifyFont(FontDescription.FromString(
							                   LoadedSkin.SkinFontName +
							                   (bold ? " Bold" : "")  + " " + ViewUtils.scaleHeight(size).ToString()));
					}
					

					// Sets the skin font colour for four states, but not Insensitive, which
					// SetLabelsFontColor does set.
					lbls[i].ModifyFg(StateType.Normal, LoadedSkin.SkinFontColor);
					lbls[i].ModifyFg(StateType.Selected, LoadedSkin.SkinFontColor);
					lbls[i].ModifyFg(StateType.Active, LoadedSkin.SkinFontColor);
					lbls[i].ModifyFg(StateType.Prelight, LoadedSkin.SkinFontColor);
				}
			}

			public static void SetLabelFontColor(Label lbl, string colorRef = "")
			{
				SetLabelsFontColor(new Label[]{lbl}, colorRef);
			}

			public static void SetLabelsFontColor(Label[] lbls, string colorRef="")
			{
				// White is the starting value. An empty or null colorRef is replaced by the skin
				// font colour; any other string goes to Gdk.Color.Parse.
				Gdk.Color color = new Gdk.Color((byte)255, (byte)255, (byte)255);

				if(string.IsNullOrEmpty(colorRef))
				{
					color = LoadedSkin.SkinFontColor;
				}
				else
				{
					Gdk.Color.Parse(colorRef, ref color);
				}

				if(lbls == null)
				{
					Log.Write("UI labels are null references");
					return;
				}

				for(int i = 0 ; i < lbls.Length ; i++)
				{
					lbls[i].ModifyFg(StateType.Normal, color);
					lbls[i].ModifyFg(StateType.Insensitive, color);
					lbls[i].ModifyFg(StateType.Active, color);
					lbls[i].ModifyFg(StateType.Prelight, color);
					lbls[i].ModifyFg(StateType.Selected, color);
				}
			}

			/// <summary>
			/// Measures with System.Drawing rather than Pango. It uses the family parsed from the
			/// skin font string and the same scaled size that SetLabelsFont uses when scaling is
			/// on.
			/// </summary>
			public static int GetStringWidth(string text, bool bold, FontSize fontSize)
			{
				int size = 10;
				switch(fontSize)
				{
					case FontSize.H1:
						size = fontSizes.H1;
						break;
					
					case FontSize.H2:
						size = fontSizes.H2;
						break;
					
					case FontSize.H3:
						size = fontSizes.H3;
						break;
					
					case FontSize.H4:
						size = fontSizes.H4;
						break;
					
					case FontSize.Paragraph1:
						size = fontSizes.Paragraph1;
						break;
					
					case FontSize.Paragraph2:
						size = fontSizes.Paragraph2;
						break;
					
					case FontSize.Paragraph3:
						size = fontSizes.Paragraph3;
						break;
					
					case FontSize.Paragraph4:
						size = fontSizes.Paragraph4;
						break;
					
					default:
						size=10;
						break;
				}

				Pango.FontDescription fontDescription = FontDescription.FromString(LoadedSkin.SkinFontName + " " + ViewUtils.scaleHeight(size).ToString());

				int width = 0;

				// Bold affects only the System.Drawing style here; the Pango description serves
				// just to pull out the family name.
				System.Drawing.Font tempFont = new System.Drawing.Font(fontDescription.Family, ViewUtils.scaleHeight(size), bold ? System.Drawing.FontStyle.Bold : System.Drawing.FontStyle.Regular);

				using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(new System.Drawing.Bitmap(1, 1)))
				{
					// A 1x1 bitmap gives a Graphics to measure with, and the float width is
					// truncated to an int.
					width = (int)(g.MeasureString(text, tempFont)).Width;
				}

				return width;
			}
		}
		public static class Button
		{
			public static Gtk.Button GenerateImageButton(string uriImage, int width, int height)
			{
				Gtk.Fixed fxdImage =  new 
					Gtk.Fixed();
				fxdImage.WidthRequest = width;
				fxdImage.HeightRequest = height;
				
				fxdImage.Put(GTKViewUtils.GenerateImage(
					uriImage, 
					width, 
					height), 
				             0, 0);

				// The button asks for 4 pixels more than the image in each direction, around the
				// image held in a Fixed of exactly width by height.
				return new Gtk.Button(fxdImage){WidthRequest = width + 4, HeightRequest = height + 4};
			}

			/// <summary>
			/// These overloads only construct XDctrButtonWT with the given arguments.
			/// </summary>
			public static XDctrButtonWT GenerateSkinButton()
			{				
				return new XDctrButtonWT();
			}

			public static XDctrButtonWT GenerateSkinButton(RalnoRa.Utils.ButtonType buttonType)
			{
				return new XDctrButtonWT(buttonType);
			}

			public static XDctrButtonWT GenerateSkinButton(Gdk.Pixbuf image, string text)
			{
				return new XDctrButtonWT(image, text);
			}
		}
		#endregion

		#endregion
	}

	/// <summary>
	/// The skin's label font and colour and its background as calls on the widget: <c>label.SetLabelFont(true,
	/// FontSize.H2)</c>, <c>fixed.SetFixedBackgroundColor(width, height)</c>.
	/// </summary>
	public static class SkinExtensions
	{
		public static void SetLabelFont(this Gtk.Label lbl, bool bold = false, SkinUtilsUI.Font.FontSize fontSize = SkinUtilsUI.Font.FontSize.Paragraph1)
		{
			SkinUtilsUI.Font.SetLabelFont(lbl, bold, fontSize);
		}

		public static void SetLabelFontColor(this Gtk.Label lbl, string colorRef = "")
		{
			SkinUtilsUI.Font.SetLabelFontColor(lbl, colorRef);
		}

		/// <summary>
		/// Forwards to the overload that draws the skin gradient with a border.
		/// </summary>
		public static void SetFixedBackgroundColor(this Gtk.Fixed fxd, int width, int height)
		{
			SkinUtilsUI.Background.SetFixedBackgroundColor(fxd, width, height);
		}

		public static void SetFixedBackgroundColor(this Gtk.Fixed fxd, int width, int height, bool hasBorder)
		{
			SkinUtilsUI.Background.SetFixedBackgroundColor(fxd, width, height, hasBorder);
		}

		public static void SetFixedBackgroundColor(this Gtk.Fixed fxd, int width, int height, Gdk.Color bgColor, bool hasBorder = true)
		{
			SkinUtilsUI.Background.SetFixedBackgroundColor(fxd, width, height, bgColor, hasBorder);
		}
	}
}
