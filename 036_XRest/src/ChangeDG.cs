/*
 * Modal cash-payment dialog that shows the amount due and takes the amount handed over from an
 * on-screen numeric pad, the physical keyboard or a pop-up keyboard, then works out the change and
 * an optional tip. The constructor builds the layout, prefills the amount received and runs Recalc
 * once. Every later input path (keypad buttons, key presses, the pop-up keyboard, the clear and
 * tip buttons) updates the entry text and then calls Recalc. Recalc parses that text back into
 * _delivered, validates it, enables or disables OK, and refreshes change and tip. Callers
 * construct the dialog and then call Run, which blocks until the window closes and returns change,
 * amount delivered, cancel flag and tip through out parameters. The suggested-tip feature depends
 * on global configuration that is read at several points, and the tip is also pushed to a shared
 * document controller and announced through a static event.
 */
using System;
using System.Globalization;
using Gdk;
using Gtk;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
    /// <summary>
    /// Each instance builds its own Dialog in the constructor and Run destroys that window, so an
    /// instance is used for a single Run.
    /// </summary>
    public class ChangeDG
    {
        #region Controls
        /// <summary>
        /// Pop-up keyboard created by Handle_KeyBordButtonClicked when Return is released with too
        /// small an amount; each time, a new one replaces the reference.
        /// </summary>
        private EmployeeKeyboardWT _keyB;
        /// <summary>
        /// The dialog itself; its stock VBox is removed and replaced by a Fixed with a painted
        /// background.
        /// </summary>
        private readonly Dialog _win;
        /// <summary>
        /// Row holding the left column of amounts and, packed at its end by BuildKeyboard, the
        /// numeric keypad; it must exist before BuildKeyboard runs.
        /// </summary>
        private readonly HBox _mainHBox;
        /// <summary>
        /// Shows the change after the tip is subtracted; OnButtonTipClicked reads it back as the
        /// upper bound for a tip.
        /// </summary>
        private readonly Entry _entryChange;
        /// <summary>
        /// Only created when the suggested-tip feature is on and null otherwise, which is why every
        /// write to it sits behind that same condition or a null check.
        /// </summary>
        private readonly Entry _entryTip;
        /// <summary>
        /// Amount handed over. It is insensitive, so its text is only ever set by code; Recalc
        /// parses it and writes the masked value back.
        /// </summary>
        private readonly XDctrNumbersWT _entryScreenDelivered;
        /// <summary>
        /// Its Sensitive state is the visible result of Recalc's validation.
        /// </summary>
        private readonly XDctrButtonWT _buttonOk;
        #endregion
        #region private
        /// <summary>
        /// Raw characters typed so far, with '.' as the decimal point. It is kept apart from the
        /// entry because Recalc rewrites the entry with the currency mask after every key, so the
        /// entry text cannot simply be appended to.
        /// </summary>
        private string _backedValueDelivered = "";
        /// <summary>
        /// Amount due, assigned near the end of the constructor and fixed afterwards.
        /// </summary>
        private readonly decimal _total;
        /// <summary>
        /// Absolute difference between the rounded total and the rounded amount delivered, tip not
        /// subtracted.
        /// </summary>
        private decimal _change;
        /// <summary>
        /// Last amount parsed from the entry; each TryGetDecimal call on the entry text overwrites
        /// it as a side effect.
        /// </summary>
        private decimal _delivered;
        /// <summary>
        /// Tip currently applied; it is subtracted from the shown change and returned by Run.
        /// </summary>
        private decimal _tipValue;
        /// <summary>
        /// Suggested tip from the configured percentage. Zero means Recalc leaves _tipValue alone;
        /// OnButtonTipClicked sets it to zero once the user picks a different tip.
        /// </summary>
        private decimal _defaultTipValue;
        /// <summary>
        /// Advance amount. When it is positive, two extra rows appear and the delivered amount must
        /// also be at least this value.
        /// </summary>
        private readonly decimal _nonFiscalAdvance;
        /// <summary>
        /// True until the first character of a new entry; that key press then clears the prefilled
        /// amount instead of appending to it.
        /// </summary>
        private bool _firstValue = true;
        /// <summary>
        /// Starts true and only a successful OK sets it false, so closing the window any other way
        /// reports a cancel.
        /// </summary>
        private bool _cancel = true;
        /// <summary>
        /// When false, the cancel button is not packed and Escape is swallowed by the key handler.
        /// </summary>
        private readonly bool _canCancel;
        /// <summary>
        /// Only Run consults it, to decide whether the returned change has the tip taken off.
        /// </summary>
        private readonly PaymentTypeBE _paymentType;
        #endregion

        /// <summary>
        /// Static, so subscribers hear tip changes from every instance; Recalc raises it with a
        /// null sender and null args when the suggested-tip feature is on.
        /// </summary>
        public static event EventHandler<EventArgs> TipValueChanged;

        #region constructor
        /// <summary>
        /// Sizes in scaled pixels. The height is readonly but still grows inside the constructor
        /// when an advance is shown.
        /// </summary>
        private readonly int _windowWidth = ViewUtils.scale(770);
        private readonly int _windowHeight = ViewUtils.scaleHeight(430);

        /// <summary>
        /// Builds the left column top to bottom, then the keypad, then the button row. _total is
        /// assigned only after all widgets exist, so the first Recalc sees both the total and
        /// _buttonOk.
        /// </summary>
        public ChangeDG(Gtk.Window parentWindow, PaymentTypeBE paymentType, decimal total, decimal nonFiscalAdvance, bool canCancel = true)
        {
            _paymentType = paymentType;
            _canCancel = canCancel;
            _nonFiscalAdvance = nonFiscalAdvance;
            if (_nonFiscalAdvance > 0)
            {
                // Two scaled 75-pixel bands of extra height make room for the advance row and the
                // total-without-advance row added below.
                _windowHeight += ViewUtils.scaleHeight(75) + ViewUtils.scaleHeight(75);
            }
            // Main win
            _win = new Dialog(Language.Translate(5061), parentWindow, DialogFlags.DestroyWithParent);
            _win.WidthRequest = _windowWidth;
            _win.HeightRequest = _windowHeight;
            _win.Decorated = false;
            _win.TypeHint = WindowTypeHint.Dnd;
            _win.WindowPosition = WindowPosition.Center;
            _win.TransientFor = parentWindow;
            // A window holds a single child, so the stock VBox is removed to make room for the
            // Fixed added next.
            _win.Remove(_win.VBox);

            //fondo
            var fixedM = new Fixed();
            // The background is painted to the same size as the window.
            SkinUtilsUI.Background.SetFixedBackgroundColor(fixedM, _windowWidth, _windowHeight);
            _win.Add(fixedM);

            // The VBox is given the full window size explicitly because it sits in a Fixed at
            // position 0,0.
            var mainVBox = new VBox(false, 6) { BorderWidth = (uint)ViewUtils.scaleHeight(15), WidthRequest = _windowWidth, HeightRequest = _windowHeight };
            fixedM.Put(mainVBox, 0, 0);
            _mainHBox = new HBox(false, 6);
            mainVBox.PackStart(_mainHBox, true, true, 0);
            var leftVbox = new VBox(false, 6);
            _mainHBox.PackStart(leftVbox, false, false, 0);
            var fTotalHbox = new HBox(false, 6);
            leftVbox.PackStart(fTotalHbox, false, false, 0);
            var fTotalLabel = new Label(Language.Translate(10202) + "\t")
            {
                WidthRequest = ViewUtils.scale(140),
                Xalign = 0f,
                CanFocus = false
            };
            fTotalLabel.ModifyFont(Pango.FontDescription.FromString("Arial " + ViewUtils.scaleHeight(50).ToString()));

            fTotalHbox.PackStart(fTotalLabel, false, false, 0);

            // The total is shown in a read-only Entry, and its insensitive colors are overridden
            // so it reads black on white instead of greyed out.
            var fTotalValue = new Entry
            {
                HeightRequest = ViewUtils.scaleHeight(70),
                WidthRequest = ViewUtils.scale(324),
                Sensitive = false
            };
            fTotalValue.ModifyFont(Pango.FontDescription.FromString("Arial " + ViewUtils.scaleHeight(50).ToString()));
            fTotalValue.ModifyBase(StateType.Insensitive, new Color(255, 255, 255));
            fTotalValue.ModifyText(StateType.Insensitive, new Color(0, 0, 0));
            fTotalValue.Xalign = 1;
            fTotalValue.CanFocus = false;
            fTotalValue.HasFrame = false;
            fTotalHbox.PackStart(fTotalValue, false, false, 0);


            // si hay tarjeta de regalo sumada al total, da mensaje de pago parcial con medio de pago
            if (_nonFiscalAdvance > 0)
            {
                var fGiftcard = new HBox(false, 6);
                leftVbox.PackStart(fGiftcard, false, false, 0);

                var fGiftcardLabel = new Label(Language.Translate(20140))
                {
                    WidthRequest = ViewUtils.scale(140),
                    HeightRequest = ViewUtils.scaleHeight(70),
                    Xalign = 0f
                };
                fGiftcardLabel.ModifyFg(StateType.Normal, new Color(0, 0, 0));
                fGiftcardLabel.ModifyFont(Pango.FontDescription.FromString("Arial " + ViewUtils.scaleHeight(20)));
                fGiftcard.PackStart(fGiftcardLabel, false, false, 0);

                // Read-only display of the advance, styled the same way as the total.
                var fGiftValue = new XDctrNumbersWT
                {
                    FormatationType = XDctrNumbersWT.FormatType.Decimal,
                    Width = ViewUtils.scale(324),
                    Height = ViewUtils.scaleHeight(70),
                    Sensitive = false,
                    FontSize = ViewUtils.scaleHeight(50),
                };
                fGiftValue.ModifyBase(StateType.Insensitive, new Color(255, 255, 255));
                fGiftValue.FontColor = new Color(0, 0, 0);
                fGiftValue.CanFocus = false;
                fGiftValue.HasFrame = false;
                // Formatted with the mask of the global currency; every amount on the dialog uses
                // this same pattern.
                fGiftValue.Text = String.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false) + "}", _nonFiscalAdvance);
                fGiftcard.PackStart(fGiftValue, false, false, 0);



                var fTotalWoGift = new HBox(false, 6);
                leftVbox.PackStart(fTotalWoGift, false, false, 0);

                var fTotalWoGiftLabel = new Label(Language.Translate(4351))
                {
                    WidthRequest = ViewUtils.scale(140),
                    HeightRequest = ViewUtils.scaleHeight(70),
                    Xalign = 0f
                };
                fTotalWoGiftLabel.ModifyFg(StateType.Normal, new Color(0, 0, 0));
                fTotalWoGiftLabel.ModifyFont(Pango.FontDescription.FromString("Arial " + ViewUtils.scaleHeight(20)));
                fTotalWoGift.PackStart(fTotalWoGiftLabel, false, false, 0);

                var fTotalWoGiftValue = new XDctrNumbersWT
                {
                    FormatationType = XDctrNumbersWT.FormatType.Decimal,
                    Width = ViewUtils.scale(324),
                    Height = ViewUtils.scaleHeight(70),
                    Sensitive = false,
                    FontSize = ViewUtils.scaleHeight(50),
                };
                fTotalWoGiftValue.ModifyBase(StateType.Insensitive, new Color(255, 255, 255));
                fTotalWoGiftValue.FontColor = new Color(0, 0, 0);
                fTotalWoGiftValue.CanFocus = false;
                fTotalWoGiftValue.HasFrame = false;
                // Total minus advance, floored at zero. A total of 10.00 with an advance of 15.00
                // shows 0.00; a total of 25.00 shows 10.00.
                fTotalWoGiftValue.Text = (total - _nonFiscalAdvance <= 0) ? String.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false) + "}", 0m) : 
                    String.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false) + "}", total - _nonFiscalAdvance);
                SkinUtilsUI.Font.SetLabelsFont(new Label[] { fGiftcardLabel , fTotalWoGiftLabel}, true, SkinUtilsUI.Font.FontSize.H1);
                fTotalWoGift.PackStart(fTotalWoGiftValue, false, false, 0);
            }

            var fImporteHbox = new HBox(false, 6);
            leftVbox.PackStart(fImporteHbox, false, false, 0);
            var fImporteLabel = new Label(Language.Translate(4350))
            {
                WidthRequest = ViewUtils.scale(140),
                Xalign = 0f
            };
            fImporteLabel.ModifyFont(Pango.FontDescription.FromString("Arial " + ViewUtils.scaleHeight(50).ToString()));
            fImporteLabel.CanFocus = false;
            fImporteHbox.PackStart(fImporteLabel, false, false, 0);

            _entryScreenDelivered = new XDctrNumbersWT();
            // Prefills the larger of total and advance, which is the smallest value that passes
            // both checks in Recalc. A total of 10.00 with an advance of 15.00 gives 15.00.
            if (_nonFiscalAdvance > total)
            {
                _entryScreenDelivered.Text = String.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false) + "}", _nonFiscalAdvance);
            } else
            {
                _entryScreenDelivered.Text = String.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false) + "}", total);
            }
            _entryScreenDelivered.FormatationType = XDctrNumbersWT.FormatType.Decimal;
            _entryScreenDelivered.Width = ViewUtils.scale(324);
            _entryScreenDelivered.Height = ViewUtils.scaleHeight(70);
            // Insensitive so it cannot be typed into directly; input arrives only through the
            // keypad, the key handlers and the pop-up keyboard.
            _entryScreenDelivered.Sensitive = false;
            _entryScreenDelivered.FontSize = ViewUtils.scaleHeight(50);
            _entryScreenDelivered.ModifyBase(StateType.Insensitive, new Color(255, 255, 255));
            _entryScreenDelivered.FontColor = new Color(0, 0, 0);
            _entryScreenDelivered.CanFocus = true;
            _entryScreenDelivered.GrabFocus();
            _entryScreenDelivered.HasFrame = false;
            fImporteHbox.PackStart(_entryScreenDelivered, false, false, 0);

            Gtk.Label tipLabel = null;
            // Tip layout: a tip row with its own button, then a change row with a clear button.
            // Recalc tests the same condition, which keeps _entryTip non-null whenever it is
            // written.
            if (GlobalVars.CanUseSuggestedTip && GlobalVars.GlobalXConfigBE.OtherConfigurations.SuggestedTipPercent > 0)
            {
                var fTipHbox = new HBox(false, 6);
                leftVbox.PackStart(fTipHbox, false, false, 0);
                tipLabel = new Label(Language.Translate(14300))
                {
                    WidthRequest = ViewUtils.scale(140),
                    Xalign = 0f
                };
                tipLabel.ModifyFont(Pango.FontDescription.FromString("Arial " + ViewUtils.scaleHeight(50).ToString()));
                tipLabel.CanFocus = false;
                fTipHbox.PackStart(tipLabel, false, false, 0);

                // Starts as the literal 0.00, and the first Recalc overwrites it with the masked
                // amount.
                _entryTip = new Entry("0.00")
                {
                    WidthRequest = ViewUtils.scale(250),
                    HeightRequest = ViewUtils.scaleHeight(70),
                    Xalign = 1f,
                    Sensitive = false
                };
                _entryTip.ModifyFont(Pango.FontDescription.FromString("Arial " + ViewUtils.scaleHeight(50).ToString()));
                _entryTip.ModifyText(StateType.Insensitive, new Color(0, 0, 0));
                _entryTip.ModifyBase(StateType.Normal, new Color(255, 100, 100));
                _entryTip.CanFocus = false;
                _entryTip.HasFrame = false;
                fTipHbox.PackStart(_entryTip, false, false, 0);

                // Tip button carries the same caption as the tip label and opens the tip prompt.
                var buttonClear = new XDctrButtonWT {Text = Language.Translate(14300), WidthRequest = ViewUtils.scale(68)};
                buttonClear.Clicked += OnButtonTipClicked;
                fTipHbox.PackStart(buttonClear, false, false, 0);

                var fVueltoHbox = new HBox(false, 6);
                leftVbox.PackStart(fVueltoHbox, false, false, 0);
                var lVuelto = new Label(Language.Translate(4253))
                {
                    WidthRequest = ViewUtils.scale(140),
                    Xalign = 0f
                };
                lVuelto.ModifyFg(StateType.Normal, new Color(0, 0, 0));
                lVuelto.ModifyFont(Pango.FontDescription.FromString("Arial " + ViewUtils.scaleHeight(50).ToString()));
                lVuelto.CanFocus = false;
                fVueltoHbox.PackStart(lVuelto, false, false, 0);

                _entryChange = new Entry("0.00")
                {
                    WidthRequest = ViewUtils.scale(250),
                    HeightRequest = ViewUtils.scaleHeight(70),
                    Xalign = 1f,
                    Sensitive = false
                };
                _entryChange.ModifyFont(Pango.FontDescription.FromString("Arial " + ViewUtils.scaleHeight(50).ToString()));
                _entryChange.ModifyText(StateType.Insensitive, new Color(0, 0, 0));
                _entryChange.ModifyBase(StateType.Normal, new Color(255, 100, 100));
                _entryChange.CanFocus = false;
                _entryChange.HasFrame = false;
                fVueltoHbox.PackStart(_entryChange, false, false, 0);

                // Clear resets the amount to the advance and the tip to zero.
                var buttonClear1 = new XDctrButtonWT {Text = Language.Translate(30), HeightRequest = ViewUtils.scaleHeight(68)};
                buttonClear1.Clicked += OnButtonClearClicked;
                fVueltoHbox.PackStart(buttonClear1, true, true, 0);
                SkinUtilsUI.Font.SetLabelsFont(new Label[] { lVuelto }, true, SkinUtilsUI.Font.FontSize.H1);
            }
            else
            {
                // Without the suggested tip there is no tip row. A blank Fixed as wide as the
                // label column aligns the clear button with the values, and the change row carries
                // the tip button instead.
                var fVueltoHbox = new HBox(false, 6);
                leftVbox.PackStart(fVueltoHbox, false, false, 0);
                
                var emptyFixed = new Fixed {WidthRequest = ViewUtils.scale(140), HeightRequest = ViewUtils.scaleHeight(70)};
                fVueltoHbox.PackStart(emptyFixed, false, false, 0);

                XDctrButtonWT buttonClear1 = new XDctrButtonWT(ButtonType.Large);
                buttonClear1.Text = Language.Translate(30);
                buttonClear1.WidthRequest = ViewUtils.scale(324);
                buttonClear1.HeightRequest = ViewUtils.scaleHeight(70);
                buttonClear1.Clicked += OnButtonClearClicked;
                fVueltoHbox.PackStart(buttonClear1, false, false, 0);

                var fVueltoHbox2 = new HBox(false, 6);
                leftVbox.PackStart(fVueltoHbox2, false, false, 0);
                // The change label reuses tipLabel, so the font call after the button row covers
                // it in both branches.
                tipLabel = new Label(Language.Translate(4253))
                {
                    WidthRequest = ViewUtils.scale(140),
                    Xalign = 0f
                };
                tipLabel.ModifyFg(StateType.Normal, new Color(0, 0, 0));
                tipLabel.ModifyFont(Pango.FontDescription.FromString("Arial " + ViewUtils.scaleHeight(50).ToString()));
                tipLabel.CanFocus = false;
                fVueltoHbox2.PackStart(tipLabel, false, false, 0);

                _entryChange = new Entry("0.00")
                {
                    WidthRequest = ViewUtils.scale(250),
                    HeightRequest = ViewUtils.scaleHeight(70),
                    Xalign = 1f,
                    Sensitive = false
                };
                _entryChange.ModifyFont(Pango.FontDescription.FromString("Arial " + ViewUtils.scaleHeight(50).ToString()));
                _entryChange.ModifyText(StateType.Insensitive, new Color(0, 0, 0));
                _entryChange.ModifyBase(StateType.Normal, new Color(255, 100, 100));
                _entryChange.CanFocus = false;
                _entryChange.HasFrame = false;
                fVueltoHbox2.PackStart(_entryChange, false, false, 0);

                var buttonClear = new XDctrButtonWT {Text = Language.Translate(14300), WidthRequest = ViewUtils.scale(68)};
                buttonClear.Clicked += OnButtonTipClicked;
                fVueltoHbox2.PackStart(buttonClear, false, false, 0);
            }


            // Keyboard
            BuildKeyboard();

            // Buttons
            var buttonHBox = new HBox(false, 6);
            buttonHBox.HeightRequest = ViewUtils.scaleHeight(70);
            mainVBox.PackEnd(buttonHBox, false, false, 0);

            // Created and wired in every case, but packed only when cancelling is allowed.
            var cancelButton = new XDctrButtonWT(ButtonType.Left);
            cancelButton.WidthRequest = ViewUtils.scale(140);
            cancelButton.Clicked += OnButtonCancelClicked;
            if (canCancel)
            {
                buttonHBox.PackStart(cancelButton, false, false, 0);
            }


            // OK expands to fill the rest of the button row.
            _buttonOk = new XDctrButtonWT(ButtonType.Right);
            _buttonOk.Clicked += Handle_okButtonClicked;
            _buttonOk.CanFocus = false;
            buttonHBox.PackEnd(_buttonOk, true, true, 0);

            // tipLabel is assigned in both branches above, so this array never holds a null.
            SkinUtilsUI.Font.SetLabelsFont(new Label[] { fTotalLabel, fImporteLabel, tipLabel }, true, SkinUtilsUI.Font.FontSize.H1);
            // Set here, after _buttonOk exists, because Recalc reads both; Recalc then validates
            // the prefilled amount and sets OK's initial state from it.
            _total = total;
            fTotalValue.Text = String.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false) + "}", _total);
            Recalc();

            // Calc tip.
            if (GlobalVars.CanUseSuggestedTip && GlobalVars.GlobalXConfigBE.OtherConfigurations.SuggestedTipPercent > 0)
            {
                var tempTotal = _total;

                // Suggested tip is the configured percentage of the total, rounded to the
                // currency's decimals: 12.40 at 10 percent gives 1.24. It is computed after the
                // first Recalc, so that Recalc still shows a zero tip and the default only takes
                // effect from the next recalculation.
                var defaultTipValue = Math.Round(tempTotal * GlobalVars.GlobalXConfigBE.OtherConfigurations.SuggestedTipPercent / 100, GlobalVars.GlobalActualCurrency.DecimalPlaces);
                _defaultTipValue = defaultTipValue;
            }

            // Ensures the first typed character replaces the prefilled amount.
            _firstValue = true;
            // Key press handles digits and clearing; key release handles Return.
            _win.KeyPressEvent += HandleWinKeyPressEvent;
            _win.KeyReleaseEvent += HandleWinKeyReleaseEvent;
            _win.GrabFocus();
            _win.ShowAll();
        }

        /// <summary>
        /// Resets to the opening state, except that the amount goes to the advance rather than the
        /// total. With no advance and a positive total that amount is 0.00, which Recalc marks red
        /// while keeping OK disabled until at least the total is typed. The suggested tip is
        /// recomputed because a manual tip may have zeroed it.
        /// </summary>
        protected void OnButtonClearClicked(XDctrButtonWT button)
        {
            _entryScreenDelivered.Text = String.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false) + "}", _nonFiscalAdvance);
            _entryChange.Text = String.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false) + "}", 0m);
            if (_entryTip != null)
            {
                _entryTip.Text = String.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false) + "}", 0m);
            }
            // The typing buffer is not emptied here; _firstValue makes the next key clear it.
            _firstValue = true;
            _tipValue = 0;

            if (GlobalVars.CanUseSuggestedTip && GlobalVars.GlobalXConfigBE.OtherConfigurations.SuggestedTipPercent > 0)
            {
                var tempTotal = _total;

                var defaultTipValue = Math.Round(tempTotal * GlobalVars.GlobalXConfigBE.OtherConfigurations.SuggestedTipPercent / 100, GlobalVars.GlobalActualCurrency.DecimalPlaces);
                _defaultTipValue = defaultTipValue;
            }
            Recalc();
        }

        /// <summary>
        /// Leaves _cancel true, so Run reports a cancel.
        /// </summary>
        protected void OnButtonCancelClicked(XDctrButtonWT button)
        {
            _cancel = true;
            _win.Destroy();
        }
        #endregion

        #region Events
        /// <summary>
        /// Sends digits and decimal separators to OnKeyboardClickEvent with the window as sender,
        /// so that method takes its key-press branch. Backspace and Delete clear the whole amount
        /// rather than one character.
        /// </summary>
        [GLib.ConnectBefore] // Handle this event before the child TextView gets it
        protected void HandleWinKeyPressEvent(object o, KeyPressEventArgs args)
        {
            var key = args.Event.Key;

            if (KeyboardMapper.IsNumber(key) || KeyboardMapper.GetCharFromKey(args.Event.KeyValue) == NumberFormatInfo.CurrentInfo.CurrencyDecimalSeparator
                || key == Gdk.Key.period)
            {
                OnKeyboardClickEvent(o, args);
                return;
            }

            if (key == Gdk.Key.BackSpace || key == Gdk.Key.Delete)
            {
                OnButtonClearClicked(null);
                return;
            }

            if(key == Gdk.Key.Escape && !_canCancel)
            {
                // Marking Escape handled stops it before the dialog's own Escape handling, so the
                // dialog cannot be dismissed that way when cancelling is not allowed.
                args.RetVal = true;
            }
        }

        private void HandleWinKeyReleaseEvent(object o, KeyReleaseEventArgs args)
        {
            // Return is handled on release. Because of the &&, _delivered is only re-parsed for
            // Return, and if the text does not parse nothing happens.
            if (args.Event.Key == Gdk.Key.Return && StringUtils.TryGetDecimal(_entryScreenDelivered.Text, out _delivered))
            {
                // Amounts are compared at two decimals. With a total of 12.40, a delivered 12.00
                // opens the pop-up keyboard to enter the amount, while 12.40 or more goes straight
                // to the OK handler, which still applies its own checks.
                if (Math.Round(_delivered, 2) < Math.Round(_total, 2))
                {
                    Handle_KeyBordButtonClicked(null);
                    return;
                }
                Handle_okButtonClicked(null);
            }
        }

        protected void Handle_KeyBordButtonClicked(object sender)
        {
            // The pop-up keyboard gets the amount caption, and its OK is handled by
            // HandleKeyBOnOKClickedEvent. It is made modal only off Unix platforms.
            _keyB = new EmployeeKeyboardWT(Language.Translate(4350), null);
            _keyB.OnOKClickedEvent += new EmployeeKeyboardWT.OnOKClicked(HandleKeyBOnOKClickedEvent);
            if (Environment.OSVersion.Platform != PlatformID.Unix)
            {
                _keyB.Modal = true;
            }
            _keyB.ShowAll();
        }
        #endregion
        

        #region Public
        /// <summary>
        /// Blocks in the dialog loop until the window closes, then copies the fields into the out
        /// parameters. If the window closed without a valid OK, cancel is true and the other values
        /// are those of the last Recalc.
        /// </summary>
        public void Run(out decimal change, out decimal totalDeliverd, out bool cancel, out decimal tipValue)
        {
            _win.ShowAll();

            _win.Run();
            _win.Destroy();
            totalDeliverd = _delivered;
            // change is the gross change, tip included, except in the case below.
            change = _change;
            cancel = _cancel;
            tipValue = _tipValue;

            // Only when ClientCountryCode is 55 and a payment type whose mechanism is not NU was
            // given is the tip taken off the returned change: change 7.60 with tip 1.24 returns
            // 6.36.
            if (SolroMex.ClientCountryCode == 55 && _paymentType != null && _paymentType.PaymentMechanism != "NU")
            {
                change = _change - _tipValue;
            }
        }
        #endregion


        #region Private Methods
        /// <summary>
        /// Final validation on OK, repeated because the text may have changed since the last
        /// Recalc. On success it closes the window and marks the result as accepted.
        /// </summary>
        protected void Handle_okButtonClicked(object sender)
        {
            if (!StringUtils.TryGetDecimal(_entryScreenDelivered.Text, out _delivered))
            {
                _entryScreenDelivered.Color = new Color(255, 100, 100);
                _entryScreenDelivered.GetFocus();

                return;
            }

            // The amount handed over may be less than neither the total nor the advance, as in
            // Recalc.
            if (_entryScreenDelivered.Text.Length == 0 || _delivered < Math.Round(_total, 2)
                || _delivered < Math.Round(_nonFiscalAdvance, 2, MidpointRounding.AwayFromZero))
            {
                _entryScreenDelivered.Color = new Color(255, 100, 100);
                _entryScreenDelivered.GetFocus();

                return;
            }

            // Restores the normal color before closing.
            _entryScreenDelivered.Color = new Color(255, 255, 255);
            _win.Destroy();

            // Run reads _cancel only after _win.Run has returned.
            _cancel = false;
        }

        /// <summary>
        /// Receives the pop-up keyboard's value. Zero or a negative value shows a warning and keeps
        /// the current amount.
        /// </summary>
        protected void HandleKeyBOnOKClickedEvent(double Value)
        {
            if (Value <= 0)
            {
                MessageDG.ShowExclamation(_win, Constant.ApplicationName, Language.Translate(5063));
                return;
            }

            // The value is converted and written to the entry with the mask, then Recalc reads it
            // again and repeats all checks.
            _delivered = StringUtils.StringToDecimal(Value);
            _entryScreenDelivered.Text = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false) + "}", _delivered);
            Recalc();
        }

        /// <summary>
        /// Single place that turns the entry text into the amount, checks it, and derives change
        /// and tip. Any failed check paints the entry red, disables OK and returns before change,
        /// tip and displays are touched, so these keep their previous values.
        /// </summary>
        private void Recalc()
        {
            if (!StringUtils.TryGetDecimal(_entryScreenDelivered.Text, out _delivered))
            {
                _entryScreenDelivered.Color = new Color(255, 100, 100);
                _entryScreenDelivered.GetFocus();
                _buttonOk.Sensitive = false;
                return;
            }
            // The amount must reach the total rounded to two decimals, midpoints away from zero.
            if (_entryScreenDelivered.Text.Length == 0 || _delivered < Math.Round(_total, 2, MidpointRounding.AwayFromZero))
            {
                _entryScreenDelivered.Color = new Color(255, 100, 100);
                _entryScreenDelivered.GetFocus();
                _buttonOk.Sensitive = false;
                return;
            }
            // It must also reach the advance: with a total of 10.00 and an advance of 15.00, an
            // amount of 12.00 fails here.
            if (_entryScreenDelivered.Text.Length == 0 || _delivered < Math.Round(_nonFiscalAdvance, 2, MidpointRounding.AwayFromZero))
            {
                _entryScreenDelivered.Color = new Color(255, 100, 100);
                _entryScreenDelivered.GetFocus();
                _buttonOk.Sensitive = false;
                return;
            }
            _buttonOk.Sensitive = true;
            _entryScreenDelivered.Color = new Color(255, 255, 255);
            // After the checks above the amount delivered is at least the total, so this is
            // normally delivered minus total: 20.00 against 12.40 gives 7.60.
            _change = Math.Abs((Math.Round(_total, GlobalVars.GlobalActualCurrency.DecimalPlaces, MidpointRounding.AwayFromZero)) - (Math.Round(_delivered, GlobalVars.GlobalActualCurrency.DecimalPlaces, MidpointRounding.AwayFromZero)));

            
            // A non-zero default decides the tip again on every recalculation and applies only if
            // it fits in the change. A default of 1.24 with change 7.60 gives a tip of 1.24; with
            // change 0.60 the tip drops to 0. A zero default keeps whatever tip was set manually.
            if (_defaultTipValue != 0)
            {
                if (_defaultTipValue <= _change)
                {
                    _tipValue = _defaultTipValue;
                }
                else
                {
                    _tipValue = 0;
                }
            }

            // Rewrites the typed text in masked form, which is why typing keeps its own buffer.
            _entryScreenDelivered.Text = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false) + "}", _delivered);
            // Same condition as the one that created _entryTip.
            if (GlobalVars.CanUseSuggestedTip && GlobalVars.GlobalXConfigBE.OtherConfigurations.SuggestedTipPercent > 0)
            {
                _entryTip.Text = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false) + "}", _tipValue);

                // Publishes the tip to the shared document controller before raising the event, so
                // listeners can read it there.
                ItemsSelectionWT.GetInstance().documentController.VirtualTotalTipValue = _tipValue;
                TipValueChanged?.Invoke(null, null);
            }
            // The shown change is net of tip: 7.60 minus 1.24 displays 6.36.
            _entryChange.Text = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false) + "}", (_change - _tipValue));
        }

        /// <summary>
        /// Builds a numeric pad laid out like a calculator: 7-8-9 in Row2Box, 4-5-6 in Row3Box,
        /// 1-2-3 in row4Box, and a wide 0 plus the point in Row5Box, with Row1Box left empty on
        /// top. Each key's Clicked goes to OnKeyboardClickEvent with the button as sender, and its
        /// Caracter is the text appended.
        /// </summary>
        private void BuildKeyboard()
        {
            String BaseImagePath = Constant.PathImageKeyboard;

            var alfaNumericVbox = new VBox(false, 6);

            var Row1Box = new HBox();
            var Row2Box = new HBox();
            var Row3Box = new HBox();
            var row4Box = new HBox();
            var Row5Box = new HBox();

            //016034 - row4Box - 1,2,3 Buttons
            var btn1 = new KeyBoardButton(30);

            btn1.ShowLabel = true;
            btn1.Path1 = BaseImagePath + "numbutton.png";
            btn1.Path2 = BaseImagePath + "numbutton.png";
            btn1.Caracter = "1";
            btn1.ShiftCaracter = "1";

            btn1.SetImage(btn1.Path1, ViewUtils.scale(70), ViewUtils.scaleHeight(70));

            // Both image paths are the same, so the swap on state change keeps the same picture.
            btn1.StateChanged += new StateChangedHandler(btn1.changeImage);
            btn1.SetSizeRequest(ViewUtils.scale(70), ViewUtils.scaleHeight(70));

            row4Box.PackStart(btn1, false, false, (uint)ViewUtils.scale(5));
            btn1.Clicked += new EventHandler(OnKeyboardClickEvent);

            var btn2 = new KeyBoardButton(30);

            btn2.ShowLabel = true;
            btn2.Path1 = BaseImagePath + "numbutton.png";
            btn2.Path2 = BaseImagePath + "numbutton.png";
            btn2.Caracter = "2";
            btn2.ShiftCaracter = "2";

            btn2.SetImage(btn2.Path1, ViewUtils.scale(70), ViewUtils.scaleHeight(70));

            btn2.StateChanged += new StateChangedHandler(btn2.changeImage);
            btn2.SetSizeRequest(ViewUtils.scale(70), ViewUtils.scaleHeight(70));

            row4Box.PackStart(btn2, false, false, (uint)ViewUtils.scale(5));
            btn2.Clicked += new EventHandler(OnKeyboardClickEvent);


            var btn3 = new KeyBoardButton(30);

            btn3.ShowLabel = true;
            btn3.Path1 = BaseImagePath + "numbutton.png";
            btn3.Path2 = BaseImagePath + "numbutton.png";
            btn3.Caracter = "3";
            btn3.ShiftCaracter = "3";

            btn3.SetImage(btn3.Path1, ViewUtils.scale(70), ViewUtils.scaleHeight(70));

            btn3.StateChanged += new StateChangedHandler(btn3.changeImage);
            btn3.SetSizeRequest(ViewUtils.scale(70), ViewUtils.scaleHeight(70));

            row4Box.PackStart(btn3, false, false, (uint)ViewUtils.scale(5));
            btn3.Clicked += new EventHandler(OnKeyboardClickEvent);



            //016034 - Row3Box - ButtonsHBox - 4,5,6 Buttons

            var btn4 = new KeyBoardButton(30);

            btn4.ShowLabel = true;
            btn4.Path1 = BaseImagePath + "numbutton.png";
            btn4.Path2 = BaseImagePath + "numbutton.png";
            btn4.Caracter = "4";
            btn4.ShiftCaracter = "4";

            btn4.SetImage(btn4.Path1, ViewUtils.scale(70), ViewUtils.scaleHeight(70));

            btn4.StateChanged += new StateChangedHandler(btn4.changeImage);

            btn4.SetSizeRequest(ViewUtils.scale(70), ViewUtils.scaleHeight(70));
            Row3Box.PackStart(btn4, false, false, (uint)ViewUtils.scale(5));
            btn4.Clicked += new EventHandler(OnKeyboardClickEvent);

            var btn5 = new KeyBoardButton(30);

            btn5.ShowLabel = true;
            btn5.Path1 = BaseImagePath + "numbutton.png";
            btn5.Path2 = BaseImagePath + "numbutton.png";
            btn5.Caracter = "5";
            btn5.ShiftCaracter = "5";

            btn5.SetImage(btn5.Path1, ViewUtils.scale(70), ViewUtils.scaleHeight(70));

            btn5.StateChanged += new StateChangedHandler(btn5.changeImage);

            btn5.SetSizeRequest(ViewUtils.scale(70), ViewUtils.scaleHeight(70));
            Row3Box.PackStart(btn5, false, false, (uint)ViewUtils.scale(5));
            btn5.Clicked += new EventHandler(OnKeyboardClickEvent);


            var btn6 = new KeyBoardButton(30);

            btn6.ShowLabel = true;
            btn6.Path1 = BaseImagePath + "numbutton.png";
            btn6.Path2 = BaseImagePath + "numbutton.png";
            btn6.Caracter = "6";
            btn6.ShiftCaracter = "6";

            btn6.SetImage(btn6.Path1, ViewUtils.scale(70), ViewUtils.scaleHeight(70));

            btn6.StateChanged += new StateChangedHandler(btn6.changeImage);

            btn6.SetSizeRequest(ViewUtils.scale(70), ViewUtils.scaleHeight(70));
            Row3Box.PackStart(btn6, false, false, (uint)ViewUtils.scale(5));
            btn6.Clicked += new EventHandler(OnKeyboardClickEvent);

            //016034 - Row2Box - ButtonsHBox - 7,8,9 Buttons

            var btn7 = new KeyBoardButton(30);

            btn7.ShowLabel = true;
            btn7.Path1 = BaseImagePath + "numbutton.png";
            btn7.Path2 = BaseImagePath + "numbutton.png";
            btn7.Caracter = "7";
            btn7.ShiftCaracter = "7";

            btn7.SetImage(btn7.Path1, ViewUtils.scale(70), ViewUtils.scaleHeight(70));

            btn7.StateChanged += new StateChangedHandler(btn7.changeImage);

            btn7.SetSizeRequest(ViewUtils.scale(70), ViewUtils.scaleHeight(70));
            Row2Box.PackStart(btn7, false, false, (uint)ViewUtils.scale(5));
            btn7.Clicked += new EventHandler(OnKeyboardClickEvent);

            var btn8 = new KeyBoardButton(30);

            btn8.ShowLabel = true;
            btn8.Path1 = BaseImagePath + "numbutton.png";
            btn8.Path2 = BaseImagePath + "numbutton.png";
            btn8.Caracter = "8";
            btn8.ShiftCaracter = "8";

            btn8.SetImage(btn8.Path1, ViewUtils.scale(70), ViewUtils.scaleHeight(70));

            btn8.StateChanged += new StateChangedHandler(btn8.changeImage);

            btn8.SetSizeRequest(ViewUtils.scale(70), ViewUtils.scaleHeight(70));
            Row2Box.PackStart(btn8, false, false, (uint)ViewUtils.scale(5));
            btn8.Clicked += new EventHandler(OnKeyboardClickEvent);

            var btn9 = new KeyBoardButton(30);

            btn9.ShowLabel = true;
            btn9.Path1 = BaseImagePath + "numbutton.png";
            btn9.Path2 = BaseImagePath + "numbutton.png";
            btn9.Caracter = "9";
            btn9.ShiftCaracter = "9";

            btn9.SetImage(btn9.Path1, ViewUtils.scale(70), ViewUtils.scaleHeight(70));

            btn9.StateChanged += new StateChangedHandler(btn9.changeImage);

            btn9.SetSizeRequest(ViewUtils.scale(70), ViewUtils.scaleHeight(70));
            Row2Box.PackStart(btn9, false, false, (uint)ViewUtils.scale(5));
            btn9.Clicked += new EventHandler(OnKeyboardClickEvent);

            //0 Button in the first position of the Row5Box

            var btn0 = new KeyBoardButton(30);

            btn0.ShowLabel = true;
            btn0.Path1 = BaseImagePath + "numzero.png";
            btn0.Path2 = BaseImagePath + "numzero.png";
            btn0.Caracter = "0";
            btn0.ShiftCaracter = "0";

            // The zero key is 150 wide, spanning roughly two keys plus spacing.
            btn0.SetImage(btn0.Path1, ViewUtils.scale(150), ViewUtils.scaleHeight(70));

            btn0.StateChanged += new StateChangedHandler(btn0.changeImage);

            btn0.SetSizeRequest(ViewUtils.scale(150), ViewUtils.scaleHeight(70));
            Row5Box.PackStart(btn0, false, false, (uint)ViewUtils.scale(5));
            btn0.Clicked += new EventHandler(OnKeyboardClickEvent);

            //. Button in the second position of the Row5Box

            var btnDot = new KeyBoardButton(30);

            btnDot.ShowLabel = true;
            btnDot.Path1 = BaseImagePath + "numbutton.png";
            btnDot.Path2 = BaseImagePath + "numbutton.png";
            // The point key always sends '.'; OnKeyboardClickEvent swaps it for the culture's
            // currency separator before display.
            btnDot.Caracter = ".";
            btnDot.ShiftCaracter = ".";
            btnDot.SetImage(btnDot.Path1, ViewUtils.scale(70), ViewUtils.scaleHeight(70));

            btnDot.StateChanged += new StateChangedHandler(btnDot.changeImage);

            btnDot.SetSizeRequest(ViewUtils.scale(70), ViewUtils.scaleHeight(70));
            Row5Box.PackStart(btnDot, false, false, (uint)ViewUtils.scale(5));
            btnDot.Clicked += new EventHandler(OnKeyboardClickEvent);

            //Pack the buttons in the keyboard
            alfaNumericVbox.PackStart(Row1Box, false, false, 0);
            alfaNumericVbox.PackStart(Row2Box, false, false, 0);
            alfaNumericVbox.PackStart(Row3Box, false, false, 0);
            alfaNumericVbox.PackStart(row4Box, false, false, 0);
            alfaNumericVbox.PackStart(Row5Box, false, false, 0);


            // Packed at the end of the main row, to the right of the amounts.
            _mainHBox.PackEnd(alfaNumericVbox, false, false, 0);
        }

        /// <summary>
        /// Appends one character to the typing buffer and shows it. Keypad clicks arrive with a
        /// KeyBoardButton sender, and physical keys arrive from HandleWinKeyPressEvent with the
        /// window as sender and KeyPressEventArgs. Both branches keep the same rules: a point on an
        /// empty buffer starts 0., a second leading zero is ignored, at most 7 characters are kept,
        /// and at most two digits follow the point.
        /// </summary>
        protected void OnKeyboardClickEvent(object sender, EventArgs e)
        {
            // The first key of an entry clears the prefilled or previous amount.
            if (_firstValue)
            {
                _entryScreenDelivered.Text = "";
                _backedValueDelivered = "";
                _firstValue = false;
            }

            if (sender.GetType() == typeof(KeyBoardButton))
            {

                // A point on an empty buffer turns it into 0.; the duplicate-point check below
                // then keeps the point from being added twice. The buffer stays 0., and the entry
                // is not redrawn until the next digit.
                if (((KeyBoardButton)sender).Caracter == "." && string.IsNullOrEmpty(_backedValueDelivered))
                {
                    _backedValueDelivered = "0.";
                }

                if (_backedValueDelivered.Equals("0") && ((KeyBoardButton)sender).Caracter == "0")
                {
                    return;
                }

                // Seven characters is the cap, for example 1234567 or 1234.56.
                if (_backedValueDelivered.Length >= 7)
                {
                    return;
                }

                // Counts the characters from the point to the end. 12.3 gives 2 and accepts one
                // more digit; 12.34 gives 3 and stops further input.
                if (_backedValueDelivered.Contains(".") && (_backedValueDelivered.Length - _backedValueDelivered.IndexOf('.')) > 2)
                {
                    return;
                }

                // A second point is ignored.
                if (!string.IsNullOrEmpty(_backedValueDelivered) && ((KeyBoardButton)sender).Caracter == "." && _backedValueDelivered.Contains("."))
                {
                    if (((KeyBoardButton)sender).Caracter == ".")
                    {
                        return;
                    }

                    if (_backedValueDelivered.Split('.')[1].Length > 2)
                    {
                        return;
                    }
                }

                _backedValueDelivered += ((KeyBoardButton)sender).Caracter;
                // The point is replaced with the current culture's currency decimal separator
                // before display and parsing.
                string value1 = _backedValueDelivered.Replace(".", System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator);

                // value1 is a string, so string.Format ignores the mask here; Recalc parses the
                // text and writes the masked decimal back.
                _entryScreenDelivered.Text = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false) + "}", value1);
                Recalc();
            }
            else if (e.GetType() == typeof(KeyPressEventArgs))
            {
                if (KeyboardMapper.GetCharFromKey(((KeyPressEventArgs)e).Event.KeyValue) == "." && string.IsNullOrEmpty(_backedValueDelivered))
                {
                    _backedValueDelivered = "0.";
                }

                if (_backedValueDelivered.Equals("0") && KeyboardMapper.GetCharFromKey(((KeyPressEventArgs)e).Event.KeyValue) == "0")
                {
                    return;
                }

                if (_backedValueDelivered.Length >= 7)
                {
                    return;
                }

                if (_backedValueDelivered.Contains(".") && (_backedValueDelivered.Length - _backedValueDelivered.IndexOf('.')) > 2)
                {
                    return;
                }

                if (!string.IsNullOrEmpty(_backedValueDelivered) && KeyboardMapper.GetCharFromKey(((KeyPressEventArgs)e).Event.KeyValue) == "." && _backedValueDelivered.Contains("."))
                {
                    // A second point only redraws the buffer, which also shows a pending 0.
                    // produced by a leading point.
                    _entryScreenDelivered.Text = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false) + "}", _backedValueDelivered);
                    return;
                }

                // Appends the character the key mapper returns for the pressed key.
                _backedValueDelivered += KeyboardMapper.GetCharFromKey(((KeyPressEventArgs)e).Event.KeyValue);
                string value2 = _backedValueDelivered.Replace(".", System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator);

                _entryScreenDelivered.Text = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false) + "}", value2);
                Recalc();
            }
        }

        /// <summary>
        /// Asks for a tip bounded by the currently shown change, which is already net of the
        /// current tip. The prompt is prefilled with the current tip if it fits, otherwise with the
        /// whole shown change.
        /// </summary>
        protected void OnButtonTipClicked(XDctrButtonWT button)
        {
            decimal total;
            // total here holds the shown change, not the bill total.
            StringUtils.TryGetDecimal(_entryChange.Text, out total);
            decimal change = total;
            if (_tipValue != 0)
            {
                if (_tipValue <= total)
                {
                    change = _tipValue;
                }
            }
            var requestTip = new ValueRequestUI(Language.Translate(14300), _win, change);
            int ret = requestTip.Run();
            if (ret == ((int)ResponseType.Accept))
            {
                // Negative values or values above the shown change set the tip to zero instead of
                // being rejected: with 6.36 shown, entering 8.00 gives no tip.
                if (requestTip.Value >= 0 && requestTip.Value <= total)
                {
                    _tipValue = requestTip.Value;
                }
                else
                {
                    _tipValue = 0;
                }

                // Choosing anything but the suggested value zeroes the default, so Recalc stops
                // overriding the manual tip; choosing the suggested value keeps it.
                if (_tipValue != _defaultTipValue)
                {
                    _defaultTipValue = 0;
                }
                // Recalc runs only on Accept; any other response leaves everything unchanged.
                Recalc();
            }
        }
        #endregion
    }
}
