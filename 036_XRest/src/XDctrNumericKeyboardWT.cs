/*
 * Shows a modal on-screen keypad dialog that collects a number or, in alphanumeric mode, a string.
 * The constructor builds the dialog and calls CreateKeyboard to lay out the keys. One of the Run
 * methods then shows it and blocks in win.Run until Enter, Esc or Hide destroys the window, and
 * returns the stored result. DisplayValue holds the typed text and is copied into the display
 * label after each click or key release. Edits are broadcast through the static RequestVat event,
 * which also gets a "closed" notice when the text empties or the dialog ends. An optional
 * validation delegate can rewrite or reject the text before Enter accepts it.
 */
using System;
using Pango;
using Gdk;
using Gtk;
using static XRest.SkinUtilsUI;
using System.IO;
using System.Collections.Generic;
using RalnoRa.Utils;
using RalnoRa.Entities;
using RalnoRa.Framework;

namespace XRest
{
	public class XDctrNumericKeyboardWT
	{
		private Gtk.Dialog win;
		private HBox hboxMaster;
        
        /// <summary>
        /// Numeric result returned by Run, RunInt and RunDecimal. It stays 0 unless Enter accepts
        /// either empty text (0) or text that parses as a double.
        /// </summary>
        private double _Value = 0;
        /// <summary>
        /// String result for RunString. Enter sets it only in alphanumeric mode, Esc clears it to
        /// "", and the full keyboard's entry updates it on every change. It stays null if the
        /// dialog closes any other way first.
        /// </summary>
        private string _ValueString;
        private Gtk.Fixed fixbackgroung;
        private HBox hbox1;
        private HBox hbox2;
        private HBox hbox3;
        private HBox hbox4;
        private HBox hbox5;
        private VBox vbox1;
        private VBox vbox2;
        private Label displayEntry;
        private Label titleLabel;

		/// <summary>
		/// Text typed so far, kept separately from the label. Enter reads the label, not this
		/// field, so text that only the full-keyboard path wrote to the label is what gets
		/// validated and accepted.
		/// </summary>
		string DisplayValue;

        /// <summary>
        /// Alphanumeric mode adds the Esc key, narrows the zero key and swaps the Hide icon. Hide
        /// then opens a full keyboard, Enter stores a string, and letter keys are accepted where
        /// GlobalIsBrazil holds.
        /// </summary>
        private bool _canBeAlphanumeric;

		Gtk.Window _parentWindow;


		/// <summary>
		/// Swallows Escape on key press, so the dialog's default Escape handling never closes the
		/// window. Escape is handled on key release by HandleKeyReleaseEvent instead, where
		/// alphanumeric mode can record a "No" result.
		/// </summary>
		private sealed class NumericKeyboard : Dialog
		{
			public NumericKeyboard(string title, Gtk.Window parent, DialogFlags flags)
				: base(title, parent, flags)
			{
			}

			protected override bool OnKeyPressEvent(Gdk.EventKey evnt)
			{
				if (evnt.Key == Gdk.Key.Escape)
				{
					return true;
				}
				return base.OnKeyPressEvent(evnt);
			}
		}

		public XDctrNumericKeyboardWT(Gtk.Window parentWindow, string title = "", bool canBeAlphanumeric = false, string preDisplayValue = "")
		{
            _canBeAlphanumeric = canBeAlphanumeric;
            _parentWindow = parentWindow;

            // A null or empty preset leaves DisplayValue null, and the next check turns it into
            // "". Later Remove, Length and concatenation calls therefore never see null.
            if (!string.IsNullOrEmpty(preDisplayValue))
            {
                DisplayValue = preDisplayValue;
            }
            
            if(DisplayValue == null)
            {
                DisplayValue = string.Empty;
            }

			// The window title is the application name and the frame is hidden further down. The
			// caller's title is shown only through titleLabel inside the keypad.
			this.win = new NumericKeyboard(Constant.ApplicationName, parentWindow, DialogFlags.Modal);
			this.win.BorderWidth = 0;
			this.win.WindowPosition = Gtk.WindowPosition.Center;

			// Drops the dialog's built-in content box so the Fixed background added in
			// CreateKeyboard is the window's only child.
			this.win.Remove(win.VBox);
			this.win.SetSizeRequest(ViewUtils.scale(460), ViewUtils.scaleHeight(640));
			win.TransientFor = parentWindow;

            titleLabel = new Label(title);
            this.win.AllowGrow = false;
			this.win.Decorated = false;
			CreateKeyboard();
			// Subscribed after CreateKeyboard, because the handler writes to displayEntry, which
			// only exists once the layout is built.
			win.KeyReleaseEvent += HandleKeyReleaseEvent;
        }

		/// <summary>
		/// Blocks until the window is destroyed, then sends the closed notice and returns _Value.
		/// After a cancel this is still 0, because _Value is only assigned when Enter accepts the
		/// input.
		/// </summary>
		public double Run()
		{
            win.ShowAll();
            WidgetUtil.SetActiveWindow(win);

			// Modal is forced only off Unix; on Unix the DialogFlags.Modal given at construction
			// is relied on.
			if(Environment.OSVersion.Platform != PlatformID.Unix)
			{
				win.Modal = true;
			}

            win.Run();
            win.Destroy();
			ExitFormInfo_VatSecondScreen();
			win.Dispose();

            WidgetUtil.PopWindowStack(win);
            return _Value;
		}

		/// <summary>
		/// Same flow as Run, but converts the double with Convert.ToInt32, which rounds to
		/// nearest-even (2.5 gives 2, 3.5 gives 4). A value too large for Int32, such as an
		/// eleven-digit entry, throws, is caught, and gives 0.
		/// </summary>
		public int RunInt()
		{
			win.ShowAll();
            WidgetUtil.SetActiveWindow(win);

			if (Environment.OSVersion.Platform != PlatformID.Unix)
			{
				win.Modal = true;
			}


			win.Run();
			win.Destroy();
			ExitFormInfo_VatSecondScreen();
			win.Dispose();

            WidgetUtil.PopWindowStack(win);

			int value = 0;

			try{
				value = Convert.ToInt32(_Value);
			}
			catch (Exception)
			{
				
			}

			return value;
		}

		/// <summary>
		/// Same flow as Run, but converts with Convert.ToDecimal. A double outside decimal range
		/// throws and is caught, giving 0.
		/// </summary>
		public decimal RunDecimal()
		{
			win.ShowAll();
            WidgetUtil.SetActiveWindow(win);

			if (Environment.OSVersion.Platform != PlatformID.Unix)
			{
				win.Modal = true;
			}

			win.Run();
			win.Destroy();
			ExitFormInfo_VatSecondScreen();
			win.Dispose();

            WidgetUtil.PopWindowStack(win);

			decimal value = 0;

			try{
				value = Convert.ToDecimal(_Value);
			}
			catch (Exception)
			{
				
			}

			return value;
		}

        /// <summary>
        /// Same flow as Run, but returns _ValueString, which can be null, "" after Esc, or the
        /// accepted text.
        /// </summary>
        public string RunString()
        {
            win.ShowAll();
            WidgetUtil.SetActiveWindow(win);

            if (Environment.OSVersion.Platform != PlatformID.Unix)
            {
                win.Modal = true;
            }

            win.Run();
            win.Destroy();
			ExitFormInfo_VatSecondScreen();
			win.Dispose();

            WidgetUtil.PopWindowStack(win);

            return _ValueString;
        }

        /// <summary>
        /// The value is passed by ref so the validator can rewrite the text. HandleEnterClicked
        /// writes it back to the label before checking Success.
        /// </summary>
        public delegate FunctionResponse dialogValidation(ref string value);

		dialogValidation _dialogValidation;

		public dialogValidation DialogValidation
		{
			get
			{
                return _dialogValidation;
			}
			set
			{
                _dialogValidation = value;
			}
		}

        /// <summary>
        /// Static, so every keypad instance raises on the same subscribers. Change notices carry
        /// the instance as sender; close notices carry null.
        /// </summary>
        public static event EventHandler<OnVatChangedArgs> RequestVat;

        /// <summary>
        /// Starts as Cancel and only Esc changes it, to No. Enter and Hide leave it unchanged.
        /// </summary>
        public MessageResult DialogResult
        {
            get; private set;
        } = MessageResult.Cancel;

		/// <summary>
		/// Builds the layout on a Fixed at scaled coordinates: the title at 30,30, the display
		/// image at 30,80, the label at 30,90, and the key block at 30,200. vbox1 stacks rows hbox1
		/// to hbox5: hbox1 stays empty, then 7-9, 4-6, 1-3, and Esc/0/. at the bottom. vbox2 is a
		/// side column holding a spacer, Hide, BackSpace and a double-height Enter.
		/// </summary>
		void CreateKeyboard()
		{
			string path = Constant.PathImageKeyboard;

            hboxMaster = new HBox();
            fixbackgroung = new Gtk.Fixed();
            SkinUtilsUI.Background.SetFixedBackgroundColor(fixbackgroung, ViewUtils.scale(460), ViewUtils.scaleHeight(640));
            SkinUtilsUI.Font.SetLabelFont(titleLabel, true, SkinUtilsUI.Font.FontSize.H1);

            vbox1 = new VBox();
			vbox2 = new VBox();

			hbox1 = new HBox();
			hbox2 = new HBox();
			hbox3 = new HBox();
			hbox4 = new HBox();

            hbox4 = new HBox();

			hbox5 = new HBox();

			// The display background image is drawn only if the file exists. The label is placed
			// over that spot either way.
			string pathImageDisplay = path + ("numdisplay.png");
			if (File.Exists(pathImageDisplay))
			{
				Gtk.Image image = new Gtk.Image();
				image.Pixbuf = new Gdk.Pixbuf(pathImageDisplay, ViewUtils.scale(410), ViewUtils.scaleHeight(80), false);
				fixbackgroung.Put(image, ViewUtils.scale(30), ViewUtils.scaleHeight(80));
			}

			displayEntry = new Label();
			displayEntry.Text = DisplayValue;
			displayEntry.SetSizeRequest(ViewUtils.scale(410), ViewUtils.scaleHeight(60));
			// Right-aligns the digits in the display, calculator style.
			displayEntry.Xalign = 0.95f;

			Pango.FontDescription fontdesc = Pango.FontDescription.FromString("Sans " + ViewUtils.scale(40).ToString());
			displayEntry.ModifyFont(fontdesc);

			KeyBoardButton num1 = new KeyBoardButton(30);
			num1.ShowLabel = true;
			num1.Path1 = path + "numbutton.png";
			num1.Path2 = path + "numbutton.png";
			num1.Caracter = "1";
			num1.ShiftCaracter = "1";
			num1.SetImage(num1.Path1, ViewUtils.scale(90), ViewUtils.scaleHeight(90));
			num1.StateChanged += new StateChangedHandler(num1.changeImage);
			num1.SetSizeRequest(ViewUtils.scale(90), ViewUtils.scaleHeight(90));
			hbox4.PackStart(num1, false, false, (uint)ViewUtils.scale(5));
			num1.Clicked += new EventHandler(onKeyboardClickEvent);

			KeyBoardButton num2 = new KeyBoardButton(30);
			num2.ShowLabel = true;
			num2.Path1 = path + "numbutton.png";
			num2.Path2 = path + "numbutton.png";
			num2.Caracter = "2";
			num2.ShiftCaracter = "2";
			num2.SetImage(num2.Path1, ViewUtils.scale(90), ViewUtils.scaleHeight(90));
			num2.StateChanged += new StateChangedHandler(num2.changeImage);
			num2.SetSizeRequest(ViewUtils.scale(90), ViewUtils.scaleHeight(90));
			hbox4.PackStart(num2, false, false, (uint)ViewUtils.scale(5));
			num2.Clicked += new EventHandler(onKeyboardClickEvent);

			KeyBoardButton num3 = new KeyBoardButton(30);
			num3.ShowLabel = true;
			num3.Path1 = path + "numbutton.png";
			num3.Path2 = path + "numbutton.png";
			num3.Caracter = "3";
			num3.ShiftCaracter = "3";
			num3.SetImage(num3.Path1, ViewUtils.scale(90), ViewUtils.scaleHeight(90));
			num3.StateChanged += new StateChangedHandler(num3.changeImage);
			num3.SetSizeRequest(ViewUtils.scale(90), ViewUtils.scaleHeight(90));
			hbox4.PackStart(num3, false, false, (uint)ViewUtils.scale(5));
			num3.Clicked += new EventHandler(onKeyboardClickEvent);

			KeyBoardButton num4 = new KeyBoardButton(30);
			num4.ShowLabel = true;
			num4.Path1 = path + "numbutton.png";
			num4.Path2 = path + "numbutton.png";
			num4.Caracter = "4";
			num4.ShiftCaracter = "4";
			num4.SetImage(num4.Path1, ViewUtils.scale(90), ViewUtils.scaleHeight(90));
			num4.StateChanged += new StateChangedHandler(num4.changeImage);
			num4.SetSizeRequest(ViewUtils.scale(90), ViewUtils.scaleHeight(90));
			hbox3.PackStart(num4, false, false, (uint)ViewUtils.scale(5));
			num4.Clicked += new EventHandler(onKeyboardClickEvent);

			KeyBoardButton num5 = new KeyBoardButton(30);
			num5.ShowLabel = true;
			num5.Path1 = path + "numbutton.png";
			num5.Path2 = path + "numbutton.png";
			num5.Caracter = "5";
			num5.ShiftCaracter = "5";
			num5.SetImage(num5.Path1, ViewUtils.scale(90), ViewUtils.scaleHeight(90));
			num5.StateChanged += new StateChangedHandler(num5.changeImage);
			num5.SetSizeRequest(ViewUtils.scale(90), ViewUtils.scaleHeight(90));
			hbox3.PackStart(num5, false, false, (uint)ViewUtils.scale(5));
			num5.Clicked += new EventHandler(onKeyboardClickEvent);

			KeyBoardButton num6 = new KeyBoardButton(30);
			num6.ShowLabel = true;
			num6.Path1 = path + "numbutton.png";
			num6.Path2 = path + "numbutton.png";
			num6.Caracter = "6";
			num6.ShiftCaracter = "6";
			num6.SetImage(num6.Path1, ViewUtils.scale(90), ViewUtils.scaleHeight(90));
			num6.StateChanged += new StateChangedHandler(num6.changeImage);
			num6.SetSizeRequest(ViewUtils.scale(90), ViewUtils.scaleHeight(90));
			hbox3.PackStart(num6, false, false, (uint)ViewUtils.scale(5));
			num6.Clicked += new EventHandler(onKeyboardClickEvent);

			KeyBoardButton num7 = new KeyBoardButton(30);
			num7.ShowLabel = true;
			num7.Path1 = path + "numbutton.png";
			num7.Path2 = path + "numbutton.png";
			num7.Caracter = "7";
			num7.ShiftCaracter = "7";
			num7.SetImage(num7.Path1, ViewUtils.scale(90), ViewUtils.scaleHeight(90));
			num7.StateChanged += new StateChangedHandler(num7.changeImage);
			num7.SetSizeRequest(ViewUtils.scale(90), ViewUtils.scaleHeight(90));
			hbox2.PackStart(num7, false, false, (uint)ViewUtils.scale(5));
			num7.Clicked += new EventHandler(onKeyboardClickEvent);

			KeyBoardButton num8 = new KeyBoardButton(30);
			num8.ShowLabel = true;
			num8.Path1 = path + "numbutton.png";
			num8.Path2 = path + "numbutton.png";
			num8.Caracter = "8";
			num8.ShiftCaracter = "8";
			num8.SetImage(num8.Path1, ViewUtils.scale(90), ViewUtils.scaleHeight(90));
			num8.StateChanged += new StateChangedHandler(num8.changeImage);
			num8.SetSizeRequest(ViewUtils.scale(90), ViewUtils.scaleHeight(90));
			hbox2.PackStart(num8, false, false, (uint)ViewUtils.scale(5));
			num8.Clicked += new EventHandler(onKeyboardClickEvent);

			KeyBoardButton num9 = new KeyBoardButton(30);
			num9.ShowLabel = true;
			num9.Path1 = path + "numbutton.png";
			num9.Path2 = path + "numbutton.png";
			num9.Caracter = "9";
			num9.ShiftCaracter = "9";
			num9.SetImage(num9.Path1, ViewUtils.scale(90), ViewUtils.scaleHeight(90));
			num9.StateChanged += new StateChangedHandler(num9.changeImage);
			num9.SetSizeRequest(ViewUtils.scale(90), ViewUtils.scaleHeight(90));
			hbox2.PackStart(num9, false, false, (uint)ViewUtils.scale(5));
			num9.Clicked += new EventHandler(onKeyboardClickEvent);

            if (_canBeAlphanumeric)
            {
                KeyBoardButton escButton = new KeyBoardButton((Environment.OSVersion.Platform == PlatformID.Unix) ? 20 : 25);
                escButton.ShowLabel = true;
                escButton.Path1 = path + "numbutton.png";
                escButton.Path2 = path + "numbutton.png";
                escButton.Caracter = "Esc";
                escButton.ShiftCaracter = "Esc";
                escButton.SetImage(escButton.Path1, ViewUtils.scale(90), ViewUtils.scaleHeight(90));
                escButton.StateChanged += new StateChangedHandler(escButton.changeImage);
                escButton.SetSizeRequest(ViewUtils.scale(90), ViewUtils.scaleHeight(90));
                hbox5.PackStart(escButton, false, false, (uint)ViewUtils.scale(5));
                escButton.Clicked += new EventHandler(HandleEscClicked);
            }

            // Without the Esc key, the zero key is 190 wide and fills two 90-wide slots plus
            // spacing. With Esc in the first slot, it shrinks to a normal 90.
            int width = _canBeAlphanumeric ? 90 : 190;

			KeyBoardButton num0 = new KeyBoardButton(30);
			num0.ShowLabel = true;
			num0.Path1 = path + "numzero.png";
			num0.Path2 = path + "numzero.png";
			num0.Caracter = "0";
			num0.ShiftCaracter = "0";
			num0.SetImage(num0.Path1, ViewUtils.scale(width), ViewUtils.scaleHeight(90));
			num0.StateChanged += new StateChangedHandler(num0.changeImage);
            num0.SetSizeRequest(ViewUtils.scale(width), ViewUtils.scaleHeight(90));
			hbox5.PackStart(num0, false, false, (uint)ViewUtils.scale(5));
			num0.Clicked += new EventHandler(onKeyboardClickEvent);

			KeyBoardButton numPoint = new KeyBoardButton(30);
			numPoint.ShowLabel = true;
			numPoint.Path1 = path + "numbutton.png";
			numPoint.Path2 = path + "numbutton.png";
			numPoint.Caracter = ".";
			numPoint.ShiftCaracter = ".";
			numPoint.SetImage(numPoint.Path1, ViewUtils.scale(90), ViewUtils.scaleHeight(90));
			numPoint.StateChanged += new StateChangedHandler(numPoint.changeImage);
			numPoint.SetSizeRequest(ViewUtils.scale(90), ViewUtils.scaleHeight(90));
			hbox5.PackStart(numPoint, false, false, (uint)ViewUtils.scale(5));
			numPoint.Clicked += new EventHandler(onKeyboardClickEvent);

			// Invisible fixed-width spacer at the top of the side column that pushes Hide,
			// BackSpace and Enter down.
			EventBox eventbox1 = new EventBox();
			eventbox1.SetSizeRequest(ViewUtils.scale(50), 0);
			eventbox1.VisibleWindow = false;
			vbox2.PackStart(eventbox1, false, false, (uint)ViewUtils.scale(5));

			KeyBoardButton keyboard = new KeyBoardButton(30);

			if (!_canBeAlphanumeric)
			{
				keyboard.Path1 = path + "numkeyboard.png";
				keyboard.Path2 = path + "numkeyboard.png";
			}
			else
			{
				keyboard.Path1 = path + "numkeyboardabc.png";
				keyboard.Path2 = path + "numkeyboardabc.png";
			}

			keyboard.Caracter = "Hide";
			keyboard.ShiftCaracter = "Hide";
			keyboard.SetImage(keyboard.Path1, ViewUtils.scale(90), ViewUtils.scaleHeight(90));
			keyboard.StateChanged += new StateChangedHandler(keyboard.changeImage);

			// In numeric mode Hide just destroys the window. No value is stored, so Run returns
			// the current _Value and DialogResult stays Cancel.
			if (!_canBeAlphanumeric)
			{
				keyboard.Clicked += (object sender, EventArgs e) => {
					win.Destroy();
				};
			}
			else
			{
                // In alphanumeric mode Hide opens a full keyboard bound to a hidden Entry. Each
                // change copies that entry's text into the label and _ValueString, and broadcasts
                // it. DisplayValue is not updated, so a later keypad click writes DisplayValue
                // back over the label. Enter on the full keyboard closes only that keyboard; the
                // keypad stays open.
                keyboard.Clicked += (object sender, EventArgs e) => {
                    displayEntry.Xalign = 0f;
                    var dummyEntry = new Gtk.Entry();

                    dummyEntry.Changed += (object o, EventArgs e2) =>
                    {
                        displayEntry.LabelProp =  dummyEntry.Text;
                        _ValueString = dummyEntry.Text;
                        EntryVatChangedSecondScreen(dummyEntry.Text);
                    };

                    var keyboardWT = new KeyboardWT(ref dummyEntry, true);
                    keyboardWT.OnEnterKeyPress += () => {
                        keyboardWT.Destroy();
                    };
				};
			}

			keyboard.SetSizeRequest(ViewUtils.scale(90), ViewUtils.scaleHeight(90));
			vbox2.PackStart(keyboard, false, false, (uint)ViewUtils.scale(5));

			KeyBoardButton backSpace = new KeyBoardButton(30);
			backSpace.Path1 = path + "numbackspace.png";
			backSpace.Path2 = path + "numbackspace.png";
			backSpace.Caracter = "BackSpace";
			backSpace.ShiftCaracter = "BackSpace";
			backSpace.SetImage(backSpace.Path1, ViewUtils.scale(90), ViewUtils.scaleHeight(90));
			backSpace.StateChanged += new StateChangedHandler(backSpace.changeImage);
			backSpace.SetSizeRequest(ViewUtils.scale(90), ViewUtils.scaleHeight(90));
			vbox2.PackStart(backSpace, false, false, (uint)ViewUtils.scale(5));
			backSpace.Clicked += new EventHandler(onKeyboardClickEvent);

			KeyBoardButton enterButton = new KeyBoardButton((Environment.OSVersion.Platform == PlatformID.Unix) ? 20 : 25);
			enterButton.ShowLabel = true;
			enterButton.Path1 = path + "numenter.png";
			enterButton.Path2 = path + "numenter.png";
			enterButton.Caracter = "Enter";
			enterButton.ShiftCaracter = "Enter";
			enterButton.SetImage(enterButton.Path1, ViewUtils.scale(90), ViewUtils.scaleHeight(190));
			enterButton.StateChanged += new StateChangedHandler(enterButton.changeImage);
			enterButton.SetSizeRequest(ViewUtils.scale(90), ViewUtils.scaleHeight(190));
			vbox2.PackStart(enterButton, false, false, (uint)ViewUtils.scale(5));
			enterButton.Clicked += new EventHandler(HandleEnterClicked);

			fixbackgroung.Put(displayEntry, ViewUtils.scale(30), ViewUtils.scaleHeight(90));
            vbox1.PackStart(hbox1, false, false, (uint)ViewUtils.scale(5));
			vbox1.PackStart(hbox2, false, false, (uint)ViewUtils.scale(5));
			vbox1.PackStart(hbox3, false, false, (uint)ViewUtils.scale(5));
			vbox1.PackStart(hbox4, false, false, (uint)ViewUtils.scale(5));
			vbox1.PackStart(hbox5, false, false, (uint)ViewUtils.scale(5));

			hboxMaster.PackStart(vbox1, false, false, 0);
			hboxMaster.PackStart(vbox2, false, false, (uint)ViewUtils.scale(5));

            VBox vboxTitle = new VBox();
            titleLabel.SetSizeRequest(ViewUtils.scale(460), ViewUtils.scaleHeight(35));
            titleLabel.Xalign = 0.0f;
            vboxTitle.Add(titleLabel);
            fixbackgroung.Put(vboxTitle, ViewUtils.scale(30), ViewUtils.scaleHeight(30));

			fixbackgroung.Put(hboxMaster, ViewUtils.scale(30), ViewUtils.scaleHeight(200));
			win.Add(fixbackgroung);
			win.ShowAll();
		}

        /// <summary>
        /// Clears the string result, marks the result No, closes the window and sends the closed
        /// notice. _Value is left untouched.
        /// </summary>
        private void HandleEscClicked(object sender, EventArgs e)
        {
            _ValueString = "";
            this.DialogResult = MessageResult.No;
            win.Destroy();
            ExitFormInfo_VatSecondScreen();
        }

		/// <summary>
		/// Runs the validator first, on the label text. If it fails, errors are shown when the list
		/// is non-empty and the dialog stays open. If it succeeds, confirmed is already true, so
		/// the window closes even if the numeric parse below fails; _Value then keeps its prior
		/// value.
		/// </summary>
		private void HandleEnterClicked(object sender, EventArgs e)
		{
            bool confirmed = false;

            if (_dialogValidation != null)
            {
                string displayValue = displayEntry.Text;
                var validationFunctionResponse = _dialogValidation(ref displayValue);

                displayEntry.Text = displayValue;

                if (validationFunctionResponse.Success)
                {
                    confirmed = true;
                }
                else
                {
                    if (validationFunctionResponse.ErrorList?.Count > 0)
                    {
                        validationFunctionResponse.ShowErrorMessage(true, false);
                    }

                    return;
                }
            }

            // In alphanumeric mode any text, including "", is accepted as the string result. Empty
            // text in numeric mode means 0.
            if (_canBeAlphanumeric)
            {
                _ValueString = displayEntry.Text;
                confirmed = true;
            }
            else if (displayEntry.Text.Length == 0)
            {
                _Value = (double)0;
                confirmed = true;
            }
            else
            {
                double val;

                // The keypad always types ".", so it is swapped for the culture's currency decimal
                // separator before parsing. For example, "12.5" becomes "12,5" in a comma culture
                // and parses to 12.5. If parsing fails without a validator, the dialog stays open
                // and _Value is unchanged.
                if (StringUtils.TryGetDouble(displayEntry.Text.Replace(".", System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator), out val))
                {
                    _Value = val;
                    confirmed = true;
                }
            }

            if (confirmed)
            {
                win.Destroy();
				ExitFormInfo_VatSecondScreen();
            }
		}

		/// <summary>
		/// Handles the digit, "." and BackSpace keys, using each button's Caracter text. BackSpace
		/// drops the last character, or does nothing when the text is empty. A second "." is
		/// refused by checking the label. The length limit is checked only when text already
		/// exists, so the first character is always accepted. The result is then mirrored to the
		/// label and broadcast.
		/// </summary>
		protected void onKeyboardClickEvent(object button, EventArgs args)
		{
			string caracter = ((KeyBoardButton)button).Caracter;

			if (caracter == "BackSpace")
			{
				if (DisplayValue != "" && DisplayValue != null)
				{
					DisplayValue = DisplayValue.Remove(DisplayValue.Length - 1);
				}
			}
			else
			{
                if (caracter == "." && displayEntry.Text.Contains("."))
                {
                    return;
                }

                if (!string.IsNullOrEmpty(DisplayValue))
                {
                    if (CanAddCharacter(DisplayValue))
                    {
					    DisplayValue = DisplayValue + caracter;
                    }
                }
                else
                {
					DisplayValue = DisplayValue + caracter;
                }
			}

			displayEntry.Text = DisplayValue;
            EntryVatChangedSecondScreen(DisplayValue);
        }

        /// <summary>
        /// Raises RequestVat with the current text, using this instance as sender.
        /// </summary>
        public void OnEntryVat_ChangedSecondScreen(string nif)
		{
			OnVatChangedArgs args = new OnVatChangedArgs();
			args.Vat = nif;
			RequestVat?.Invoke(this, args);
		}

		/// <summary>
		/// Raises RequestVat with sender null and IsClosedVatScreen set. Esc, Enter and each Run
		/// method call it after closing, so one close can send it more than once.
		/// </summary>
		public void ExitFormInfo_VatSecondScreen()
		{
			OnVatChangedArgs args = new OnVatChangedArgs();
			args.IsClosedVatScreen = true;
            RequestVat?.Invoke(null, args);
		}

		/// <summary>
		/// Empty text is reported as a close rather than as an empty change.
		/// </summary>
		void EntryVatChangedSecondScreen(string vat)
		{
			if (!string.IsNullOrEmpty(vat))
			{
				OnEntryVat_ChangedSecondScreen(vat);
			}
			else
			{
				ExitFormInfo_VatSecondScreen();
			}
		}

		/// <summary>
		/// Handles physical keys on release; Escape's press is swallowed by NumericKeyboard. The
		/// finally block copies DisplayValue to the label on every path, including the early
		/// returns.
		/// </summary>
		protected void HandleKeyReleaseEvent(object o, KeyReleaseEventArgs args)
		{
            Gdk.Key key = args.Event.Key;

            try
            {
                if (key == Gdk.Key.BackSpace && !string.IsNullOrEmpty(DisplayValue))
                {
                    DisplayValue = DisplayValue.Remove(DisplayValue.Length - 1);
                    EntryVatChangedSecondScreen(DisplayValue);
                    return;
                }
                else
                {
                    if (key == Gdk.Key.Return || key == Gdk.Key.KP_Enter)
                    {
                        HandleEnterClicked(o, args);
                        return;
                    }

                    if (key == Gdk.Key.Escape)
                    {
                        // In numeric mode Escape destroys the window directly. The Run method then
                        // sends the closed notice.
                        if (_canBeAlphanumeric)
                        {
                            HandleEscClicked(o, args);
                        }
                        else
                        {
                            win.Destroy();
                        }

                        return;
                    }

                    // Keys with no character, such as Shift, map to 0 and are ignored.
                    uint unicode = Gdk.Keyval.ToUnicode(args.Event.KeyValue);

                    if(unicode == 0)
                    {
                        return;
                    }

                    char character = (char)unicode;

                    ProcessCharacterFromKeyRelease(character, key);
                }
            }
            finally
            {
                displayEntry.Text = DisplayValue;
            }
		}

        /// <summary>
        /// Checks the length limit before anything else. A period is recognised by the
        /// main-keyboard period key and refused if the label already has one. Digits are appended
        /// from any key that yields a digit character. Letters are appended only in alphanumeric
        /// mode where GlobalIsBrazil holds; every other character is ignored.
        /// </summary>
        void ProcessCharacterFromKeyRelease(char character, Gdk.Key key)
        {
            if(!CanAddCharacter(DisplayValue))
            {
                return;
            }
			
			if (key == Gdk.Key.period)
			{
				if (displayEntry.Text.Contains("."))
				{
                    return;
				}
				DisplayValue = DisplayValue + ".";

                EntryVatChangedSecondScreen(DisplayValue);
                return;
			}

            if (char.IsDigit(character))
            {
                DisplayValue = DisplayValue + character;
                EntryVatChangedSecondScreen(DisplayValue);
                return;
			}
            else if(GlobalVars.GlobalIsBrazil)
            {
                if (_canBeAlphanumeric && char.IsLetter(character))
                {
                    DisplayValue = DisplayValue + character;
                    EntryVatChangedSecondScreen(DisplayValue);
                    return;
                }
            }
        }

        /// <summary>
        /// Allows another character while the text has fewer than 10 characters, or fewer than 15
        /// where GlobalIsBrazil holds. For example, 9 characters can grow to 10, while 10 can grow
        /// only in Brazil, up to 15. A null argument would throw; DisplayValue is made non-null in
        /// the constructor.
        /// </summary>
        private static bool CanAddCharacter(string displayValue)
        {
            return displayValue.Length < 10 || (GlobalVars.GlobalIsBrazil && displayValue.Length < 15);
        }
	}
}
