/*
 * A GTK text entry that filters typed characters by a chosen format (free text, integer, decimal
 * or password) and reports every text change as an EditValueChanged event. The Format setter
 * stores the mode and sets the alignment. OnTextInsertedEvent then reads that mode on each
 * insertion: it normalises decimal separators, asks CharValidator whether the new character fits,
 * and deletes it if it does not. GetInteger and GetDecimal parse the current text on demand.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Gdk;
using Gtk;

namespace XRest
{
    [System.ComponentModel.ToolboxItem(true)]
    public class EntryXD : Entry, IEditorWidgetXD, IWidgetXD
    {
        /// <summary>
        /// Returns -1 when the text does not parse as an int, for example "" or "12a".
        /// </summary>
        public int GetInteger()
        {
            int value;
            if (int.TryParse(this.Text, out value))
            {
                return value;
            }
            return -1;
        }

        /// <summary>
        /// The success flag from TryGetDecimal is ignored, so the result is whatever that call
        /// leaves in the out value.
        /// </summary>
        public decimal GetDecimal()
        {
            decimal value;
            RalnoRa.Utils.StringUtils.TryGetDecimal(this.Text, out value);
            return value;
        }

        /// <summary>
        /// Because AlphaNumeric and Free have the same value as Text, any switch case on Text also
        /// matches them.
        /// </summary>
        public enum FormatType
        {
            Text, Integer, Decimal, Password,
            /// <summary>The text format, under the names the keyboard screens use.</summary>
            AlphaNumeric = Text, Free = Text
        }

        Gdk.Color _entryColor = new Gdk.Color(255, 255, 255);
        Gdk.Color _fontColor = new Gdk.Color(0, 0, 0);

        /// <summary>
        /// Taken once, from the current culture when the widget is built, for example "," under a
        /// German culture; input is rewritten to this separator.
        /// </summary>
        string _decimalSeparator = System.Globalization.NumberFormatInfo.CurrentInfo.CurrencyDecimalSeparator;

        private FormatType _Formatation;
        public FormatType Format
        {
            get { return _Formatation; }
            // Numeric formats are right-aligned (Xalign 1). Any value outside the four cases, such
            // as an out-of-range cast, is stored as Text and left-aligned.
            set
            {
                _Formatation = value;
                switch (_Formatation)
                {
                    case FormatType.Decimal:
                        this.Xalign = 1;
                        break;
                    case FormatType.Integer:
                        this.Xalign = 1;
                        break;
                    case FormatType.Password:
                        this.Xalign = 0;
                        break;
                    default:
                        _Formatation = FormatType.Text;
                        this.Xalign = 0;
                        break;
                }
            }
        }

        private int _fontSize;
        public int FontSize
        {
            get { return _fontSize; }
            // Zero is mapped to 8. Any other value, negative included, is used as given, so 12
            // builds the font string "Arial 12".
            set
            {
                if (value == 0)
                {
                    _fontSize = 8;
                }
                else
                {
                    _fontSize = value;
                }
                this.ModifyFont(Pango.FontDescription.FromString("Arial " + _fontSize.ToString()));
            }
        }

        public Gdk.Color BackgroundColor
        {
            get
            {
                return _entryColor;
            }
            set
            {
                _entryColor = value;
                // The colour is applied only for the widget's state at the moment of assignment;
                // other states keep the theme colour.
                this.ModifyBase(this.State, _entryColor);
            }
        }

        public Gdk.Color FontColor
        {
            get
            {
                return _fontColor;
            }
            set
            {
                _fontColor = value;
                this.ModifyText(this.State, _fontColor);
            }
        }

        private bool _acceptsNegativeSignal = false;
        public bool AcceptsNegativeSignal
        {
            get
            {
                return _acceptsNegativeSignal;
            }
            set
            {
                _acceptsNegativeSignal = value;
            }
        }

        /// <summary>
        /// Applies the default white base and black text, then hooks insertion filtering and change
        /// reporting. Changed fires for any text change, including the handler's own deletions and
        /// rewrites, so EditValueChanged sees the final text.
        /// </summary>
        public EntryXD()
        {
            this.HeightRequest = 25;
            this.TruncateMultiline = false;
            this.HasFrame = false;
            this.ModifyBase(this.State, _entryColor);
            this.ModifyText(this.State, _fontColor);
            this.TextInserted += this.OnTextInsertedEvent;
            this.Changed += (object sender, EventArgs e) =>
            {
                if(EditValueChanged != null)
                    this.EditValueChanged(this, new EditValueChangedEventArgs(this.Text, null));
            };
        }

        /// <summary>
        /// The handler treats the inserted character as already present in Text at index Position -
        /// 1, and removes it by deleting the range (Position - 1, Position).
        /// </summary>
        private void OnTextInsertedEvent(object o, TextInsertedArgs args)
        {
            try
            {
                string tmpSRT;
                // In Decimal mode, a "." or "," that is not the culture separator is replaced
                // everywhere by the separator: with ",", the text "3.5" becomes "3,5".
                if (!_decimalSeparator.Equals(".") && this.Text.Contains(".") && _Formatation == FormatType.Decimal)
                {
                    this.Text = this.Text.Replace(".", _decimalSeparator);
                }
                if (!_decimalSeparator.Equals(",") && this.Text.Contains(",") && _Formatation == FormatType.Decimal)
                {
                    this.Text = this.Text.Replace(",", _decimalSeparator);
                }
                if (!CharValidator(_Formatation, args.Text))
                {
                    this.DeleteText(args.Position - 1, args.Position);
                }
                else
                {
                    if (_Formatation == FormatType.Decimal)
                    {
                        // A second separator is rejected. With text "1,5" and "," typed at the
                        // end, Text is "1,5," and Position is 4; removing index 3 leaves "1,5",
                        // which already holds the separator, so the new one is deleted. A
                        // separator typed into an empty field turns the text into "0".
                        if (args.Text.Equals(".") || args.Text.Equals(","))
                        {
                            tmpSRT = this.Text;
                            tmpSRT = tmpSRT.Remove(args.Position - 1, 1);
                            if (tmpSRT.Contains(_decimalSeparator))
                            {
                                this.DeleteText(args.Position - 1, args.Position);
                            }
                            else
                            {
                                if (this.Text.Length == 1)
                                    this.Text = "0";
                            }
                        }
                        else if (args.Text == "-")
                        {
                            tmpSRT = this.Text;
                            tmpSRT = tmpSRT.Remove(args.Position - 1, 1);
                            // A minus sign is kept only if negatives are allowed, no other "-"
                            // exists, and it was typed as the first character (Position 1).
                            // Otherwise it is deleted.
                            if (tmpSRT.Contains("-") || !_acceptsNegativeSignal)
                            {
                                this.DeleteText(args.Position - 1, args.Position);
                            }
                            else if (args.Position != 1)
                            {
                                this.DeleteText(args.Position - 1, args.Position);
                            }
                        }
                    }
                    // Same minus-sign rule as the decimal branch, applied to Integer mode.
                    if (_Formatation == FormatType.Integer && args.Text == "-")
                    {
                        tmpSRT = this.Text;
                        tmpSRT = tmpSRT.Remove(args.Position - 1, 1);
                        if (tmpSRT.Contains("-") || !_acceptsNegativeSignal)
                        {
                            this.DeleteText(args.Position - 1, args.Position);
                        }
                        else if (args.Position != 1)
                        {
                            this.DeleteText(args.Position - 1, args.Position);
                        }
                    }
                    // Moves the cursor to the end of the text after a valid insertion.
                    this.Position = -1;
                    this.ShowAll();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Checks only the first character of the inserted text. Password accepts every character;
        /// any format not listed rejects every character.
        /// </summary>
        private bool CharValidator(FormatType ValType, string Text)
        {
            Text = Text.ToLower();
            switch (ValType)
            {
                case FormatType.Integer:
                    if (!string.IsNullOrEmpty(Text) && (char.IsNumber(Text, 0) || Text == "-"))
                    {
                        return true;
                    }
                    return false;
                case FormatType.Decimal:
                    if (!string.IsNullOrEmpty(Text) && (char.IsNumber(Text, 0) ||Text == "-" || Text == "." || Text == ","))
                    {
                        return true;
                    }
                    return false;
                case FormatType.Password:
                case FormatType.Text:
                    return true;
                default:
                    return false;
            }
        }

        #region IEditorWidgetXD implementation

        public event EventHandler<EditValueChangedEventArgs> EditValueChanged;

        /// <summary>
        /// Reads and writes Text directly. A null value clears the field. Setting a value raises
        /// Changed, and so EditValueChanged.
        /// </summary>
        public object EditValue
        {
            get
            {
                return Text;
            }
            set
            {
                if (value != null)
                    Text = value.ToString();
                else Text = string.Empty;
            }
        }

        /// <summary>
        /// Maps enabled state onto GTK sensitivity, so a disabled entry takes no input.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                return this.Sensitive;
            }
            set
            {
                this.Sensitive = value;
            }
        }

        public Gtk.Widget GetWidget()
        {
            return this;
        }

        #endregion

        #region IWidgetXD implementation

        /// <summary>
        /// Stored for callers; nothing in this class invokes it.
        /// </summary>
        public Func<object, bool> Validate
        {
            get;
            set;
        }

        /// <summary>
        /// Explicit interface members forward to the base Gtk widget properties, so interface
        /// callers and direct callers see the same values.
        /// </summary>
        string IWidgetXD.Name
        {
            get
            {
                return base.Name;
            }
            set
            {
                base.Name = value;
            }
        }

        int IWidgetXD.WidthRequest
        {
            get
            {
                return base.WidthRequest;
            }
            set
            {
                base.WidthRequest = value;
            }
        }

        int IWidgetXD.HeightRequest
        {
            get
            {
                return base.HeightRequest;
            }
            set
            {
                base.HeightRequest = value;
            }
        }

        #endregion
    }
}
