/*
 * Builds an image-and-text touch button for GTK. All content is layered in a Gtk.Fixed at (0,0):
 * an optional background image first, then an item image, then a text label and an optional price
 * label. The Fixed only becomes visible once the image constructor or AddImageBackground adds it
 * to the button. ButtonWidth and ButtonHeight size the labels, the item image and the selection
 * overlay, so they must be set before content is added. AddItemTextBE and AddItemImageBE may run
 * in either order, because the image path keeps the label above the image. A one-second timer
 * started on press raises LongPress and can suppress the click that ends the press.
 */
using System;
using System.Timers;
using System.Text.RegularExpressions;
using System.Drawing;

namespace XRest
{
    /// <summary>Raised when a CustomButtonCC is held down.</summary>
    public delegate void LongPressEventHandler(CustomButtonCC button);

    /// <summary>
    /// Derives from Gtk.Button, so press, release and click come from GTK; the overrides in the
    /// Long Press region add the hold detection on top of them.
    /// </summary>
    public class CustomButtonCC : Gtk.Button
    {
        /// <summary>
        /// Raised by OnLongPress once a press has lasted _timerLimit ticks of _timer, which is one
        /// second with the values set here.
        /// </summary>
        public event LongPressEventHandler LongPress;

        /// <summary>
        /// Created by SetTimer in every constructor, started in OnPressed, and stopped on click, on
        /// release or when the long press fires.
        /// </summary>
        private Timer _timer;

        /// <summary>
        /// Compared with _timerControl, which counts 1000 ms ticks, so a value of 1 means the
        /// button must be held for one full tick.
        /// </summary>
        private int _timerLimit = 1; //segundos

        /// <summary>
        /// Ticks counted since the last press. OnLongPress sets it to _timerLimit to mark the
        /// coming click for suppression, or to 0 to let that click through.
        /// </summary>
        private int _timerControl;

        /// <summary>
        /// Text label, created by the first AddItemTextBE and reused by later calls; Clone reads
        /// its shown text through CurrentLabel.
        /// </summary>
        private Gtk.Label label;

        /// <summary>
        /// Price label laid over the text label; it exists only after AddItemTextBE, so
        /// ShowLabelPrice needs that call first.
        /// </summary>
        private Gtk.Label priceLabel;

        /// <summary>
        /// Price text stored by SetPrice; AddItemTextBE puts the price label into the Fixed only
        /// when this is non-empty at the time of that call.
        /// </summary>
        private string _price;

        /// <summary>
        /// Current item image, kept so the next AddItemImageBE can remove it from the Fixed before
        /// putting the new one there.
        /// </summary>
        private Gtk.Image image;

        /// <summary>
        /// Overlay created by AddSelection or AddAdaptiveSkinSelection and taken out again by
        /// RemoveSelection.
        /// </summary>
        private Gtk.EventBox eventBoxSelection;

        /// <summary>
        /// Button width in scaled pixels. Only the image constructor sets it, so buttons from the
        /// other constructors keep 0 until a caller assigns it, and labels, image and overlay would
        /// then request zero width.
        /// </summary>
        public int ButtonWidth;

        public int ButtonHeight;

        /// <summary>
        /// Exposes the label field. Replacing it changes the widget that later AddItemTextBE calls
        /// configure, but it does not touch what is already in the Fixed.
        /// </summary>
        public Gtk.Label CurrentLabel
        {
            get
            {
                return label;
            }
            set
            {
                label = value;
            }
        }

		public string Id { get; set; }

        /// <summary>
        /// The object last passed to AddItemTextBE; because that method normalizes Text in place,
        /// this holds the cleaned text, and Clone copies position, bold, font and color from it.
        /// </summary>
        public ItemTextBE CurrentItemTextBE { get; set; }

        public bool Selected { get; set; }

        /// <summary>
        /// Set by AddSelection; when the overlay is drawn, it chooses the skin's mouse-over color
        /// instead of fixed red.
        /// </summary>
        private bool _adaptToSkin;

        /// <summary>
        /// Background image path, reused by KeepFirstImageAspect and Clone to load the background
        /// again.
        /// </summary>
        private string _imageBackground;

        private bool _keepFirstImageAspect;

        /// <summary>
        /// Last image given to AddItemImageBE; Clone adds it again to the copy.
        /// </summary>
        private ItemImageBE _itemImage;

        /// <summary>
        /// Nine placements in reading order, rows from top to bottom: 1 to 3 top, 4 to 6 center, 7
        /// to 9 bottom. The constructors that take a ButtonContentAlignment cast it by number, so
        /// the values must stay as they are.
        /// </summary>
        public enum Position
        {
            TopLeft = 1, TopCenter = 2, TopRight = 3,
            CenterLeft = 4, CenterCenter = 5, CenterRight = 6,
            BottomLeft = 7, BottomCenter = 8, BottomRight = 9
        }

        /// <summary>
        /// Describes the label content. AddItemTextBE rewrites Text on this very object, so a
        /// caller that keeps the instance sees the normalized text afterwards.
        /// </summary>
        public class ItemTextBE
        {
            public string Text { get; set; }

            public Position Position { get; set; }

            public bool Bold { get; set; }

            public Pango.FontDescription Font { get; set; }

            public Gdk.Color Color { get; set; }

            public ItemTextBE()
            {
            }

            public ItemTextBE(string text)
            {
                // The default font is Sans at the scaled size of 10; if scaleHeight(10) returned
                // 12, the description string would be "Sans 12".
                Pango.FontDescription defaultFont = Pango.FontDescription.FromString("Sans " +
                        RalnoRa.Utils.ViewUtils.scaleHeight(10).ToString());

                Text = text;
                Position = Position.CenterCenter;
                Bold = false;
                Font = defaultFont;
				// Black, built from 8-bit channels.
				Color = new Gdk.Color(0,0,0);
            }

			/// <summary>
			/// Same default font and color as the text-only constructor, with placement and bold
			/// supplied by the caller.
			/// </summary>
			public ItemTextBE(string text, Position position, bool bold)
            {
                Pango.FontDescription defaultFont = Pango.FontDescription.FromString("Sans " +
                        RalnoRa.Utils.ViewUtils.scaleHeight(10).ToString());

                Text = text;
                Position = position;
                Bold = bold;
                Font = defaultFont;
                Color = new Gdk.Color(0, 0, 0);
            }

			public ItemTextBE(string text, Position position, bool bold, Pango.FontDescription font, Gdk.Color color)
            {
                Text = text;
                Position = position;
                Bold = bold;
                Font = font;
                Color = color;
            }

            /// <summary>A text placed as the display settings say (ButtonContentAlignment has Position's values).</summary>
            public ItemTextBE(string text, RalnoRa.Utils.ButtonContentAlignment position, bool bold, Pango.FontDescription font, Gdk.Color color)
                : this(text, (Position)position, bold, font, color)
            {
            }
        }

        /// <summary>
        /// Describes the item image. A Width and Height of 0 make AddItemImageBE show the image at
        /// its own size.
        /// </summary>
        public class ItemImageBE
        {
            public string File { get; set; }

            public Position Position { get; set; }

            public int Width { get; set; }

            public int Height { get; set; }

            public ItemImageBE()
            {
            }

            /// <summary>
            /// Leaves both sizes at 0, so the image is shown at its own size.
            /// </summary>
            public ItemImageBE(string file, Position position)
            {
                File = file;
                Position = position;
                Width = 0;
                Height = 0;
            }

            /// <summary>
            /// The sizes are scaled here, so AddItemImageBE receives screen pixels; callers pass
            /// unscaled values.
            /// </summary>
            public ItemImageBE(string file, int width, int height, Position position)
            {
                File = file;
                Position = position;
                Width = RalnoRa.Utils.ViewUtils.scale(width);
                Height = RalnoRa.Utils.ViewUtils.scaleHeight(height);
            }

            /// <summary>An image placed as the display settings say (ButtonContentAlignment has Position's values).</summary>
            public ItemImageBE(string file, int width, int height, RalnoRa.Utils.ButtonContentAlignment position)
                : this(file, width, height, (Position)position)
            {
            }
        }

        /// <summary>
        /// Layering container for all content. Every child is put at (0,0), and later children lie
        /// over earlier ones. The image constructor replaces this instance with a new one before
        /// adding it to the button.
        /// </summary>
        private Gtk.Fixed fixedBackground = new Gtk.Fixed();

        /// <summary>
        /// Only this constructor hooks KeyPressEvent. Like the other constructors without an image,
        /// it does not add fixedBackground to the button, so content shows only after
        /// AddImageBackground.
        /// </summary>
        public CustomButtonCC()
        {
            this.SetTimer();
            this.Id = string.Empty;

            this.BorderWidth = 0;
            this.fixedBackground.BorderWidth = 0;

            // Zero style thickness and no relief remove the padding and frame GTK draws around a
            // button's child, so the content can fill the whole button.
            Gtk.RcStyle rcStyle = new Gtk.RcStyle();
            rcStyle = this.ModifierStyle;
            rcStyle.Xthickness = 0;
            rcStyle.Ythickness = 0;
            this.ModifyStyle(rcStyle);
            this.Relief = Gtk.ReliefStyle.None;
            this.BorderWidth = 0;
            this.Xalign = 0.5f;
            this.Yalign = 0.5f;
            this.CanFocus = false;

            this.KeyPressEvent += this.OnButtonKeyPress;
        }

        /// <summary>
        /// A key press on the button moves focus to the sale order list.
        /// </summary>
        private void OnButtonKeyPress(object o, Gtk.KeyPressEventArgs args)
        {
            WidgetUtil.FocusSaleOrderList();
        }

        /// <summary>
        /// Same setup as the default constructor, but without the key-press hook.
        /// </summary>
        public CustomButtonCC(bool homogeneous)
        {
            this.SetTimer();
            this.Id = string.Empty;

            this.BorderWidth = 0;
            this.fixedBackground.BorderWidth = 0;

            Gtk.RcStyle rcStyle = new Gtk.RcStyle();
            rcStyle = this.ModifierStyle;
            rcStyle.Xthickness = 0;
            rcStyle.Ythickness = 0;
            this.ModifyStyle(rcStyle);
            this.Relief = Gtk.ReliefStyle.None;
            this.BorderWidth = 0;
            this.Xalign = 0.5f;
            this.Yalign = 0.5f;
            this.CanFocus = false;
        }

        /// <summary>
        /// Like the previous constructor, but keeps the given Id.
        /// </summary>
        public CustomButtonCC(string id, bool homogeneous)
        {
            SetTimer();
            this.Id = id;

            this.fixedBackground.BorderWidth = 0;

            Gtk.RcStyle rcStyle = new Gtk.RcStyle();
            rcStyle = this.ModifierStyle;
            rcStyle.Xthickness = 0;
            rcStyle.Ythickness = 0;
            this.ModifyStyle(rcStyle);
            this.Relief = Gtk.ReliefStyle.None;
            this.BorderWidth = 0;
            this.Xalign = 0.5f;
            this.Yalign = 0.5f;
            this.CanFocus = false;
        }

        /// <summary>
        /// Sizes the button from the scaled width and height and loads the background image. This
        /// is the only constructor that adds fixedBackground to the button.
        /// </summary>
        public CustomButtonCC(string imageBackground, int width, int height, bool lowQuality)
        {
            this.SetTimer();
            this._imageBackground = imageBackground;
            this.Id = string.Empty;

            this.fixedBackground.BorderWidth = 0;

            Gtk.RcStyle rcStyle = new Gtk.RcStyle();
            rcStyle = this.ModifierStyle;
            rcStyle.Xthickness = 0;
            rcStyle.Ythickness = 0;
            this.ModifyStyle(rcStyle);
            this.Relief = Gtk.ReliefStyle.None;
            this.BorderWidth = 0;
            this.Xalign = 0.5f;
            this.Yalign = 0.5f;
            this.Selected = false;
            this.ButtonWidth = RalnoRa.Utils.ViewUtils.scale(width);
            this.ButtonHeight = RalnoRa.Utils.ViewUtils.scaleHeight(height);

            Gdk.Pixbuf pixbufImageButton;

            // Low quality takes the thumbnail for the path and stretches it to the button size
            // with bilinear scaling; otherwise the dictionary supplies a pixbuf already at that
            // size.
            if (lowQuality)
            {
				pixbufImageButton = Function.GetThumbForCombo(imageBackground);
				if (pixbufImageButton != null)
				{
					pixbufImageButton = pixbufImageButton.ScaleSimple(this.ButtonWidth,
																  this.ButtonHeight,
																  Gdk.InterpType.Bilinear);
				}
            }
            else
            {
				pixbufImageButton = Function.GetPixbufFromDictionary(imageBackground, this.ButtonWidth, this.ButtonHeight);
            } 

            Gtk.Image imageButton;
            // An empty Gtk.Image is used when nothing could be loaded, so the background layer
            // still exists.
            if (pixbufImageButton != null)
                imageButton = new Gtk.Image(pixbufImageButton);
            else
                imageButton = new Gtk.Image();

            // Swaps the Fixed from the field initializer, which was never added to anything, for a
            // new one sized to the button.
            this.fixedBackground = new Gtk.Fixed();
            this.fixedBackground.Put(imageButton, 0, 0);
            this.fixedBackground.SetSizeRequest(this.ButtonWidth, this.ButtonHeight);
            this.Add(this.fixedBackground);
            this.CanFocus = false;

            this.ShowAll();
        }

        /// <summary>
        /// Full-quality background.
        /// </summary>
        public CustomButtonCC(string imageBackground, int width, int height)
            : this(imageBackground, width, height, false)
        {
        }

        /// <summary>
        /// When set, the background image keeps its own proportions within the button's size
        /// instead of filling it.
        /// </summary>
        public bool KeepFirstImageAspect
        {
            get { return _keepFirstImageAspect; }
            set
            {
                _keepFirstImageAspect = value;
                // Replaces the pixbuf of the first Image child found, which is the background when
                // it was put before any item image; the loop breaks after one replacement.
                foreach (Gtk.Widget child in this.fixedBackground.Children)
                {
                    var backgroundImage = child as Gtk.Image;
                    if (backgroundImage == null) continue;
                    // GenerateImageNotStretch is only asked when aspect is kept. A null result
                    // falls back to the stretched dictionary pixbuf, the same image the
                    // constructor uses by default.
                    Gtk.Image kept = value ? GTKViewUtils.GenerateImageNotStretch(_imageBackground, this.ButtonWidth, this.ButtonHeight) : null;
                    backgroundImage.Pixbuf = kept != null ? kept.Pixbuf : Function.GetPixbufFromDictionary(_imageBackground, this.ButtonWidth, this.ButtonHeight);
                    break;
                }
            }
        }

        /// <summary>
        /// Only stores the price; it reaches the screen through AddItemTextBE or ShowLabelPrice.
        /// </summary>
        public void SetPrice(string price)
        {
            this._price = price;
        }

        /// <summary>
        /// Updates the text only. The price label must already exist, and it is on screen only if
        /// the price was non-empty when AddItemTextBE ran.
        /// </summary>
        public void ShowLabelPrice()
        {
            this.priceLabel.Text = _price;
        }

        /// <summary>
        /// Configures the text and price labels from itemTextBE and puts them into the Fixed above
        /// whatever is already there. A null itemTextBE is ignored.
        /// </summary>
        public void AddItemTextBE(ItemTextBE itemTextBE)
        {
            if(itemTextBE == null)
            {
                return;
            }
            
			// if null, ignores
			if (itemTextBE.Text == null)
			{
				itemTextBE.Text = string.Empty;
			}

            this.CurrentItemTextBE = itemTextBE;

            if (this.label == null)
            {
                this.label = new Gtk.Label();
            }

            if (this.priceLabel == null)
            {
                this.priceLabel = new Gtk.Label();
            }

            //Se for insira uma quebra de linha manualmente dentro do seu texto, sera considerada
            string aux2 = string.Empty;
            // Remov esped multiple
            itemTextBE.Text = Regex.Replace(itemTextBE.Text, "[ ]+", " ");
            // Runs of spaces collapse to one, and each "<>" becomes a line break, so "Big
            // Salad<>XL" becomes "Big Salad\nXL".
            itemTextBE.Text = itemTextBE.Text.Replace("<>", "\n");
            // Texts of one or two characters get a leading space, so "7" is shown as " 7".
            if (itemTextBE.Text.Length == 1 || itemTextBE.Text.Length == 2)
            {
                aux2 = " " + itemTextBE.Text;
            }
            else
            {
                aux2 = itemTextBE.Text;
            }

            // The label spans the full button width, so its alignment and wrapping work against
            // the whole button.
            this.label.WidthRequest = this.ButtonWidth;
            this.label.Text = aux2;
            this.label.UseMarkup = true;
            // The same color is set for every state, so the text keeps its color when the button
            // is hovered, pressed, selected or insensitive.
            this.label.ModifyFg(Gtk.StateType.Prelight, itemTextBE.Color);
            this.label.ModifyFg(Gtk.StateType.Selected, itemTextBE.Color);
            this.label.ModifyFg(Gtk.StateType.Normal, itemTextBE.Color);
            this.label.ModifyFg(Gtk.StateType.Active, itemTextBE.Color);
            this.label.ModifyFg(Gtk.StateType.Insensitive, itemTextBE.Color);
            this.label.ModifyFont(itemTextBE.Font);

            this.priceLabel.Text = _price;
            this.priceLabel.UseMarkup = true;
            this.priceLabel.ModifyFg(Gtk.StateType.Prelight, itemTextBE.Color);
            this.priceLabel.ModifyFg(Gtk.StateType.Selected, itemTextBE.Color);
            this.priceLabel.ModifyFg(Gtk.StateType.Normal, itemTextBE.Color);
            this.priceLabel.ModifyFg(Gtk.StateType.Active, itemTextBE.Color);
            this.priceLabel.ModifyFg(Gtk.StateType.Insensitive, itemTextBE.Color);
            this.priceLabel.ModifyFont(itemTextBE.Font);
            // By default the price sits in the top-right corner.
            this.priceLabel.Xalign = (float)1;
            this.priceLabel.Yalign = (float)0;
            this.priceLabel.Justify = Gtk.Justification.Right;

            // Takes the first Label child found out of the Fixed before the labels are put in
            // again below.
            foreach (Gtk.Widget w in this.fixedBackground.Children)
            {
                if(w.GetType().Equals(typeof(Gtk.Label)))
                {
                    this.fixedBackground.Remove(w);
                    break;
                }
            }

            // Bold replaces the label with markup built from itemTextBE.Text. The escaping makes
            // characters such as & or < show literally.
            if (itemTextBE.Bold)
            {
                this.label.Markup = "<b>" + GLib.Markup.EscapeText(itemTextBE.Text) + "</b>";
            }

            System.Drawing.Font fontDrawing = XRest.Util.FontConversionUtil.GetSystemFontFromPangoDescription(itemTextBE.Font);


            Function.StringWraper(this.label, fontDrawing);


            // Maps Position to label alignment: Xalign and Yalign of 0, 0.5 and 1 mean left or
            // top, center, and right or bottom, and Justify lines up wrapped lines the same way.
            if (itemTextBE.Position == Position.TopLeft)
            {
                this.label.Xalign = 0;
                this.label.Yalign = 0;
                this.label.Justify = Gtk.Justification.Left;
            }
            else if (itemTextBE.Position == Position.TopCenter)
            {
                this.label.Xalign = 0.5f;
                this.label.Yalign = 0;
                this.label.Justify = Gtk.Justification.Center;
            }
            else if (itemTextBE.Position == Position.TopRight)
            {
                this.label.Xalign = 1;
                this.label.Yalign = 0;
                this.label.Justify = Gtk.Justification.Right;
                // With the text in the top-right corner, the price moves to the left edge, so the
                // two do not share that corner.
                this.priceLabel.Xalign = (float)0;
                this.priceLabel.Yalign = 0;
                this.priceLabel.Justify = Gtk.Justification.Right;
            }
            else if (itemTextBE.Position == Position.CenterLeft)
            {
                this.label.Xalign = 0;
                this.label.Yalign = (float)0.5;
                this.label.Justify = Gtk.Justification.Left;
            }
            else if (itemTextBE.Position == Position.CenterCenter)
            {
                this.label.Xalign = (float)0.5;
                this.label.Yalign = (float)0.5;
                this.label.Justify = Gtk.Justification.Center;
            }
            else if (itemTextBE.Position == Position.CenterRight)
            {
                this.label.Xalign = 1;
                this.label.Yalign = (float)0.5;
                this.label.Justify = Gtk.Justification.Right;

            }
            else if (itemTextBE.Position == Position.BottomLeft)
            {
                this.label.Xalign = 0;
                this.label.Yalign = 1;
                this.label.Justify = Gtk.Justification.Left;
            }
            else if (itemTextBE.Position == Position.BottomCenter)
            {
                this.label.Xalign = (float)0.5;
                this.label.Yalign = 1;
                this.label.Justify = Gtk.Justification.Center;
            }
            else if (itemTextBE.Position == Position.BottomRight)
            {
                this.label.Xalign = 1;
                this.label.Yalign = 1;
                this.label.Justify = Gtk.Justification.Right;
            }


            // The price label goes in before the text label, so the text lies above it.
            if (!string.IsNullOrEmpty(this._price))
            {
                this.priceLabel.SetSizeRequest(this.ButtonWidth, this.ButtonHeight);
                this.fixedBackground.Put(this.priceLabel, 0, 0);
            }

            // Both labels cover the whole button from (0,0), which lets their alignment place the
            // text anywhere within the button.
            this.label.SetSizeRequest(this.ButtonWidth, this.ButtonHeight);
            this.fixedBackground.Put(this.label, 0, 0);


            this.ShowAll();
        }

        /// <summary>
        /// Full quality, read from the file rather than a stream.
        /// </summary>
        public void AddItemImageBE(ItemImageBE itemImageBE)
        {
            this.AddItemImageBE(itemImageBE, false);
        }

        public void AddItemImageBE(ItemImageBE itemImageBE, bool lowQuality)
        {
            this.AddItemImageBE(itemImageBE, lowQuality, null);
        }

        /// <summary>
        /// Loads the item image from imgStream when one is given, otherwise through the dictionary,
        /// scales it, and puts it beneath the label.
        /// </summary>
        public void AddItemImageBE(ItemImageBE itemImageBE, bool lowQuality, System.IO.Stream imgStream)
        {
            _itemImage = itemImageBE;

            Gdk.Pixbuf pixBuf;
            if (imgStream != null)
            {
                 var widthP = itemImageBE.Width;
                 var heigthP = itemImageBE.Height;
                 pixBuf = new Gdk.Pixbuf(imgStream);

                // For a box that is not square, the image is fitted inside it with its aspect
                // ratio kept, using the smaller of the two ratios. For example, a 200x100 box and
                // a 400x400 image give 0.5 and 0.25, so the result is 100x100. A square box
                // stretches the image to that square instead.
                if(itemImageBE.Width != itemImageBE.Height && itemImageBE.Width > 0 && itemImageBE.Height > 0 && pixBuf.Width > 0 && pixBuf.Height >0 )
                {
                    double widthResult, heightResult;
                    widthResult = (double)itemImageBE.Width / (double)pixBuf.Width;
                    heightResult = (double)itemImageBE.Height / (double)pixBuf.Height;
                     
                     double percet = 0; 
                     if(widthResult < heightResult)
                     {
                         percet = widthResult;
                     }
                     else
                     {
                         percet = heightResult;
                     } 
                     widthP = (int)(pixBuf.Width * percet);
                     heigthP = (int)(pixBuf.Height * percet);
                }

                // If either size is 0, the image keeps its own size.
                if (widthP > 0 && heigthP > 0)
                    pixBuf = pixBuf.ScaleSimple(widthP, heigthP , Gdk.InterpType.Bilinear);
            }
            else if (itemImageBE.Width == 0 && itemImageBE.Height == 0)
            {
                // With no size given, low quality copies the thumbnail at its own size; otherwise
                // the dictionary's image is used as loaded.
                if (lowQuality)
                {
                    pixBuf = Function.GetThumbForCombo(itemImageBE.File);
                    if (pixBuf != null)
                    {
                        pixBuf = pixBuf.ScaleSimple(pixBuf.Width, pixBuf.Height, Gdk.InterpType.Tiles);
                    }
                }
                else
                {
                    pixBuf = Function.GetPixbufFromDictionary(itemImageBE.File);
                }
            }
            else
            {
				// A size was given: the image is loaded from the dictionary, then fitted or
				// stretched by the same rule as for a stream.
				pixBuf = Function.GetPixbufFromDictionary(itemImageBE.File);

				if (pixBuf != null)
				{
                    var widthC = itemImageBE.Width;
                    var heightC = itemImageBE.Height;
					if (itemImageBE.Width != itemImageBE.Height && itemImageBE.Width > 0 && itemImageBE.Height > 0 && pixBuf.Width > 0 && pixBuf.Height > 0)
					{
						double widthResult, heightResult;
						widthResult = (double)itemImageBE.Width / (double)pixBuf.Width;
						heightResult = (double)itemImageBE.Height / (double)pixBuf.Height;

                        double percet = 0;
                        if (widthResult < heightResult)
						{
							percet = widthResult;
						}
						else
						{
							percet = heightResult;
						}
						widthC = (int)(pixBuf.Width * percet);
                        heightC = (int)(pixBuf.Height * percet);
					}


					pixBuf = pixBuf.ScaleSimple(widthC, heightC, Gdk.InterpType.Bilinear);
				}
				// When the dictionary returns nothing, the file is read straight from disk at the
				// requested size with its aspect ratio kept.
				if (pixBuf == null && System.IO.File.Exists(itemImageBE.File))
				{
					pixBuf = new Gdk.Pixbuf(itemImageBE.File, itemImageBE.Width, itemImageBE.Height, true);
				}
            }

            // Removes the previous image, so a repeated call replaces it instead of adding
            // another.
            if (this.image != null)
            {
                this.fixedBackground.Remove(this.image);
            }

            // An empty Image is used when loading failed, so alignment and layering still run.
            if (pixBuf != null)
            {
                this.image = new Gtk.Image(pixBuf);
            }
            else
            {
                this.image = new Gtk.Image();
            }

            // Same alignment mapping as for the label, except that an Image has no Justify.
            if (itemImageBE.Position == Position.TopLeft)
            {
                this.image.Xalign = 0;
                this.image.Yalign = 0;
            }
            else if (itemImageBE.Position == Position.TopCenter)
            {
                this.image.Xalign = 0.5f;
                this.image.Yalign = 0;
            }
            else if (itemImageBE.Position == Position.TopRight)
            {
                this.image.Xalign = 1;
                this.image.Yalign = 0;
            }
            else if (itemImageBE.Position == Position.CenterLeft)
            {
                this.image.Xalign = 0;
                this.image.Yalign = 0.5f;
            }
            else if (itemImageBE.Position == Position.CenterCenter)
            {
                this.image.Xalign = 0.5f;
                this.image.Yalign = 0.5f;
            }
            else if (itemImageBE.Position == Position.CenterRight)
            {
                this.image.Xalign = 1;
                this.image.Yalign = 0.5f;
            }
            else if (itemImageBE.Position == Position.BottomLeft)
            {
                this.image.Xalign = 0;
                this.image.Yalign = 1;
            }
            else if (itemImageBE.Position == Position.BottomCenter)
            {
                this.image.Xalign = 0.5f;
                this.image.Yalign = 1;
            }
            else if (itemImageBE.Position == Position.BottomRight)
            {
                this.image.Xalign = 1;
                this.image.Yalign = 1;
            }

			// Padding of TableSpacing keeps the image away from the button edges.
			this.image.SetPadding((int)RalnoRa.Utils.Constant.TableSpacing, (int)RalnoRa.Utils.Constant.TableSpacing);

            // Sized to the whole button, so the alignment above places the image within it.
            this.image.SetSizeRequest(this.ButtonWidth, this.ButtonHeight);

            // The label is taken out and put back after the image, so it stays the later child and
            // lies over the image.
            if (this.label != null)
            {
                this.fixedBackground.Remove(this.label);
                this.fixedBackground.Put(this.image, 0, 0);
                this.fixedBackground.Put(this.label, 0, 0);
            }
            else
            {
                this.fixedBackground.Put(this.image, 0, 0);
            }

            this.fixedBackground.ShowAll();
            this.ShowAll();
        }

        /// <summary>
        /// Loads a background at the scaled size and attaches fixedBackground to the button; the
        /// constructors without an image need this. It does not set ButtonWidth or ButtonHeight.
        /// </summary>
        public void AddImageBackground(string imageBackground, int width, int height)
        {
            Gdk.Pixbuf pixbufImageButton = Function.GetPixbufFromDictionary(imageBackground,
                                                                            RalnoRa.Utils.ViewUtils.scale(width),
                                                                            RalnoRa.Utils.ViewUtils.scaleHeight(height));
			_imageBackground = imageBackground;

            Gtk.Image imageButton;
            if (pixbufImageButton != null)
                imageButton = new Gtk.Image(pixbufImageButton);
            else
                imageButton = new Gtk.Image();

            this.fixedBackground.Put(imageButton, 0, 0);

            this.fixedBackground.ShowAll();
            this.Add(this.fixedBackground);

            Gtk.RcStyle rcStyle = new Gtk.RcStyle();
            rcStyle = this.ModifierStyle;
            rcStyle.Xthickness = 0;
            rcStyle.Ythickness = 0;
            this.ModifyStyle(rcStyle);
            this.Relief = Gtk.ReliefStyle.None;
            this.BorderWidth = 0;
            this.Xalign = 0.5f;
            this.Yalign = 0.5f;
            this.ShowAll();
        }


        /// <summary>
        /// Draws a 30% opaque rectangle onto the button's window. The overlay's event box has no
        /// visible window of its own, so it is painted there.
        /// </summary>
        private void HandleBtnExposeEvent(object o, Gtk.ExposeEventArgs args)
        {
            using (Cairo.Context cr = Gdk.CairoHelper.Create(this.GdkWindow))
            {
                double x = args.Event.Area.X;
                double y = args.Event.Area.Y;
                if (_adaptToSkin)
                {
                    Gdk.Color themeColor = SkinUtilsUI.LoadedSkin.SkinButton.ImageBackgroundColorMouseOver;
                    // Gdk.Color channels run from 0 to 65535, while Cairo expects 0 to 1, so 65535
                    // becomes 1.0 and 32768 becomes about 0.5.
                    Single red = Convert.ToSingle(themeColor.Red / 65535d);
                    Single green = Convert.ToSingle(themeColor.Green / 65535d);
                    Single blue = Convert.ToSingle(themeColor.Blue / 65535d);
                    cr.SetSourceRGBA(red, green, blue, 0.3); //Define a cor de fundo, they vão de 0 a 1
                }
                else
                {
                    cr.SetSourceRGBA(1, 0, 0, 0.3); //Define a cor de fundo, they vão de 0 a 1
                }
                
                // Inset by one pixel on each side, starting from the origin of the exposed area.
                cr.Rectangle(x + 1, y + 1, this.ButtonWidth - 2, this.ButtonHeight - 2);

                // StrokePreserve keeps the path, so Fill paints the same rectangle; the outline
                // and the fill share one color.
                cr.StrokePreserve();
                cr.Fill();
            }
        }

		/// <summary>
		/// Adds an overlay like AddSelection, but leaves _adaptToSkin unchanged and forwards no
		/// clicks. Its color therefore follows the last AddSelection call, or red if there was
		/// none.
		/// </summary>
		public void AddAdaptiveSkinSelection()
		{
			this.eventBoxSelection = new Gtk.EventBox();
			this.eventBoxSelection.SetSizeRequest(this.ButtonWidth, this.ButtonHeight);

			this.eventBoxSelection.VisibleWindow = false;

			this.eventBoxSelection.ExposeEvent += this.HandleBtnExposeEvent;

			this.fixedBackground.Put(eventBoxSelection, 0, 0);
			this.fixedBackground.ShowAll();
		}

        public void AddSelection(bool adaptToSkin = false)
        {
            _adaptToSkin = adaptToSkin;
            this.eventBoxSelection = new Gtk.EventBox();
            this.eventBoxSelection.SetSizeRequest(this.ButtonWidth, this.ButtonHeight);

            this.eventBoxSelection.VisibleWindow = false;

            // With adaptToSkin, a mouse release on the overlay is passed on as Click.
            if (adaptToSkin)
            {
                this.eventBoxSelection.ButtonReleaseEvent += delegate (object o, Gtk.ButtonReleaseEventArgs args) {
                    this.Click();
                };
            }

            this.eventBoxSelection.ExposeEvent += this.HandleBtnExposeEvent;

            this.fixedBackground.Put(eventBoxSelection, 0, 0);
            this.fixedBackground.ShowAll();
        }

        /// <summary>
        /// Unhooks the drawing handler, takes the overlay out of the Fixed and destroys it.
        /// </summary>
        public void RemoveSelection()
        {
            if (this.eventBoxSelection != null)
            {
                this.eventBoxSelection.ExposeEvent -= this.HandleBtnExposeEvent;
                this.fixedBackground.Remove(eventBoxSelection);
                this.eventBoxSelection.Dispose();
                this.eventBoxSelection.Destroy();
            }
        }

        /// <summary>
        /// Frees the item image and unhooks the timer and key handlers before the base teardown.
        /// </summary>
        protected override void OnDestroyed()
        {
            if (this.image != null)
            {
                this.image.Dispose();
                this.image.Destroy();
            }

            if (this._timer != null)
            {
                this._timer.Elapsed -= this.OnTimerElapsed;
            }

            this.KeyPressEvent -= this.OnButtonKeyPress;

            base.OnDestroyed();

        }

        #region Long Press

        /// <summary>
        /// Ticks every 1000 ms. AutoReset keeps its default of true, so it keeps ticking until it
        /// is stopped.
        /// </summary>
        private void SetTimer()
        {
            this._timer = new Timer();
            this._timer.Interval = 1000;
            this._timer.Elapsed += this.OnTimerElapsed;
        }

        /// <summary>
        /// Counts ticks; reaching _timerLimit turns the current press into a long press.
        /// </summary>
        private void OnTimerElapsed(object sender, ElapsedEventArgs e)
        {
            this._timerControl++;

            if (this._timerControl >= this._timerLimit)
            {
                this.OnLongPress(this);
            }
        }

        /// <summary>
        /// Each press restarts the count from 0, so the button must be held for a full second every
        /// time.
        /// </summary>
        protected override void OnPressed()
        {
            this._timerControl = 0;
            this._timer.Start();
            base.OnPressed();
        }

        /// <summary>
        /// After a short press the count is below the limit and the base click runs. After a long
        /// press flagged by OnLongPress, the count is reset and base.OnClicked is skipped.
        /// </summary>
        protected override void OnClicked()
        {
            this._timer.Stop();
            if (this._timerControl >= this._timerLimit)
            {
                this._timerControl = 0;
                return;
            }

            base.OnClicked();
        }
        /// <summary>
        /// Same check on release: after a flagged long press, the count is reset and false is
        /// returned without the base release handling.
        /// </summary>
        protected override bool OnButtonReleaseEvent(Gdk.EventButton evnt)
        {
            this._timer.Stop();
            if (this._timerControl >= this._timerLimit)
            {
                this._timerControl = 0;
                return false;
            }

            return base.OnButtonReleaseEvent(evnt);
        }

        /// <summary>
        /// Called from the timer tick. It stops further ticks and raises LongPress if a handler is
        /// attached.
        /// </summary>
        public void OnLongPress(CustomButtonCC button)
        {
            // The click that ends the press is swallowed only where a long press is handled and
            // the terminal uses long press; otherwise the button still clicks.
            this._timerControl = this.LongPress != null && RalnoRa.Utils.IniFile.TerminalConfiguration.TerminalMisc.UseButtonLongPress && !RalnoRa.Utils.GlobalVars.IsOffline ? this._timerLimit : 0;
            this._timer.Stop();

            if (this.LongPress != null)
            {
                this.LongPress(this);
            }
        }
        #endregion

		/// <summary>
		/// Builds a new button with the same background, image and text, optionally resized by
		/// percentages or given another font. AddItemTextBE must have run on this button first,
		/// since its text settings are read here.
		/// </summary>
		public CustomButtonCC Clone(decimal originalPercentageWidth = 100, decimal originalPercentageHeight = 100, Pango.FontDescription font = null)
		{
			// Return image sizes to their original sizes because the constructor already scales the given size
			var width = (int)((decimal)RalnoRa.Utils.ViewUtils.scaleBase(this.ButtonWidth) * originalPercentageWidth / 100);
			// For example, if scaleBaseHeight returned 80 and the percentage were 50, the copy
			// would be built at 40 unscaled units, which the constructor then scales.
			var height = (int)((decimal)RalnoRa.Utils.ViewUtils.scaleBaseHeight(this.ButtonHeight) * originalPercentageHeight / 100);
			// The copy always uses the low-quality thumbnail for its background.
			CustomButtonCC button = new CustomButtonCC(this._imageBackground, width, height, true);
            if(font == null)
            {
                font = CurrentItemTextBE.Font;
            }
			if (this._itemImage != null)
			{
				// Line breaks in the shown text are dropped, including those made from "<>".
				ItemTextBE itemTextBE = new ItemTextBE(CurrentLabel.Text.Replace("\n",""),
													   CurrentItemTextBE.Position,
													   CurrentItemTextBE.Bold,
                                                       font, //tem que ser esse font
													   CurrentItemTextBE.Color);

				// The image is added before the text.
				button.AddItemImageBE(this._itemImage);
				button.AddItemTextBE(itemTextBE);
			}
			else
			{
				ItemTextBE itemTextBE = new ItemTextBE(CurrentLabel.Text.Replace("\n", ""),
                                                       CurrentItemTextBE.Position,
                                                       CurrentItemTextBE.Bold,
                                                       font, //tem que ser esse font
													   CurrentItemTextBE.Color);

				button.AddItemTextBE(itemTextBE);
			}
			// Each copy gets a fresh unique Id instead of this button's.
			button.Id = Guid.NewGuid().ToString();
			// The size requests are scaled from the same unscaled values given to the constructor.
			button.WidthRequest = RalnoRa.Utils.ViewUtils.scale(width);
			button.HeightRequest = RalnoRa.Utils.ViewUtils.scaleHeight(height);

			return button;
		}

    }
}
