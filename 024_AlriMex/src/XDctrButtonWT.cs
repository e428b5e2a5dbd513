/*
 * Builds a clickable button widget from GTK event boxes: an outer box whose background shows as a
 * frame, holding a horizontal box that may contain an image box and a label box. Each constructor
 * sets the colour fields, builds the widget tree, packs the boxes it needs and attaches handlers.
 * The preset constructor also picks a caption and icon from a ButtonType. Press and release on the
 * outer box swap between a normal and an Over colour set and raise events, gated by two flags that
 * press sets and release clears. Properties change colours, font, caption and image later, adding
 * or removing the image and label boxes from the horizontal box as needed.
 */
using System;
using System.ComponentModel;
using Gdk;
using System.Linq;
using Gtk;
using Pango;
using BinContainer = XRest.BinContainer;
using RalnoRa.Utils;

namespace AlriMex
{
    /// <summary>
    /// Everything visible sits inside ebBackground. Its background colour, seen around hbox1's
    /// 2-pixel border, is what shows as the button's frame.
    /// </summary>
    [ToolboxItem(true)]
    public class XDctrButtonWT : BinContainer
    {
        /// <summary>
        /// Outer event box; its press and release handlers drive the colour swap and the Clicked,
        /// ButtonClicked, Pressed and Released events.
        /// </summary>
        public Gtk.EventBox ebBackground;
        /// <summary>
        /// The image and label event boxes are each added to or removed from hbox1 as a unit, and
        /// each raises its own image or text events on release.
        /// </summary>
        public Gtk.EventBox ebImage;
        public Gtk.EventBox ebLabel;
        private Gtk.HBox hbox1;
        private Gtk.Image btImage;
        /// <summary>
        /// Packing record of ebImage inside hbox1; its Fill and Expand decide whether the image
        /// takes spare width.
        /// </summary>
        private Gtk.Box.BoxChild imageBoxControler;
        private Gtk.Label btLabel;
        /// <summary>
        /// Packing record of ebLabel inside hbox1; the code sets it to fill and expand whenever the
        /// label is packed.
        /// </summary>
        private Gtk.Box.BoxChild labelBoxControler;
        /// <summary>
        /// Each colour has a normal value and an Over value, shown from press until release. With
        /// these defaults only the font visibly changes on press, from white (255,255,255) to black
        /// (0,0,0), since every other pair holds equal values.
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
        /// Default point size; note that FontSize maps 0 to 12, not to this value.
        /// </summary>
        private int _fontSize = 11;
        private string _font = "Calibre";
        /// <summary>
        /// Set on press and cleared when release raises Clicked. A release without a recorded press
        /// raises ButtonClicked but not Clicked.
        /// </summary>
        private bool _buttonPressFlag;
        /// <summary>
        /// Set by the second press handler and cleared when Released is raised, so Released fires
        /// at most once per press.
        /// </summary>
        private bool _releasePressFlag;
        private bool _isLabelWraped;
        /// <summary>
        /// Chooses which border pair the handlers paint: _borderLines2 and _borderLinesOver2 when
        /// true, _borderLines and _borderLinesOver when false.
        /// </summary>
        private bool _useSecondBorderLineColor;

        /// <summary>
        /// Passes the button itself. It is raised by a release that follows a recorded press, by
        /// Click(), or by Enter on the keyboard.
        /// </summary>
        public event XDctrButtonClickedEventHandler Clicked;

        public event XDctrButtonClickedEventHandler ImageClicked;

        public event XDctrButtonClickedEventHandler TextClicked;

        public event EventHandler Pressed;

        public event EventHandler Released;

        /// <summary>
        /// Raised with a new EventArgs on every release over ebBackground, whether or not a press
        /// was recorded; Click() does not raise it.
        /// </summary>
        public event XDctrButtonClickedEventArgs ButtonClicked;

        public event XDctrButtonClickedEventArgs ButtonImageClicked;

        public event XDctrButtonClickedEventArgs ButtonTextClicked;

        /// <summary>
        /// Sets only the Normal-state foreground. The press handler paints _fontColorOver, and the
        /// release handler repaints with this value.
        /// </summary>
        public Gdk.Color FontColor
        {
            get { return _fontColor; }
            set
            {
                _fontColor = value;
                btLabel.ModifyFg(StateType.Normal, _fontColor);
            }
        }

        /// <summary>
        /// Rebuilds the Pango description from the current _font and the size, so Font "Sans" with
        /// 0 gives "Sans 12". Unlike the constructors, this setter does not pass the size through
        /// Constants.scaleHeight.
        /// </summary>
        public int FontSize
        {
            get { return _fontSize; }
            set
            {
                if (value == 0)
                    _fontSize = 12;
                else
                    _fontSize = value;
                btLabel.ModifyFont(Pango.FontDescription.FromString(_font + " " + _fontSize.ToString()));
            }
        }

        /// <summary>
        /// A blank or whitespace-only value falls back to "Calibre", and a null value throws from
        /// Trim. The rebuilt description keeps the current _fontSize.
        /// </summary>
        public string Font
        {
            get { return _font; }
            set
            {
                if (value.Trim().Length == 0)
                    _font = "Calibre";
                else
                    _font = value;
                btLabel.ModifyFont(Pango.FontDescription.FromString(_font + " " + _fontSize.ToString()));
            }
        }

        /// <summary>
        /// The getter returns the padded caption, so setting "Ok" reads back as " Ok ". A
        /// whitespace-only value still sets the caption but removes the label box. A non-blank
        /// value re-adds the box, filling and expanding, if it is absent.
        /// </summary>
        public string Text
        {
            get { return btLabel.LabelProp; }
            set
            {
                btLabel.LabelProp = " " + value + " ";
                if (value.Trim() == "")
                {
                    if (hbox1.Children.Contains(ebLabel))
                        hbox1.Remove(ebLabel);
                }
                else if (!hbox1.Children.Contains(ebLabel))
                {
                    hbox1.Add(ebLabel);
                    labelBoxControler.Fill = true;
                    labelBoxControler.Expand = true;
                    btLabel.ShowAll();
                }
                base.ShowAll();
            }
        }

        /// <summary>
        /// A null value only removes the image box and leaves btImage.Pixbuf as it was, so the
        /// getter still returns the old image. If the label is already packed, a re-added image box
        /// is appended after it and sits to the right of the caption, at natural width; alone, the
        /// image expands.
        /// </summary>
        public Gdk.Pixbuf Image
        {
            get { return btImage.Pixbuf; }
            set
            {
                if (value == null)
                {
                    if (hbox1.Children.Contains(ebImage))
                        hbox1.Remove(ebImage);
                    return;
                }
                btImage.Pixbuf = value;
                btImage.ShowAll();
                if (!hbox1.Children.Contains(ebImage))
                    hbox1.Add(ebImage);
                if (hbox1.Children.Contains(ebLabel))
                {
                    imageBoxControler.Fill = false;
                    imageBoxControler.Expand = false;
                }
                else
                {
                    imageBoxControler.Fill = true;
                    imageBoxControler.Expand = true;
                }
            }
        }

        /// <summary>
        /// Changes only the Normal-state background. Pressing shows _labelBackgroundColorOver until
        /// release, which repaints with this value.
        /// </summary>
        public Gdk.Color LabelBackground
        {
            get { return _labelBackgroundColor; }
            set
            {
                _labelBackgroundColor = value;
                ebLabel.ModifyBg(StateType.Normal, _labelBackgroundColor);
                base.ShowAll();
            }
        }

        /// <summary>
        /// Like LabelBackground, this lasts until the next press. Press shows
        /// _imageBackgroundColorOver and release restores this value; unlike LabelBackground, it
        /// does not call ShowAll.
        /// </summary>
        public Gdk.Color ImageBackground
        {
            get { return _imageBackgroundColor; }
            set
            {
                _imageBackgroundColor = value;
                ebImage.ModifyBg(StateType.Normal, value);
            }
        }

        /// <summary>
        /// Repaints the frame at once from the normal colour of the chosen pair. The press and
        /// release handlers read the same flag later.
        /// </summary>
        public bool UseSecondBorderLineColor
        {
            get { return _useSecondBorderLineColor; }
            set
            {
                _useSecondBorderLineColor = value;
                if (_useSecondBorderLineColor)
                    ebBackground.ModifyBg(StateType.Normal, _borderLines2);
                else
                    ebBackground.ModifyBg(StateType.Normal, _borderLines);
            }
        }

        /// <summary>
        /// Wrapping centres the lines. Turning it off switches to left justification, not back to
        /// the centred justification MyBuild sets.
        /// </summary>
        public bool WrapLabel
        {
            get { return _isLabelWraped; }
            set
            {
                _isLabelWraped = value;
                btLabel.Wrap = value;
                if (value)
                    btLabel.Justify = Justification.Center;
                else
                    btLabel.Justify = Justification.Left;
            }
        }

        /// <summary>
        /// Reads and writes the label's WidthRequest directly; no state is kept here.
        /// </summary>
        public int WrapMeasure
        {
            get { return btLabel.WidthRequest; }
            set { btLabel.WidthRequest = value; }
        }

        /// <summary>
        /// The colour fields must be set before MyBuild paints the widgets. LoadEvents must follow
        /// MyBuild because it attaches to the event boxes created there. Neither the image box nor
        /// the label box is packed, so the button shows only its frame until Text or Image is set.
        /// </summary>
        public XDctrButtonWT()
        {
            InicializeColorVars();
            MyBuild();
            LoadEvents();
        }

        /// <summary>
        /// Picks a caption and icon by type and packs the image box, the label box or both.
        /// Keyboard and Find pack only the image and keep an empty caption. AirMenu packs the image
        /// only if its icon file exists, otherwise pixbuf stays null. The default case packs
        /// neither box. Icon paths resolve against the working directory.
        /// </summary>
        public XDctrButtonWT(ButtonType type)
        {
            InicializeColorVars();
            MyBuild();
            Gdk.Pixbuf pixbuf;
            var str = "";

            switch (type)
            {
                case ButtonType.Ok:
                    str = "Ok";
                    pixbuf = new Gdk.Pixbuf("../../images/skins/Base/system/controls/ok.png");
                    hbox1.Add(ebImage);
                    hbox1.Add(ebLabel);
                    break;
                case ButtonType.Cancel:
                    str = "Cancelar";
                    pixbuf = new Gdk.Pixbuf("../../images/skins/Base/system/controls/cancel.png");
                    hbox1.Add(ebImage);
                    hbox1.Add(ebLabel);
                    break;
                case ButtonType.Save:
                    str = "Gravar";
                    pixbuf = new Gdk.Pixbuf("../../images/skins/Base/system/controls/save.png");
                    hbox1.Add(ebImage);
                    hbox1.Add(ebLabel);
                    break;
                case ButtonType.Delete:
                    str = "Eliminar";
                    pixbuf = new Gdk.Pixbuf("../../images/skins/Base/system/controls/delete.png");
                    hbox1.Add(ebImage);
                    hbox1.Add(ebLabel);
                    break;
                case ButtonType.New:
                    str = "Novo";
                    pixbuf = new Gdk.Pixbuf("../../images/skins/Base/system/controls/new.png");
                    hbox1.Add(ebImage);
                    hbox1.Add(ebLabel);
                    break;
                case ButtonType.Edit:
                    str = "Editar";
                    pixbuf = new Gdk.Pixbuf("../../images/skins/Base/system/controls/edit.png");
                    hbox1.Add(ebImage);
                    hbox1.Add(ebLabel);
                    break;
                case ButtonType.Print:
                    str = "Imprimir";
                    // Print, Keyboard, KeyboardWithText, Update and AirMenu load their icons
                    // scaled to fit 32 or 35 pixels, with aspect ratio kept. The other types load
                    // at file size.
                    pixbuf = new Gdk.Pixbuf("../../images/skins/Base/system/controls/print.png", 32, 32, true);
                    hbox1.Add(ebImage);
                    hbox1.Add(ebLabel);
                    break;
                case ButtonType.Keyboard:
                    pixbuf = new Gdk.Pixbuf("../../images/skins/Base/system/controls/keyboard.png", 35, 35, true);
                    hbox1.Add(ebImage);
                    break;
                case ButtonType.Exit:
                    str = "Sair";
                    pixbuf = new Gdk.Pixbuf("../../images/skins/Base/system/controls/exit.png");
                    hbox1.Add(ebImage);
                    hbox1.Add(ebLabel);
                    break;
                case ButtonType.Add:
                    str = "Adicionar";
                    pixbuf = new Gdk.Pixbuf("../../images/skins/Base/system/controls/white_add.png");
                    hbox1.Add(ebImage);
                    hbox1.Add(ebLabel);
                    break;
                case ButtonType.Remove:
                    str = "Remover";
                    pixbuf = new Gdk.Pixbuf("../../images/skins/Base/system/controls/white_remove.png");
                    hbox1.Add(ebImage);
                    hbox1.Add(ebLabel);
                    break;
                case ButtonType.Find:
                    pixbuf = new Gdk.Pixbuf("../../images/skins/Base/system/controls/find.png");
                    hbox1.Add(ebImage);
                    break;
                case ButtonType.FindWithText:
                    str = "Procurar";
                    pixbuf = new Gdk.Pixbuf("../../images/skins/Base/system/controls/find.png");
                    hbox1.Add(ebImage);
                    hbox1.Add(ebLabel);
                    break;
                case ButtonType.KeyboardWithText:
                    str = "Teclado";
                    pixbuf = new Gdk.Pixbuf("../../images/skins/Base/system/controls/keyboard.png", 35, 35, true);
                    hbox1.Add(ebImage);
                    hbox1.Add(ebLabel);
                    break;
                case ButtonType.Copy:
                    str = "Copiar";
                    pixbuf = new Gdk.Pixbuf("../../images/skins/Base/system/controls/edit.png");
                    hbox1.Add(ebImage);
                    hbox1.Add(ebLabel);
                    break;
                case ButtonType.Yes:
                    str = "Sim";
                    pixbuf = new Gdk.Pixbuf("../../images/skins/Base/system/controls/ok.png");
                    hbox1.Add(ebImage);
                    hbox1.Add(ebLabel);
                    break;
                case ButtonType.No:
                    str = "Não";
                    pixbuf = new Gdk.Pixbuf("../../images/skins/Base/system/controls/cancel.png");
                    hbox1.Add(ebImage);
                    hbox1.Add(ebLabel);
                    break;
                case ButtonType.Update:
                    str = "Atualizar";
                    pixbuf = new Gdk.Pixbuf("../../images/skins/Base/system/functions/transfers.png", 35, 35, true);
                    hbox1.Add(ebImage);
                    hbox1.Add(ebLabel);
                    break;
                case ButtonType.AirMenu:
                    pixbuf = null;
                    if (System.IO.File.Exists("../../images/skins/Base/system/controls/airmenu.png"))
                    {
                        pixbuf = new Gdk.Pixbuf("../../images/skins/Base/system/controls/airmenu.png", 35, 35, true);
                        // Fixed width for the AirMenu image box, a little wider than its 35-pixel
                        // icon.
                        ebImage.WidthRequest = 42;
                        hbox1.Add(ebImage);
                    }
                    str = "AirMenu";
                    hbox1.Add(ebLabel);
                    break;
                default:
                    str = "Ok";
                    pixbuf = new Gdk.Pixbuf("../../images/skins/Base/system/controls/ok.png");
                    break;
            }
            // Packing is chosen from actual parenting, so these checks cover every case above,
            // including the default case, where neither box is packed.
            if (this.ebLabel.Parent == this.hbox1)
            {
                labelBoxControler.Fill = true;
                labelBoxControler.Expand = true;
            }
            if (this.ebImage.Parent == this.hbox1)
            {
                imageBoxControler.Fill = false;
                imageBoxControler.Expand = false;
            }
            ebLabel.ModifyBg(StateType.Normal, _labelBackgroundColor);
            // Reapplies the font with the size passed through Constants.scaleHeight, as MyBuild
            // does.
            btLabel.ModifyFont(Pango.FontDescription.FromString(_font + " " + Constants.scaleHeight(_fontSize).ToString()));
            btLabel.ModifyFg(StateType.Normal, _fontColor);
            LoadEvents();
            // Image and caption are assigned last; for AirMenu without its file, the null pixbuf
            // leaves the image empty.
            btImage.Pixbuf = pixbuf;
            btLabel.LabelProp = " " + str + " ";
        }

        /// <summary>
        /// Packs only the image box, which fills hbox1. The label is styled and given an empty
        /// caption but stays unpacked until Text is set to something non-blank.
        /// </summary>
        public XDctrButtonWT(Gdk.Pixbuf image)
        {
            InicializeColorVars();
            MyBuild();
            var str = "";
            hbox1.Add(ebImage);
            labelBoxControler.Fill = true;
            labelBoxControler.Expand = true;
            imageBoxControler.Fill = true;
            imageBoxControler.Expand = true;
            ebLabel.ModifyBg(StateType.Normal, _labelBackgroundColor);
            btLabel.ModifyFont(Pango.FontDescription.FromString(_font + " " + _fontSize.ToString()));
            btLabel.ModifyFg(StateType.Normal, _fontColor);
            LoadEvents();
            btImage.Pixbuf = image;
            btLabel.LabelProp = " " + str + " ";
        }

        /// <summary>
        /// Image at natural width on the left, and the caption, padded with a space on each side,
        /// expanding to its right.
        /// </summary>
        public XDctrButtonWT(Gdk.Pixbuf image, string text)
        {
            InicializeColorVars();
            MyBuild();
            btImage.Pixbuf = image;
            hbox1.Add(ebImage);
            imageBoxControler.Expand = false;
            imageBoxControler.Fill = false;
            btLabel.LabelProp = " " + text + " ";
            hbox1.Add(ebLabel);
            labelBoxControler.Fill = true;
            labelBoxControler.Expand = true;
            LoadEvents();
        }

        /// <summary>
        /// Handlers are added and never removed, and each constructor calls this once. GTK runs a
        /// signal's handlers in the order added, so on press the colour swap runs before Pressed,
        /// and on release ButtonClicked and Clicked come before Released.
        /// </summary>
        private void LoadEvents()
        {
            // Switches every part to its Over colour and records the press for Clicked.
            ebBackground.ButtonPressEvent += (a, c) =>
            {
                _buttonPressFlag = true;
                if (_useSecondBorderLineColor)
                    ebBackground.ModifyBg(StateType.Normal, _borderLinesOver2);
                else
                    ebBackground.ModifyBg(StateType.Normal, _borderLinesOver);
                ebImage.ModifyBg(StateType.Normal, _imageBackgroundColorOver);
                ebLabel.ModifyBg(StateType.Normal, _labelBackgroundColorOver);
                btLabel.ModifyFg(StateType.Normal, _fontColorOver);
            };
            // Restores the normal colours first, then raises ButtonClicked unconditionally before
            // the press-gated Clicked.
            ebBackground.ButtonReleaseEvent += (a, c) =>
            {
                if (_useSecondBorderLineColor)
                    ebBackground.ModifyBg(StateType.Normal, _borderLines2);
                else
                    ebBackground.ModifyBg(StateType.Normal, _borderLines);
                ebImage.ModifyBg(StateType.Normal, _imageBackgroundColor);
                ebLabel.ModifyBg(StateType.Normal, _labelBackgroundColor);
                btLabel.ModifyFg(StateType.Normal, _fontColor);
                if (ButtonClicked != null)
                    this.ButtonClicked(this, new EventArgs());
                // The flag is cleared before the call, so a later release without a new press
                // raises no Clicked.
                if (Clicked != null && _buttonPressFlag)
                {
                    _buttonPressFlag = false;
                    Clicked(this);
                }
            };
            // Raises ButtonTextClicked, then TextClicked, on release over the label box, without
            // consulting either press flag.
            this.ebLabel.ButtonReleaseEvent += (a, c) =>
            {
                if (ButtonTextClicked != null)
                    ButtonTextClicked(this, new EventArgs());
                if (TextClicked != null)
                    TextClicked(this);
            };
            // Same pattern for the image box: ButtonImageClicked, then ImageClicked, with no press
            // check.
            this.ebImage.ButtonReleaseEvent += (a, c) =>
            {
                if (ButtonImageClicked != null)
                    ButtonImageClicked(this, new EventArgs());
                if (ImageClicked != null)
                    ImageClicked(this);
            };
            // This is a second press handler on the same box. It sets the same flag again and the
            // release flag, then raises Pressed with null args.
            ebBackground.ButtonPressEvent += (a, c) =>
            {
                _buttonPressFlag = true;
                _releasePressFlag = true;
                if (Pressed != null)
                    Pressed(this, null);
            };
            // Released uses its own flag, so clearing the Clicked flag above does not stop it.
            ebBackground.ButtonReleaseEvent += (a, c) =>
            {
                if (Released != null && _releasePressFlag)
                {
                    _releasePressFlag = false;
                    Released(this, null);
                }
            };
            // Releasing Return or keypad Enter on the widget runs Click, which raises only Clicked
            // and changes no colours.
            this.KeyReleaseEvent += (object o, KeyReleaseEventArgs args) =>
            {
                if (args.Event.Key == Gdk.Key.KP_Enter || args.Event.Key == Gdk.Key.Return)
                    Click();
            };
        }

        /// <summary>
        /// Raises Clicked directly, bypassing the press flag and the colour swap; nothing happens
        /// when no handler is attached.
        /// </summary>
        public void Click()
        {
            if (Clicked != null)
                Clicked(this);
        }

        /// <summary>
        /// Builds ebBackground &gt; hbox1 and creates ebImage &gt; btImage and ebLabel &gt; btLabel
        /// without packing them, so each caller decides which of the two go into hbox1.
        /// </summary>
        private void MyBuild()
        {
            this.Name = "XRest.XDctrButtonWT";
            ebBackground = new Gtk.EventBox();
            ebBackground.Name = "ebBackground";
            hbox1 = new Gtk.HBox();
            hbox1.Name = "hbox1";
            hbox1.Spacing = 2;
            hbox1.BorderWidth = 2u;
            ebImage = new Gtk.EventBox();
            ebImage.Name = "ebImage";
            this.btImage = new Gtk.Image();
            this.btImage.Name = "btImage";
            ebImage.Add(this.btImage);
            this.imageBoxControler = (Gtk.Box.BoxChild)this.hbox1[ebImage];
            ebLabel = new Gtk.EventBox();
            ebLabel.Name = "ebLabel";
            this.btLabel = new Gtk.Label();
            this.btLabel.Name = "btLabel";
            this.btLabel.Xalign = 0.5f;
            this.btLabel.Justify = Justification.Center;
            // Initial caption, overwritten by every constructor except the parameterless one,
            // where the label box is not packed.
            this.btLabel.LabelProp = " RENRELOR Button ";
            ebLabel.Add(this.btLabel);
            this.labelBoxControler = (Gtk.Box.BoxChild)this.hbox1[ebLabel];
            ebBackground.ModifyBg(StateType.Normal, _borderLines);
            ebImage.ModifyBg(StateType.Normal, _imageBackgroundColor);
            ebLabel.ModifyBg(StateType.Normal, _labelBackgroundColor);
            this.btLabel.ModifyFont(Pango.FontDescription.FromString(_font + " " + Constants.scaleHeight(_fontSize).ToString()));
            this.btLabel.ModifyFg(StateType.Normal, _fontColor);
            // Insensitive-state greys mark a disabled button without touching the Normal colours
            // the handlers swap.
            ebBackground.ModifyBg(StateType.Insensitive, new Gdk.Color(210, 210, 210));
            ebImage.ModifyBg(StateType.Insensitive, new Gdk.Color(75, 75, 75));
            ebLabel.ModifyBg(StateType.Insensitive, new Gdk.Color(150, 150, 150));
            ebBackground.Add(hbox1);
            base.Add(ebBackground);
            base.ShowAll();
        }

        /// <summary>
        /// Resets the colour fields to their initializer values without repainting any widget. The
        /// values show on the next press, release or property set.
        /// </summary>
        public void InicializeColorVars()
        {
            _borderLines = new Gdk.Color(255, 255, 255);
            _borderLines2 = new Gdk.Color(24, 63, 92);
            _imageBackgroundColor = new Gdk.Color(24, 63, 92);
            _labelBackgroundColor = new Gdk.Color(0, 147, 204);
            _fontColor = new Gdk.Color(255, 255, 255);
            _fontColorOver = new Gdk.Color(0, 0, 0);
            _borderLinesOver = new Gdk.Color(255, 255, 255);
            _borderLinesOver2 = new Gdk.Color(24, 63, 92);
            _imageBackgroundColorOver = new Gdk.Color(24, 63, 92);
            _labelBackgroundColorOver = new Gdk.Color(0, 147, 204);
        }

        public delegate void XDctrButtonPressedEventHandler(object sender, EventArgs args);

        public delegate void XDctrButtonReleasedEventHandler(object sender, EventArgs args);

        /// <summary>
        /// Handlers of this type receive the button itself rather than a sender and args.
        /// </summary>
        public delegate void XDctrButtonClickedEventHandler(XDctrButtonWT button);

        /// <summary>
        /// Despite its name, this is a delegate type with the sender and EventArgs signature, used
        /// by the ButtonClicked, ButtonImageClicked and ButtonTextClicked events.
        /// </summary>
        public delegate void XDctrButtonClickedEventArgs(object sender, EventArgs args);
    }
}
