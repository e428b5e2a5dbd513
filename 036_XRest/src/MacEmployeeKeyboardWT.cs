/*
 * A modal, undecorated numeric keypad window builds a number as text in DisplayValue from
 * on-screen buttons or physical keys and copies it into a read-only entry after each input. The
 * constructors set up the window and call CreateKeyboard, which lays buttons on a Fixed background
 * and wires digit, separator and backspace buttons to onKeyboardClickEvent and the Enter button to
 * HandleEnterClicked. Physical key releases go through HandleHandleKeyReleaseEvent, which edits
 * the same DisplayValue. On Enter the text is parsed as a double, passed to OnOKClickedEvent, and
 * the window is destroyed. Focus loss, Escape or the Hide button close the window without raising
 * the event.
 */
using System;
using Gtk;
using System.Text.RegularExpressions;
using Pango;
using Gdk;
using RalnoRa.Utils;
using System.IO;

namespace XRest
{
	public class MacEmployeeKeyboardWT:Gtk.Window
	{

		private Gtk.HBox hboxMaster;
		private Gtk.Fixed fixbackgroung;
		private Gtk.VBox vbox1;
		private Gtk.VBox vbox2;
		private Gtk.HBox hbox1;
		private Gtk.HBox hbox2;
		private Gtk.HBox hbox3;
		private Gtk.HBox hbox4;
		private Gtk.HBox hbox5;
		string path1;
		string path2;
		/// <summary>
		/// Shows DisplayValue; when visibility is false it shows bullet characters instead of
		/// digits, and CanFocus is false so typing is handled by the window, not by the entry.
		/// </summary>
		Entry displayEntry;
		Label titleLabel;

		/// <summary>
		/// The text being typed; it stays null until the first input unless CreateKeyboard preloads
		/// a positive InitialValue.
		/// </summary>
		public string DisplayValue{ get;set;}
		/// <summary>
		/// Only a positive value is preloaded, formatted as "0.00", and onKeyboardClickEvent uses
		/// the same format to detect an untouched preload.
		/// </summary>
		decimal InitialValue;

		public MacEmployeeKeyboardWT(Gtk.Window parent, string title,decimal initialValue=0):base(Gtk.WindowType.Toplevel)
		{
			titleLabel = new Label ();
			titleLabel.Text = title;
			// This must be assigned before CreateKeyboard runs, because CreateKeyboard reads it to
			// preload DisplayValue.
			InitialValue = initialValue;
			AllowGrow = false;
			WindowPosition=Gtk.WindowPosition.CenterOnParent;
			SetSizeRequest(ViewUtils.scale (460), ViewUtils.scaleHeight (640));
			// Losing focus destroys the window, so clicking outside dismisses the keypad without
			// raising OnOKClickedEvent.
			this.FocusOutEvent+= (a, b) => {
				Destroy();
			};
			Modal = true;
			TransientFor = parent;
			TypeHint = Gdk.WindowTypeHint.Dialog;
			Decorated=false;
			CreateKeyboard(true);
			ShowAll();
			KeyReleaseEvent += new Gtk.KeyReleaseEventHandler (HandleHandleKeyReleaseEvent);
		}

		/// <summary>
		/// This constructor takes no initial value, so nothing is preloaded; visibility controls
		/// whether the entry masks the typed digits.
		/// </summary>
		public MacEmployeeKeyboardWT(Gtk.Window parent, string title, bool visibility ):base(Gtk.WindowType.Toplevel){
			titleLabel = new Label ();
			titleLabel.Text = title;
			AllowGrow = false;
			WindowPosition=Gtk.WindowPosition.CenterOnParent;
			SetSizeRequest(ViewUtils.scale (460), ViewUtils.scaleHeight (640));
			this.FocusOutEvent+= (a, b) => {
				Destroy();
			};
			Modal = true;
			TypeHint = Gdk.WindowTypeHint.Dialog;
			Decorated=false;
			CreateKeyboard(visibility);
			ShowAll();
			KeyReleaseEvent += new Gtk.KeyReleaseEventHandler (HandleHandleKeyReleaseEvent);
		}
		/// <summary>
		/// Physical keys go through their own branches, not through onKeyboardClickEvent, so a
		/// preloaded initial value is appended to here rather than replaced.
		/// </summary>
		protected void HandleHandleKeyReleaseEvent (object o, KeyReleaseEventArgs args)
		{
			Gdk.Key key = args.Event.Key;

			if (key == Gdk.Key.BackSpace && !string.IsNullOrEmpty(DisplayValue)) {
				DisplayValue = DisplayValue.Remove (DisplayValue.Length - 1);
			} else if ((key == Gdk.Key.KP_Decimal || key == Gdk.Key.decimalpoint || key == Gdk.Key.comma || key == Gdk.Key.period)) {
				// At most one separator is allowed, checked against the displayed text; a comma
				// key appends a comma, and every other separator key appends a period.
				if (!displayEntry.Text.Contains(".") && !displayEntry.Text.Contains(",")) {
					if (key == Gdk.Key.comma)
						DisplayValue += ",";
					else
						DisplayValue += ".";
				}
			}else			
			if (Regex.IsMatch(key.ToString(),"[0-9]{1}") && !Regex.IsMatch(key.ToString(),@"\bF\d{0,2}\b")) {
				
				// The last character of a digit key's name is the digit, e.g. KP_7 gives "7", and
				// the second pattern above keeps function keys such as F5 out. The first digit is
				// always accepted; after that, digits are appended only while the text is shorter
				// than 9 characters.
				if (string.IsNullOrEmpty (DisplayValue))
					DisplayValue = key.ToString ().Substring (key.ToString ().Length - 1).ToUpper ();
				else if (DisplayValue.Length < 9)
					DisplayValue += key.ToString ().Substring (key.ToString ().Length - 1).ToUpper ();
			}
			else
			if (key == Gdk.Key.Return || key == Gdk.Key.KP_Enter) {
				// The physical Enter key uses the same parse-and-raise path as the on-screen Enter
				// button.
				HandleEnterClicked (null, null);
			}
			else
			if(key == Gdk.Key.Escape)
				Destroy();
			// Runs after every branch, so the entry always mirrors DisplayValue.
			displayEntry.Text = DisplayValue;
		}

		/// <summary>
		/// Shared click handler for the digit, separator and backspace buttons; the pressed
		/// button's Caracter decides the action.
		/// </summary>
		protected void onKeyboardClickEvent(object button, EventArgs args){
			// If the text still equals the preloaded value, the first click replaces it: with
			// InitialValue 12.5 the entry shows "12.50", and pressing 3 leaves "3".
			if (DisplayValue == InitialValue.ToString ("0.00")) {
				DisplayValue = "";
				displayEntry.Text = "";
			}			
			// Backspace removes the last character and does nothing on null or empty text.
			if ((button as KeyBoardButton).Caracter == "BackSpace") {
				if (DisplayValue != "" && DisplayValue != null) {
					DisplayValue = DisplayValue.Remove (DisplayValue.Length - 1);
				}
			}  else {
				string key = (button as KeyBoardButton).Caracter;
				if (key == "." || key == ",") {
					// A second separator is rejected by returning early; the display is unchanged,
					// so skipping the refresh is harmless.
					if (displayEntry.Text.Contains(".") || displayEntry.Text.Contains(",")) {
						return;
					}
				}
				// Empty text accepts any key, so the text can start with a separator, e.g. ".5".
				// Otherwise the key is appended only while the length is under 9, so the text
				// stays at most 9 characters.
				if (!string.IsNullOrEmpty(DisplayValue)) {
					if (DisplayValue.Length < 9)
						DisplayValue = DisplayValue + (button as KeyBoardButton).Caracter;
				}
				else {
					DisplayValue = DisplayValue + (button as KeyBoardButton).Caracter;
					}
				
			}
			displayEntry.Text = DisplayValue;
		}


		/// <summary>
		/// Keypad layout: 7–9 go in hbox2, 4–6 in hbox3, 1–3 in hbox4, and the zero and dot keys in
		/// hbox5. These rows stack in vbox1. vbox2 forms a right-hand column of spacer, Hide,
		/// Backspace and a double-height Enter. All sizes and positions are scaled through
		/// ViewUtils.
		/// </summary>
		private void CreateKeyboard(bool visibility=true)
		{
			string path = RalnoRa.Utils.Constant.PathImageKeyboard;
			hboxMaster = new Gtk.HBox();
			fixbackgroung = new Gtk.Fixed();
			SkinUtilsUI.Background.SetFixedBackgroundColor(fixbackgroung, ViewUtils.scale (460), ViewUtils.scaleHeight (640));
			SkinUtilsUI.Font.SetLabelFont(titleLabel, true, SkinUtilsUI.Font.FontSize.H1);
			vbox1 = new Gtk.VBox();
			vbox2 = new Gtk.VBox();
			hbox1 = new Gtk.HBox();
			hbox2 = new Gtk.HBox();
			hbox3 = new Gtk.HBox();
			hbox4 = new Gtk.HBox();
			hbox4 = new Gtk.HBox();
			hbox5 = new Gtk.HBox();

			string displayImagePath = path + "numdisplay.png";
			// The display background image is added only if the file exists; the keypad still
			// works without it.
			if (File.Exists (displayImagePath)) {
				Gtk.Image imgDisplay = new Gtk.Image ();
				imgDisplay.Pixbuf = new Gdk.Pixbuf (displayImagePath,  ViewUtils.scale (410), ViewUtils.scaleHeight (80), false);
				fixbackgroung.Put (imgDisplay,  ViewUtils.scale (30), ViewUtils.scaleHeight (80));
			}
            // Zero or negative initial values leave DisplayValue unset, so the display starts
            // empty.
            if (InitialValue > 0)
			{
                DisplayValue = InitialValue.ToString("0.00");
            }
			displayEntry = new Entry ();
			displayEntry.Text = DisplayValue;
			displayEntry.InvisibleChar = '●';
			displayEntry.Visibility = visibility;
			displayEntry.CanFocus = false;
			displayEntry.HasFrame = false;
			displayEntry.SetSizeRequest ( ViewUtils.scale (410),  ViewUtils.scaleHeight (60));
			// Right-aligns the number, as on a calculator display.
			displayEntry.Xalign = 1;

			Pango.FontDescription font = Pango.FontDescription.FromString ("Sans " +  ViewUtils.scale (40));
			displayEntry.ModifyFont (font);

			// Caracter is the text onKeyboardClickEvent appends for this button; the same pattern
			// repeats for every digit below.
			KeyBoardButton btnNum1 = new KeyBoardButton (30);
			btnNum1.ShowLabel = true;
 			btnNum1.Path1 = path + "numbutton.png";
			btnNum1.Path2 = path + "numbutton.png";
			btnNum1.Caracter = "1";
			btnNum1.ShiftCaracter = "1";
			btnNum1.SetImage (btnNum1.Path1,  ViewUtils.scale (90),  ViewUtils.scaleHeight (90));
			btnNum1.StateChanged += btnNum1.changeImage;
			btnNum1.SetSizeRequest ( ViewUtils.scale (90),  ViewUtils.scaleHeight (90));
			hbox4.PackStart (btnNum1, false, false,  (uint)ViewUtils.scale (5));
			btnNum1.Clicked += onKeyboardClickEvent;

			KeyBoardButton btnNum2 = new KeyBoardButton (30);
			btnNum2.ShowLabel = true;
			btnNum2.Path1 = path + "numbutton.png";
			btnNum2.Path2 = path + "numbutton.png";
			btnNum2.Caracter = "2";
			btnNum2.ShiftCaracter = "2";
			btnNum2.SetImage (btnNum2.Path1,  ViewUtils.scale (90),  ViewUtils.scaleHeight (90));
			btnNum2.StateChanged += btnNum2.changeImage;
			btnNum2.SetSizeRequest ( ViewUtils.scale (90),  ViewUtils.scaleHeight (90));
			hbox4.PackStart (btnNum2, false, false,  (uint)ViewUtils.scale (5));
			btnNum2.Clicked += onKeyboardClickEvent;

			KeyBoardButton btnNum3 = new KeyBoardButton (30);
			btnNum3.ShowLabel = true;
			btnNum3.Path1 = path + "numbutton.png";
			btnNum3.Path2 = path + "numbutton.png";
			btnNum3.Caracter = "3";
			btnNum3.ShiftCaracter = "3";
			btnNum3.SetImage (btnNum3.Path1,  ViewUtils.scale (90),  ViewUtils.scaleHeight (90));
			btnNum3.StateChanged += btnNum3.changeImage;
			btnNum3.SetSizeRequest ( ViewUtils.scale (90),  ViewUtils.scaleHeight (90));
			hbox4.PackStart (btnNum3, false, false,  (uint)ViewUtils.scale (5));
			btnNum3.Clicked += onKeyboardClickEvent;

			KeyBoardButton btnNum4 = new KeyBoardButton (30);
			btnNum4.ShowLabel = true;
			btnNum4.Path1 = path + "numbutton.png";
			btnNum4.Path2 = path + "numbutton.png";
			btnNum4.Caracter = "4";
			btnNum4.ShiftCaracter = "4";
			btnNum4.SetImage (btnNum4.Path1,  ViewUtils.scale (90),  ViewUtils.scaleHeight (90));
			btnNum4.StateChanged += btnNum4.changeImage;
			btnNum4.SetSizeRequest ( ViewUtils.scale (90),  ViewUtils.scaleHeight (90));
			hbox3.PackStart (btnNum4, false, false,  (uint)ViewUtils.scale (5));
			btnNum4.Clicked += onKeyboardClickEvent;

			KeyBoardButton btnNum5 = new KeyBoardButton (30);
			btnNum5.ShowLabel = true;
			btnNum5.Path1 = path + "numbutton.png";
			btnNum5.Path2 = path + "numbutton.png";
			btnNum5.Caracter = "5";
			btnNum5.ShiftCaracter = "5";
			btnNum5.SetImage (btnNum5.Path1,  ViewUtils.scale (90),  ViewUtils.scaleHeight (90));
			btnNum5.StateChanged += btnNum5.changeImage;
			btnNum5.SetSizeRequest ( ViewUtils.scale (90),  ViewUtils.scaleHeight (90));
			hbox3.PackStart (btnNum5, false, false,  (uint)ViewUtils.scale (5));
			btnNum5.Clicked += onKeyboardClickEvent;

			KeyBoardButton btnNum6 = new KeyBoardButton (30);
			btnNum6.ShowLabel = true;
			btnNum6.Path1 = path + "numbutton.png";
			btnNum6.Path2 = path + "numbutton.png";
			btnNum6.Caracter = "6";
			btnNum6.ShiftCaracter = "6";
			btnNum6.SetImage (btnNum6.Path1,  ViewUtils.scale (90),  ViewUtils.scaleHeight (90));
			btnNum6.StateChanged += btnNum6.changeImage;
			btnNum6.SetSizeRequest ( ViewUtils.scale (90),  ViewUtils.scaleHeight (90));
			hbox3.PackStart (btnNum6, false, false,  (uint)ViewUtils.scale (5));
			btnNum6.Clicked += onKeyboardClickEvent;

			KeyBoardButton btnNum7 = new KeyBoardButton (30);
			btnNum7.ShowLabel = true;
			btnNum7.Path1 = path + "numbutton.png";
			btnNum7.Path2 = path + "numbutton.png";
			btnNum7.Caracter = "7";
			btnNum7.ShiftCaracter = "7";
			btnNum7.SetImage (btnNum7.Path1,  ViewUtils.scale (90),  ViewUtils.scaleHeight (90));
			btnNum7.StateChanged += btnNum7.changeImage;
			btnNum7.SetSizeRequest ( ViewUtils.scale (90),  ViewUtils.scaleHeight (90));
			hbox2.PackStart (btnNum7, false, false,  (uint)ViewUtils.scale (5));
			btnNum7.Clicked += onKeyboardClickEvent;

			KeyBoardButton btnNum8 = new KeyBoardButton (30);
			btnNum8.ShowLabel = true;
			btnNum8.Path1 = path + "numbutton.png";
			btnNum8.Path2 = path + "numbutton.png";
			btnNum8.Caracter = "8";
			btnNum8.ShiftCaracter = "8";
			btnNum8.SetImage (btnNum8.Path1,  ViewUtils.scale (90),  ViewUtils.scaleHeight (90));
			btnNum8.StateChanged += btnNum8.changeImage;
			btnNum8.SetSizeRequest ( ViewUtils.scale (90),  ViewUtils.scaleHeight (90));
			hbox2.PackStart (btnNum8, false, false,  (uint)ViewUtils.scale (5));
			btnNum8.Clicked += onKeyboardClickEvent;

			KeyBoardButton btnNum9 = new KeyBoardButton (30);
			btnNum9.ShowLabel = true;
			btnNum9.Path1 = path + "numbutton.png";
			btnNum9.Path2 = path + "numbutton.png";
			btnNum9.Caracter = "9";
			btnNum9.ShiftCaracter = "9";
			btnNum9.SetImage (btnNum9.Path1,  ViewUtils.scale (90),  ViewUtils.scaleHeight (90));
			btnNum9.StateChanged += btnNum9.changeImage;
			btnNum9.SetSizeRequest ( ViewUtils.scale (90),  ViewUtils.scaleHeight (90));
			hbox2.PackStart (btnNum9, false, false,  (uint)ViewUtils.scale (5));
			btnNum9.Clicked += onKeyboardClickEvent;

			KeyBoardButton btnNumZero = new KeyBoardButton (30);
			btnNumZero.ShowLabel = true;
			btnNumZero.Path1 = path + "numzero.png";
			btnNumZero.Path2 = path + "numzero.png";
			btnNumZero.Caracter = "0";
			btnNumZero.ShiftCaracter = "0";
			// Zero is 190 wide, about two 90-wide keys plus padding, so it spans two columns
			// beside the dot key.
			btnNumZero.SetImage (btnNumZero.Path1,  ViewUtils.scale (190),  ViewUtils.scaleHeight (90));
			btnNumZero.StateChanged += btnNumZero.changeImage;
			btnNumZero.SetSizeRequest ( ViewUtils.scale (190),  ViewUtils.scaleHeight (90));
			hbox5.PackStart (btnNumZero, false, false, (uint) ViewUtils.scale (5));
			btnNumZero.Clicked += onKeyboardClickEvent;

			KeyBoardButton btnNumDot = new KeyBoardButton (30);
			btnNumDot.ShowLabel = true;
			btnNumDot.Path1 = path + "numbutton.png";
			btnNumDot.Path2 = path + "numbutton.png";
			btnNumDot.Caracter = ".";
			btnNumDot.ShiftCaracter = ".";
			btnNumDot.SetImage (btnNumDot.Path1,  ViewUtils.scale (90),  ViewUtils.scaleHeight (90));
			btnNumDot.StateChanged += btnNumDot.changeImage;
			btnNumDot.SetSizeRequest ( ViewUtils.scale (90),  ViewUtils.scaleHeight (90));
			hbox5.PackStart (btnNumDot, false, false,  (uint)ViewUtils.scale (5));
			btnNumDot.Clicked += onKeyboardClickEvent;

			//SPACE
			Gtk.EventBox space = new EventBox();
			// An invisible, zero-height box that only adds padding at the top of the right-hand
			// column before Hide.
			space.SetSizeRequest(ViewUtils.scale (50), 0);
			space.VisibleWindow = false;
			vbox2.PackStart(space, false, false, (uint) ViewUtils.scale (5));

			KeyBoardButton btnFn = new KeyBoardButton (30);
			btnFn.Path1 = path + "numkeyboard.png";
			btnFn.Path2 = path + "numkeyboard.png";
			btnFn.Caracter = "Hide";
			btnFn.ShiftCaracter = "Hide";
			btnFn.SetImage (btnFn.Path1,  ViewUtils.scale (90),  ViewUtils.scaleHeight (90));
			btnFn.StateChanged += btnFn.changeImage;
			// Hide closes the keypad without raising OnOKClickedEvent.
			btnFn.Clicked += (a, b) => {
				Destroy();
			};
			btnFn.SetSizeRequest ( ViewUtils.scale (90),  ViewUtils.scaleHeight (90));
			vbox2.PackStart (btnFn, false, false,  (uint)ViewUtils.scale (5));

			KeyBoardButton btnbackspace = new KeyBoardButton (30);
			btnbackspace.Path1 = path + "numbackspace.png";
			btnbackspace.Path2 = path + "numbackspace.png";
			btnbackspace.Caracter = "BackSpace";
			btnbackspace.ShiftCaracter = "BackSpace";
			btnbackspace.SetImage (btnbackspace.Path1,  ViewUtils.scale (90),  ViewUtils.scaleHeight (90));
			btnbackspace.StateChanged += btnbackspace.changeImage;
			btnbackspace.SetSizeRequest ( ViewUtils.scale (90),  ViewUtils.scaleHeight (90));
			vbox2.PackStart (btnbackspace, false, false,  (uint)ViewUtils.scale (5));
			btnbackspace.Clicked += onKeyboardClickEvent;

			KeyBoardButton button = new KeyBoardButton (Environment.OSVersion.Platform == PlatformID.Unix ? 20 : 25);
			button.ShowLabel = true;
			button.Path1 = path + "numenter.png";
			button.Path2 = path + "numenter.png";
			button.Caracter = "Enter";
			button.ShiftCaracter = "Enter";
			// Enter is 190 high so it spans two key rows in the right-hand column.
			button.SetImage (button.Path1,  ViewUtils.scale (90),  ViewUtils.scaleHeight (190));
			button.StateChanged += button.changeImage;		
			button.SetSizeRequest ( ViewUtils.scale (90),  ViewUtils.scaleHeight (190));
			vbox2.PackStart (button, false, false,  (uint)ViewUtils.scale (5));
			button.Clicked += HandleEnterClicked;
			// The entry sits at y 90, inside the display image placed at y 80, so it appears drawn
			// on that background.
			fixbackgroung.Put (displayEntry,  ViewUtils.scale (30), ViewUtils.scaleHeight (90));

			vbox1.PackStart (hbox1, false, false,  (uint)ViewUtils.scale (5));
			vbox1.PackStart (hbox2, false, false,  (uint)ViewUtils.scale (5));
			vbox1.PackStart (hbox3, false, false,  (uint)ViewUtils.scale (5));
			vbox1.PackStart (hbox4, false, false,  (uint)ViewUtils.scale (5));
			vbox1.PackStart (hbox5, false, false,  (uint)ViewUtils.scale (5));

			hboxMaster.PackStart (vbox1, false, false, 0);
			hboxMaster.PackStart (vbox2, false, false,  (uint)ViewUtils.scale (5));
			Gtk.VBox vw = new Gtk.VBox ();
			titleLabel.SetSizeRequest (ViewUtils.scale (460), ViewUtils.scaleHeight (35));
			titleLabel.Xalign = 0;
			vw.Add(titleLabel);
			// The title sits at the top, the display below it, and the key grid from y 200 down.
			fixbackgroung.Put (vw,  ViewUtils.scale (30), ViewUtils.scaleHeight (30));
			fixbackgroung.Put (hboxMaster,  ViewUtils.scale (30), ViewUtils.scaleHeight (200));
			this.Add(fixbackgroung);
			this.ShowAll();
		}

		
		public delegate void OnOKClicked(double  Value);

		/// <summary>
		/// Raised with the parsed value when Enter succeeds.
		/// </summary>
		public event OnOKClicked OnOKClickedEvent;

		/// <summary>
		/// Null or empty text is ignored. If StringUtils.TryGetDouble fails, the window stays open
		/// so the user can correct the entry. On success the event is raised before Destroy, so
		/// subscribers run while the window still exists.
		/// </summary>
		void HandleEnterClicked (object sender, EventArgs e)
		{
			if (DisplayValue == null)
				return;
			if (DisplayValue.Length == 0)
				return;
			double val;
			if (StringUtils.TryGetDouble (DisplayValue, out val)) {
				OnOKClickedEvent (val);
				Destroy ();
			}
		}
	}
}
