/*
 * A numeric text box made of an Entry with an optional validation icon beside it, both packed in
 * an HBox. Each inserted character is first checked by CharVaidator for the chosen FormatType and
 * deleted if it is rejected. Decimal and PostalCode then get extra fixes: a single separator, a
 * leading zero, and an automatic hyphen. Every text change runs TextValidator, which matches the
 * whole text against RegexPattern and sets IsValid and the icon image. FormatationType picks the
 * pattern, and the icon sits in the box only while ShowValidationsIcon is true. Focus, insert and
 * change events of the inner entry are raised again as this widget's own events.
 */
using System;
using Gtk;
using RalnoRa.GC.Widgets;
using RalnoRa.Utils;
using System.Text.RegularExpressions;
using System.Globalization;

namespace XRest
{
    [System.ComponentModel.ToolboxItem(true)]
    public class XDctrNumbersWT : BinContainer
    {
        #region defined types

        /// <summary>
        /// Chooses both the per-character filter in CharVaidator and the whole-text pattern in
        /// TextValidator. FormatationType turns any value not named below into PositiveNumbers.
        /// </summary>
        public enum FormatType
        {
            PositiveNumbers = 0,
            Decimal = 1,
            PostalCode = 7,
            PhoneNumber = 8
        }
        #endregion

        #region private Fields

        private Gtk.HBox hbox4;
        private Entry XDctrNumbersEntry;
        private Gtk.Image ImageFlag;

        /// <summary>
        /// Both icons are loaded once for the class from Constant.PathImageControls at 16x16. If
        /// either file fails to load, the exception comes out of the type initializer the first
        /// time the class is used.
        /// </summary>
        private static Gdk.Pixbuf _okImage = new Gdk.Pixbuf(Constant.PathImageControls + "wt_ok.png", 16, 16);
        private static Gdk.Pixbuf _ErrorImage = new Gdk.Pixbuf(Constant.PathImageControls + "wt_error.png", 16, 16);
        /// <summary>
        /// Read by OnEntry1TextInserted and CharVaidator on every insert; it changes only through
        /// the FormatationType setter.
        /// </summary>
        private FormatType _Formatation;
        /// <summary>
        /// Scratch copy of the entry text, used to test whether the text already held a separator
        /// or minus before the current insert.
        /// </summary>
        private string tmpSRT;
        /// <summary>
        /// Scratch position passed by ref to InsertText, which moves it past the inserted text.
        /// </summary>
        private int tmpINT;
        /// <summary>
        /// Set only by TextValidator and the ShowValidationsIcon setter, and read back through
        /// IsValid.
        /// </summary>
        private bool _isValid;
        private bool _showValidationIcon;
        private bool _aceptNull;
        private bool _aceptNegativeSignal;
        private bool _desabled = true;

        /// <summary>
        /// Accepts exactly nine digits that begin with 91, 92, 93 or 96, or with 2.
        /// </summary>
        private static string _ptPhoneRegexPattern = @"(^(91|92|93|96)\d{7}$)|(^(2)\d{8}$)";
        /// <summary>
        /// Four digits, optionally followed by a hyphen and three digits, so both "1234" and
        /// "1234-567" match but "1234-5" does not.
        /// </summary>
        private static string _ptPostalCodeRegexPattern = @"^\d{4}(-\d{3})?$";
        private static string _PositiveNumbersRegexPattern = @"^\d+$";
        /// <summary>
        /// Optional leading minus, digits, then an optional dot and more digits; "-12.5" matches,
        /// while "12." and ".5" do not.
        /// </summary>
        private static string _DecimalNumbersRegexPatternWindowsMac = @"^(-)?\d+(\.\d+)?$";
        /// <summary>
        /// Same shape with a comma as the separator, for example "-12,5".
        /// </summary>
        private static string _DecimalNumbersRegexPatternLinux = @"^(-)?\d+(\,\d+)?$";

        private Match _match;
        /// <summary>
        /// The pattern TextValidator matches against; it is set to the positive-number pattern in
        /// the constructor, so it is never null once construction ends.
        /// </summary>
        private string RegexPattern;
        private int _fontSize;
        private int _height;
        private Gdk.Color _entryColor;
        private Gdk.Color _fontColor;
        #endregion

        #region Properties

        public FormatType FormatationType
        {
            get
            {
                return _Formatation;
            }
            // The setter chooses the pattern, the alignment and for some types the length limit,
            // and recomputes _match. It leaves IsValid and the icon as they were until the next
            // text change or a call to TextValidator.
            set
            {
                _Formatation = value;
                switch (_Formatation)
                {
                    case FormatType.Decimal:
                        // The decimal pattern follows the platform rather than the culture: the
                        // dot on Windows and the comma everywhere else.
                        if (Platform.IsWindows)
                        {
                            RegexPattern = _DecimalNumbersRegexPatternWindowsMac;
                        }
                        else
                        {
                            RegexPattern = _DecimalNumbersRegexPatternLinux;
                        }
                        _match = Regex.Match(XDctrNumbersEntry.Text, RegexPattern);
                        XDctrNumbersEntry.Xalign = 1;
                        break;
                    case FormatType.PostalCode:
                        RegexPattern = _ptPostalCodeRegexPattern;
                        _match = Regex.Match(XDctrNumbersEntry.Text, RegexPattern);
                        // Eight characters is exactly "1234-567". Only PostalCode and PhoneNumber
                        // set MaxLength here, so switching back to another type keeps the earlier
                        // limit.
                        XDctrNumbersEntry.MaxLength = 8;
                        XDctrNumbersEntry.Xalign = 0;
                        break;
                    case FormatType.PhoneNumber:
                        RegexPattern = _ptPhoneRegexPattern;
                        _match = Regex.Match(XDctrNumbersEntry.Text, RegexPattern);
                        XDctrNumbersEntry.Xalign = 0;
                        XDctrNumbersEntry.MaxLength = 25;
                        break;
                    //Por omissão é o tipo Inteiro positivo.
                    default:
                        // Stores the normalised value, so the getter returns PositiveNumbers even
                        // if an undefined enum value was assigned.
                        _Formatation = FormatType.PositiveNumbers;
                        RegexPattern = _PositiveNumbersRegexPattern;
                        _match = Regex.Match(XDctrNumbersEntry.Text, RegexPattern);
                        XDctrNumbersEntry.Xalign = 1;
                        break;
                }
            }
        }
        /// <summary>
        /// Set the maximum number of charecters.
        /// </summary>
        public int MaxCharacters
        {
            get { return XDctrNumbersEntry.MaxLength; }
            set
            {
                // Zero is mapped to 10000 rather than passed to the entry, so asking for 0 gives a
                // large fixed limit.
                if (value == 0)
                {
                    XDctrNumbersEntry.MaxLength = 10000;
                }
                else
                {
                    XDctrNumbersEntry.MaxLength = value;
                }
            }
        }

        /// <summary>
        /// Get/Set the text content.
        /// </summary>
        public string Text
        {
            get { return XDctrNumbersEntry.Text; }
            set { XDctrNumbersEntry.Text = value; }
        }

        /// <summary>
        /// Get the valdation.
        /// </summary>
        public bool IsValid
        {
            // Reflects only the last TextValidator or icon-setter run, not a fresh match of the
            // current text.
            get { return _isValid; }

        }

        /// <summary>
        /// Show or hide validation icon.
        /// </summary>
        public bool ShowValidationsIcon
        {
            get
            {
                return _showValidationIcon;
            }
            set
            {
                try
                {
                    // Turning the icon on validates the current text first, so the icon shows the
                    // right image as soon as it appears.
                    if (value && !_showValidationIcon)
                    {
                        if (RegexPattern == null)
                        {
                            RegexPattern = _PositiveNumbersRegexPattern;
                        }
                        _match = Regex.Match(XDctrNumbersEntry.Text, RegexPattern);
                        if (_match.Success)
                        {
                            ImageFlag.Pixbuf = _okImage;
                            _isValid = true;
                        }
                        else
                        {
                            ImageFlag.Pixbuf = _ErrorImage;
                            _isValid = false;
                        }
                        // The image was removed from hbox4 in the constructor, so packing it back
                        // here is what makes it visible.
                        hbox4.PackEnd(ImageFlag);
                        // Narrows the entry by 20 pixels of its current allocation to make room
                        // for the 16-pixel icon. Before the widget is allocated, this width can be
                        // unrelated to the requested size.
                        XDctrNumbersEntry.WidthRequest = XDctrNumbersEntry.Allocation.Width - 20;
                    }
                    else
                    {
                        // Only an actual change from on to off removes the image. Setting false
                        // twice does nothing, which keeps Remove from being called on an image
                        // that is no longer a child.
                        if (!value && _showValidationIcon)
                        {
                            hbox4.Remove(ImageFlag);
                            XDctrNumbersEntry.WidthRequest = XDctrNumbersEntry.Allocation.Width + 20;
                            _showValidationIcon = value;
                        }
                    }
                    // Setting the same value again skips both branches and only calls ShowAll.
                    _showValidationIcon = value;
                    this.ShowAll();
                }
                catch (Exception e)
                {
                    // Any failure while packing or resizing is written to the console and
                    // swallowed, and the flag may already be out of step with the box.
                    Console.WriteLine(e);
                }
            }
        }

        /// <summary>
        /// Font size (default 8).
        /// </summary>
        public int FontSize
        {
            get { return _fontSize; }
            set
            {
                // Zero means the default of 8. The font string becomes for example "Arial 8",
                // parsed by Pango.
                if (value == 0)
                {
                    _fontSize = 8;
                }
                else
                {
                    _fontSize = value;
                }
                XDctrNumbersEntry.ModifyFont(Pango.FontDescription.FromString("Arial " + _fontSize));
            }
        }

        /// <summary>
        /// Entry color (white).
        /// </summary>
        public Gdk.Color Color
        {
            get { return _entryColor; }
            set
            {
                _entryColor = value;
                // The color applies only to the state the entry is in at the time of the call, so
                // other states keep their theme base color.
                XDctrNumbersEntry.ModifyBase(XDctrNumbersEntry.State, _entryColor);
            }
        }

        /// <summary>
        /// Entry font color (black).
        /// </summary>
        public Gdk.Color FontColor
        {
            get { return _fontColor; }
            set
            {
                _fontColor = value;
                XDctrNumbersEntry.ModifyText(XDctrNumbersEntry.State, _fontColor);
            }
        }

        /// <summary>
        /// true to desable widget and false to enable.
        /// </summary>
        public bool Desabled
        {
            get { return _desabled; }
            set
            {
                _desabled = value;
                // Disabling is done by clearing the entry's Sensitive flag; the icon is not
                // affected.
                XDctrNumbersEntry.Sensitive = !_desabled;
            }
        }

        /// <summary>
        /// Aceps Null value (true).
        /// </summary>
        public bool AceptNull
        {
            get { return _aceptNull; }
            set
            {
                _aceptNull = value;
                // Revalidates at once, so an empty entry flips between valid and invalid as soon
                // as this changes.
                TextValidator();
            }
        }

        /// <summary>
        /// Acept '-' signal, only in Inteiro and Decimal type (false).
        /// </summary>
        public bool AceptNegativeSignal
        {
            get { return _aceptNegativeSignal; }
            set
            {
                // Only the Decimal branch of OnEntry1TextInserted reads this. It is not part of
                // the regex, so a minus that is already in the text stays when this is turned off.
                _aceptNegativeSignal = value;
                TextValidator();
            }
        }

        /// <summary>
        /// Change the height of the widget (23).
        /// </summary>
        public int Height
        {
            get { return _height; }
            set
            {
                // Zero means the default height of 23; the request goes to the inner entry, not to
                // this container.
                if (value == 0)
                {
                    _height = 23;
                }
                else
                {
                    _height = value;
                }
                XDctrNumbersEntry.HeightRequest = _height;
            }
        }

        /// <summary>
        /// Change the width of the widget (100).
        /// </summary>
        public int Width
        {
            // Returns the entry's requested width, which the ShowValidationsIcon setter also
            // changes by 20 either way.
            get { return XDctrNumbersEntry.WidthRequest; }
            set
            {
                if (value == 0)
                {
                    XDctrNumbersEntry.WidthRequest = 100;
                }
                else
                {
                    XDctrNumbersEntry.WidthRequest = value;
                }
            }
        }
        /// <summary>
        /// Gets the main entry from the widget.
        /// </summary>
        public Entry CurrentEntry
        {
            get
            {
                if (XDctrNumbersEntry != null)
                {
                    return XDctrNumbersEntry;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                // Only the reference used by this class's members is replaced; the new entry is
                // not packed into hbox4 and gets none of the handlers connected in Build and the
                // constructor.
                XDctrNumbersEntry = value;
            }
        }

        /// <summary>
        /// Set the name of the widget.
        /// This is usefull when change Theme color.
        /// </summary>
        public string SetName
        {
            get
            {
                return XDctrNumbersEntry.Name;
            }
            set
            {
                // A theme can match the entry by this name to style it.
                XDctrNumbersEntry.Name = value;
            }
        }

        public bool HasFrame
        {
            get
            {
                return XDctrNumbersEntry.HasFrame;
            }
            set
            {
                XDctrNumbersEntry.HasFrame = value;
            }
        }

        #endregion

        #region Public Events
        /// <summary>
        /// The text in the entry has changed
        /// </summary>
        public event TextChangeEventHandler XDctrTextChange;
        /// <summary>
        /// New text was insered in the entry
        /// </summary>
        public event TextInsertEventHandler XDctrTextInsert;


        /// <summary>
        /// XDctrTextChange is raised after TextValidator, so handlers already see the updated
        /// IsValid.
        /// </summary>
        public delegate void TextChangeEventHandler(object sender, EventArgs e);
        /// <summary>
        /// XDctrTextInsert is raised only for inserts that pass CharVaidator and the type-specific
        /// fixes without an exception.
        /// </summary>
        public delegate void TextInsertEventHandler(object o, Gtk.TextInsertedArgs e);
        #endregion

        #region public methods
        /// <summary>
        /// These re-raise the inner entry's focus events, with the entry as the sender.
        /// </summary>
        public event EntryGrabFocusHandler XDctrGrabFocus;
        public event EntryLeaveFocusHandler XDctrFocusOut;

        public delegate void EntryGrabFocusHandler(object o, Gtk.FocusInEventArgs e);
        public delegate void EntryLeaveFocusHandler(object o, Gtk.FocusOutEventArgs e);
        /// <summary>
        /// Constructor.
        /// </summary>
        public XDctrNumbersWT()
        {
            // The order matters: Build creates the entry and image, which the next lines use.
            this.Build();
            RegexPattern = _PositiveNumbersRegexPattern;
            _match = Regex.Match(XDctrNumbersEntry.Text, RegexPattern);
            // Starts with the error image, since an empty entry does not match the positive-number
            // pattern. The image is then taken out of the box, so the widget starts with no
            // visible icon.
            ImageFlag.Pixbuf = _ErrorImage;
            hbox4.Remove(ImageFlag);
            _showValidationIcon = false;


            // Focus handlers are attached here rather than in Build, so a subclass calling Build
            // alone gets the insert and change handlers but not these.
            XDctrNumbersEntry.FocusInEvent += new Gtk.FocusInEventHandler(HandleFocusInEvent);
            XDctrNumbersEntry.FocusOutEvent += new Gtk.FocusOutEventHandler(HandleFocusOutEvent);
        }

        /// <summary>
        /// Creates the inner entry and the validation icon.
        /// </summary>
        protected void Build()
        {
            this.Name = "XRest.XDctrNumbersWT";
            // Container child XDctrNumbersWT.Gtk.Container+ContainerChild
            this.hbox4 = new Gtk.HBox();
            this.hbox4.Name = "hbox4";
            // Three pixels separate the entry from the icon when the icon is packed in.
            this.hbox4.Spacing = 3;
            // Container child hbox4.Gtk.Box+BoxChild
            this.XDctrNumbersEntry = new Gtk.Entry();
            this.XDctrNumbersEntry.CanFocus = true;
            this.XDctrNumbersEntry.Name = "XDctrNumbersEntry";
            this.XDctrNumbersEntry.IsEditable = true;
            this.XDctrNumbersEntry.InvisibleChar = '●';
            this.XDctrNumbersEntry.Xalign = 1;
            this.hbox4.Add(this.XDctrNumbersEntry);
            Gtk.Box.BoxChild entryChild = (Gtk.Box.BoxChild)this.hbox4[this.XDctrNumbersEntry];
            entryChild.Position = 0;
            // Container child hbox4.Gtk.Box+BoxChild
            this.ImageFlag = new Gtk.Image();
            this.ImageFlag.Name = "ImageFlag";
            this.hbox4.Add(this.ImageFlag);
            Gtk.Box.BoxChild imageChild = (Gtk.Box.BoxChild)this.hbox4[this.ImageFlag];
            imageChild.Position = 1;
            // The icon keeps its natural size while the entry takes the remaining width.
            imageChild.Expand = false;
            imageChild.Fill = false;
            this.Add(this.hbox4);
            if (this.Child != null)
            {
                this.Child.ShowAll();
            }
            // Hides only this container; the children were shown above, so a later Show on this
            // widget displays everything.
            this.Hide();
            // TextInserted filters each insert, and Changed revalidates the whole text after every
            // edit, including the deletes and inserts made by the insert handler.
            this.XDctrNumbersEntry.TextInserted += new Gtk.TextInsertedHandler(this.OnEntry1TextInserted);
            this.XDctrNumbersEntry.Changed += new EventHandler(this.OnEntry1Changed);
        }

        void HandleFocusOutEvent(object o, Gtk.FocusOutEventArgs args)
        {
            if (XDctrFocusOut != null)
            {
                XDctrFocusOut(o, args);
            }
        }

        void HandleFocusInEvent(object o, Gtk.FocusInEventArgs args)
        {
            if (XDctrGrabFocus != null)
            {
                XDctrGrabFocus(o, args);
            }
        }
        /// <summary>
        /// Action when new char is added in the entry.
        /// </summary>
        protected void OnEntry1TextInserted(object o, Gtk.TextInsertedArgs args)
        {
            try
            {
                // The code treats args.Position as the index just past the inserted text.
                // DeleteText(Position - 1, Position) therefore removes the one character just
                // typed, and return skips the event.
                if (!CharVaidator(_Formatation, args.Text))
                {
                    XDctrNumbersEntry.DeleteText(args.Position - 1, args.Position);
                    return;
                }
                switch (_Formatation)
                {
                    case FormatType.Decimal:
                        {
                            //Se for a virgula
                            if (args.Text.Equals(NumberFormatInfo.CurrentInfo.CurrencyDecimalSeparator))
                            {
                                tmpSRT = XDctrNumbersEntry.Text;
                                tmpSRT = tmpSRT.Remove(args.Position - 1, 1);
                                if (tmpSRT.Contains(NumberFormatInfo.CurrentInfo.CurrencyDecimalSeparator))
                                {
                                    XDctrNumbersEntry.DeleteText(args.Position - 1, args.Position);
                                }
                                else if (XDctrNumbersEntry.Text.Length == 1)
                                {
                                    tmpINT = 0;
                                    XDctrNumbersEntry.InsertText("0", ref tmpINT);
                                }
                            }
                            else if (args.Text == "-")
                            {
                                tmpSRT = XDctrNumbersEntry.Text;
                                tmpSRT = tmpSRT.Remove(args.Position - 1, 1);
                                // A minus is kept only if negatives are allowed, none is already
                                // present, and it landed at Position 1, which means it is the
                                // first character. Typing "-" after "12" gives Position 3 and is
                                // removed.
                                if (tmpSRT.Contains("-") || !_aceptNegativeSignal)
                                {
                                    XDctrNumbersEntry.DeleteText(args.Position - 1, args.Position);
                                }
                                else if (args.Position != 1)
                                {
                                    XDctrNumbersEntry.DeleteText(args.Position - 1, args.Position);
                                }
                            }
                        }
                        break;
                    case FormatType.PostalCode:
                        {
                            // Once an insert brings the text to four digits, a hyphen is added at
                            // index 4, so "1234" becomes "1234-". The nested insert runs this
                            // handler again with length 5, which stops it.
                            if (XDctrNumbersEntry.Text.Length == 4)
                            {
                                tmpINT = 4;
                                XDctrNumbersEntry.InsertText("-", ref tmpINT);
                            }
                        }
                        break;
                }


                XDctrNumbersEntry.ShowAll();
                // Moves the cursor to the end after any correction, since the deletes and inserts
                // above may have shifted it.
                XDctrNumbersEntry.Position = -1;
                this.ShowAll();

                if (XDctrTextInsert != null)
                {
                    XDctrTextInsert(o, args);
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Action when the text in the entry has changed; 
        /// </summary>
        protected void OnEntry1Changed(object sender, EventArgs e)
        {
            TextValidator();
            if (XDctrTextChange != null)
            {
                XDctrTextChange(sender, e);
            }
        }
        #endregion

        #region valid character and text
        /// <summary>
        /// Validate the character from the text box.
        /// </summary>
        protected bool CharVaidator(XDctrNumbersWT.FormatType ValType, String Text)
        {
            // Lower-casing first means the letter list also rejects capitals.
            Text = Text.ToLower();
            switch (ValType)
            {
                // The PhoneNumber, PositiveNumbers and PostalCode branches reject listed
                // characters and accept anything else, such as digits. The regex in TextValidator
                // then decides whether the whole text is valid.
                case FormatType.PhoneNumber:
                    {
                        if (Text.Equals("a") ||
                            Text.Equals("b") || Text.Equals("c") ||
                            Text.Equals("d") || Text.Equals("e") ||
                            Text.Equals("f") || Text.Equals("g") ||
                            Text.Equals("h") || Text.Equals("i") ||
                            Text.Equals("j") || Text.Equals("k") ||
                            Text.Equals("l") || Text.Equals("m") ||
                            Text.Equals("n") || Text.Equals("o") ||
                            Text.Equals("p") || Text.Equals("q") ||
                            Text.Equals("r") || Text.Equals("s") ||
                            Text.Equals("t") || Text.Equals("u") ||
                            Text.Equals("v") || Text.Equals("w") ||
                            Text.Equals("x") || Text.Equals("y") ||
                            Text.Equals("z") || Text.Equals("\\") ||
                            Text.Equals("/") || Text.Equals("|") ||
                            Text.Equals("!") || Text.Equals("\"") ||
                            Text.Equals("@") || Text.Equals("#") ||
                            Text.Equals("`") || Text.Equals("´") ||
                            Text.Equals("£") || Text.Equals("$") ||
                            Text.Equals("§") || Text.Equals("%") ||
                            Text.Equals("€") || Text.Equals("&") ||
                            Text.Equals("(") || Text.Equals("{") ||
                            Text.Equals("[") || Text.Equals(")") ||
                            Text.Equals("]") || Text.Equals("}") ||
                            Text.Equals("=") || Text.Equals("?") ||
                            Text.Equals("'") || Text.Equals("»") ||
                            Text.Equals("«") || Text.Equals("<") ||
                            Text.Equals(">") || Text.Equals(",") ||
                            Text.Equals(";") || Text.Equals(":") ||
                            Text.Equals("_") || Text.Equals("º") ||
                            Text.Equals("ª") || Text.Equals("~") ||
                            Text.Equals("^") || Text.Equals("+") ||
                            Text.Equals("*") || Text.Equals("-") ||
                            Text.Equals(".") || Text.Equals(" ") || Text.Equals("ç"))
                        {
                            return false;
                        }
                        return true;
                    }
                case FormatType.PositiveNumbers:
                    {
                        if (Text.Equals("a") ||
                            Text.Equals("b") || Text.Equals("c") ||
                            Text.Equals("d") || Text.Equals("e") ||
                            Text.Equals("f") || Text.Equals("g") ||
                            Text.Equals("h") || Text.Equals("i") ||
                            Text.Equals("j") || Text.Equals("k") ||
                            Text.Equals("l") || Text.Equals("m") ||
                            Text.Equals("n") || Text.Equals("o") ||
                            Text.Equals("p") || Text.Equals("q") ||
                            Text.Equals("r") || Text.Equals("s") ||
                            Text.Equals("t") || Text.Equals("u") ||
                            Text.Equals("v") || Text.Equals("w") ||
                            Text.Equals("x") || Text.Equals("y") ||
                            Text.Equals("z") || Text.Equals("\\") ||
                            Text.Equals("/") || Text.Equals("|") ||
                            Text.Equals("!") || Text.Equals("\"") ||
                            Text.Equals("@") || Text.Equals("#") ||
                            Text.Equals("`") || Text.Equals("´") ||
                            Text.Equals("£") || Text.Equals("$") ||
                            Text.Equals("§") || Text.Equals("%") ||
                            Text.Equals("€") || Text.Equals("&") ||
                            Text.Equals("(") || Text.Equals("{") ||
                            Text.Equals("[") || Text.Equals(")") ||
                            Text.Equals("]") || Text.Equals("}") ||
                            Text.Equals("=") || Text.Equals("?") ||
                            Text.Equals("'") || Text.Equals("»") ||
                            Text.Equals("«") || Text.Equals("<") ||
                            Text.Equals(">") || Text.Equals(",") ||
                            Text.Equals(";") || Text.Equals(":") ||
                            Text.Equals("_") || Text.Equals("º") ||
                            Text.Equals("ª") || Text.Equals("~") ||
                            Text.Equals("^") || Text.Equals("+") ||
                            Text.Equals("*") || Text.Equals("-") ||
                            Text.Equals(".") || Text.Equals(" ") || Text.Equals("ç"))
                        {
                            return false;
                        }
                        return true;
                    }
                // Unlike the two lists above, this one leaves out "-". That lets both a typed
                // hyphen and the one added by OnEntry1TextInserted through.
                case FormatType.PostalCode:
                    {
                        if (Text.Equals("a") ||
                            Text.Equals("b") || Text.Equals("c") ||
                            Text.Equals("d") || Text.Equals("e") ||
                            Text.Equals("f") || Text.Equals("g") ||
                            Text.Equals("h") || Text.Equals("i") ||
                            Text.Equals("j") || Text.Equals("k") ||
                            Text.Equals("l") || Text.Equals("m") ||
                            Text.Equals("n") || Text.Equals("o") ||
                            Text.Equals("p") || Text.Equals("q") ||
                            Text.Equals("r") || Text.Equals("s") ||
                            Text.Equals("t") || Text.Equals("u") ||
                            Text.Equals("v") || Text.Equals("w") ||
                            Text.Equals("x") || Text.Equals("y") ||
                            Text.Equals("z") || Text.Equals("\\") ||
                            Text.Equals("/") || Text.Equals("|") ||
                            Text.Equals("!") || Text.Equals("\"") ||
                            Text.Equals("@") || Text.Equals("#") ||
                            Text.Equals("`") || Text.Equals("´") ||
                            Text.Equals("£") || Text.Equals("$") ||
                            Text.Equals("§") || Text.Equals("%") ||
                            Text.Equals("€") || Text.Equals("&") ||
                            Text.Equals("(") || Text.Equals("{") ||
                            Text.Equals("[") || Text.Equals(")") ||
                            Text.Equals("]") || Text.Equals("}") ||
                            Text.Equals("=") || Text.Equals("?") ||
                            Text.Equals("'") || Text.Equals("»") ||
                            Text.Equals("«") || Text.Equals("<") ||
                            Text.Equals(">") || Text.Equals(",") ||
                            Text.Equals(";") || Text.Equals(":") ||
                            Text.Equals("_") || Text.Equals("º") ||
                            Text.Equals("ª") || Text.Equals("~") ||
                            Text.Equals("^") || Text.Equals("+") ||
                            Text.Equals("*") || Text.Equals(".") ||
                            Text.Equals(" ") || Text.Equals("ç"))
                        {
                            return false;
                        }
                        return true;
                    }
                case FormatType.Decimal:
                    {
                        // Decimal works the other way round, as an allow list that checks only the
                        // first character: a digit (codes 48 to 57), the first character of the
                        // culture's number decimal separator, or a minus (code 45).
                        char[] character = Text.ToCharArray();
                        char[] separator = NumberFormatInfo.CurrentInfo.NumberDecimalSeparator.ToCharArray();
                        int caracterPasar = 0;

                        if (character.Length > 0)
                        {
                            caracterPasar = character[0];
                        }
                        if (caracterPasar >= 48 && caracterPasar <= 57)
                        {
                            return true;
                        }
                        else if (caracterPasar == separator[0])
                        {
                            return true;
                        }
                        else if (caracterPasar == 45)
                        {
                            return true;
                        }
                        // Empty text leaves caracterPasar at 0 and falls through to false.
                        break;
                    }

            }
            return false;
        }

        protected void TextValidator()
        {
            // Non-empty text must match RegexPattern as a whole; with PostalCode, "1234-5" stays
            // invalid until it reaches "1234-567".
            if (XDctrNumbersEntry.Text.Length != 0)
            {
                _match = Regex.Match(XDctrNumbersEntry.Text, RegexPattern);
                if (_match.Success)
                {
                    ImageFlag.Pixbuf = _okImage;
                    _isValid = true;
                }
                else
                {
                    ImageFlag.Pixbuf = _ErrorImage;
                    _isValid = false;
                }
            }
            else
            {
                // Empty text is judged only by AceptNull, whatever the format type.
                if (_aceptNull)
                {
                    ImageFlag.Pixbuf = _okImage;
                    _isValid = true;
                }
                else
                {
                    ImageFlag.Pixbuf = _ErrorImage;
                    _isValid = false;
                }
            }
        }
        #endregion
        #region Get info
        /// <summary>
        /// Grab focus to the internal entry.
        /// </summary>
        public void GetFocus()
        {
            XDctrNumbersEntry.GrabFocus();
        }

        /// <summary>
        /// Get the decimal value from the internal entry.
        /// </summary>
        /// <returns>-1 if String to decimal can't be converted.</returns>
        public decimal GetDecimal()
        {
            decimal tmpRes;
            // Returns -1 when the conversion fails, so a parsed value of -1 cannot be told apart
            // from a failure by the result alone.
            if (StringUtils.TryGetDecimal(XDctrNumbersEntry.Text, out tmpRes))
            {
                return tmpRes;
            }
            else
            {
                return -1;
            }
        }
        /// <summary>
        /// Method to get Intieger value from the internal entry.
        /// </summary>
        /// <returns>-1 of String to Intiger can't be convert.</returns>
        public int GetIntiger()
        {
            int tmpres;
            // int.TryParse uses the current culture and fails on fractions or on values beyond the
            // range of int, for example "12,5" or "99999999999", and both give -1.
            if (int.TryParse(XDctrNumbersEntry.Text, out tmpres))
            {
                return tmpres;
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Method to set the set internal entry dimentions.
        /// </summary>
        /// <param name="height">Height</param>
        /// <param name="width">Width</param>
        public void SetDimentions(int height, int width)
        {
            // The parameter order is height, then width, which is the reverse of SetSizeRequest.
            XDctrNumbersEntry.WidthRequest = width;
            XDctrNumbersEntry.HeightRequest = height;
        }
        #endregion
    }
}
