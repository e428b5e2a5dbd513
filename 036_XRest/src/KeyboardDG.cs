/*
 * A modal numeric keypad dialog collects a decimal amount from its on-screen buttons or from the
 * physical keyboard. The constructor builds the widget tree through CreateKeyboard and then hooks
 * key releases. Both input paths edit the same DisplayValue string and copy it into the display
 * label after each change. A pre-filled value is shown until the first edit, which wipes it.
 * Enter, from either path, turns the string into Value, sends Accept and destroys the dialog,
 * while Escape and the Hide button destroy it without calling Respond, so callers should read
 * Value only after an Accept.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Gdk;
using Gtk;
using RalnoRa.Utils;
using Key = Gdk.Key;

namespace XRest
{
	public class KeyboardDG : Dialog
	{
		HBox hboxMaster;
		Gtk.Fixed fixbackgroung;
		VBox vbox1;
		VBox vbox2;
		HBox hbox1;
		HBox hbox2;
		HBox hbox3;
		HBox hbox4;
		HBox hbox5;
		/// <summary>
		/// A plain Label rather than an editable entry, so its text changes only when the handlers
		/// copy DisplayValue into it.
		/// </summary>
		Gtk.Label displayEntry;
		Gtk.Label titleLabel;
		/// <summary>
		/// The pre-filled text passed in, where the string "0" means none. Both handlers set it to
		/// "0" on the first edit, which is how they know the pre-fill has already been wiped.
		/// </summary>
		string InitialValue;

		/// <summary>
		/// The text being typed. It starts null unless a non-"0" initial value is given, and it may
		/// hold a trailing point such as "12." while the user is still editing.
		/// </summary>
		public string DisplayValue
		{
			get;
			set;
		}

		/// <summary>
		/// Set only by HandleEnterClicked, so it keeps its default of zero when the dialog is
		/// closed by Hide or Escape.
		/// </summary>
		public decimal Value
		{
			get;
			set;
		}

		public KeyboardDG(string title, string initialValue, Gtk.Window parent, DialogFlags flags, params object[] button_data)
			: base(title, parent, flags, button_data)
		{
			// The title label must exist before CreateKeyboard runs, because that method sets its
			// font and places it.
			titleLabel = new Gtk.Label();
			titleLabel.Text = title;
			this.AllowGrow = false;
			this.Decorated = false;
			this.WindowPosition = WindowPosition.CenterAlways;
			this.WidthRequest = ViewUtils.scale(460);
			this.HeightRequest = ViewUtils.scaleHeight(640);
			InitialValue = initialValue;
			// CreateKeyboard reads InitialValue to fill the display, so the field has to be
			// assigned first.
			CreateKeyboard();
			this.ShowAll();
			// Hooked only after the display label exists, since the handler writes to it.
			this.KeyReleaseEvent += HandleKeyReleaseEvent;
		}

		protected void HandleKeyReleaseEvent(object o, KeyReleaseEventArgs args)
		{
			Key SignalKey = args.Event.Key;
			// Any released key except Return wipes a pre-filled value, even a key that is
			// otherwise ignored. Return keeps it, so Enter can accept the pre-filled value
			// unchanged.
			if (InitialValue != "0" && SignalKey != Key.Return)
			{
				DisplayValue = string.Empty;
				displayEntry.Text = string.Empty;
				InitialValue = "0";
			}
			// A backspace on an empty display falls into the else branch, where it matches none of
			// the cases, so nothing changes.
			if (SignalKey == Key.BackSpace && !string.IsNullOrEmpty(DisplayValue))
				DisplayValue = DisplayValue.Remove(DisplayValue.Length - 1);
			else
			{
				// All three separator keys insert ".". The check reads the label, which mirrors
				// DisplayValue because every handler ends by copying it, so a second point is
				// dropped.
				if ((SignalKey == Key.period || SignalKey == Gdk.Key.KP_Decimal || SignalKey == Gdk.Key.comma) && !displayEntry.Text.Contains("."))
				{
					DisplayValue += ".";
				}
				else if (Regex.IsMatch(SignalKey.ToString(), @"[0-9]{1}") && !Regex.IsMatch(SignalKey.ToString(), @"\bF\d{0,2}\b"))
				{
					// The regex pair accepts key names that contain a digit but are not
					// function-key names. KP_7 passes and its last character "7" is appended,
					// while F5 contains a digit but matches the F pattern and is ignored. Unlike
					// the button path, no nine-character limit applies here.
					if (string.IsNullOrEmpty(DisplayValue))
						DisplayValue = SignalKey.ToString().Substring(SignalKey.ToString().Length - 1).ToUpper();
					else
						DisplayValue += SignalKey.ToString().Substring(SignalKey.ToString().Length - 1).ToUpper();
				}
				else if (SignalKey == Key.Return || SignalKey == Key.KP_Enter)
					HandleEnterClicked(null, null);
				else if (SignalKey == Key.Escape)
					Destroy();
			}
			displayEntry.Text = DisplayValue;
		}

		/// <summary>
		/// Receives only the digit, point and BackSpace buttons, because Hide and Enter have their
		/// own handlers.
		/// </summary>
		protected void onKeyboardClickEvent(object button, EventArgs args)
		{
			// Any button click, even BackSpace, wipes the pre-fill. Pressing BackSpace on a
			// pre-filled "25" therefore leaves an empty display rather than "2".
			if (InitialValue != "0")
			{
				DisplayValue = string.Empty;
				displayEntry.Text = string.Empty;
				InitialValue = "0";
			}

			if ((button as KeyBoardButton).Caracter == "BackSpace")
			{
				if (((DisplayValue != "") && (DisplayValue != null)))
				{
					DisplayValue = DisplayValue.Remove(DisplayValue.Length - 1);
				}
			}
			else
			{
				// A second point is rejected, so "3.5" stays "3.5".
				if ((((button as KeyBoardButton).Caracter == ".") && displayEntry.Text.Contains(".")))
					return;
				if (!string.IsNullOrEmpty(DisplayValue))
				{
					// Characters are appended only while the text is shorter than nine. "12345678"
					// accepts one more key to reach nine characters, and any key after that is
					// ignored.
					if (DisplayValue.Length < 9)
						DisplayValue = DisplayValue + (button as KeyBoardButton).Caracter;
				}
				else
				{
					// DisplayValue may be null here, and concatenating null with "7" gives "7".
					DisplayValue = DisplayValue + (button as KeyBoardButton).Caracter;
				}

			}
			displayEntry.Text = DisplayValue;
		}

		/// <summary>
		/// Lays out the keypad inside a Fixed container. The title, display image, display label
		/// and key block are each placed at scaled coordinates, and the digits sit in rows to the
		/// left of a column of special keys.
		/// </summary>
		private void CreateKeyboard()
		{
			string dir = Constant.PathImageKeyboard;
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

			// The display image is optional. When the file is missing, the label sits directly on
			// the background colour.
			string numdisplay = dir + "numdisplay.png";
			if (System.IO.File.Exists(numdisplay))
			{
				Gtk.Image imgnumdisplay = new Gtk.Image();
				imgnumdisplay.Pixbuf = new Gdk.Pixbuf(numdisplay, ViewUtils.scale(410), ViewUtils.scaleHeight(80), false);
				fixbackgroung.Put(imgnumdisplay, ViewUtils.scale(30), ViewUtils.scaleHeight(80));
			}
			// The pre-fill is copied before the label is created, so the label shows it at once.
			// With "0", DisplayValue stays null and the label starts empty.
			if (InitialValue != "0")
			{
				DisplayValue = InitialValue;
			}
			displayEntry = new Gtk.Label();
			displayEntry.Text = DisplayValue;
			displayEntry.SetSizeRequest(ViewUtils.scale(410), ViewUtils.scaleHeight(60));
			displayEntry.Xalign = 0.95f;
			// The font size is scaled as well, giving a description such as "Sans " followed by
			// the scaled value of 40.
			Pango.FontDescription myFont = Pango.FontDescription.FromString("Sans " + ViewUtils.scale(40).ToString());

			displayEntry.ModifyFont(myFont);

			#region Numbers
			// hbox2 gets 7-8-9, hbox3 gets 4-5-6, hbox4 gets 1-2-3, and hbox5 gets a wide zero and
			// the point, while hbox1 stays empty. Each Caracter is the text that
			// onKeyboardClickEvent appends.
			KeyBoardButton btunumber1 = new KeyBoardButton(30);
			btunumber1.ShowLabel = true;
			btunumber1.Path1 = dir + "numbutton.png";
			btunumber1.Path2 = dir + "numbutton.png";
			btunumber1.Caracter = "1";
			btunumber1.ShiftCaracter = "1";
			btunumber1.SetImage(btunumber1.Path1, ViewUtils.scale(90), ViewUtils.scaleHeight(90));
			btunumber1.StateChanged += btunumber1.changeImage;
			btunumber1.SetSizeRequest(ViewUtils.scale(90), ViewUtils.scaleHeight(90));
			hbox4.PackStart(btunumber1, false, false, (uint)ViewUtils.scale(5));
			btunumber1.Clicked += onKeyboardClickEvent;

			KeyBoardButton btnNumer2 = new KeyBoardButton(30);
			btnNumer2.ShowLabel = true;
			btnNumer2.Path1 = dir + "numbutton.png";
			btnNumer2.Path2 = dir + "numbutton.png";
			btnNumer2.Caracter = "2";
			btnNumer2.ShiftCaracter = "2";
			btnNumer2.SetImage(btnNumer2.Path1, ViewUtils.scale(90), ViewUtils.scaleHeight(90));
			btnNumer2.StateChanged += btnNumer2.changeImage;
			btnNumer2.SetSizeRequest(ViewUtils.scale(90), ViewUtils.scaleHeight(90));
			hbox4.PackStart(btnNumer2, false, false, (uint)ViewUtils.scale(5));
			btnNumer2.Clicked += onKeyboardClickEvent;

			KeyBoardButton btnNumber3 = new KeyBoardButton(30);
			btnNumber3.ShowLabel = true;
			btnNumber3.Path1 = dir + "numbutton.png";
			btnNumber3.Path2 = dir + "numbutton.png";
			btnNumber3.Caracter = "3";
			btnNumber3.ShiftCaracter = "3";
			btnNumber3.SetImage(btnNumber3.Path1, ViewUtils.scale(90), ViewUtils.scaleHeight(90));
			btnNumber3.StateChanged += btnNumber3.changeImage;
			btnNumber3.SetSizeRequest(ViewUtils.scale(90), ViewUtils.scaleHeight(90));
			hbox4.PackStart(btnNumber3, false, false, (uint)ViewUtils.scale(5));
			btnNumber3.Clicked += onKeyboardClickEvent;

			KeyBoardButton btunumber4 = new KeyBoardButton(30);
			btunumber4.ShowLabel = true;
			btunumber4.Path1 = dir + "numbutton.png";
			btunumber4.Path2 = dir + "numbutton.png";
			btunumber4.Caracter = "4";
			btunumber4.ShiftCaracter = "4";
			btunumber4.SetImage(btunumber4.Path1, ViewUtils.scale(90), ViewUtils.scaleHeight(90));
			btunumber4.StateChanged += btunumber4.changeImage;
			btunumber4.SetSizeRequest(ViewUtils.scale(90), ViewUtils.scaleHeight(90));
			hbox3.PackStart(btunumber4, false, false, (uint)ViewUtils.scale(5));
			btunumber4.Clicked += onKeyboardClickEvent;

			KeyBoardButton btunumber5 = new KeyBoardButton(30);
			btunumber5.ShowLabel = true;
			btunumber5.Path1 = dir + "numbutton.png";
			btunumber5.Path2 = dir + "numbutton.png";
			btunumber5.Caracter = "5";
			btunumber5.ShiftCaracter = "5";
			btunumber5.SetImage(btunumber5.Path1, ViewUtils.scale(90), ViewUtils.scaleHeight(90));
			btunumber5.StateChanged += btunumber5.changeImage;
			btunumber5.SetSizeRequest(ViewUtils.scale(90), ViewUtils.scaleHeight(90));
			hbox3.PackStart(btunumber5, false, false, (uint)ViewUtils.scale(5));
			btunumber5.Clicked += onKeyboardClickEvent;

			KeyBoardButton btunumber6 = new KeyBoardButton(30);
			btunumber6.ShowLabel = true;
			btunumber6.Path1 = dir + "numbutton.png";
			btunumber6.Path2 = dir + "numbutton.png";
			btunumber6.Caracter = "6";
			btunumber6.ShiftCaracter = "6";
			btunumber6.SetImage(btunumber6.Path1, ViewUtils.scale(90), ViewUtils.scaleHeight(90));
			btunumber6.StateChanged += btunumber6.changeImage;
			btunumber6.SetSizeRequest(ViewUtils.scale(90), ViewUtils.scaleHeight(90));
			hbox3.PackStart(btunumber6, false, false, (uint)ViewUtils.scale(5));
			btunumber6.Clicked += onKeyboardClickEvent;

			KeyBoardButton btunumber7 = new KeyBoardButton(30);
			btunumber7.ShowLabel = true;
			btunumber7.Path1 = dir + "numbutton.png";
			btunumber7.Path2 = dir + "numbutton.png";
			btunumber7.Caracter = "7";
			btunumber7.ShiftCaracter = "7";
			btunumber7.SetImage(btunumber7.Path1, ViewUtils.scale(90), ViewUtils.scaleHeight(90));
			btunumber7.StateChanged += btunumber7.changeImage;
			btunumber7.SetSizeRequest(ViewUtils.scale(90), ViewUtils.scaleHeight(90));
			hbox2.PackStart(btunumber7, false, false, (uint)ViewUtils.scale(5));
			btunumber7.Clicked += onKeyboardClickEvent;

			KeyBoardButton btunumber8 = new KeyBoardButton(30);
			btunumber8.ShowLabel = true;
			btunumber8.Path1 = dir + "numbutton.png";
			btunumber8.Path2 = dir + "numbutton.png";
			btunumber8.Caracter = "8";
			btunumber8.ShiftCaracter = "8";
			btunumber8.SetImage(btunumber8.Path1, ViewUtils.scale(90), ViewUtils.scaleHeight(90));
			btunumber8.StateChanged += btunumber8.changeImage;
			btunumber8.SetSizeRequest(ViewUtils.scale(90), ViewUtils.scaleHeight(90));
			hbox2.PackStart(btunumber8, false, false, (uint)ViewUtils.scale(5));
			btunumber8.Clicked += onKeyboardClickEvent;
			KeyBoardButton btunumber9 = new KeyBoardButton(30);
			btunumber9.ShowLabel = true;
			btunumber9.Path1 = dir + "numbutton.png";
			btunumber9.Path2 = dir + "numbutton.png";
			btunumber9.Caracter = "9";
			btunumber9.ShiftCaracter = "9";
			btunumber9.SetImage(btunumber9.Path1, ViewUtils.scale(90), ViewUtils.scaleHeight(90));
			btunumber9.StateChanged += btunumber9.changeImage;
			btunumber9.SetSizeRequest(ViewUtils.scale(90), ViewUtils.scaleHeight(90));
			hbox2.PackStart(btunumber9, false, false, (uint)ViewUtils.scale(5));
			btunumber9.Clicked += onKeyboardClickEvent;

			// At 190 wide plus 5 of padding on each side, zero spans the same 200 as two 90-wide
			// keys with their padding, so the bottom row lines up with the rows above.
			KeyBoardButton btunumber0 = new KeyBoardButton(30);
			btunumber0.ShowLabel = true;
			btunumber0.Path1 = dir + "numzero.png";
			btunumber0.Path2 = dir + "numzero.png";
			btunumber0.Caracter = "0";
			btunumber0.ShiftCaracter = "0";
			btunumber0.SetImage(btunumber0.Path1, ViewUtils.scale(190), ViewUtils.scaleHeight(90));
			btunumber0.StateChanged += btunumber0.changeImage;
			btunumber0.SetSizeRequest(ViewUtils.scale(190), ViewUtils.scaleHeight(90));
			hbox5.PackStart(btunumber0, false, false, (uint)ViewUtils.scale(5));
			btunumber0.Clicked += onKeyboardClickEvent;

			KeyBoardButton btunumberpoint = new KeyBoardButton(30);
			btunumberpoint.ShowLabel = true;
			btunumberpoint.Path1 = dir + "numbutton.png";
			btunumberpoint.Path2 = dir + "numbutton.png";
			btunumberpoint.Caracter = ".";
			btunumberpoint.ShiftCaracter = ".";
			btunumberpoint.SetImage(btunumberpoint.Path1, ViewUtils.scale(90), ViewUtils.scaleHeight(90));
			btunumberpoint.StateChanged += btunumberpoint.changeImage;
			btunumberpoint.SetSizeRequest(ViewUtils.scale(90), ViewUtils.scaleHeight(90));
			hbox5.PackStart(btunumberpoint, false, false, (uint)ViewUtils.scale(5));
			btunumberpoint.Clicked += onKeyboardClickEvent;

			#endregion Numbers
			#region Specials Caracters
			// An invisible spacer at the top of the right column. It is 50 wide and requests no
			// height, so only its padding shifts the keys down.
			EventBox eventBox = new EventBox();
			eventBox.SetSizeRequest(ViewUtils.scale(50), 0);
			eventBox.VisibleWindow = false;
			vbox2.PackStart(eventBox, false, false, (uint)ViewUtils.scale(5));
			// Not wired to onKeyboardClickEvent. It destroys the dialog without Respond and leaves
			// Value untouched.
			KeyBoardButton bthidekey = new KeyBoardButton(30);
			bthidekey.Path1 = dir + "numkeyboard.png";
			bthidekey.Path2 = dir + "numkeyboard.png";
			bthidekey.Caracter = "Hide";
			bthidekey.ShiftCaracter = "Hide";
			bthidekey.SetImage(bthidekey.Path1, ViewUtils.scale(90), ViewUtils.scaleHeight(90));
			bthidekey.StateChanged += bthidekey.changeImage;
			bthidekey.Clicked += (object sender, EventArgs e) =>
			{
				this.Destroy();
			};
			bthidekey.SetSizeRequest(ViewUtils.scale(90), ViewUtils.scaleHeight(90));
			vbox2.PackStart(bthidekey, false, false, (uint)ViewUtils.scale(5));

			// Its Caracter "BackSpace" is the exact string that onKeyboardClickEvent tests for.
			KeyBoardButton btbackspace = new KeyBoardButton(30);
			btbackspace.Path1 = dir + "numbackspace.png";
			btbackspace.Path2 = dir + "numbackspace.png";
			btbackspace.Caracter = "BackSpace";
			btbackspace.ShiftCaracter = "BackSpace";
			btbackspace.SetImage(btbackspace.Path1, ViewUtils.scale(90), ViewUtils.scaleHeight(90));
			btbackspace.StateChanged += btbackspace.changeImage;
			btbackspace.SetSizeRequest(ViewUtils.scale(90), ViewUtils.scaleHeight(90));
			vbox2.PackStart(btbackspace, false, false, (uint)ViewUtils.scale(5));
			btbackspace.Clicked += onKeyboardClickEvent;

			// The constructor argument depends on the platform. At 190 high the key spans two key
			// rows of the right column. It is wired straight to HandleEnterClicked, so its
			// Caracter never reaches the text.
			KeyBoardButton btenter = new KeyBoardButton(Environment.OSVersion.Platform == PlatformID.Unix ? 20 : 25);
			btenter.ShowLabel = true;
			btenter.Path1 = dir + "numenter.png";
			btenter.Path2 = dir + "numenter.png";
			btenter.Caracter = "Enter";
			btenter.ShiftCaracter = "Enter";
			btenter.SetImage(btenter.Path1, ViewUtils.scale(90), ViewUtils.scaleHeight(190));
			btenter.StateChanged += btenter.changeImage;
			btenter.SetSizeRequest(ViewUtils.scale(90), ViewUtils.scaleHeight(190));
			vbox2.PackStart(btenter, false, false, (uint)ViewUtils.scale(5));
			btenter.Clicked += HandleEnterClicked;

			#endregion Specilas Caracters
			//Insert In Fixed
			fixbackgroung.Put(displayEntry, ViewUtils.scale(30), ViewUtils.scaleHeight(90));
			// Rows are stacked top to bottom, and the empty hbox1 still adds its padding above the
			// 7-8-9 row.
			vbox1.PackStart(hbox1, false, false, (uint)ViewUtils.scale(5));
			vbox1.PackStart(hbox2, false, false, (uint)ViewUtils.scale(5));
			vbox1.PackStart(hbox3, false, false, (uint)ViewUtils.scale(5));
			vbox1.PackStart(hbox4, false, false, (uint)ViewUtils.scale(5));
			vbox1.PackStart(hbox5, false, false, (uint)ViewUtils.scale(5));
			hboxMaster.PackStart(vbox1, false, false, 0);
			hboxMaster.PackStart(vbox2, false, false, (uint)ViewUtils.scale(5));
			var vboxTitle = new VBox();

			titleLabel.SetSizeRequest(ViewUtils.scale(460), ViewUtils.scaleHeight(35));
			titleLabel.Xalign = 0f;
			vboxTitle.Add(titleLabel);
			// The title is placed at y 30, the display image at 80, the label at 90 and the keypad
			// at 200, all at x 30 and all scaled.
			fixbackgroung.Put(vboxTitle, ViewUtils.scale(30), ViewUtils.scaleHeight(30));
			fixbackgroung.Put(hboxMaster, ViewUtils.scale(30), ViewUtils.scaleHeight(200));
			// The Fixed container becomes the content of the dialog's own VBox.
			this.VBox.Add(fixbackgroung);
			this.ShowAll();
		}

		/// <summary>
		/// Confirms the entry. An empty or null display is ignored so that Accept is never sent without
		/// a value.
		/// </summary>
		void HandleEnterClicked(object sender, EventArgs e)
		{
			if (this.DisplayValue == null)
				return;
			if (this.DisplayValue.Length == 0)
				return;
			// The keypad always uses "." internally. It is swapped for the current culture's
			// currency decimal separator before StringToDecimal, so "12.5" becomes "12,5" under a
			// culture whose separator is ",".
			string value = this.DisplayValue.Replace(".", CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator);
			this.Value = StringUtils.StringToDecimal(value);
			// Respond comes before Destroy so that the caller gets Accept while the dialog still
			// exists.
			this.Respond(ResponseType.Accept);
			this.Destroy();
		}
	}
}
