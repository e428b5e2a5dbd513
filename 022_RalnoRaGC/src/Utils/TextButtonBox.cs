/*
 * A DevExpress ButtonEdit that builds its own buttons when its template is applied: an optional
 * spin pair, a first button that is always present, and optional second and third buttons, each
 * raising its own bubbling routed event. Under a numeric mask, text can be range-checked against
 * MinValue and MaxValue: OnTextChanged records the last in-range text in _oldText, and losing
 * focus or pressing Enter puts that text back and pushes it to the binding. Control+Enter raises
 * the first button's event carrying the text, while plain Enter raises it on empty or zero text
 * and otherwise moves focus on. The first button's click stamps the command parameter before
 * raising its event and clears it afterwards.
 */
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Helpers;
using DevExpress.Xpf.Editors.Settings;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace RalnoRa.GC.Utils
{
    public class TextButtonBox : ButtonEdit
    {

        #region Propriedades

        /// <summary>
        /// Limits take effect only when set through the CLR setters below, which raise the
        /// _hasMinValue and _hasMaxValue flags; XAML and bindings call SetValue directly, so the
        /// flags stay false for them.
        /// </summary>
        public static DependencyProperty MinValueProperty = DependencyProperty.Register("MinValue", typeof(int), typeof(TextButtonBox));
        public static DependencyProperty MaxValueProperty = DependencyProperty.Register("MaxValue", typeof(int), typeof(TextButtonBox));

        /// <summary>
        /// Glyph for each button: None becomes Search, and User with an image shows that image
        /// instead.
        /// </summary>
        public static DependencyProperty GlyphKindProperty = DependencyProperty.Register("GlyphKind", typeof(GlyphKind), typeof(TextButtonBox));
        public static DependencyProperty GlyphKind2Property = DependencyProperty.Register("GlyphKind2", typeof(GlyphKind), typeof(TextButtonBox));
        public static DependencyProperty GlyphKind3Property = DependencyProperty.Register("GlyphKind3", typeof(GlyphKind), typeof(TextButtonBox));

        public static DependencyProperty ImgButtonSourceProperty = DependencyProperty.Register("ImgButtonSource", typeof(System.Windows.Media.ImageSource), typeof(TextButtonBox));
        public static DependencyProperty ImgButton2SourceProperty = DependencyProperty.Register("ImgButton2Source", typeof(System.Windows.Media.ImageSource), typeof(TextButtonBox));
        public static DependencyProperty ImgButton3SourceProperty = DependencyProperty.Register("ImgButton3Source", typeof(System.Windows.Media.ImageSource), typeof(TextButtonBox));

        /// <summary>
        /// These flags are read only in OnApplyTemplate, so changing them later does not rebuild
        /// the buttons until the template is applied again.
        /// </summary>
        public static DependencyProperty HasUpDownButtonsProperty = DependencyProperty.Register("HasUpDownButtons", typeof(bool), typeof(TextButtonBox));
        public static DependencyProperty HasButton2Property = DependencyProperty.Register("HasButton2", typeof(bool), typeof(TextButtonBox));
        public static DependencyProperty HasButton3Property = DependencyProperty.Register("HasButton3", typeof(bool), typeof(TextButtonBox));

        /// <summary>
        /// Default false, meaning Enter is acted on in OnPreviewKeyDown.
        /// </summary>
        public static DependencyProperty IgnoreEnterKeyProperty = DependencyProperty.Register("IgnoreEnterKey", typeof(bool), typeof(TextButtonBoxSearch), new PropertyMetadata(false));

        /// <summary>
        /// Bubbling events raised through RouteEvent by the button handlers and key handling;
        /// handlers attach through the event accessors further down.
        /// </summary>
        public static readonly RoutedEvent EventButtonClickProperty = EventManager.RegisterRoutedEvent("EventButtonClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TextButtonBox));
        public static readonly RoutedEvent EventButton2ClickProperty = EventManager.RegisterRoutedEvent("EventButton2Click", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TextButtonBox));
        public static readonly RoutedEvent EventButton3ClickProperty = EventManager.RegisterRoutedEvent("EventButton3Click", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TextButtonBox));
        public static readonly RoutedEvent OnTextChangeProperty = EventManager.RegisterRoutedEvent("OnTextChange", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TextButtonBox));

        /// <summary>
        /// Set only by the MinValue and MaxValue setters and never reset, so a limit stays active
        /// once set.
        /// </summary>
        private bool _hasMinValue = false, _hasMaxValue = false;

        #endregion



        #region CustomBasedButtons

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // A new collection replaces any buttons given in markup or by the base, so the set is
            // rebuilt from the flags on every template application, in the order spin pair, first,
            // second, third.
            base.Buttons = new ButtonInfoCollection();
            if (HasUpDownButtons)
            {
                base.Buttons.Add(UpDownButtons());
            }
            
            // The first button is added even when no glyph or image was given.
            base.Buttons.Add(BasicButton(1, GlyphKind, ImgButtonSource));

            if (HasButton2)
            {
                base.Buttons.Add(BasicButton(2, GlyphKind2, ImgButton2Source));
            }

            if (HasButton3)
            {
                base.Buttons.Add(BasicButton(3, GlyphKind3, ImgButton3Source));
            }

            if (base.MaskType == MaskType.Numeric)
            {
                // Numeric masks right-align the text.
                this.HorizontalContentAlignment = HorizontalAlignment.Right;
            }

            // Pairs with OnPreviewKeyDown, which acts on Return under the same condition.
            if (IgnoreEnterKey == false)
            {
                ShortcutKeyManager.SetIgnoreReturn(this, true);
            }
        }

        /// <summary>
        /// Builds one button and wires its Click to the handler for buttonNumber 1, 2 or 3; any
        /// other number gets no handler. Every button is named "button".
        /// </summary>
        private ButtonInfo BasicButton(int buttonNumber, GlyphKind glyphKind, ImageSource imgButtonSource)
        {
            ButtonInfo b1 = new ButtonInfo() { Name = "button" };
            if (buttonNumber == 1)
            {
                b1.Click += new System.Windows.RoutedEventHandler(Button_Click);
            }else if(buttonNumber == 2)
            {
                b1.Click += new System.Windows.RoutedEventHandler(Button2_Click);
            }else if(buttonNumber == 3)
            {
                b1.Click += new System.Windows.RoutedEventHandler(Button3_Click);
            }

            // None falls back to Search; User with an image shows a 10 by 12 image as content,
            // while User without an image keeps the User glyph and no content.
            if(glyphKind == GlyphKind.None)
            {
                glyphKind = GlyphKind.Search;
            }else if(glyphKind == GlyphKind.User && imgButtonSource != null)
            {
                b1.Content = new Image() { Source = imgButtonSource, Width = 10, Height = 12 };
            }

            b1.GlyphKind = glyphKind;

            return b1;
        }

        /// <summary>
        /// Spin pair whose up and down clicks add or subtract one from integer text.
        /// </summary>
        private SpinButtonInfo UpDownButtons()
        {
            SpinButtonInfo sb = new SpinButtonInfo();

            sb.SpinUpClick += Button_Click_Up;
            sb.SpinDownClick += Button_Click_Down;

            return sb;
        }

        #endregion




        #region Custom Events

        /// <summary>
        /// On losing focus, text that differs from the last in-range value is reverted and pushed
        /// to the binding source. _oldText stays null until a first in-range value is typed, so
        /// nothing is reverted before then. base.OnLostFocus is called afterwards.
        /// </summary>
        protected override void OnLostFocus(RoutedEventArgs e)
        {
            
            if (!string.IsNullOrEmpty(this.Text) && _oldText != null)
            {
                if(this.Text != _oldText)
                {
                    this.Text = _oldText;

                    // Pushes the restored text to the bound source at once instead of waiting for
                    // the binding's own update trigger.
                    var oBin = this.GetBindingExpression(TextEditBase.TextProperty);

                    if (oBin != null)
                        oBin.UpdateSource();
                }
            }

            base.OnLostFocus(e);
        }

        /// <summary>
        /// Last numeric text within the set limits; null until one is typed and never cleared. E.g.
        /// with MaxValue 10, typing 5 then 50 leaves "5" here.
        /// </summary>
        protected string _oldText = null;

        /// <summary>
        /// OnTextChange is raised before the base handling, so its handlers run before the range
        /// check records anything.
        /// </summary>
        protected override void OnTextChanged(string oldText, string text)
        {
            if(OnTextChangeProperty != null)
            {
                RouteEvent(OnTextChangeProperty, this);
            }

            base.OnTextChanged(oldText, text);

            if(this.MaskType == MaskType.Numeric)
            {
                if(_hasMinValue || _hasMaxValue)
                {
                    bool valido = true;

                    int inum;

                    // Text that does not parse as an int, such as decimals or group separators,
                    // leaves _oldText as it was.
                    if (int.TryParse(text, out inum))
                    {
                        // E.g. MinValue 1 and MaxValue 10: "7" is recorded, while "0" and "11" are
                        // not and will be reverted to "7" on Enter or focus loss.
                        if(_hasMinValue && inum < MinValue)
                        {
                            valido = false;
                        }

                        if(_hasMaxValue && inum > MaxValue)
                        {
                            valido = false;
                        }

                        if(valido)
                        {
                            _oldText = text;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Setting this marks the lower limit active; the getter returns 0 until a value is set.
        /// </summary>
        public int MinValue
        {
            set
            {
                _hasMinValue = true;
                SetValue(MinValueProperty, value);
            }
            get
            {
                return (int)GetValue(MinValueProperty);
            }
        }


        /// <summary>
        /// Setting this marks the upper limit active; the getter returns 0 until a value is set.
        /// </summary>
        public int MaxValue
        {
            set
            {
                _hasMaxValue = true;
                SetValue(MaxValueProperty, value);
            }
            get
            {
                return (int)GetValue(MaxValueProperty);
            }
        }

        /// <summary>
        /// The unnumbered glyph and image properties are for the first button; the 2 and 3 variants
        /// are for the optional buttons.
        /// </summary>
        public GlyphKind GlyphKind
        {
            get
            {
                return (GlyphKind)GetValue(GlyphKindProperty);
            }
            set
            {
                SetValue(GlyphKindProperty, value);
            }
        }

        public GlyphKind GlyphKind2
        {
            get
            {
                return (GlyphKind)GetValue(GlyphKind2Property);
            }
            set
            {
                SetValue(GlyphKind2Property, value);
            }
        }

        public GlyphKind GlyphKind3
        {
            get
            {
                return (GlyphKind)GetValue(GlyphKind3Property);
            }
            set
            {
                SetValue(GlyphKind3Property, value);
            }
        }

        public System.Windows.Media.ImageSource ImgButtonSource
        {
            get
            {
                return (System.Windows.Media.ImageSource)GetValue(ImgButtonSourceProperty);
            }
            set
            {
                SetValue(ImgButtonSourceProperty, value);
            }
        }


        public System.Windows.Media.ImageSource ImgButton2Source
        {
            get
            {
                return (System.Windows.Media.ImageSource)GetValue(ImgButton2SourceProperty);
            }
            set
            {
                SetValue(ImgButton2SourceProperty, value);
            }
        }

        public System.Windows.Media.ImageSource ImgButton3Source
        {
            get
            {
                return (System.Windows.Media.ImageSource)GetValue(ImgButton3SourceProperty);
            }
            set
            {
                SetValue(ImgButton3SourceProperty, value);
            }
        }

        /// <summary>
        /// When true, OnApplyTemplate puts the spin pair ahead of the other buttons.
        /// </summary>
        public bool HasUpDownButtons
        {
            get
            {
                return (bool)GetValue(HasUpDownButtonsProperty);
            }
            set
            {
                SetValue(HasUpDownButtonsProperty, value);
            }
        }

        public bool HasButton2
        {
            get
            {
                return (bool)GetValue(HasButton2Property);
            }
            set
            {
                SetValue(HasButton2Property, value);
            }
        }

        public bool HasButton3
        {
            get
            {
                return (bool)GetValue(HasButton3Property);
            }
            set
            {
                SetValue(HasButton3Property, value);
            }
        }

        public bool IgnoreEnterKey
        {
            get
            {
                return (bool)GetValue(IgnoreEnterKeyProperty);
            }
            set
            {
                SetValue(IgnoreEnterKeyProperty, value);
            }
        }

        /// <summary>
        /// Set the below event listener to the event you want it to catch
        /// </summary>
        /// <summary>The first button's click, under the name the move buttons' markup gives it (FavoritesConfigView, XDRetailCommandsConfigView).</summary>
        public event RoutedEventHandler Click
        {
            add { AddHandler(EventButtonClickProperty, value); }
            remove { RemoveHandler(EventButtonClickProperty, value); }
        }

        /// <summary>What the markup shows on the button (the move buttons' arrows).</summary>
        public object Content { get; set; }

        /// <summary>
        /// Click and this event share one routed event, so a handler added through either runs on
        /// first-button clicks, Control+Enter and Enter on empty text.
        /// </summary>
        public event RoutedEventHandler EventButtonClick
        {
            add
            {
                AddHandler(EventButtonClickProperty, value);
            }
            remove
            {
                RemoveHandler(EventButtonClickProperty, value);
            }
        }

        public event RoutedEventHandler EventButton2Click
        {
            add
            {
                AddHandler(EventButton2ClickProperty, value);
            }
            remove
            {
                RemoveHandler(EventButton2ClickProperty, value);
            }
        }

        public event RoutedEventHandler EventButton3Click
        {
            add
            {
                AddHandler(EventButton3ClickProperty, value);
            }
            remove
            {
                RemoveHandler(EventButton3ClickProperty, value);
            }
        }


        /// <summary>
        /// Raised on every text change, whether or not the text passes the range check.
        /// </summary>
        public event System.Windows.RoutedEventHandler OnTextChange
        {
            add
            {
                this.AddHandler(OnTextChangeProperty, value);
            }
            remove
            {
                this.RemoveHandler(OnTextChangeProperty, value);
            }
        }

        #endregion



        #region TextBoxScripts
       
        /// <summary>
        /// Control+Enter raises the first-button event with the current text as the event's Source,
        /// even when IgnoreEnterKey is true. Plain Enter, unless ignored, raises it with no source
        /// when the text is empty or "0" under a numeric mask, and otherwise calls Utils.FocusNext.
        /// Neither path marks the key handled.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return && Keyboard.Modifiers == ModifierKeys.Control)
            {
                RouteEvent(TextButtonBox.EventButtonClickProperty, this.Text);
                return;
            }
            if (e.Key == System.Windows.Input.Key.Return && IgnoreEnterKey == false)
            {
                if (string.IsNullOrEmpty(this.Text) || (this.Text == "0" && this.MaskType == MaskType.Numeric))
                {
                    RouteEvent(TextButtonBox.EventButtonClickProperty);
                    return;
                }
                else
                {
                    Utils.FocusNext();
                }
            }
        }

        /// <summary>
        /// On Enter, text that differs from the last in-range value is replaced by it, pushed to
        /// the source and the key is marked handled; other keys, and text that matches, are left as
        /// they are.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
               if (!string.IsNullOrEmpty(this.Text) && _oldText != null && this.Text != _oldText)
               {
                            this.Text = _oldText;

                            var oBin = this.GetBindingExpression(TextEditBase.TextProperty);

                            if (oBin != null)
                                oBin.UpdateSource();

                            e.Handled = true;
               }
            }   
        }
       
        /// <summary>
        /// Adds one to integer text and pushes it to the source, e.g. "41" becomes "42"; empty or
        /// non-integer text is left alone. No limit is checked here, so OnTextChanged decides
        /// whether the new text becomes _oldText.
        /// </summary>
        private void Button_Click_Up(Object sender, RoutedEventArgs e)
        {
            try
            {
                int num;
                if (!string.IsNullOrEmpty(this.Text) && int.TryParse(this.Text, out num))
                {
                    this.Text = (num + 1).ToString();

                    var oBin = this.GetBindingExpression(TextEditBase.TextProperty);

                    if (oBin != null)
                        oBin.UpdateSource();
                }
            }
            catch(Exception ex)
            {

            }
        }

        /// <summary>
        /// Mirror of the up handler, subtracting one, e.g. "0" becomes "-1"; any failure is
        /// swallowed.
        /// </summary>
        private void Button_Click_Down(Object sender, RoutedEventArgs e)
        {
            try
            {
                int num;
                if (!string.IsNullOrEmpty(this.Text) && int.TryParse(this.Text, out num))
                {
                    this.Text = (num - 1).ToString();

                    var oBin = this.GetBindingExpression(TextEditBase.TextProperty);

                    if (oBin != null)
                        oBin.UpdateSource();
                }
            }
            catch(Exception ex)
            {

            }
        }


        #endregion

        


        #region ButtonScripts

        /// <summary>
        /// Marks the command parameter with ExtraData false before raising the first-button event,
        /// creating one from the bound CommandWrapper's CommandId when none is set, and sets
        /// ExtraData to null once handlers return. Raises from the Enter keys skip this, so only
        /// clicks carry ExtraData false.
        /// </summary>
        private void Button_Click(Object sender, RoutedEventArgs e)
        {
            RalnoRa.Framework.CommandParameter command = base.GetValue(CommandExecuter.CommandParameterProperty) as RalnoRa.Framework.CommandParameter;
            if(command == null)
            {
                var oCommand = base.GetValue(CommandExecuter.CommandProperty);
                if(oCommand != null && oCommand is CommandWrapper)
                {
                    CommandWrapper comm = (CommandWrapper)oCommand;
                    if (!string.IsNullOrEmpty(comm.CommandId))
                    {
                        // Nothing is created when the wrapper has no CommandId, and the event is
                        // then raised without a parameter.
                        command = new RalnoRa.Framework.CommandParameter("") { CommandId = comm.CommandId, ExtraData = false };
                    }
                }
            }
            else
            {
                command.ExtraData = false;
            }

            if (command != null)
            {
                // Stored so handlers reading CommandParameterProperty see the marked parameter,
                // including a newly created one.
                SetValue(RalnoRa.GC.Utils.CommandExecuter.CommandParameterProperty, command);
            }

            RouteEvent(TextButtonBox.EventButtonClickProperty);
            
            // The same object stays set with ExtraData null, so a created parameter is reused and
            // marked again on the next click.
            if (command != null)
            {
                command.ExtraData = null;
                SetValue(RalnoRa.GC.Utils.CommandExecuter.CommandParameterProperty, command);
            }
            
        }

        private void Button2_Click(Object sender, RoutedEventArgs e)
        {
            RouteEvent(TextButtonBox.EventButton2ClickProperty);
        }

        private void Button3_Click(Object sender, RoutedEventArgs e)
        {
            RouteEvent(TextButtonBox.EventButton3ClickProperty);
        }

        /// <summary>
        /// Raises the event from this control; a non-null obj becomes the event's Source, otherwise
        /// the source is this control.
        /// </summary>
        protected void RouteEvent(RoutedEvent RoutedEvent, object obj = null)
        {
            if (obj != null)
            {
                this.RaiseEvent(new RoutedEventArgs(RoutedEvent, obj));
            }else
            {
                this.RaiseEvent(new RoutedEventArgs(RoutedEvent));
            }
        }

        #endregion

    }
}
