/*
 * A text entry with an optional status icon, packed side by side in an HBox, that filters typed
 * characters and validates the whole text against a chosen format. Build creates the entry and
 * icon and wires two entry signals: each insertion goes through CharVaidator and is undone when
 * rejected, and each change runs TextValidator, which sets IsValid and the icon image before
 * XDctrTextChange is raised. FormatationsType picks the regular expression TextValidator uses; the
 * All format needs none and only checks empty text against AceptNull. Every property touches
 * widgets created in Build, so Build must run first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text.RegularExpressions;
using Gdk;
using RalnoRa.Utils;

namespace XRest
{
    [System.ComponentModel.ToolboxItem(true)]
    public class XDctrTextWT : BinContainer
    {
        #region Private Design
        /// <summary>
        /// Loaded once for the type from the controls image folder, scaled to 16 by 16, and shared
        /// by every instance as the icon image.
        /// </summary>
        private static Gdk.Pixbuf _okImage = new Gdk.Pixbuf(Constant.PathImageControls + "wt_ok.png", 16, 16);          //Ok
        private static Gdk.Pixbuf _ErrorImage = new Gdk.Pixbuf(Constant.PathImageControls + "wt_ok.png", 16, 16);
        #endregion
        #region Private Variables
        private static string _emailRegexPattern = "^[a-zA-Z]+(([\\'\\,\\.\\- ][a-zA-Z ])?[a-zA-Z]*)*\\s+&lt;(\\w[-._\\w]*\\w@\\w[-._\\w]*\\w\\.\\w{2,3})&gt;$|^(\\w[-._\\w]*\\w@\\w[-._\\w]*\\w\\.\\w{2,3})$";
        /// <summary>
        /// Anchored at both ends, so the whole text must consist of these characters; the length
        /// range of 1 to 500 means empty text fails in the LatersOnly format.
        /// </summary>
        private static string _LatersOnlyRegexPattern = @"^[a-zA-Z''-'\s]{1,500}$";
        /// <summary>
        /// Not anchored, so a match anywhere in the text succeeds: "##a" passes because it contains
        /// one letter, while "##" fails.
        /// </summary>
        private static string _NumbersAndLatersRegexPattern = "[a-zA-Z0-9]";
        private static string _PasswordRegexPattern = "";
        /// <summary>
        /// Read by CharVaidator on every insertion and by TextValidator on every change; the
        /// constructor sets it to All without going through the property.
        /// </summary>
        private FormatType _Formatation;
        private bool _isValid = false;                  //Indica se o texto actual é válido para o formato em uso
        private bool _showValidationIcon = false;       //Indica se a validacao é apresentado ou nao
        private Match _match;                           // Usada para o formato de validacao
        private string RegexPattern;                    //Usada para o formato de validacao  da classe Match criada como _match
        private Gtk.HBox hbox1;
        private Gtk.Entry entry1;
        private Gtk.Image ImageFlag;                    //Badge de invalidade
        private bool _aceptNull;                        //Acetar valor nulo
        private int _fontSize;                          //Tamanho da Letra
        private int _height;                            //Tamanho da Altura
        private Gdk.Color _entryColor;          //Cor de fundo da caixa de texto
        private Gdk.Color _fontColor;           //Cor da letra
        #endregion

        #region Public Properties
        /// <summary>
        /// Assigning only swaps the field: the widget packed in hbox1 and the Changed and
        /// TextInserted handlers stay with the entry created in Build.
        /// </summary>
        public Gtk.Entry CurrentEntry
        {
            get { return entry1; }
            set { entry1 = value; }
        }
        public FormatType FormatationsType
        {
            get { return _Formatation; }
            set
            {
                // For PassWord, LatersOnly and NumbersAndLaters the current text is matched into
                // _match here, but IsValid and the icon keep their old values until the next
                // change or another call into TextValidator.
                _Formatation = value;

                switch (_Formatation)
                {
                    case FormatType.PassWord:
                        {
                            entry1.Visibility = false;
                            RegexPattern = _PasswordRegexPattern; ;
                            _match = Regex.Match(entry1.Text, RegexPattern);
                            this.entry1.Xalign = 0;
                            break;
                        }
                    case FormatType.LatersOnly:
                        {
                            entry1.Visibility = true;
                            RegexPattern = _LatersOnlyRegexPattern; ;
                            _match = Regex.Match(entry1.Text, RegexPattern);
                            this.entry1.Xalign = 0;
                            break;
                        }
                    case FormatType.NumbersAndLaters:
                        {
                            entry1.Visibility = true;
                            RegexPattern = _NumbersAndLatersRegexPattern; ;
                            _match = Regex.Match(entry1.Text, RegexPattern);
                            this.entry1.Xalign = 0;
                            break;
                        }
                    // Email only selects its pattern; visibility is restored so text hidden by an
                    // earlier PassWord setting shows again.
                    case FormatType.Email:
                        {
                            entry1.Visibility = true;
                            RegexPattern = _emailRegexPattern; ;
                            break;
                        }
                    // Any value outside the listed cases is stored as All, and _match is cleared
                    // because All validates without a pattern.
                    default:
                        {
                            _Formatation = FormatType.All;
                            entry1.Visibility = true;
                            _match = null;
                            this.entry1.Xalign = 0;
                            break;
                        }
                }
            }
        }
        public int MaxCharacters
        {
            get { return entry1.MaxLength; }
            // Passed straight to the GTK entry, where 0 means no limit.
            set { entry1.MaxLength = value; }
        }
        public string Text
        {
            get { return entry1.Text; }
            // Setting different text raises the entry's Changed signal, so validation and
            // XDctrTextChange follow.
            set { entry1.Text = value; }
        }
        public bool IsValid
        {
            get { return _isValid; }
        }
        public bool ShowValidationsIcon
        {
            get { return _showValidationIcon; }
            set
            {
                try
                {
                    // TextValidator runs before packing so the icon shows the current text's
                    // status at once; the entry request drops by 20 from its current allocated
                    // width to leave room, so a 200-wide entry asks for 180.
                    if (value && !_showValidationIcon)
                    {
                        TextValidator();
                        hbox1.PackEnd(ImageFlag);
                        entry1.WidthRequest = entry1.Allocation.Width - 20;
                    }
                    else if (!value && _showValidationIcon)
                    {
                        // Removing reverses the packing and gives the 20 back to the entry,
                        // counted from its current allocation.
                        hbox1.Remove(ImageFlag);
                        entry1.WidthRequest = entry1.Allocation.Width + 20;
                        _showValidationIcon = value;
                    }
                    _showValidationIcon = value;
                    // Needed so a newly packed icon becomes visible.
                    this.ShowAll();
                }
                catch (Exception ex)
                {
                    // Errors are written to the console and not rethrown.
                    Console.WriteLine(ex);
                }
            }
        }
        bool _desabled = true;
        public bool  Desabled {
            get { return this._desabled; }
            // The setter is what syncs the entry: true makes it insensitive and false makes it
            // sensitive.
            set { this._desabled = value; this.entry1.Sensitive = !this._desabled; }
        }
        /// <summary>
        /// Caso o formato seja All é possivel validar o nulo dos textos. 
        /// O atributo aceptNull se for do tipo all, indica se é aceite strings vazias
        /// </summary>
        public bool AceptNull
        {
            get { return _aceptNull; }
            set
            {
                _aceptNull = value;
                // With empty text the status comes from the flag alone, for every format and not
                // only All; non-empty text is checked by TextValidator.
                if (entry1.Text.Length == 0)
                {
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
                else
                    TextValidator();
            }
        }
        /// <summary>
        /// Tamanho da letra presente na TextBox
        /// </summary>
        public int FontSize
        {
            get { return _fontSize; }

            set
            {
                // 0 falls back to 8; the size is appended to the family name, so 12 gives the
                // Pango description "Arial 12".
                if (value == 0)
                    _fontSize = 8;
                else _fontSize = value;

                entry1.ModifyFont(Pango.FontDescription.FromString("Arial " + _fontSize));
            }
        }
        /// <summary>
        /// Cor de Fundo da TextBox
        /// </summary>
        public Gdk.Color Color
        {
            get { return _entryColor; }
            set
            {
                _entryColor = value;
                // Applied only to the state the entry is in at this moment; the other states keep
                // the theme color.
                entry1.ModifyBase(entry1.State, _entryColor);
            }
        }
        /// <summary>
        /// Cor da Letra
        /// </summary>
        public Gdk.Color FontColor
        {
            get { return _fontColor; }
            set
            {
                _fontColor = value;
                // Same rule as Color: only the entry's current state gets the new text color.
                entry1.ModifyText(entry1.State, _fontColor);
            }
        }
        /// <summary>
        /// Altura Presente na caixa de Texto
        /// </summary>
        public int Height
        {
            get { return _height; }

            set
            {
                // 0 falls back to 23, which is then requested as the entry height.
                if (value == 0)
                    _height = 23;
                else _height = value;

                entry1.HeightRequest = _height;
            }
        }
        /// <summary>
        /// Largura presenta na caixa de texto
        /// </summary>
        public int Width
        {
            get { return entry1.WidthRequest; }

            set
            {
                // 0 falls back to 100; the getter returns whatever width was last requested,
                // including one set by ShowValidationsIcon or SetDimentions.
                entry1.WidthRequest = ((value == 0) ? 100 : value);
            }
        }
        #endregion

        #region Enumerators
        /// <summary>
        /// Numbering starts at 1, so default(FormatType) is 0, which is no member; CharVaidator
        /// rejects every character for it and the property setter maps it to All.
        /// </summary>
        public enum FormatType { LatersOnly = 1, NumbersAndLaters = 2, Email = 3, PassWord = 4, All = 5 };
        #endregion

        #region CustomEventHandler
        public delegate void TextChangeEventHandler(object sender, EventArgs e);
        /// <summary>
        /// Raised after TextValidator, so handlers already see the updated IsValid.
        /// </summary>
        public event TextChangeEventHandler XDctrTextChange;
        public delegate void TextInsertEventHandler(object o, Gtk.TextInsertedArgs e);
        /// <summary>
        /// Raised only for insertions CharVaidator accepted.
        /// </summary>
        public event TextInsertEventHandler XDctrTextInsert;
        #endregion


        public XDctrTextWT()
        {
            this.Build();
            this._Formatation = FormatType.All;
            // Build packs the icon, but it is taken out here so the layout matches
            // ShowValidationsIcon starting false; that property packs it back in.
            hbox1.Remove(ImageFlag);
        }
        protected void Build()
        {

            this.Name = "XRest.XDctrTextWT";
            // Container child XRest.XDctrTextWT.Gtk.Container+ContainerChild
            this.hbox1 = new Gtk.HBox();
            this.hbox1.Name = "hbox1";
            this.hbox1.Spacing = 3;
            // Container child hbox1.Gtk.Box+BoxChild
            this.entry1 = new Gtk.Entry();
            this.entry1.CanFocus = true;
            this.entry1.Name = "entry1";
            this.entry1.IsEditable = true;
            // Shown in place of each character while Visibility is false, as in the PassWord
            // format.
            this.entry1.InvisibleChar = '●';
            this.hbox1.Add(this.entry1);
            Gtk.Box.BoxChild w1 = ((Gtk.Box.BoxChild)(this.hbox1[this.entry1]));
            w1.Position = 0;

            // Container child hbox1.Gtk.Box+BoxChild

            this.ImageFlag = new Gtk.Image();
            this.ImageFlag.Name = "ImageFlag";
            this.hbox1.Add(this.ImageFlag);
            Gtk.Box.BoxChild w2 = ((Gtk.Box.BoxChild)(this.hbox1[this.ImageFlag]));
            w2.Position = 1;
            // The icon keeps its natural size and the entry takes the remaining width of the box.
            w2.Expand = false;
            w2.Fill = false;
            this.Add(this.hbox1);
            if ((this.Child != null))
            {
                this.Child.ShowAll();
            }
            // Hides the container itself while its children stay shown, so the control appears
            // once the caller shows it.
            this.Hide();
            // Changed drives validation and TextInserted drives the character filter; both stay
            // attached to entry1 for the life of the control.
            this.entry1.Changed += new System.EventHandler(this.OnEntry1Changed);
            this.entry1.TextInserted += new Gtk.TextInsertedHandler(this.OnEntry1TextInserted);
        }

        protected void OnEntry1TextInserted(object o, Gtk.TextInsertedArgs args)
        {
            // A rejected insertion is removed at once by deleting from one before the reported
            // position up to it, and XDctrTextInsert is not raised for it.
            if (!CharVaidator(this._Formatation, args.Text))
            {
                entry1.DeleteText(args.Position - 1, args.Position);
                return;
            }

            // Keeps the container and its children shown after each accepted insertion.
            ShowAll();

            if (XDctrTextInsert != null)
            {
                XDctrTextInsert(o, args);
            }
        }
        protected bool CharVaidator(FormatType ValType, string Text)
        {
            // Lowercasing affects letters only, so the symbol and digit lists below compare the
            // same either way.
            Text = Text.ToLower();
            switch (ValType)
            {
                case FormatType.Email:
                    {
                        // Each comparison is against the whole inserted string, so only a single
                        // inserted character equal to a listed symbol is rejected, while a pasted
                        // "a#" passes. Letters, digits and the characters @ . - _ are not listed,
                        // so they are accepted in this format.
                        if (Text.Equals(@"\") ||
                            Text.Equals("/") ||
                            Text.Equals("|") ||
                            Text.Equals("!") ||
                            Text.Equals("\"") ||
                            Text.Equals("#") ||
                            Text.Equals("£") ||
                            Text.Equals("$") ||
                            Text.Equals("§") ||
                            Text.Equals("%") ||
                            Text.Equals("€") ||
                            Text.Equals("&") ||
                            Text.Equals("(") ||
                            Text.Equals("{") ||
                            Text.Equals("[") ||
                            Text.Equals(")") ||
                            Text.Equals("]") ||
                            Text.Equals("}") ||
                            Text.Equals("=") ||
                            Text.Equals("?") ||
                            Text.Equals("'") ||
                             Text.Equals("»") ||
                            Text.Equals("«") ||
                            Text.Equals("<") ||
                            Text.Equals(">") ||
                            Text.Equals(",") ||
                            Text.Equals(";") ||
                            Text.Equals("*") ||
                            Text.Equals("+") ||
                            Text.Equals("~") ||
                            Text.Equals("^") ||
                            Text.Equals("`") ||
                            Text.Equals("´") ||

                            Text.Equals(":") ||
                            Text.Equals("º") ||
                            Text.Equals("ª"))
                            return false;
                        return true;
                    }

                case FormatType.LatersOnly:
                    {
                        // Digits and the listed symbols are rejected; the apostrophe and the space
                        // are not listed, so they are accepted along with letters.
                        if (Text.Equals("0") ||
                            Text.Equals("1") ||
                            Text.Equals("2") ||
                            Text.Equals("3") ||
                            Text.Equals("4") ||
                            Text.Equals("5") ||
                            Text.Equals("6") ||
                            Text.Equals("7") ||
                            Text.Equals("8") ||
                            Text.Equals("9") ||

                            Text.Equals(@"\") ||
                            Text.Equals("/") ||
                            Text.Equals("|") ||
                            Text.Equals("!") ||
                            Text.Equals("\"") ||
                            Text.Equals("@") ||
                            Text.Equals("£") ||
                            Text.Equals("$") ||
                            Text.Equals("§") ||
                            Text.Equals("%") ||
                            Text.Equals("€") ||
                            Text.Equals("&") ||
                            Text.Equals("(") ||
                            Text.Equals("{") ||
                            Text.Equals("[") ||
                            Text.Equals(")") ||
                            Text.Equals("]") ||
                            Text.Equals("}") ||
                            Text.Equals("=") ||
                            Text.Equals("?") ||
                             Text.Equals("»") ||
                            Text.Equals("«") ||
                            Text.Equals("<") ||
                            Text.Equals(">") ||
                            Text.Equals(",") ||
                            Text.Equals(";") ||
                            Text.Equals(".") ||
                            Text.Equals(":") ||
                            Text.Equals("-") ||
                            Text.Equals("_") ||
                             Text.Equals("º") ||
                            Text.Equals("ª") ||
                            Text.Equals("#") ||
                            Text.Equals("*") ||
                            Text.Equals("+") ||
                            Text.Equals("~") ||
                            Text.Equals("^") ||
                            Text.Equals("`") ||
                            Text.Equals("´"))

                            return false;
                        return true;
                    }

                case FormatType.NumbersAndLaters:
                    {
                        // Letters and digits pass, as does any character not listed, such as the
                        // space.
                        if (Text.Equals(@"\") ||
                            Text.Equals("/") ||
                            Text.Equals("|") ||
                            Text.Equals("!") ||
                            Text.Equals("\"") ||
                            Text.Equals("@") ||

                            Text.Equals("#") ||
                            Text.Equals("£") ||
                            Text.Equals("$") ||
                            Text.Equals("§") ||
                            Text.Equals("%") ||
                            Text.Equals("€") ||
                            Text.Equals("&") ||
                            Text.Equals("(") ||
                            Text.Equals("{") ||
                            Text.Equals("[") ||
                            Text.Equals(")") ||
                            Text.Equals("]") ||
                            Text.Equals("}") ||
                            Text.Equals("=") ||
                            Text.Equals("?") ||
                            Text.Equals("'") ||
                            Text.Equals("»") ||
                            Text.Equals("«") ||
                            Text.Equals("<") ||
                            Text.Equals(">") ||
                            Text.Equals(",") ||
                            Text.Equals(";") ||
                            Text.Equals(".") ||
                            Text.Equals(":") ||
                            Text.Equals("-") ||
                            Text.Equals("_") ||
                             Text.Equals("º") ||
                            Text.Equals("ª") ||
                            Text.Equals("*") ||
                            Text.Equals("+") ||
                            Text.Equals("~") ||
                            Text.Equals("^") ||
                            Text.Equals("`") ||
                            Text.Equals("´"))

                            return false;
                        return true;
                    }

                // PassWord and All accept every character; only values outside the enum fall to
                // the default rejection.
                case FormatType.PassWord:
                    return true;

                case FormatType.All:
                    return true;
                default: return false;
            }
        }

        protected void OnEntry1Changed(object sender, EventArgs e)
        {
            // Validation runs before the event so subscribers read the new IsValid.
            TextValidator();
            if (XDctrTextChange != null)
            {
                XDctrTextChange(sender, e);
            }
        }
        //Valida o texto a depender do tipo definido
        protected void TextValidator()
        {
            //Se o valor for todos, não é necessario uma expressao regular pois nao tem regras definidas
            if (_Formatation == FormatType.All)
            {
                // The All branch must stay ahead of the regex branch: RegexPattern stays null
                // until FormatationsType first assigns a non-All format, and Regex.Match throws on
                // a null pattern. Non-empty text is always valid here, and empty text follows
                // AceptNull.
                if (entry1.Text.Length == 0)
                {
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
                else
                {
                    ImageFlag.Pixbuf = _okImage;
                    _isValid = true;
                }
            }
            //Caso contrario compilar a expressao regular para saber se o texto actual satisfaz a regra definida
            else
            {
                // Uses the pattern chosen by FormatationsType; the icon image and IsValid are
                // always set together, so IsValid mirrors what the icon shows.
                _match = Regex.Match(entry1.Text, RegexPattern);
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
        }
        public void GetFocus()
        {
            entry1.GrabFocus();
        }
        /// <summary>
        /// Sets both requests as given, without the 0 fallbacks that Height and Width apply and
        /// without updating the stored height returned by the Height getter.
        /// </summary>
        public void SetDimentions(int height, int width)
        {
            entry1.WidthRequest = width;
            entry1.HeightRequest = height;
        }
    }
}
