/*
 * Builds a skinned push button out of three nested event boxes: ebBackground holds hbox1, which
 * can hold an image box (ebImage around btImage) and a caption box (ebLabel around btLabel). Every
 * constructor first loads the skin colours, then MyBuild creates the widgets, and LoadEvents last
 * wires the mouse and key handlers onto those widgets. The ButtonType constructors let
 * GetButtonFromType choose the caption, the icon and which of the two boxes go into hbox1. The
 * Image, Text and RemoveLabel members add or remove the boxes later. The press and release
 * handlers swap between the normal and "Over" colour sets and raise the click, press and release
 * events.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Gdk;
using Gtk;
using FontDescription = Pango.FontDescription;
using RalnoRa.Utils;
using Action = Gtk.Action;
using Label = Gtk.Label;
using Color = Gdk.Color;
using static RalnoRa.Utils.Localization;



namespace XRest
{
    /// <summary>
    /// The three event boxes are public so other code can restyle them directly. The BoxChild
    /// wrappers are read from hbox1 in MyBuild, before either box is in it, and this file only sets
    /// Fill and Expand on them after the matching box has been added.
    /// </summary>
    [ToolboxItem(true)]
    public class XDctrButtonWT : ButtonContainer, IWidgetXD
    {
        public EventBox ebBackground;
        public EventBox ebImage;
        public EventBox ebLabel;
        private HBox hbox1;
        private Gtk.Image btImage;
        private Gtk.Box.BoxChild imageBoxControler;
        private Gtk.Label btLabel;
        private Gtk.Box.BoxChild labelBoxControler;

        /// <summary>
        /// These initial values are placeholders only. Every constructor, including the one that
        /// chains to the (image, text) constructor, calls InicializeColorVars to replace them with
        /// skin colours before MyBuild reads them.
        /// </summary>
        private Gdk.Color _borderLines = new Gdk.Color(255, 255, 255);
        private Gdk.Color _borderLines2 = new Gdk.Color(24, 63, 92);
        private Gdk.Color _imageBackgroundColor = new Gdk.Color(24, 63, 92);
        private Gdk.Color _labelBackgroundColor = new Gdk.Color(0, 147, 204);
        private Gdk.Color _fontColor = new Gdk.Color(255, 255, 255);
        private Gdk.Color _fontColorOver = new Gdk.Color(0, 0, 0);
        private Gdk.Color _borderLinesOver = new Gdk.Color(255, 255, 255);
        private Gdk.Color _borderLinesOver2 = new Gdk.Color(24, 63, 92);
        private Gdk.Color _imageBackgroundColorOver = new Gdk.Color(24, 63, 92);
        private Gdk.Color _labelBackgroundColorOver = new Gdk.Color(0, 147, 204);
        /// <summary>
        /// Base font and size. MyBuild and the ButtonType constructors pass _fontSize through
        /// ViewUtils.scaleHeight before building the font string.
        /// </summary>
        private int _fontSize = 11;
        private string _font = "Calibre";

        /// <summary>
        /// Both flags are set by the second press handler and cleared by the release handlers.
        /// _buttonPressFlag gates Clicked and _releasePressFlag gates Released, so each of those
        /// events fires at most once per press.
        /// </summary>
        private bool _buttonPressFlag;
        private bool _releasePressFlag;
        private bool _isLabelWraped;

        /// <summary>
        /// The order matters. MyBuild applies the colour fields, so they must be loaded first.
        /// LoadEvents subscribes to the event boxes that MyBuild creates, so it must come last.
        /// This constructor leaves hbox1 empty until Image or Text adds a box.
        /// </summary>
        public XDctrButtonWT()
        {
            InicializeColorVars();
            MyBuild();
            LoadEvents();
        }

        public XDctrButtonWT(ButtonType type)
        {
            // ButtonType is a get-only auto property, so it can only be assigned in a constructor
            // like this one.
            this.ButtonType = type;
            InicializeColorVars();
            MyBuild();

            Pixbuf image;
            String text = "";
            // The width and height of -1 make GetButtonFromType skip its resize step, so the icon
            // keeps the size it was loaded at.
            GetButtonFromType(type, -1, -1, out image, out text);
            // The label colour and font are applied again after GetButtonFromType because the Exit
            // and ExitEmpty kinds replace _labelBackgroundColor, and MyBuild had already painted
            // the old colour.
            ebLabel.ModifyBg(StateType.Normal, _labelBackgroundColor);
            btLabel.ModifyFont(FontDescription.FromString(_font + " " + ViewUtils.scaleHeight(_fontSize)));
            btLabel.ModifyFg(StateType.Normal, _fontColor);
            LoadEvents();
            btImage.Pixbuf = image;
            // One space of padding is added on each side of the caption. The Text getter returns
            // these spaces too.
            btLabel.LabelProp = " " + text + " ";
            
        }

        public XDctrButtonWT(ButtonType type, string label)
        {
            this.ButtonType = type;
            InicializeColorVars();
            MyBuild();

            Pixbuf image;
            String text = "";
            GetButtonFromType(type, -1, -1, out image, out text);
            // The given label replaces the translated caption. The layout still comes from the
            // type, so for a kind that adds only the image box (for example Id), the label is set
            // but not shown.
            text = label;
            
           
            btImage.Pixbuf = image;
            btLabel.LabelProp = " " + text + " ";
            ebLabel.ModifyBg(StateType.Normal, _labelBackgroundColor);
            btLabel.ModifyFont(FontDescription.FromString(_font + " " + ViewUtils.scaleHeight(_fontSize)));
            btLabel.ModifyFg(StateType.Normal, _fontColor);
            LoadEvents();
            
        }

        public XDctrButtonWT(ButtonType type, int width, int height)
        {
            this.ButtonType = type;
            InicializeColorVars();
            MyBuild();

            Pixbuf image;
            String text = "";
            // A positive width and height make the icon scale to scale(width)-4 by
            // scaleHeight(height)-5 with its ratio kept. The icon kinds that override these values
            // inside GetButtonFromType only change its local copies, so the size requests below
            // still use the caller's numbers.
            GetButtonFromType(type, width, height, out image, out text);

            btLabel.LabelProp = " " + text + " ";
            btImage.Pixbuf = image;
            ebLabel.ModifyBg(StateType.Normal, _labelBackgroundColor);
            btLabel.ModifyFont(FontDescription.FromString(_font + " " + ViewUtils.scaleHeight(_fontSize)));
            btLabel.ModifyFg(StateType.Normal, _fontColor);
            LoadEvents();

            // A negative value leaves that size request untouched. Zero or more is scaled through
            // ViewUtils before it becomes the request.
            if (width >= 0) WidthRequest = ViewUtils.scale(width);
            if (height >= 0) HeightRequest = ViewUtils.scaleHeight(height);
        }

        /// <summary>
        /// Image-only button. The empty text makes the chained constructor skip the label box.
        /// </summary>
        public XDctrButtonWT(Pixbuf image)
            : this(image, "")
        { }

        public XDctrButtonWT(Pixbuf image, string text)
        {
            InicializeColorVars();
            MyBuild();

            btImage.Pixbuf = image;

            // The boxes are added image first, then label, so the icon sits on the left. A null
            // image leaves the image box out, and a null or empty text leaves the label box out.
            if (image != null)
                hbox1.Add(ebImage);

            if (!string.IsNullOrEmpty(text)) {
                btLabel.LabelProp = " " + text + " ";
                hbox1.Add(ebLabel);
                // When both parts are present, the caption takes the spare width and the icon
                // keeps its natural size. With an image alone, the image box keeps the packing
                // hbox1 gave it.
                labelBoxControler.Fill = true;
                labelBoxControler.Expand = true;
                imageBoxControler.Expand = false;
                imageBoxControler.Fill = false;
            }
            
            LoadEvents();
        }

        /// <summary>
        /// The Clicked, ImageClicked and TextClicked events pass the button itself. The
        /// ButtonClicked, ButtonImageClicked and ButtonTextClicked events use sender and EventArgs.
        /// Pressed and Released are raised with null args.
        /// </summary>
        public event XDctrButtonClickedEventHandler Clicked;
        public event XDctrButtonClickedEventHandler ImageClicked;
        public event XDctrButtonClickedEventHandler TextClicked;
        public event EventHandler Pressed;
        public event EventHandler Released;
        public event XDctrButtonClickedEventArgs ButtonClicked;
        public event XDctrButtonClickedEventArgs ButtonImageClicked;
        public event XDctrButtonClickedEventArgs ButtonTextClicked;

        public Color FontColor
        {
            get { return _fontColor; }
            set
            {
                _fontColor = value;
                // Only the Normal state colour is changed. The release handler restores this
                // field, so the new colour also survives a press.
                btLabel.ModifyFg(StateType.Normal, _fontColor);
            }
        }

        public int FontSize
        {
            get { return _fontSize; }
            set
            {
                // Zero falls back to 12. Any other value is used as given, without the
                // ViewUtils.scaleHeight step that MyBuild and the ButtonType constructors apply.
                if (value == 0) _fontSize = 12;
                else _fontSize = value;
                btLabel.ModifyFont(FontDescription.FromString(_font + " " + _fontSize));
            }
        }

        public string Font
        {
            get { return _font; }
            set
            {
                // A blank or whitespace-only name falls back to "Calibre". The font is rebuilt
                // from the current name and _fontSize.
                if (value.Trim().Length == 0) _font = "Calibre";
                else _font = value;
                btLabel.ModifyFont(FontDescription.FromString(_font + " " + _fontSize));
            }
        }

        public string Text
        {
            // This returns the raw label text, which can include the padding spaces and the small
            // markup line holding the binding key.
            get { return btLabel.LabelProp; }
            set
            {
                btLabel.LabelProp = value;
                // If a binding key is set and the new text does not already contain its key text,
                // a small line with the key is put above the caption and markup is turned on. For
                // example, key "F5" and value "Save" give an x-small "F5", a line break, then
                // "Save". When BindingKey itself passes in text that already holds the key, this
                // check stops the key from being added twice.
                if (BindingKey != null && !string.IsNullOrEmpty(BindingKey.KeyText) && !btLabel.LabelProp.Contains(BindingKey.KeyText))
                {
                    btLabel.UseMarkup = true;
                    btLabel.LabelProp = "<span size=\"x-small\">" + BindingKey.KeyText + "</span>" + "\n" + value;
                }

                // Text that is empty or only whitespace removes the caption box from hbox1. Any
                // other text puts the box back, at the end of hbox1, and lets it fill and expand.
                if (value.Trim() == "") { if (hbox1.Children.Contains(ebLabel)) { hbox1.Remove(ebLabel); } }
                else
                {
                    if (!hbox1.Children.Contains(ebLabel))
                    {
                        hbox1.Add(ebLabel);
                        labelBoxControler.Fill = true;
                        labelBoxControler.Expand = true;
                        btLabel.ShowAll();
                    }
                    
                }

                
                // Shows the whole widget tree again so that a caption box added back just above
                // becomes visible.
                ShowAll();
                
            }

        }

        public override BindingKey BindingKey
        {
            set
            {
                base.BindingKey = value;
                // The key is only added when there is visible text. If the key is set before any
                // text, the Text setter adds the key line later. Assigning Text here runs the Text
                // setter, whose containment check then finds the key and does not add it again.
                if (value != null && !string.IsNullOrEmpty(value.KeyText) && !Text.Contains(BindingKey.KeyText) && !string.IsNullOrWhiteSpace(Text))
                {
                    btLabel.UseMarkup = true;
                    Text = "<span size=\"x-small\">" + value.KeyText + "</span>" + "\n" + Text;
                }    
            }
        }


        public Pixbuf Image
        {
            get { return btImage.Pixbuf; }
            set
            {
                // A null value only removes the image box from hbox1. btImage keeps its previous
                // pixbuf, so the getter still returns it.
                if (value == null)
                {
                    if (hbox1.Children.Contains(ebImage))
                        hbox1.Remove(ebImage);

                    return;
                }

                btImage.Pixbuf = value;
                btImage.ShowAll();

                // A re-added image box goes to the end of hbox1, after any caption box already
                // there.
                if (!hbox1.Children.Contains(ebImage))
                    hbox1.Add(ebImage);

                // When a caption is present, the icon keeps its natural size and the caption takes
                // the spare space. When the icon is alone, it fills the button.
                if (hbox1.Children.Contains(ebLabel)) {
                    imageBoxControler.Fill = false;
                    imageBoxControler.Expand = false;
                }
                else {
                    imageBoxControler.Fill = true;
                    imageBoxControler.Expand = true;
                }
            }
        }

        

        public Color LabelBackground
        {
            get { return _labelBackgroundColor; }
            set
            {
                _labelBackgroundColor = value;
                ebLabel.ModifyBg(StateType.Normal, _labelBackgroundColor);
                // Repaints the caption background and shows the whole tree again. The release
                // handler restores this field, so the colour persists after the next press.
                ShowAll();
            }
        }

        public Color ImageBackground
        {
            get { return _imageBackgroundColor; }
            set
            {
                _imageBackgroundColor = value;
                ebImage.ModifyBg(StateType.Normal, value);
            }
        }

        /// <summary>
        /// When this is on, the frame uses _borderLines2 and _borderLinesOver2, which
        /// InicializeColorVars loads from the skin's image background colours. The frame then
        /// blends with the icon area instead of using the skin's border colours.
        /// </summary>
        public bool UseSecondBorderLineColor
        {
            get { return _useSecondBorderLineColor; }
            set
            {
                _useSecondBorderLineColor = value;

                if (_useSecondBorderLineColor)
                {
                    ebBackground.ModifyBg(StateType.Normal, _borderLines2);
                }
                else
                {
                   
                    ebBackground.ModifyBg(StateType.Normal, _borderLines);
                }
            }
        }

        public ButtonType ButtonType { get; }
        private bool _useSecondBorderLineColor;


        /// <summary>
        /// ebBackground gets two press handlers and two release handlers. GTK# calls them in the
        /// order they are subscribed, so on a release the colours are restored and ButtonClicked
        /// and Clicked fire before Released.
        /// </summary>
        private void LoadEvents()
        {
            ebBackground.ButtonPressEvent += (a, b) =>
                                           {
                                               // A press switches every part to the "Over" colour
                                               // set, and the first release handler switches them
                                               // back. This flag is also set by the second press
                                               // handler.
                                               _buttonPressFlag = true;
                                               if (_useSecondBorderLineColor)
                                               {
                                                   ebBackground.ModifyBg(StateType.Normal, _borderLinesOver2);
                                               }
                                               else
                                               {
                                                   ebBackground.ModifyBg(StateType.Normal, _borderLinesOver);
                                               }
                                               ebImage.ModifyBg(StateType.Normal, _imageBackgroundColorOver);
                                               ebLabel.ModifyBg(StateType.Normal, _labelBackgroundColorOver);
                                               btLabel.ModifyFg(StateType.Normal, _fontColorOver);
                                           };

            ebBackground.ButtonReleaseEvent += (a, b) =>
                                              {
                                                  if (_useSecondBorderLineColor)
                                                  {
                                                      ebBackground.ModifyBg(StateType.Normal, _borderLines2);
                                                  }
                                                  else
                                                  {
                                                      ebBackground.ModifyBg(StateType.Normal, _borderLines);
                                                  }
                                                 
                                                  ebImage.ModifyBg(StateType.Normal, _imageBackgroundColor);
                                                  ebLabel.ModifyBg(StateType.Normal, _labelBackgroundColor);
                                                  btLabel.ModifyFg(StateType.Normal, _fontColor);

                                                  // Unlike Clicked, ButtonClicked is raised on every
                                                  // release that reaches ebBackground, with no check
                                                  // that a press came first.
                                                  if (ButtonClicked != null)
                                                  {
                                                      ButtonClicked(this, new EventArgs());
                                                  }

                                                  // Clicked fires only when a press on this widget
                                                  // came first, so a release that started outside the
                                                  // button does not click it. Released below has a
                                                  // flag of its own, so it still fires for the same
                                                  // release.
                                                  if (Clicked != null && _buttonPressFlag)
                                                  {
                                                      _buttonPressFlag = false;
                                                      Clicked(this);
                                                  }
                                              };

            // ebLabel and ebImage sit inside ebBackground. None of these handlers sets RetVal, so
            // GTK keeps propagating the release to ebBackground. A click on the caption therefore
            // raises TextClicked and then the background's release events.
            ebLabel.ButtonReleaseEvent += (a, b) =>
                                         {
                                             if (ButtonTextClicked != null)
                                             {
                                                 ButtonTextClicked(this, new EventArgs());
                                             }

                                             if (TextClicked != null)
                                             {
                                                 TextClicked(this);
                                             }
                                         };

            // This is the same pattern for the icon: ImageClicked or ButtonImageClicked fires
            // first, then the release continues to ebBackground.
            ebImage.ButtonReleaseEvent += (a, b) =>
                                          {
                                              if (ButtonImageClicked != null)
                                              {
                                                  ButtonImageClicked(this, new EventArgs());
                                              }

                                              if (ImageClicked != null)
                                              {
                                                  ImageClicked(this);
                                              }
                                              
                                          };

            // This second press handler sets both flags, so Clicked and Released can each fire
            // once on the next release, and then raises Pressed.
            ebBackground.ButtonPressEvent += (a, b) =>
                                           {
                                               _buttonPressFlag = true;
                                               _releasePressFlag = true;

                                               if (Pressed != null)
                                               Pressed(this, null);
                                           };

            ebBackground.ButtonReleaseEvent += (a, b) =>
                                              {
                                                  // The flag is cleared before Released is raised, so
                                                  // a second release without a new press raises
                                                  // nothing.
                                                  if (Released != null && _releasePressFlag)
                                                  {
                                                      _releasePressFlag = false;
                                                      Released(this, null);
                                                  }

                                              };

            // Return and keypad Enter go through Click. This path raises only Clicked, with no
            // colour change and without Pressed, Released or ButtonClicked.
            KeyPressEvent += (o, args) =>
                            {
                                if (args.Event.Key == Gdk.Key.Return || args.Event.Key == Gdk.Key.KP_Enter)
                                {
                                    Click();
                                }
                            };
        }

        /// <summary>
        /// Raises Clicked directly, without checking or clearing the press flag that gates the
        /// mouse path.
        /// </summary>
        public override void Click()
        {
            if (Clicked != null)
            {
                Clicked(this);
            }
        }

        public delegate void XDctrButtonClickedEventHandler(XDctrButtonWT button);

        public delegate void XDctrButtonPressedEventHandler(object sender, EventArgs args);

        public delegate void XDctrButtonReleasedEventHandler(object sender, EventArgs args);

        public delegate void XDctrButtonClickedEventArgs(object sender, EventArgs args);

        private void MyBuild()
        {
            this.Name = "XRest.XDctrButtonWT";
            this.ebBackground = new EventBox();
            this.ebBackground.Name = "ebBackground";
            // Both the border width of 2 and the spacing of 2 leave ebBackground's colour visible
            // around and between the parts, and that visible strip is the button's frame.
            this.hbox1 = new HBox();
            this.hbox1.Name = "hbox1";
            this.hbox1.Spacing = 2;
            this.hbox1.BorderWidth = ((uint)(2));
            this.ebImage = new EventBox();
            this.ebImage.Name = "ebImage";
            // Container child ebImage.Gtk.Container+ContainerChild
            this.btImage = new Gtk.Image();
            this.btImage.Name = "btImage";
            this.ebImage.Add(this.btImage);
            // The indexer returns a BoxChild wrapper for ebImage even though ebImage has not been
            // added to hbox1 yet. Its Fill and Expand are only set later, after the box has been
            // added.
            this.imageBoxControler = (Gtk.Box.BoxChild)this.hbox1[this.ebImage];
            this.ebLabel = new EventBox();
            this.ebLabel.Name = "ebLabel";
            // Container child ebLabel.Gtk.Container+ContainerChild
            this.btLabel = new Gtk.Label();
            this.btLabel.Name = "btLabel";
            this.btLabel.Xalign = 0.5F;
            this.btLabel.Justify = Justification.Center;
            this.btLabel.LabelProp = " Button ";
            this.btLabel.SetPadding(5, 0);
            this.ebLabel.Add(this.btLabel);
            this.labelBoxControler = (Gtk.Box.BoxChild)this.hbox1[this.ebLabel];
            // These colours come from the skin values loaded just before MyBuild runs.
            ebBackground.ModifyBg(StateType.Normal, _borderLines);
            ebImage.ModifyBg(StateType.Normal, _imageBackgroundColor);
            ebLabel.ModifyBg(StateType.Normal, _labelBackgroundColor);
            btLabel.ModifyFont(FontDescription.FromString(_font + " " + ViewUtils.scaleHeight(_fontSize)));
            btLabel.ModifyFg(StateType.Normal, _fontColor);

            // Fixed grey shades for the Insensitive state. They do not depend on the skin, so a
            // disabled button looks the same under every skin.
            ebBackground.ModifyBg(StateType.Insensitive, new Color(210, 210, 210));
            ebImage.ModifyBg(StateType.Insensitive, new Color(75, 75, 75));
            ebLabel.ModifyBg(StateType.Insensitive, new Color(150, 150, 150));

            this.ebBackground.Add(this.hbox1);
            // ebBackground is the single child of the button container. hbox1 starts empty, and
            // the constructors or the Image and Text setters decide which boxes it gets.
            this.Add(this.ebBackground);

            ShowAll();
        }

        /// <summary>
        /// With keepRatio, the longer side of the source sets the scale. For example, a 100x50
        /// source asked for 40x30 becomes 40x20, and a 50x100 source asked for 40x30 becomes 15x30.
        /// Any exception, including one from a null pixbuf, is logged and the input is returned
        /// unchanged.
        /// </summary>
        private Pixbuf ChangeImageSize(Pixbuf pixbuf, int width, int height, bool keepRatio)
        {
            try
            {
                if (keepRatio)
                {
                    if (pixbuf.Height > pixbuf.Width)
                    {
                        width = Convert.ToInt32(Math.Round((double)(height * pixbuf.Width / pixbuf.Height), 0, MidpointRounding.AwayFromZero));
                    }
                    else
                    {
                        height = Convert.ToInt32(Math.Round((double)(width * pixbuf.Height / pixbuf.Width), 0, MidpointRounding.AwayFromZero));
                    }
                }

                return pixbuf.ScaleSimple(width, height, InterpType.Hyper);
            }
            catch (Exception exception)
            {
                Log.Write(exception);
                return pixbuf;
            }
        }

        /// <summary>
        /// This only updates the fields. The widgets pick up the new colours on the next ModifyBg
        /// call, for example from the press and release handlers or the colour setters. The
        /// MouseOut colours are the resting set and the MouseOver colours are the pressed set.
        /// </summary>
        public void InicializeColorVars()
        {
                _borderLines = SkinUtilsUI.LoadedSkin.SkinButton.BorderColorMouseOut;
                _borderLines2 = SkinUtilsUI.LoadedSkin.SkinButton.ImageBackgroundColorMouseOut;
                _imageBackgroundColor= SkinUtilsUI.LoadedSkin.SkinButton.ImageBackgroundColorMouseOut;
                _labelBackgroundColor = SkinUtilsUI.LoadedSkin.SkinButton.LabelBackgroundColorMouseOut;
                _fontColor = SkinUtilsUI.LoadedSkin.SkinButton.LabelFontColor;
                _fontColorOver = SkinUtilsUI.LoadedSkin.SkinButton.LabelFontColorOver;
                _borderLinesOver = SkinUtilsUI.LoadedSkin.SkinButton.BorderColorMouseOver;
                _borderLinesOver2 = SkinUtilsUI.LoadedSkin.SkinButton.ImageBackgroundColorMouseOver;
                _imageBackgroundColorOver = SkinUtilsUI.LoadedSkin.SkinButton.ImageBackgroundColorMouseOver;
                _labelBackgroundColorOver = SkinUtilsUI.LoadedSkin.SkinButton.LabelBackgroundColorMouseOver;
        }

        public bool WrapLabel
        {
            get { return _isLabelWraped; }
            set
            {
                // Wrapping on centres the lines. Wrapping off switches justification to left.
                _isLabelWraped = value;
                btLabel.Wrap=value;
                if (value)
                    btLabel.Justify = Justification.Center;
                else
                    btLabel.Justify = Justification.Left;
            }
        }

        /// <summary>
        /// A fixed width request on btLabel is what limits the line width when WrapLabel is on.
        /// </summary>
        public int WrapMeasure
        {
            get { return btLabel.WidthRequest; }
            set { btLabel.WidthRequest = value; }
        }


        /// <summary>
        /// The icon and caption are chosen from DrawnAs(type), and each case adds ebImage and/or
        /// ebLabel to hbox1 in display order. Pixbuf(path, w, h, true) loads the file at that size
        /// while keeping its aspect ratio. A missing file is not caught here, so the failure
        /// propagates to the constructor.
        /// </summary>
        private void GetButtonFromType(ButtonType type, int width, int height, out Pixbuf image, out String text)
        {
            image = null;
            text = "";
            switch (DrawnAs(type))
            {
                case ButtonType.OkButton:
                    text = Language.Translate(20);
                    image = new Pixbuf(Constant.PathImageControls + "ok.png", 36, 36, true);
                    hbox1.Add(ebImage);
                    hbox1.Add(ebLabel);
                    break;
                case ButtonType.CancelButton:
                    text = Language.Translate(21);
                    image = new Pixbuf(Constant.PathImageControls + "cancel.png", 36, 36, true);
                    hbox1.Add(ebImage);
                    hbox1.Add(ebLabel);
                    break;
                case ButtonType.Save:
                    text = Language.Translate(31);
                    image = new Pixbuf(Constant.PathImageControls + "save.png", 36, 36, true);
                    hbox1.Add(ebImage);
                    hbox1.Add(ebLabel);
                    break;
                case ButtonType.Delete:
                    text = Language.Translate(28);
                    image = new Pixbuf(Constant.PathImageControls + "delete.png", 36, 36, true);
                    hbox1.Add(ebImage);
                    hbox1.Add(ebLabel);
                    break;
                case ButtonType.New:
                    text = Language.Translate(32);
                    image = new Pixbuf(Constant.PathImageControls + "new.png", 36, 36, true);
                    hbox1.Add(ebImage);
                    hbox1.Add(ebLabel);
                    break;
                case ButtonType.Edit:
                    text = Language.Translate(33);
                    image = new Pixbuf(Constant.PathImageControls + "edit.png", 36, 36, true);
                    hbox1.Add(ebImage);
                    hbox1.Add(ebLabel);
                    break;
                case ButtonType.Option:
                    text = Language.Translate(33);
                    image = new Pixbuf(Constant.PathImageControls + "edit.png", 40, 40, true);
                    // Option gets a larger icon of 40 inside an image box that requests 42 by 42.
                    ebImage.WidthRequest = 42;
                    ebImage.HeightRequest = 42;
                    hbox1.Add(ebImage);
                    hbox1.Add(ebLabel);
                    break;
                case ButtonType.Print:
                    text = Language.Translate(36);
                    image = new Pixbuf(Constant.PathImageControls + "print.png", 36, 36, true);
                    hbox1.Add(ebImage);
                    hbox1.Add(ebLabel);
                    break;
                // Image only: the caption stays empty and the label box is never added.
                case ButtonType.Kayboard:
                    image = new Pixbuf(Constant.PathImageControls + "keyboard.png", 36, 36, true);
                    hbox1.Add(ebImage);
                    break;
                case ButtonType.Exit:
                    text = Language.Translate(37);
                    image = new Pixbuf(Constant.PathImageControls + "exit.png", 36, 36, true);
                    // The Exit kinds replace the caption background with the skin's second label
                    // colour. The constructor repaints with it after this call, and the release
                    // handler restores it as the resting colour.
                    _labelBackgroundColor = SkinUtilsUI.LoadedSkin.SkinButton.LabelBackgroundColorMouseOut2;
                    hbox1.Add(ebImage);
                    hbox1.Add(ebLabel);
                    break;
                case ButtonType.Add:
                    text = Language.Translate(2015);
                    image = new Pixbuf(Constant.PathImageControls + "white_add.png", 36,36,  true);
                    hbox1.Add(ebImage);
                    hbox1.Add(ebLabel);
                    break;
                case ButtonType.Remove:
                    text = Language.Translate(2016);
                    image = new Pixbuf(Constant.PathImageControls + "white_remove.png", 36, 36, true);
                    hbox1.Add(ebImage);
                    hbox1.Add(ebLabel);
                    break;
				// The same icon as Id but loaded at 21, with no caption box.
				case ButtonType.IdSimple:
					image = new Pixbuf(Constant.PathImageControls + "find.png", 21, 21, true);
					hbox1.Add(ebImage);
					break;
                case ButtonType.Id:
                    image = new Pixbuf(Constant.PathImageControls + "find.png", 36, 36, true);
                    hbox1.Add(ebImage);
                    break;
                case ButtonType.IdWithText:
                    text = Language.Translate(10432);
                    image = new Pixbuf(Constant.PathImageControls + "find.png", 36, 36, true);
                    hbox1.Add(ebImage);
                    hbox1.Add(ebLabel);
                    break;
                case ButtonType.Keyboard:
                    text = Language.Translate(13546);
                    image = new Pixbuf(Constant.PathImageControls + "keyboard.png", 35, 35, true);
                    hbox1.Add(ebImage);
					hbox1.Add(ebLabel);
					break;
                case ButtonType.Edit2:
                    text = Language.Translate(14084);
                    image = new Pixbuf(Constant.PathImageControls + "edit.png", 36, 36, true);
                    hbox1.Add(ebImage);
                    hbox1.Add(ebLabel);
                    break;
                case ButtonType.Ok:
                    text = Language.Translate(22);
                    image = new Pixbuf(Constant.PathImageControls + "ok.png", 36, 36, true);
                    hbox1.Add(ebImage);
                    hbox1.Add(ebLabel);
                    break;
                case ButtonType.Cancel:
                    text = Language.Translate(23);
                    image = new Pixbuf(Constant.PathImageControls + "cancel.png", 36, 36, true);
                    hbox1.Add(ebImage);
                    hbox1.Add(ebLabel);
                    break;
                case ButtonType.ImportExport:
                    text = Language.Translate(27);
                    image = new Pixbuf(Constant.PathStyleImageIcon + "transfers.png", 36, 36, true);
                    hbox1.Add(ebImage);
                    hbox1.Add(ebLabel);
                    break;
                case ButtonType.Calculator:
                    text = string.Empty;
                    // If the calculator icon is missing, the image is null and the empty image box
                    // is still added. The later resize step would then only log an exception.
                    if (System.IO.File.Exists(Constant.PathImageCommonControls + "calculator.png")) {
                        image = new Pixbuf(Constant.PathImageCommonControls + "calculator.png", 36, 36, true);
                    } else {
                       image = null;
                    }
                    hbox1.Add(ebImage);
                    hbox1.Add(ebLabel);
                    break;
                case ButtonType.Question:
                    text = Language.Translate(20260);
                    image = new Pixbuf(Constant.PathImageControls + "wt_question.png", 36, 36, true);
                    hbox1.Add(ebImage);
                    hbox1.Add(ebLabel);
                    break;
                // The icon is looked up in three places in turn. First the current controls folder
                // is tried. Then the Base skin's controls folder is tried, and its file is copied
                // into the current folder so the next lookup finds it. Last, edit.png is used with
                // a caption box. The copy is only attempted when the destination file does not
                // exist.
                case ButtonType.AirMenu:
                    image = null;
                    if (System.IO.File.Exists(Constant.PathImageControls + "airmenu.png"))
                    {
                        
                        image = new Pixbuf(Constant.PathImageControls + "airmenu.png", 35, 35, true);
                        ebImage.WidthRequest = 42; 
                        hbox1.Add(ebImage);
                    }
                    else
                    {   
                        String origin = System.IO.Path.Combine(Constant.PathSkins, "Base", "system", "controls") + 
                            System.IO.Path.DirectorySeparatorChar;

                        if (System.IO.File.Exists(origin + "airmenu.png"))
                        {
                            System.IO.File.Copy(origin + "airmenu.png", Constant.PathImageControls + "airmenu.png");
                            image = new Pixbuf(Constant.PathImageControls + "airmenu.png", 35, 35, true);
                            ebImage.WidthRequest = 42;
                            hbox1.Add(ebImage);
                        }
                        else
                        {
                            image = new Pixbuf(Constant.PathImageControls + "edit.png", 40, 40, true);
                            ebImage.WidthRequest = 42;
                            ebImage.HeightRequest = 42;
                            hbox1.Add(ebImage);
                            hbox1.Add(ebLabel);
                        }
                    }

                    // The caption is this fixed text, not a translated string, and the label box
                    // is added after the image box.
                    text = "AirMenu";
                    hbox1.Add(ebLabel);
                    break;

                // Label only, with no image. The caption is empty unless the (type, label)
                // constructor supplies one.
                case ButtonType.Empty:
                    text = string.Empty;
                    image = null;
                    hbox1.Add(ebLabel);
                    break;

                case ButtonType.ExitEmpty:
                    text = string.Empty;
                    image = null;
                    _labelBackgroundColor = SkinUtilsUI.LoadedSkin.SkinButton.LabelBackgroundColorMouseOut2;
                    hbox1.Add(ebLabel);
                    break;
                // The arrow images are loaded at their natural size from the tables folder.
                case ButtonType.UpImage:
                    text = string.Empty;
                    image = new Pixbuf(Constant.PathImageTables + "arrow_up.png");
                    hbox1.Add(ebImage);
                    hbox1.Add(ebLabel);
                    break;
                case ButtonType.DownImage:
                    text = string.Empty;
                    image = new Pixbuf(Constant.PathImageTables + "arrow_down.png");
                    hbox1.Add(ebImage);
                    hbox1.Add(ebLabel);
                    break;
                case ButtonType.Config:
                    text = string.Empty;
                    image = new Pixbuf(Constant.PathImageControls + "configbutton.png", 35, 35, true);
                    hbox1.Add(ebImage);
                    hbox1.Add(ebLabel);
                    break;

                // Icons come from embedded resources by name. Setting width and height to 36
                // changes only the local copies, so the resize step below always runs for these
                // kinds at scale(36)-4 by scaleHeight(36)-5, whatever the caller passed.
                case ButtonType.SmartPhone:
                    image = ResourceManagerUtil.GetPixbuf("32x32.smartphone_white.png");
                    ebImage.WidthRequest = 42;
                    ebImage.HeightRequest = 42;
                    width = 36;
                    height = 36;
                    hbox1.Add(ebImage);
                    hbox1.Add(ebLabel);
                    break;

                case ButtonType.DropBox:
                    image = ResourceManagerUtil.GetPixbuf("diverse.dropbox.png");
                    ebImage.WidthRequest = 42;
                    ebImage.HeightRequest = 42;
                    width = 36;
                    height = 36;
                    hbox1.Add(ebImage);
                    hbox1.Add(ebLabel);
                    break;

                case ButtonType.Key:

                    image = ResourceManagerUtil.GetPixbuf("32x32.key_white.png");
                    ebImage.WidthRequest = 42;
                    ebImage.HeightRequest = 42;
                    width = 36;
                    height = 36;
                    hbox1.Add(ebImage);
                    hbox1.Add(ebLabel);
                    break;


                case ButtonType.Share:
                    image = ResourceManagerUtil.GetPixbuf("32x32.screen_share_white.png");
                    ebImage.WidthRequest = 42;
                    ebImage.HeightRequest = 42;
                    width = 36;
                    height = 36;
                    hbox1.Add(ebImage);
                    hbox1.Add(ebLabel);
                    break;

                case ButtonType.Money:
                    image = ResourceManagerUtil.GetPixbuf("32x32.money_white.png");
                    ebImage.WidthRequest = 42;
                    ebImage.HeightRequest = 42;
                    width = 36;
                    height = 36;
                    hbox1.Add(ebImage);
                    hbox1.Add(ebLabel);
                    break;

                case ButtonType.Mail:
                    image = ResourceManagerUtil.GetPixbuf("32x32.email_white.png");
                    ebImage.WidthRequest = 42;
                    ebImage.HeightRequest = 42;
                    width = 36;
                    height = 36;
                    hbox1.Add(ebImage);
                    hbox1.Add(ebLabel);
                    break;

                case ButtonType.Printer:
                    image = ResourceManagerUtil.GetPixbuf("32x32.printer_white.png");
                    ebImage.WidthRequest = 42;
                    ebImage.HeightRequest = 42;
                    width = 36;
                    height = 36;
                    hbox1.Add(ebImage);
                    hbox1.Add(ebLabel);
                    break;

                case ButtonType.Home:
                    image = ResourceManagerUtil.GetPixbuf("32x32.home_white.png");
                    ebImage.WidthRequest = 42;
                    ebImage.HeightRequest = 42;
                    width = 36;
                    height = 36;
                    hbox1.Add(ebImage);
                    hbox1.Add(ebLabel);
                    break;

                case ButtonType.License:
                    image = ResourceManagerUtil.GetPixbuf("32x32.license_white.png");
                    ebImage.WidthRequest = 42;
                    ebImage.HeightRequest = 42;
                    width = 36;
                    height = 36;
                    hbox1.Add(ebImage);
                    hbox1.Add(ebLabel);
                    break;

                case ButtonType.Lock:
                    image = ResourceManagerUtil.GetPixbuf("32x32.lock_white.png");
                    ebImage.WidthRequest = 42;
                    ebImage.HeightRequest = 42;
                    width = 36;
                    height = 36;
                    hbox1.Add(ebImage);
                    hbox1.Add(ebLabel);
                    break;

                case ButtonType.ShortMessage:
                    image = ResourceManagerUtil.GetPixbuf("32x32.short_text_white.png");
                    ebImage.WidthRequest = 42;
                    ebImage.HeightRequest = 42;
                    width = 36;
                    height = 36;
                    hbox1.Add(ebImage);
                    hbox1.Add(ebLabel);
                    break;

                case ButtonType.TPAIcon:
                    image = ResourceManagerUtil.GetPixbuf("32x32.tpa_white.png");
                    ebImage.WidthRequest = 42;
                    ebImage.HeightRequest = 42;
                    width = 36;
                    height = 36;
                    hbox1.Add(ebImage);
                    hbox1.Add(ebLabel);
                    break;

                case ButtonType.WebIcon:
                    // This icon is scaled straight to 36 by 36 and keeps the caller's width and
                    // height.
                    image = ResourceManagerUtil.GetPixbuf("32x32.globe-64.png").ScaleSimple(36, 36, InterpType.Bilinear);
                    hbox1.Add(ebImage);
                    hbox1.Add(ebLabel);
                    break;

                case ButtonType.QRCode:
                    image = ResourceManagerUtil.GetPixbuf("32x32.qero_white.png");
                    ebImage.WidthRequest = 42;
                    ebImage.HeightRequest = 42;
                    width = 36;
                    height = 36;
                    hbox1.Add(ebImage);
                    hbox1.Add(ebLabel);
                    break;

                // The default case adds neither box. Its caption and image are assigned to widgets
                // outside hbox1 and stay unseen until the Text or Image setter adds them.
                default:
                    text = Language.Translate( 20);
                    image = new Pixbuf(Constant.PathImageControls + "ok.png");
                    break;
            }

            // The resize only happens when both sizes are positive, so the -1 passed by the plain
            // constructors skips it. The 4 and 5 pixels are taken off after scaling.
            if (width > 0 && height > 0)
                image = ChangeImageSize(image, ViewUtils.scale(width) - 4, ViewUtils.scaleHeight(height) - 5, true);

            // The packing is only set for boxes that this call actually put into hbox1. The
            // caption then takes the spare width and the icon keeps its size.
            if (ebLabel.Parent == hbox1) {
                labelBoxControler.Fill = true;
                labelBoxControler.Expand = true;
            }

            if (ebImage.Parent == hbox1) {
                imageBoxControler.Fill = false;
                imageBoxControler.Expand = false;
            }
        }

        /// <summary>
        /// The kinds the screens name beside the ones drawn above, each drawn as the drawn kind of the same
        /// purpose (a Close as Exit, an OK or Accept as OkButton, a question's Yes and No as Ok and Cancel, whose captions are
        /// the phrases of yes and no, a plain Normal button as its caption alone, ...); every other kind is drawn as itself.
        /// </summary>
        private static ButtonType DrawnAs(ButtonType type)
        {
            // Any kind not listed here comes back unchanged. If GetButtonFromType has no case for
            // it, it falls into the default branch there, so a new alias needs a mapping here to a
            // kind that has a case.
            return type switch
            {
                ButtonType.Close or ButtonType.CloseButton or ButtonType.CloseProcess or ButtonType.ButtonExit or ButtonType.BtnExit or ButtonType.EXIT or ButtonType.exit or ButtonType.ExitWindow
                    or ButtonType.XButtonExit or ButtonType.XDctrButtonExitWT or ButtonType.Quit or ButtonType.CCbtnClose or ButtonType.closeWindow25 or ButtonType.WT008_DialogButtonClose
                    or ButtonType.Back or ButtonType.Leave => ButtonType.Exit,
                ButtonType.OK or ButtonType.ok or ButtonType.OkSm or ButtonType.WT1_DialogButtonOk or ButtonType.Accept or ButtonType.AcceptProcess or ButtonType.Confirm or ButtonType.Confirmation
                    or ButtonType.btConfirm or ButtonType.Cash or ButtonType.BlueColor or ButtonType.Selection or ButtonType.Apply => ButtonType.OkButton,
                ButtonType.Yes => ButtonType.Ok,
                ButtonType.CANCEL or ButtonType.cancel or ButtonType.Cancelar or ButtonType.CancelSm or ButtonType.SmallCancel or ButtonType.CancelModal or ButtonType.MenuCancelA
                    or ButtonType.No or ButtonType.btInvalid => ButtonType.Cancel,
                ButtonType.ButtonSave or ButtonType.SaveButton or ButtonType.SAVE or ButtonType.GreenButton => ButtonType.Save,
                ButtonType.ButtonRemove or ButtonType.DeleteButton or ButtonType.DELETE or ButtonType.Del or ButtonType.XDDelete or ButtonType.DeleteForm or ButtonType.EliminateProcess
                    or ButtonType.EliminateWithMessage => ButtonType.Delete,
                ButtonType.REMOVE or ButtonType.remove or ButtonType.Minus => ButtonType.Remove,
                ButtonType.ADD or ButtonType.add or ButtonType.FormAdd or ButtonType.DelegateProcess or ButtonType.AddImage or ButtonType.AddNew or ButtonType.Plus => ButtonType.Add,
                ButtonType.PriceTableMoveUp => ButtonType.UpImage,
                ButtonType.PriceTableMoveDown => ButtonType.DownImage,
                ButtonType.EuroIngredientsFtecnica => ButtonType.Calculator,
                ButtonType.GridColumnsConfig => ButtonType.Config,
                ButtonType.WEB => ButtonType.WebIcon,
                ButtonType.Copy or ButtonType.JustClipBoardCopy => ButtonType.Edit2,
                ButtonType.Normal or ButtonType.Style or ButtonType.PasswordSetup => ButtonType.Empty,
                ButtonType.NewForm or ButtonType.Button => ButtonType.New,
                ButtonType.EditButton or ButtonType.EditForm or ButtonType.Pencil or ButtonType.Language or ButtonType.Translations => ButtonType.Edit,
                ButtonType.KeyBoard or ButtonType.KEYBOARD or ButtonType.keyboard or ButtonType.ButtonKeyboard or ButtonType.KeyboardButton or ButtonType.XButtonKeyboard or ButtonType.WT020_Button_keyboard
                    or ButtonType.Teclado or ButtonType.SmallKeyboard or ButtonType.ShowKeyboard or ButtonType.OpenKeyboard or ButtonType.openKeyboard or ButtonType.show_keybaord
                    or ButtonType.VirtualKeyboard or ButtonType.MenuKeyboardA or ButtonType.SmallBlueKeyboard or ButtonType.EVKeyboard or ButtonType.ChooseKeyboard
                    or ButtonType.CloseOSK or ButtonType.Editor or ButtonType.MetalTecladoQWERTY or ButtonType.Keypad => ButtonType.Keyboard,
                ButtonType.Find or ButtonType.Search or ButtonType.search or ButtonType.ButtonSearch or ButtonType.SearchProcess or ButtonType.SearchSmall or ButtonType.SmallSearch
                    or ButtonType.MenuSearchA or ButtonType.OnlySearch or ButtonType.DocumentFind or ButtonType.Folder => ButtonType.Id,
                _ => type
            };
        }

        #region IWidgetXD implementation

        /// <summary>
        /// Returns the button itself, so callers holding only the IWidgetXD interface can pack it
        /// as a GTK widget.
        /// </summary>
        public Widget GetWidget()
        {
            return this;
        }

        /// <summary>
        /// These explicit interface members forward to the widget's own Name, WidthRequest and
        /// HeightRequest. Values set through IWidgetXD are not passed through ViewUtils scaling.
        /// </summary>
        string IWidgetXD.Name
        {
            get { return Name; }
            set { Name = value; }
        }

        int IWidgetXD.WidthRequest
        {
            get { return WidthRequest; }
            set { WidthRequest = value; }
        }

        int IWidgetXD.HeightRequest
        {
            get { return HeightRequest; }
            set { HeightRequest = value; }
        }
        #endregion

        /// <summary>
        /// Removes only the caption box and leaves btLabel's text as it is. Setting Text to a
        /// non-blank value puts the box back at the end of hbox1.
        /// </summary>
        public void RemoveLabel()
        {
            if (hbox1.Children.Contains(ebLabel)) {
                hbox1.Remove(ebLabel);
            }
        }
        

    }
}
