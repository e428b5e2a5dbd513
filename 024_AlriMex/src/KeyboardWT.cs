/*
 * Shows an on-screen keyboard window that types into either a Gtk Entry or a TextView buffer,
 * depending on which constructor is used. Each constructor sizes and places the window and then
 * calls AbcKeyboard. AbcKeyboard, NumericKeyboard and CaracterKeyboard each remove the current
 * vbox1 from fx_main and build a fresh set of rows, and their switch keys call one another to
 * change layout. Character keys go to onKeyboardClickEvent, which runs the text through
 * GetASCIICaracter so that an accent pending in specialCaracter combines with the next key, then
 * inserts it at iniPos in the Entry or at the TextView cursor. shiftActivated is shared by every
 * layout and decides whether Caracter or ShiftCaracter is typed. OnDeleteEvent runs on focus loss,
 * on the hide key, or on Enter for an Entry; it moves the parent back to its saved position and
 * destroys the window.
 */
namespace AlriMex
{
	using System;
	using System.Collections.Generic;
	using System.Drawing;

	using Gtk;
	using Pango;

	using Color = Gdk.Color;
	using Rectangle = Gdk.Rectangle;
	using Window = Gtk.Window;

	/// <summary>
	/// Borderless or titled toplevel window whose content is rebuilt in place whenever the layout
	/// changes. Only the fields below survive a layout switch: the target widgets, the insertion
	/// offset, the shift flag, the pending accent and the saved parent position.
	/// </summary>
	public class KeyboardWT : Gtk.Window 
	{
		/// <summary>
		/// Prefix joined to every key image name, for example "keyboard/" + "quertybutton.png"
		/// gives "keyboard/quertybutton.png"; changing it moves where all key images are looked up.
		/// </summary>
		private string directory = "keyboard/";
		/// <summary>
		/// Accent waiting to be combined with the next typed key; the empty string means none is
		/// pending. The accent keys set it without inserting anything, GetASCIICaracter reads it,
		/// and onKeyboardClickEvent clears it after every handled key, backspace included.
		/// </summary>
		private string specialCaracter = "";

		/// <summary>
		/// Root container of the current layout, placed in fx_main at (5,5); each layout method
		/// removes the old one before creating a new one, so only one set of rows is shown at a
		/// time.
		/// </summary>
		VBox vbox1;

		/// <summary>
		/// Top row: ten character keys followed by the wide backspace key.
		/// </summary>
		HBox hbox2;

		/// <summary>
		/// Second row: starts with a 10-unit invisible spacer, then the character keys; the Enter
		/// key sits beside it but is placed directly in fx_main.
		/// </summary>
		HBox hbox3;

		/// <summary>
		/// Third row; in the numeric and symbol layouts it begins with a 120-unit invisible spacer.
		/// </summary>
		HBox hbox4;

		/// <summary>
		/// Bottom row with shift (ABC layout only), the layout switch keys, the space bar and the
		/// hide key.
		/// </summary>
		HBox hbox5;

		/// <summary>
		/// Packed as a fifth row in every layout but never given children.
		/// </summary>
		HBox hbox6;

		/// <summary>
		/// Absolute-position container holding vbox1 at (5,5) and every Enter key at (660,70); in
		/// the second constructor it sits inside an EventBox that carries the background colour.
		/// </summary>
		Fixed fx_main;

		/// <summary>
		/// Set only by NumericKeyboard; its click switches to CaracterKeyboard.
		/// </summary>
		KeyBoardButton symbolChange;

		/// <summary>
		/// Set by AbcKeyboard; assigned twice there, so after a build it refers to the second of
		/// the two switch keys packed in the bottom row.
		/// </summary>
		KeyBoardButton numericChange;

		/// <summary>
		/// Set by NumericKeyboard and CaracterKeyboard, each of which assigns it twice; it ends up
		/// holding the last ABC key created.
		/// </summary>
		KeyBoardButton abcChange;

		/// <summary>
		/// Rebuilt by every layout; types a single space through onKeyboardClickEvent.
		/// </summary>
		KeyBoardButton spaceBar;

		/// <summary>
		/// Rebuilt by every layout; its click is wired straight to OnDeleteEvent, so it closes the
		/// keyboard rather than typing.
		/// </summary>
		KeyBoardButton keyboardHide;

		/// <summary>
		/// Created only in AbcKeyboard; it toggles shiftActivated and swaps between the plain and
		/// selected shift images.
		/// </summary>
		KeyBoardButton RightShift;


		/// <summary>
		/// Parent window position captured in the two parent-aware constructors; OnDeleteEvent
		/// moves the parent back here. They stay 0 when the Entry-only constructor is used, but
		/// that path never reads them because _parentwindow is null.
		/// </summary>
		private int px;
		private int py;

		/// <summary>
		/// Entry that receives text when set; in the Entry constructors it is the only target, and
		/// a null value simply skips the Entry branches in onKeyboardClickEvent.
		/// </summary>
		public Entry ModifyEntry { get; set; }

		/// <summary>
		/// Buffer of the TextView target. When it is non-null, Enter inserts a newline instead of
		/// firing OnEnterKeyPress and closing.
		/// </summary>
		public TextBuffer ModifyTextView { get; set; }

		/// <summary>
		/// Parent given to the second and third constructors; null after the first, which makes
		/// OnDeleteEvent skip the repositioning step.
		/// </summary>
		Window _parentwindow;

		/// <summary>
		/// Insertion offset into ModifyEntry, passed by ref to InsertText so each insertion moves
		/// it past the inserted text; for example, starting at 2 and typing "á" leaves it at 3.
		/// </summary>
		private int iniPos;

		/// <summary>
		/// Raised when Enter is pressed while no TextView buffer is attached, just before the
		/// keyboard closes.
		/// </summary>
		public event EnterKeyPressHandler OnEnterKeyPress;

		public delegate void EnterKeyPressHandler();

		/// <summary>
		/// Shift state shared by all layouts; it only changes through the RightShift handler, so
		/// typing a letter does not clear it and it survives switching layouts.
		/// </summary>
		private bool shiftActivated;

		/// <summary>
		/// Entry-only keyboard with no parent: undecorated, hinted as a dialog and centred. iniPos
		/// is not set here, so the first insertion goes at offset 0.
		/// </summary>
		public KeyboardWT(ref Entry entry) : base(WindowType.Toplevel)
		{
			this.ModifyEntry = entry;

			// Losing focus closes the keyboard through the same path as the hide key.
			FocusOutEvent += new FocusOutEventHandler(this.OnDeleteEvent);
			AllowGrow = false;
			// Width is a fixed 770 here, while the other constructors pass their widths through
			// Constants.scale; the height goes through Constants.scaleHeight in all three.
			SetSizeRequest(770, Constants.scaleHeight(270));
			Decorated = false;
			WindowPosition = WindowPosition.Center;
			this.TypeHint = Gdk.WindowTypeHint.Dialog;
			this.fx_main = new Fixed();
			this.Add(this.fx_main);

			// Builds the letter layout before ShowAll so the window first appears with letters.
			AbcKeyboard();

			this.ShowAll();
		}

		/// <summary>
		/// Entry keyboard tied to a parent window: titled, transient for the parent, and placed at
		/// a fixed offset from the parent's position.
		/// </summary>
		public KeyboardWT(Window win, ref Entry entry) : base(WindowType.Toplevel)
		{
			// Starts typing where the Entry's cursor is at the moment the keyboard opens, not at
			// the end of the text.
			this.iniPos = entry.CursorPosition;

			this.ModifyEntry = entry;

			this.FocusOutEvent += new FocusOutEventHandler(this.OnDeleteEvent);
			this.AllowGrow = false;
			this.SetSizeRequest(Constants.scale(767), Constants.scaleHeight(270));
			this.Decorated = true;
			this.WindowPosition = WindowPosition.Center;
			this.TypeHint = Gdk.WindowTypeHint.Desktop;
			this.Title = "Teclado virtual";
			this.TransientFor = win;
			this.fx_main = new Fixed();
			EventBox eb = new EventBox();
			eb.HeightRequest = Constants.scaleHeight(270);
			eb.WidthRequest = Constants.scale(760);
			// The background comes from the application configuration through the EventBox,
			// because fx_main has no window of its own to paint.
			eb.ModifyBg(StateType.Normal, AlriMex.Controller.MainController.Singleton.Configuration.BackgroundColor);
			eb.Add(this.fx_main);
			this.Add(eb);
			// These locals hide the px and py fields; the fields themselves are filled from the
			// parent window just below.
			int px, py;

			this.GetPosition(out px, out py);

			this._parentwindow = win;

			// Stores the parent's current position in the fields, both to place the keyboard and
			// so OnDeleteEvent can restore the parent later.
			win.GetPosition(out this.px, out this.py);
			// Offsets 30 right and 468 (768 - 300) down from the parent's origin; a parent at
			// (100,50) puts the keyboard at (130,518).
			this.Move(this.px + 30, this.py + 768 - 300);
			AbcKeyboard();

			this.ShowAll();
		}

		/// <summary>
		/// TextView keyboard: modal and transient for the parent. Only the buffer is kept, so text
		/// goes in at the buffer's cursor and Enter inserts a newline rather than closing.
		/// </summary>
		public KeyboardWT(Window win, ref TextView textView) : base(WindowType.Toplevel)
		{
			// ModifyEntry stays null, so every Entry branch in onKeyboardClickEvent is skipped for
			// this keyboard.
			this.ModifyTextView = textView.Buffer;
			this.FocusOutEvent += new FocusOutEventHandler(this.OnDeleteEvent);
			AllowGrow = false;
			Decorated = true;
			SetSizeRequest(Constants.scale(770), Constants.scaleHeight(270));
			WindowPosition = WindowPosition.Center;
			this.fx_main = new Fixed();
			// Here fx_main gets an explicit size request matching the window, since there is no
			// EventBox around it in this constructor.
			this.fx_main.WidthRequest = Constants.scale(770);
			this.fx_main.HeightRequest = Constants.scaleHeight(270);
			this.Add(this.fx_main);
			// Modal so the parent does not take input while the keyboard is open.
			Modal = true;
			this.Title = "Teclado virtual";
			this.TypeHint = Gdk.WindowTypeHint.Desktop;
			this.TransientFor = win;

			int px, py;

			this.GetPosition(out px, out py);

			this._parentwindow = win;

			win.GetPosition(out this.px, out this.py);
			// Same placement rule as the Entry-with-parent constructor: parent origin plus (30,
			// 468).
			this.Move(this.px + 30, this.py + 768 - 300);
			AbcKeyboard();

			this.ShowAll();
		}

		/// <summary>
		/// Shared close path for focus-out, the hide keys and Enter in Entry mode. It restores the
		/// parent first, then destroys this window.
		/// </summary>
		protected void OnDeleteEvent(object sender, EventArgs args)
		{
			if (this._parentwindow != null)
			{
				// Moves the parent back to where it was when the keyboard opened, then makes it
				// keep centring from now on.
				this._parentwindow.Move(this.px, this.py);
				this._parentwindow.WindowPosition = WindowPosition.CenterAlways;
			}

			// After this the instance must not be used again; buttons and event handlers go away
			// with the window.
			this.Destroy();
		}
		  
		/// <summary>
		/// Handler for every typing key. Backspace is detected by the key's text, Enter either
		/// closes the keyboard or falls through as "\n", and any other key is inserted after accent
		/// composition. Shift chooses between the key's two strings. The pending accent is cleared
		/// on the way out.
		/// </summary>
		protected void onKeyboardClickEvent(object button, EventArgs args)
		{
			// A key counts as backspace if either of its strings is "BackSpace"; every backspace
			// key sets both.
			if ( !((button as KeyBoardButton).Caracter == "BackSpace") && !((button as KeyBoardButton).ShiftCaracter == "BackSpace") )
			{
				// Enter keys set both strings to "\n". In Entry mode Enter ends input here; in
				// TextView mode it continues below and inserts a newline.
				if (((button as KeyBoardButton).Caracter == "\n") || ((button as KeyBoardButton).ShiftCaracter == "\n"))
				{
					// A null buffer means the keyboard was built for an Entry, so Enter is treated
					// as submit.
					if (this.ModifyTextView == null)
					{
						try
						{
							// Invoked without a null check: with no subscriber the call throws and
							// the empty catch absorbs it, and anything a subscriber throws is
							// swallowed as well, so the keyboard still closes.
							this.OnEnterKeyPress();
						}
						catch (System.Exception)
						{
						}

						// Returns before the accent reset at the end, but the window is being
						// destroyed so the pending accent no longer matters.
						this.OnDeleteEvent(button, args);
						return;
					}
				}

				// Shift decides which of the key's two strings is typed; in the numeric and symbol
				// layouts both strings are the same, so shift has no effect there.
				if (shiftActivated)
				{
					if (ModifyEntry != null)
					{
						// The ref argument moves iniPos past the inserted text, so consecutive
						// presses append in order starting from the original cursor.
						this.ModifyEntry.InsertText(this.GetASCIICaracter((button as KeyBoardButton).ShiftCaracter), ref this.iniPos);
					}

					if (this.ModifyTextView != null)
					{
						// Inserts at the buffer's own cursor, which moves with it; iniPos plays no
						// part for TextView targets.
						this.ModifyTextView.InsertAtCursor(this.GetASCIICaracter((button as KeyBoardButton).ShiftCaracter));
					}

				}
				else
				{
					if (ModifyEntry != null)
					{
						this.ModifyEntry.InsertText(this.GetASCIICaracter((button as KeyBoardButton).Caracter), ref this.iniPos);
					}

					if (this.ModifyTextView != null)
					{
						this.ModifyTextView.InsertAtCursor(this.GetASCIICaracter((button as KeyBoardButton).Caracter));
					}
				}

			}
			else
			{
				// Backspace on an Entry removes the last character of the whole text, whatever
				// iniPos is, and leaves iniPos unchanged.
				if (ModifyEntry != null)
				{
					if (this.ModifyEntry.Text.Length > 0)
					{
						// For text "abc" this deletes the range 2 to 3, leaving "ab".
						this.ModifyEntry.DeleteText(this.ModifyEntry.Text.Length - 1, this.ModifyEntry.Text.Length);
					}
				}


				// Backspace on a TextView removes the character just before the buffer cursor, not
				// the last character of the text.
				if (this.ModifyTextView != null)
				{
					if (this.ModifyTextView.Text.Length > 0)
					{
						// Offset the cursor will land on after the deletion; a cursor at 0 gives
						// -1, and the check below then does nothing.
						int cursorPosition = this.ModifyTextView.CursorPosition - 1;

						if (cursorPosition >= 0)
						{
							// Rewrites the whole buffer text with one character removed; for "abc"
							// with the cursor at 3 it removes index 2 and leaves "ab".
							this.ModifyTextView.Text = this.ModifyTextView.Text.Remove(this.ModifyTextView.CursorPosition - 1, 1);
							var iter = this.ModifyTextView.GetIterAtOffset(cursorPosition);

							var newIter = this.ModifyTextView.GetIterAtOffset(cursorPosition);
							// Replacing Text moves the cursor, so it is put back explicitly at the
							// offset computed earlier, 2 in the "abc" example.
							this.ModifyTextView.PlaceCursor(iter);
						}
					}
				}
			}

		
			
			// Any handled key, backspace included, uses up the pending accent, so an accent only
			// affects the key pressed right after it.
			if (this.specialCaracter != "")
			{
				this.specialCaracter = "";
			}
		}

		/// <summary>
		/// Combines the pending accent in specialCaracter with the typed key. With no accent
		/// pending the key text comes back unchanged. Each known accent has a table of the ten
		/// vowels in lower and upper case, and any other key, or an accent without a table, returns
		/// the accent followed by the key, so the accent still appears.
		/// </summary>
		private string GetASCIICaracter(string caracter)
		{
			// The empty string is the "no accent" marker set at field initialisation and by the
			// reset in onKeyboardClickEvent.
			if (this.specialCaracter != "")
			{
				switch (this.specialCaracter)
				{
					// Set by the shifted acute/grave key in the letter layout; for example,
					// pending "`" with shift on and key "E" gives "È".
					case "`":
						switch (caracter)
						{
							case "a":
								return "à";
							case "A":
								return "À";
							case "e":
								return "è";
							case "E":
								return "È";
							case "i":
								return "ì";
							case "I":
								return "Ì";
							case "o":
								return "ò";
							case "O":
								return "Ò";
							case "u":
								return "ù";
							case "U":
								return "Ù";
							default:
								// Non-vowels keep both characters: pending "`" and key "x" gives
								// "`x", and the space bar gives "` ".
								return this.specialCaracter + caracter;
						}
					// Set by the unshifted acute/grave key; pending "´" with key "a" gives "á".
					case "´":
						switch (caracter)
						{
							case "a":
								return "á";
							case "A":
								return "Á";
							case "e":
								return "é";
							case "E":
								return "É";
							case "i":
								return "í";
							case "I":
								return "Í";
							case "o":
								return "ó";
							case "O":
								return "Ó";
							case "u":
								return "ú";
							case "U":
								return "Ú";
							default:
								return this.specialCaracter + caracter;
						}
					// Set only by the "^" key in the symbol layout; pending "^" with "o" gives
					// "ô".
					case "^":
						switch (caracter)
						{
							case "a":
								return "â";
							case "A":
								return "Â";
							case "e":
								return "ê";
							case "E":
								return "Ê";
							case "i":
								return "î";
							case "I":
								return "Î";
							case "o":
								return "ô";
							case "O":
								return "Ô";
							case "u":
								return "û";
							case "U":
								return "Û";
							default:
								return this.specialCaracter + caracter;
						}
					// Set by the "~" key in the numeric and symbol layouts. The table uses tilde
					// forms for a and o and diaeresis forms for e, i and u, so "~" then "u" gives
					// "ü".
					case "~":
						switch (caracter)
						{
							case "a":
								return "ã";
							case "A":
								return "Ã";
							case "e":
								return "ë";
							case "E":
								return "Ë";
							case "i":
								return "ï";
							case "I":
								return "Ï";
							case "o":
								return "õ";
							case "O":
								return "Õ";
							case "u":
								return "ü";
							case "U":
								return "Ü";
							default:
								return this.specialCaracter + caracter;
						}
					// An accent value with no table falls back to simple concatenation.
					default:
						return this.specialCaracter + caracter;
				}
			}
			else
			{
				// No accent pending: the key's own text is used as is, including multi-character
				// keys such as "R$".
				return caracter;
			}
		}

		/// <summary>
		/// Builds the letter layout with shift, accent, numeric switch, space and hide keys, and
		/// replaces whatever layout was shown. Called from the constructors and from every ABC key.
		/// </summary>
		private void AbcKeyboard()
		{
			// On the first build vbox1 is still null; on later builds the old rows leave fx_main
			// so the new ones do not stack on top of them.
			if (this.vbox1 != null)
			{
				this.fx_main.Remove(this.vbox1);
			}

			// New containers every time, so no key from the previous layout stays packed in these
			// rows.
			this.vbox1 = new VBox();
			this.hbox2 = new HBox();
			this.hbox3 = new HBox();
			this.hbox4 = new HBox();
			this.hbox5 = new HBox();
			this.hbox6 = new HBox();

			// Every character key follows the same steps: two image paths, the two strings
			// onKeyboardClickEvent picks between, an image and size request of 60 by 60 design
			// units, packing with 2 units of padding, and the shared click handler.
			KeyBoardButton q = new KeyBoardButton();
			// ShowLabel is set on character keys; keys that are only an image, such as backspace,
			// Enter, space, shift and hide, leave it unset.
			q.ShowLabel = true;
			q.Path1 = this.directory + "quertybutton.png";
			q.Path2 = this.directory + "quertybutton.png";
			q.Caracter = "q";
			q.ShiftCaracter = "Q";
			// The image is set at the same design size as the size request below, so the picture
			// matches the button area.
			q.SetImage(q.Path1, Constants.scale(60), Constants.scaleHeight(60));
			// StateChanged is wired to the button's own changeImage so it can react to pressed and
			// hover states; both paths are the same image here.
			q.StateChanged += q.changeImage;
			q.SetSizeRequest(Constants.scale(60), Constants.scaleHeight(60));
			this.hbox2.PackStart(q, false, false, (uint)Constants.scale(2));
			// Clicks go to the shared typing handler; only the keys that change state (accents,
			// shift, layout switches, hide) use their own handlers.
			q.Clicked += new EventHandler(this.onKeyboardClickEvent);
			KeyBoardButton w = new KeyBoardButton();
			w.ShowLabel = true;
			w.Path1 = this.directory + "quertybutton.png";
			w.Path2 = this.directory + "quertybutton.png";
			w.Caracter = "w";
			w.ShiftCaracter = "W";
			w.SetImage(w.Path1, Constants.scale(60), Constants.scaleHeight(60));
			w.StateChanged += w.changeImage;
			w.SetSizeRequest(Constants.scale(60), Constants.scaleHeight(60));
			this.hbox2.PackStart(w, false, false, (uint)Constants.scale(2));
			w.Clicked += new EventHandler(this.onKeyboardClickEvent);
			KeyBoardButton e = new KeyBoardButton();
			e.ShowLabel = true;
			e.Path1 = this.directory + "quertybutton.png";
			e.Path2 = this.directory + "quertybutton.png";
			e.Caracter = "e";
			e.ShiftCaracter = "E";
			e.SetImage(e.Path1, Constants.scale(60), Constants.scaleHeight(60));
			e.StateChanged += e.changeImage;
			e.SetSizeRequest(Constants.scale(60), Constants.scaleHeight(60));
			this.hbox2.PackStart(e, false, false, (uint)Constants.scale(2));
			e.Clicked += new EventHandler(this.onKeyboardClickEvent);
			KeyBoardButton r = new KeyBoardButton();
			r.ShowLabel = true;
			r.Path1 = this.directory + "quertybutton.png";
			r.Path2 = this.directory + "quertybutton.png";
			r.Caracter = "r";
			r.ShiftCaracter = "R";
			r.SetImage(r.Path1, Constants.scale(60), Constants.scaleHeight(60));
			r.StateChanged += r.changeImage;
			r.SetSizeRequest(Constants.scale(60), Constants.scaleHeight(60));
			this.hbox2.PackStart(r, false, false, (uint)Constants.scale(2));
			r.Clicked += new EventHandler(this.onKeyboardClickEvent);
			KeyBoardButton t = new KeyBoardButton();
			t.ShowLabel = true;
			t.Path1 = this.directory + "quertybutton.png";
			t.Path2 = this.directory + "quertybutton.png";
			t.Caracter = "t";
			t.ShiftCaracter = "T";
			t.SetImage(t.Path1, Constants.scale(60), Constants.scaleHeight(60));
			t.StateChanged += t.changeImage;
			t.SetSizeRequest(Constants.scale(60), Constants.scaleHeight(60));
			this.hbox2.PackStart(t, false, false, (uint)Constants.scale(2));
			t.Clicked += new EventHandler(this.onKeyboardClickEvent);
			KeyBoardButton y = new KeyBoardButton();
			y.ShowLabel = true;
			y.Path1 = this.directory + "quertybutton.png";
			y.Path2 = this.directory + "quertybutton.png";
			y.Caracter = "y";
			y.ShiftCaracter = "Y";
			y.SetImage(y.Path1, Constants.scale(60), Constants.scaleHeight(60));
			y.StateChanged += y.changeImage;
			y.SetSizeRequest(Constants.scale(60), Constants.scaleHeight(60));
			this.hbox2.PackStart(y, false, false, (uint)Constants.scale(2));
			y.Clicked += new EventHandler(this.onKeyboardClickEvent);

			KeyBoardButton u = new KeyBoardButton();
			u.ShowLabel = true;
			u.Path1 = this.directory + "quertybutton.png";
			u.Path2 = this.directory + "quertybutton.png";
			u.Caracter = "u";
			u.ShiftCaracter = "U";
			u.SetImage(u.Path1, Constants.scale(60), Constants.scaleHeight(60));
			u.StateChanged += u.changeImage;
			u.SetSizeRequest(Constants.scale(60), Constants.scaleHeight(60));
			this.hbox2.PackStart(u, false, false, (uint)Constants.scale(2));
			u.Clicked += new EventHandler(this.onKeyboardClickEvent);
			KeyBoardButton i = new KeyBoardButton();
			i.ShowLabel = true;
			i.Path1 = this.directory + "quertybutton.png";
			i.Path2 = this.directory + "quertybutton.png";
			i.Caracter = "i";
			i.ShiftCaracter = "I";
			i.SetImage(i.Path1, Constants.scale(60), Constants.scaleHeight(60));
			i.StateChanged += i.changeImage;
			i.SetSizeRequest(Constants.scale(60), Constants.scaleHeight(60));
			this.hbox2.PackStart(i, false, false, (uint)Constants.scale(2));
			i.Clicked += new EventHandler(this.onKeyboardClickEvent);
			KeyBoardButton o = new KeyBoardButton();
			o.ShowLabel = true;
			o.Path1 = this.directory + "quertybutton.png";
			o.Path2 = this.directory + "quertybutton.png";
			o.Caracter = "o";
			o.ShiftCaracter = "O";
			o.SetImage(o.Path1, Constants.scale(60), Constants.scaleHeight(60));
			o.StateChanged += o.changeImage;
			o.SetSizeRequest(Constants.scale(60), Constants.scaleHeight(60));
			this.hbox2.PackStart(o, false, false, (uint)Constants.scale(2));
			o.Clicked += new EventHandler(this.onKeyboardClickEvent);
			KeyBoardButton p = new KeyBoardButton();
			p.ShowLabel = true;
			p.Path1 = this.directory + "quertybutton.png";
			p.Path2 = this.directory + "quertybutton.png";
			p.Caracter = "p";
			p.ShiftCaracter = "P";
			p.SetImage(p.Path1, Constants.scale(60), Constants.scaleHeight(60));
			p.StateChanged += p.changeImage;
			p.SetSizeRequest(Constants.scale(60), Constants.scaleHeight(60));
			this.hbox2.PackStart(p, false, false, (uint)Constants.scale(2));
			p.Clicked += new EventHandler(this.onKeyboardClickEvent);

			// Wider 110-unit key ending the top row; its "BackSpace" text is the marker
			// onKeyboardClickEvent checks for, so that word is never typed.
			KeyBoardButton backspace = new KeyBoardButton();
			backspace.Path1 = this.directory + "quertybackspace.png";
			backspace.Path2 = this.directory + "quertybackspace.png";
			backspace.Caracter = "BackSpace";
			backspace.ShiftCaracter = "BackSpace";
			backspace.SetImage(backspace.Path1, Constants.scale(110), Constants.scaleHeight(60));
			backspace.StateChanged += backspace.changeImage;
			backspace.SetSizeRequest(Constants.scale(110), Constants.scaleHeight(60));
			this.hbox2.PackStart(backspace, false, false, (uint)Constants.scale(2));
			backspace.Clicked += new EventHandler(this.onKeyboardClickEvent);

			// Invisible 10-unit spacer that offsets the second row to the right; VisibleWindow
			// false keeps it from painting over the background.
			EventBox eb = new EventBox();
			eb.SetSizeRequest(Constants.scale(10), Constants.scaleHeight(60));
			eb.VisibleWindow = false;
			this.hbox3.PackStart(eb, false, false, (uint)Constants.scale(2));
			KeyBoardButton a = new KeyBoardButton();
			a.ShowLabel = true;
			a.Path1 = this.directory + "quertybutton.png";
			a.Path2 = this.directory + "quertybutton.png";
			a.Caracter = "a";
			a.ShiftCaracter = "A";
			a.SetImage(a.Path1, Constants.scale(60), Constants.scaleHeight(60));
			a.StateChanged += a.changeImage;
			a.SetSizeRequest(Constants.scale(60), Constants.scaleHeight(60));
			this.hbox3.PackStart(a, false, false, (uint)Constants.scale(2));
			a.Clicked += new EventHandler(this.onKeyboardClickEvent);
			KeyBoardButton s = new KeyBoardButton();
			s.ShowLabel = true;
			s.Path1 = this.directory + "quertybutton.png";
			s.Path2 = this.directory + "quertybutton.png";
			s.Caracter = "s";
			s.ShiftCaracter = "S";
			s.SetImage(s.Path1, Constants.scale(60), Constants.scaleHeight(60));
			s.StateChanged += s.changeImage;
			s.SetSizeRequest(Constants.scale(60), Constants.scaleHeight(60));
			this.hbox3.PackStart(s, false, false, (uint)Constants.scale(2));
			s.Clicked += new EventHandler(this.onKeyboardClickEvent);
			KeyBoardButton d = new KeyBoardButton();
			d.ShowLabel = true;
			d.Path1 = this.directory + "quertybutton.png";
			d.Path2 = this.directory + "quertybutton.png";
			d.Caracter = "d";
			d.ShiftCaracter = "D";
			d.SetImage(d.Path1, Constants.scale(60), Constants.scaleHeight(60));
			d.StateChanged += d.changeImage;
			d.SetSizeRequest(Constants.scale(60), Constants.scaleHeight(60));
			this.hbox3.PackStart(d, false, false, (uint)Constants.scale(2));
			d.Clicked += new EventHandler(this.onKeyboardClickEvent);
			KeyBoardButton f = new KeyBoardButton();
			f.ShowLabel = true;
			f.Path1 = this.directory + "quertybutton.png";
			f.Path2 = this.directory + "quertybutton.png";
			f.Caracter = "f";
			f.ShiftCaracter = "F";
			f.SetImage(f.Path1, Constants.scale(60), Constants.scaleHeight(60));
			f.StateChanged += f.changeImage;
			f.SetSizeRequest(Constants.scale(60), Constants.scaleHeight(60));
			this.hbox3.PackStart(f, false, false, (uint)Constants.scale(2));
			f.Clicked += new EventHandler(this.onKeyboardClickEvent);
			KeyBoardButton g = new KeyBoardButton();
			g.ShowLabel = true;
			g.Path1 = this.directory + "quertybutton.png";
			g.Path2 = this.directory + "quertybutton.png";
			g.Caracter = "g";
			g.ShiftCaracter = "G";
			g.SetImage(g.Path1, Constants.scale(60), Constants.scaleHeight(60));
			g.StateChanged += g.changeImage;
			g.SetSizeRequest(Constants.scale(60), Constants.scaleHeight(60));
			this.hbox3.PackStart(g, false, false, (uint)Constants.scale(2));
			g.Clicked += new EventHandler(this.onKeyboardClickEvent);
			KeyBoardButton h = new KeyBoardButton();
			h.ShowLabel = true;
			h.Path1 = this.directory + "quertybutton.png";
			h.Path2 = this.directory + "quertybutton.png";
			h.Caracter = "h";
			h.ShiftCaracter = "H";
			h.SetImage(h.Path1, Constants.scale(60), Constants.scaleHeight(60));
			h.StateChanged += h.changeImage;
			h.SetSizeRequest(Constants.scale(60), Constants.scaleHeight(60));
			this.hbox3.PackStart(h, false, false, (uint)Constants.scale(2));
			h.Clicked += new EventHandler(this.onKeyboardClickEvent);
			KeyBoardButton j = new KeyBoardButton();
			j.ShowLabel = true;
			j.Path1 = this.directory + "quertybutton.png";
			j.Path2 = this.directory + "quertybutton.png";
			j.Caracter = "j";
			j.ShiftCaracter = "J";
			j.SetImage(j.Path1, Constants.scale(60), Constants.scaleHeight(60));
			j.StateChanged += j.changeImage;
			j.SetSizeRequest(Constants.scale(60), Constants.scaleHeight(60));
			this.hbox3.PackStart(j, false, false, (uint)Constants.scale(2));
			j.Clicked += new EventHandler(this.onKeyboardClickEvent);

			KeyBoardButton k = new KeyBoardButton();
			k.ShowLabel = true;
			k.Path1 = this.directory + "quertybutton.png";
			k.Path2 = this.directory + "quertybutton.png";
			k.Caracter = "k";
			k.ShiftCaracter = "K";
			k.SetImage(k.Path1, Constants.scale(60), Constants.scaleHeight(60));
			k.StateChanged += k.changeImage;
			k.SetSizeRequest(Constants.scale(60), Constants.scaleHeight(60));
			this.hbox3.PackStart(k, false, false, (uint)Constants.scale(2));
			k.Clicked += new EventHandler(this.onKeyboardClickEvent);
			KeyBoardButton l = new KeyBoardButton();
			l.ShowLabel = true;
			l.Path1 = this.directory + "quertybutton.png";
			l.Path2 = this.directory + "quertybutton.png";
			l.Caracter = "l";
			l.ShiftCaracter = "L";
			l.SetImage(l.Path1, Constants.scale(60), Constants.scaleHeight(60));
			l.StateChanged += l.changeImage;
			l.SetSizeRequest(Constants.scale(60), Constants.scaleHeight(60));
			this.hbox3.PackStart(l, false, false, (uint)Constants.scale(2));
			l.Clicked += new EventHandler(this.onKeyboardClickEvent);
			// Cedilla key; with an accent pending it goes through the default case, for example
			// "´" then "ç" gives "´ç".
			KeyBoardButton ccedilla = new KeyBoardButton();
			ccedilla.ShowLabel = true;
			ccedilla.Path1 = this.directory + "quertybutton.png";
			ccedilla.Path2 = this.directory + "quertybutton.png";
			ccedilla.Caracter = "ç";
			ccedilla.ShiftCaracter = "Ç";
			ccedilla.SetImage(ccedilla.Path1, Constants.scale(60), Constants.scaleHeight(60));
			ccedilla.StateChanged += ccedilla.changeImage;
			ccedilla.SetSizeRequest(Constants.scale(60), Constants.scaleHeight(60));
			this.hbox3.PackStart(ccedilla, false, false, (uint)Constants.scale(2));
			ccedilla.Clicked += new EventHandler(this.onKeyboardClickEvent);

			// Tall Enter key, 96 by 124 units, covering the height of two rows.
			KeyBoardButton enter = new KeyBoardButton();
			enter.Path1 = this.directory + "quertyenter.png";
			enter.Path2 = this.directory + "quertyenter.png";
			enter.Caracter = "\n";
			enter.ShiftCaracter = "\n";
			enter.SetImage(enter.Path1, Constants.scale(96), Constants.scaleHeight(124));
			enter.StateChanged += enter.changeImage;
			enter.SetSizeRequest(Constants.scale(96), Constants.scaleHeight(124));
			// Placed in fx_main rather than in a row, so the vbox1 removal at the start of a
			// layout build does not take it off; each rebuild puts another Enter key at (660,70).
			this.fx_main.Put(enter, Constants.scale(660), Constants.scaleHeight(70));
			enter.Clicked += new EventHandler(this.onKeyboardClickEvent);

			KeyBoardButton z = new KeyBoardButton();
			z.ShowLabel = true;
			z.Path1 = this.directory + "quertybutton.png";
			z.Path2 = this.directory + "quertybutton.png";
			z.Caracter = "z";
			z.ShiftCaracter = "Z";
			z.SetImage(z.Path1, Constants.scale(60), Constants.scaleHeight(60));
			z.StateChanged += z.changeImage;
			z.SetSizeRequest(Constants.scale(60), Constants.scaleHeight(60));
			this.hbox4.PackStart(z, false, false, (uint)Constants.scale(2));
			z.Clicked += new EventHandler(this.onKeyboardClickEvent);
			KeyBoardButton x = new KeyBoardButton();
			x.ShowLabel = true;
			x.Path1 = this.directory + "quertybutton.png";
			x.Path2 = this.directory + "quertybutton.png";
			x.Caracter = "x";
			x.ShiftCaracter = "X";
			x.SetImage(x.Path1, Constants.scale(60), Constants.scaleHeight(60));
			x.StateChanged += x.changeImage;
			x.SetSizeRequest(Constants.scale(60), Constants.scaleHeight(60));
			this.hbox4.PackStart(x, false, false, (uint)Constants.scale(2));
			x.Clicked += new EventHandler(this.onKeyboardClickEvent);
			KeyBoardButton c = new KeyBoardButton();
			c.ShowLabel = true;
			c.Path1 = this.directory + "quertybutton.png";
			c.Path2 = this.directory + "quertybutton.png";
			c.Caracter = "c";
			c.ShiftCaracter = "C";
			c.SetImage(c.Path1, Constants.scale(60), Constants.scaleHeight(60));
			c.StateChanged += c.changeImage;
			c.SetSizeRequest(Constants.scale(60), Constants.scaleHeight(60));
			this.hbox4.PackStart(c, false, false, (uint)Constants.scale(2));
			c.Clicked += new EventHandler(this.onKeyboardClickEvent);
			KeyBoardButton v = new KeyBoardButton();
			v.ShowLabel = true;
			v.Path1 = this.directory + "quertybutton.png";
			v.Path2 = this.directory + "quertybutton.png";
			v.Caracter = "v";
			v.ShiftCaracter = "V";
			v.SetImage(v.Path1, Constants.scale(60), Constants.scaleHeight(60));
			v.StateChanged += v.changeImage;
			v.SetSizeRequest(Constants.scale(60), Constants.scaleHeight(60));
			this.hbox4.PackStart(v, false, false, (uint)Constants.scale(2));
			v.Clicked += new EventHandler(this.onKeyboardClickEvent);
			KeyBoardButton b = new KeyBoardButton();
			b.ShowLabel = true;
			b.Path1 = this.directory + "quertybutton.png";
			b.Path2 = this.directory + "quertybutton.png";
			b.Caracter = "b";
			b.ShiftCaracter = "B";
			b.SetImage(b.Path1, Constants.scale(60), Constants.scaleHeight(60));
			b.StateChanged += b.changeImage;
			b.SetSizeRequest(Constants.scale(60), Constants.scaleHeight(60));
			this.hbox4.PackStart(b, false, false, (uint)Constants.scale(2));
			b.Clicked += new EventHandler(this.onKeyboardClickEvent);
			KeyBoardButton n = new KeyBoardButton();
			n.ShowLabel = true;
			n.Path1 = this.directory + "quertybutton.png";
			n.Path2 = this.directory + "quertybutton.png";
			n.Caracter = "n";
			n.ShiftCaracter = "N";
			n.SetImage(n.Path1, Constants.scale(60), Constants.scaleHeight(60));
			n.StateChanged += n.changeImage;
			n.SetSizeRequest(Constants.scale(60), Constants.scaleHeight(60));
			this.hbox4.PackStart(n, false, false, (uint)Constants.scale(2));
			n.Clicked += new EventHandler(this.onKeyboardClickEvent);
			KeyBoardButton m = new KeyBoardButton();
			m.ShowLabel = true;
			m.Path1 = this.directory + "quertybutton.png";
			m.Path2 = this.directory + "quertybutton.png";
			m.Caracter = "m";
			m.ShiftCaracter = "M";
			m.SetImage(m.Path1, Constants.scale(60), Constants.scaleHeight(60));
			m.StateChanged += m.changeImage;
			m.SetSizeRequest(Constants.scale(60), Constants.scaleHeight(60));
			this.hbox4.PackStart(m, false, false, (uint)Constants.scale(2));
			m.Clicked += new EventHandler(this.onKeyboardClickEvent);

			// Punctuation keys type the same character with or without shift.
			KeyBoardButton exclamation = new KeyBoardButton();
			exclamation.ShowLabel = true;
			exclamation.Path1 = this.directory + "quertybutton.png";
			exclamation.Path2 = this.directory + "quertybutton.png";
			exclamation.Caracter = "!";
			exclamation.ShiftCaracter = "!";
			exclamation.SetImage(exclamation.Path1, Constants.scale(60), Constants.scaleHeight(60));
			exclamation.StateChanged += exclamation.changeImage;
			exclamation.SetSizeRequest(Constants.scale(60), Constants.scaleHeight(60));
			this.hbox4.PackStart(exclamation, false, false, (uint)Constants.scale(2));
			exclamation.Clicked += new EventHandler(this.onKeyboardClickEvent);
			KeyBoardButton quest = new KeyBoardButton();
			quest.ShowLabel = true;
			quest.Path1 = this.directory + "quertybutton.png";
			quest.Path2 = this.directory + "quertybutton.png";
			quest.Caracter = "?";
			quest.ShiftCaracter = "?";
			quest.SetImage(quest.Path1, Constants.scale(60), Constants.scaleHeight(60));
			quest.StateChanged += quest.changeImage;
			quest.SetSizeRequest(Constants.scale(60), Constants.scaleHeight(60));
			this.hbox4.PackStart(quest, false, false, (uint)Constants.scale(2));
			quest.Clicked += new EventHandler(this.onKeyboardClickEvent);

			// Accent key: its label strings show acute and grave, but its click only records the
			// accent and types nothing.
			KeyBoardButton backtick = new KeyBoardButton();
			backtick.ShowLabel = true;
			backtick.Path1 = this.directory + "quertybutton.png";
			backtick.Path2 = this.directory + "quertybutton.png";
			backtick.Caracter = "´";
			backtick.ShiftCaracter = "`";
			backtick.SetImage(backtick.Path1, Constants.scale(60), Constants.scaleHeight(60));
			backtick.StateChanged += backtick.changeImage;
			backtick.SetSizeRequest(Constants.scale(60), Constants.scaleHeight(60));
			this.hbox4.PackStart(backtick, false, false, (uint)Constants.scale(2));
			// Records the accent chosen by shift at the moment of the click, grave with shift and
			// acute without; the next key pressed combines with it in GetASCIICaracter.
			backtick.Clicked += delegate (object sender, EventArgs args)
			{
				if (this.shiftActivated)
				{
					this.specialCaracter = "`";
				}
				else
				{
					this.specialCaracter = "´";
				}
			};

			// Only this key changes shiftActivated; it has no Caracter and no typing handler, so
			// it never reaches onKeyboardClickEvent.
			this.RightShift = new KeyBoardButton();
			this.RightShift.Path1 = this.directory + "quertyshift.png";
			this.RightShift.Path2 = this.directory + "quertyshiftsel.png";
			this.RightShift.SetImage(this.RightShift.Path1, Constants.scale(60), Constants.scaleHeight(60));
			// When the layout is rebuilt with shift already on, the key starts with the selected
			// image so it matches the saved state.
			if (shiftActivated) {
				this.RightShift.SetImage(this.RightShift.Path2, Constants.scale(60), Constants.scaleHeight(60));
			}
			
			// StateChanged fires on every state change, including hover and release, so the
			// handler acts only when the new state is Active, meaning pressed.
			this.RightShift.StateChanged += delegate(object sender, StateChangedArgs args)
			{
				// Press while on: back to the plain image and shift off. Press while off: selected
				// image and shift on. Release and hover changes fall through both branches, so one
				// press toggles exactly once.
				if (shiftActivated && (this.RightShift.State == StateType.Active))
				{
					this.RightShift.SetImage(this.RightShift.Path1, Constants.scale(60), Constants.scaleHeight(60));
					shiftActivated = false;
				}
				else
				{
					if (!shiftActivated && (this.RightShift.State == StateType.Active))
					{
						this.RightShift.SetImage(this.RightShift.Path2, Constants.scale(60), Constants.scaleHeight(60));
						shiftActivated = true;
					}
				}
			};


			// Same 60 by 60 size as the letter keys; the selected and unselected images are
			// swapped at that size too.
			this.RightShift.SetSizeRequest(Constants.scale(60), Constants.scaleHeight(60));
			this.hbox5.PackStart(this.RightShift, false, false, (uint)Constants.scale(2));

			// First numeric switch key, 120 units wide, left of the space bar; its click replaces
			// the letter layout with NumericKeyboard.
			this.numericChange = new KeyBoardButton();
			this.numericChange.ShowLabel = true;
			this.numericChange.Path1 = this.directory + "quertychange.png";
			this.numericChange.Path2 = this.directory + "quertychange.png";
			this.numericChange.Caracter = "123 ?!";
			this.numericChange.ShiftCaracter = "123 ?!";
			this.numericChange.SetImage(this.numericChange.Path1, Constants.scale(120), Constants.scaleHeight(60));
			this.numericChange.StateChanged += this.numericChange.changeImage;
			// The layout switch happens inside this button's own click handler, and the rebuild
			// removes the button from the window.
			this.numericChange.Clicked += delegate(object sender, EventArgs args)
			{
				this.NumericKeyboard();
			};

			this.numericChange.SetSizeRequest(Constants.scale(120), Constants.scaleHeight(60));
			this.hbox5.PackStart(this.numericChange, false, false, (uint)Constants.scale(2));

			// Space goes through the same typing handler, so a pending accent followed by space
			// gives the accent plus a space, for example "´ ".
			this.spaceBar = new KeyBoardButton();
			this.spaceBar.Path1 = this.directory + "quertyspace.png";
			this.spaceBar.Path2 = this.directory + "quertyspace.png";
			// The image is drawn at 380 units while the size request is 374; all three layouts use
			// these same two values.
			this.spaceBar.SetImage(this.spaceBar.Path1, Constants.scale(380), Constants.scaleHeight(60));
			this.spaceBar.StateChanged += this.spaceBar.changeImage;
			this.spaceBar.Caracter = " ";
			this.spaceBar.ShiftCaracter = " ";
			this.spaceBar.SetSizeRequest(Constants.scale(374), Constants.scaleHeight(60));
			this.hbox5.PackStart(this.spaceBar, false, false, (uint)Constants.scale(2));
			this.spaceBar.Clicked += new EventHandler(this.onKeyboardClickEvent);

			// A second numeric switch key, set up the same way, is packed right of the space bar;
			// the field then points to this one.
			this.numericChange = new KeyBoardButton();
			this.numericChange.ShowLabel = true;
			this.numericChange.Path1 = this.directory + "quertychange.png";
			this.numericChange.Path2 = this.directory + "quertychange.png";
			this.numericChange.Caracter = "123 ?!";
			this.numericChange.ShiftCaracter = "123 ?!";
			this.numericChange.SetImage(this.numericChange.Path1, Constants.scale(120), Constants.scaleHeight(60));
			this.numericChange.StateChanged += this.numericChange.changeImage;
			this.numericChange.Clicked += delegate (object sender, EventArgs args)
			{
				this.NumericKeyboard();
			};

			this.numericChange.SetSizeRequest(Constants.scale(120), Constants.scaleHeight(60));
			this.hbox5.PackStart(this.numericChange, false, false, (uint)Constants.scale(2));

			// Hide key: image only, and clicking it runs the same close path as focus loss.
			this.keyboardHide = new KeyBoardButton();
			this.keyboardHide.Path1 = this.directory + "quertyhide.png";
			this.keyboardHide.Path2 = this.directory + "quertyhide.png";
			this.keyboardHide.SetImage(this.keyboardHide.Path1, Constants.scale(60), Constants.scaleHeight(60));
			this.keyboardHide.StateChanged += this.keyboardHide.changeImage;
			// Wired directly to OnDeleteEvent, so the parent is restored and the window destroyed
			// without touching the target text.
			this.keyboardHide.Clicked += this.OnDeleteEvent;
			this.keyboardHide.SetSizeRequest(Constants.scale(60), Constants.scaleHeight(60));
			this.hbox5.PackStart(this.keyboardHide, false, false, (uint)Constants.scale(2));

			// Rows are stacked top to bottom in the order hbox2 to hbox6, each with 2 units of
			// padding.
			this.vbox1.PackStart(this.hbox2, false, false, (uint)Constants.scale(2));
			this.vbox1.PackStart(this.hbox3, false, false, (uint)Constants.scale(2));
			this.vbox1.PackStart(this.hbox4, false, false, (uint)Constants.scale(2));
			this.vbox1.PackStart(this.hbox5, false, false, (uint)Constants.scale(2));
			this.vbox1.PackStart(this.hbox6, false, false, (uint)Constants.scale(2));
			// Fixed position (5,5) is not scaled, unlike the key sizes.
			this.fx_main.Put(this.vbox1, 5, 5);

			// ShowAll is needed because widgets built after the window is first shown would
			// otherwise stay hidden.
			this.ShowAll();
		}

		/// <summary>
		/// Builds the digits and punctuation layout. It has the "~" accent key, the "#+=" switch to
		/// CaracterKeyboard and two ABC keys, but no shift key. It replaces the current layout like
		/// AbcKeyboard does.
		/// </summary>
		private void NumericKeyboard()
		{
			// Same teardown as the other layouts; the old Enter key stays in fx_main because it is
			// not part of vbox1.
			if (this.vbox1 != null)
			{
				this.fx_main.Remove(this.vbox1);
			}

			this.vbox1 = new VBox();
			this.hbox2 = new HBox();
			this.hbox3 = new HBox();
			this.hbox4 = new HBox();
			this.hbox5 = new HBox();
			this.hbox6 = new HBox();

			KeyBoardButton q = new KeyBoardButton();
			q.ShowLabel = true;
			q.Path1 = this.directory + "quertybutton.png";
			q.Path2 = this.directory + "quertybutton.png";
			// Digits reuse the letter-row variable names; each digit sets both strings, so shift
			// makes no difference here.
			q.Caracter = "1";
			q.ShiftCaracter = "1";
			q.SetImage(q.Path1, Constants.scale(60), Constants.scaleHeight(60));
			q.StateChanged += q.changeImage;
			q.SetSizeRequest(Constants.scale(60), Constants.scaleHeight(60));
			this.hbox2.PackStart(q, false, false, (uint)Constants.scale(2));
			q.Clicked += new EventHandler(this.onKeyboardClickEvent);
			KeyBoardButton w = new KeyBoardButton();
			w.ShowLabel = true;
			w.Path1 = this.directory + "quertybutton.png";
			w.Path2 = this.directory + "quertybutton.png";
			w.Caracter = "2";
			w.ShiftCaracter = "2";
			w.SetImage(w.Path1, Constants.scale(60), Constants.scaleHeight(60));
			w.StateChanged += w.changeImage;
			w.SetSizeRequest(Constants.scale(60), Constants.scaleHeight(60));
			this.hbox2.PackStart(w, false, false, (uint)Constants.scale(2));
			w.Clicked += new EventHandler(this.onKeyboardClickEvent);
			KeyBoardButton e = new KeyBoardButton();
			e.ShowLabel = true;
			e.Path1 = this.directory + "quertybutton.png";
			e.Path2 = this.directory + "quertybutton.png";
			e.Caracter = "3";
			e.ShiftCaracter = "3";
			e.SetImage(e.Path1, Constants.scale(60), Constants.scaleHeight(60));
			e.StateChanged += e.changeImage;
			e.SetSizeRequest(Constants.scale(60), Constants.scaleHeight(60));
			this.hbox2.PackStart(e, false, false, (uint)Constants.scale(2));
			e.Clicked += new EventHandler(this.onKeyboardClickEvent);
			KeyBoardButton r = new KeyBoardButton();
			r.ShowLabel = true;
			r.Path1 = this.directory + "quertybutton.png";
			r.Path2 = this.directory + "quertybutton.png";
			r.Caracter = "4";
			r.ShiftCaracter = "4";
			r.SetImage(r.Path1, Constants.scale(60), Constants.scaleHeight(60));
			r.StateChanged += r.changeImage;
			r.SetSizeRequest(Constants.scale(60), Constants.scaleHeight(60));
			this.hbox2.PackStart(r, false, false, (uint)Constants.scale(2));
			r.Clicked += new EventHandler(this.onKeyboardClickEvent);
			KeyBoardButton t = new KeyBoardButton();
			t.ShowLabel = true;
			t.Path1 = this.directory + "quertybutton.png";
			t.Path2 = this.directory + "quertybutton.png";
			t.Caracter = "5";
			t.ShiftCaracter = "5";
			t.SetImage(t.Path1, Constants.scale(60), Constants.scaleHeight(60));
			t.StateChanged += t.changeImage;
			t.SetSizeRequest(Constants.scale(60), Constants.scaleHeight(60));
			this.hbox2.PackStart(t, false, false, (uint)Constants.scale(2));
			t.Clicked += new EventHandler(this.onKeyboardClickEvent);
			KeyBoardButton y = new KeyBoardButton();
			y.ShowLabel = true;
			y.Path1 = this.directory + "quertybutton.png";
			y.Path2 = this.directory + "quertybutton.png";
			y.Caracter = "6";
			y.ShiftCaracter = "6";
			y.SetImage(y.Path1, Constants.scale(60), Constants.scaleHeight(60));
			y.StateChanged += y.changeImage;
			y.SetSizeRequest(Constants.scale(60), Constants.scaleHeight(60));
			this.hbox2.PackStart(y, false, false, (uint)Constants.scale(2));
			y.Clicked += new EventHandler(this.onKeyboardClickEvent);

			KeyBoardButton u = new KeyBoardButton();
			u.ShowLabel = true;
			u.Path1 = this.directory + "quertybutton.png";
			u.Path2 = this.directory + "quertybutton.png";
			u.Caracter = "7";
			u.ShiftCaracter = "7";
			u.SetImage(u.Path1, Constants.scale(60), Constants.scaleHeight(60));
			u.StateChanged += u.changeImage;
			u.SetSizeRequest(Constants.scale(60), Constants.scaleHeight(60));
			this.hbox2.PackStart(u, false, false, (uint)Constants.scale(2));
			u.Clicked += new EventHandler(this.onKeyboardClickEvent);
			KeyBoardButton i = new KeyBoardButton();
			i.ShowLabel = true;
			i.Path1 = this.directory + "quertybutton.png";
			i.Path2 = this.directory + "quertybutton.png";
			i.Caracter = "8";
			i.ShiftCaracter = "8";
			i.SetImage(i.Path1, Constants.scale(60), Constants.scaleHeight(60));
			i.StateChanged += i.changeImage;
			i.SetSizeRequest(Constants.scale(60), Constants.scaleHeight(60));
			this.hbox2.PackStart(i, false, false, (uint)Constants.scale(2));
			i.Clicked += new EventHandler(this.onKeyboardClickEvent);
			KeyBoardButton o = new KeyBoardButton();
			o.ShowLabel = true;
			o.Path1 = this.directory + "quertybutton.png";
			o.Path2 = this.directory + "quertybutton.png";
			o.Caracter = "9";
			o.ShiftCaracter = "9";
			o.SetImage(o.Path1, Constants.scale(60), Constants.scaleHeight(60));
			o.StateChanged += o.changeImage;
			o.SetSizeRequest(Constants.scale(60), Constants.scaleHeight(60));
			this.hbox2.PackStart(o, false, false, (uint)Constants.scale(2));
			o.Clicked += new EventHandler(this.onKeyboardClickEvent);
			KeyBoardButton p = new KeyBoardButton();
			p.ShowLabel = true;
			p.Path1 = this.directory + "quertybutton.png";
			p.Path2 = this.directory + "quertybutton.png";
			p.Caracter = "0";
			p.ShiftCaracter = "0";
			p.SetImage(p.Path1, Constants.scale(60), Constants.scaleHeight(60));
			p.StateChanged += p.changeImage;
			p.SetSizeRequest(Constants.scale(60), Constants.scaleHeight(60));
			this.hbox2.PackStart(p, false, false, (uint)Constants.scale(2));
			p.Clicked += new EventHandler(this.onKeyboardClickEvent);

			// Same backspace key as in the letter layout, so deleting behaves the same in every
			// layout.
			KeyBoardButton backspace = new KeyBoardButton();
			backspace.Path1 = this.directory + "quertybackspace.png";
			backspace.Path2 = this.directory + "quertybackspace.png";
			backspace.Caracter = "BackSpace";
			backspace.ShiftCaracter = "BackSpace";
			backspace.SetImage(backspace.Path1, Constants.scale(110), Constants.scaleHeight(60));
			backspace.StateChanged += backspace.changeImage;
			backspace.SetSizeRequest(Constants.scale(110), Constants.scaleHeight(60));
			this.hbox2.PackStart(backspace, false, false, (uint)Constants.scale(2));
			backspace.Clicked += new EventHandler(this.onKeyboardClickEvent);

			// Same 10-unit offset for the second row as in the letter layout.
			EventBox eb = new EventBox();
			eb.SetSizeRequest(Constants.scale(10), Constants.scaleHeight(60));
			eb.VisibleWindow = false;
			this.hbox3.PackStart(eb, false, false, (uint)Constants.scale(2));
			KeyBoardButton a = new KeyBoardButton();
			a.ShowLabel = true;
			a.Path1 = this.directory + "quertybutton.png";
			a.Path2 = this.directory + "quertybutton.png";
			// Tilde accent key: its label shows "~", but the click below replaces the typing
			// handler.
			a.Caracter = "~";
			a.ShiftCaracter = "~";
			a.SetImage(a.Path1, Constants.scale(60), Constants.scaleHeight(60));
			a.StateChanged += a.changeImage;
			a.SetSizeRequest(Constants.scale(60), Constants.scaleHeight(60));
			this.hbox3.PackStart(a, false, false, (uint)Constants.scale(2));
			// Only records "~" as the pending accent; the tilde is typed when a key not in the
			// tilde table follows, for example "~" then "n" gives "~n".
			a.Clicked += delegate (object sender, EventArgs args)
			{
				this.specialCaracter = "~";
			};

			KeyBoardButton s = new KeyBoardButton();
			s.ShowLabel = true;
			s.Path1 = this.directory + "quertybutton.png";
			s.Path2 = this.directory + "quertybutton.png";
			// Plain symbol keys from here on insert through the shared handler exactly as shown.
			s.Caracter = "-";
			s.ShiftCaracter = "-";
			s.SetImage(s.Path1, Constants.scale(60), Constants.scaleHeight(60));
			s.StateChanged += s.changeImage;
			s.SetSizeRequest(Constants.scale(60), Constants.scaleHeight(60));
			this.hbox3.PackStart(s, false, false, (uint)Constants.scale(2));
			s.Clicked += new EventHandler(this.onKeyboardClickEvent);
			KeyBoardButton d = new KeyBoardButton();
			d.ShowLabel = true;
			d.Path1 = this.directory + "quertybutton.png";
			d.Path2 = this.directory + "quertybutton.png";
			d.Caracter = "/";
			d.ShiftCaracter = "/";
			d.SetImage(d.Path1, Constants.scale(60), Constants.scaleHeight(60));
			d.StateChanged += d.changeImage;
			d.SetSizeRequest(Constants.scale(60), Constants.scaleHeight(60));
			this.hbox3.PackStart(d, false, false, (uint)Constants.scale(2));
			d.Clicked += new EventHandler(this.onKeyboardClickEvent);
			KeyBoardButton f = new KeyBoardButton();
			f.ShowLabel = true;
			f.Path1 = this.directory + "quertybutton.png";
			f.Path2 = this.directory + "quertybutton.png";
			f.Caracter = ":";
			f.ShiftCaracter = ":";
			f.SetImage(f.Path1, Constants.scale(60), Constants.scaleHeight(60));
			f.StateChanged += f.changeImage;
			f.SetSizeRequest(Constants.scale(60), Constants.scaleHeight(60));
			this.hbox3.PackStart(f, false, false, (uint)Constants.scale(2));
			f.Clicked += new EventHandler(this.onKeyboardClickEvent);
			KeyBoardButton g = new KeyBoardButton();
			g.ShowLabel = true;
			g.Path1 = this.directory + "quertybutton.png";
			g.Path2 = this.directory + "quertybutton.png";
			g.Caracter = ";";
			g.ShiftCaracter = ";";
			g.SetImage(g.Path1, Constants.scale(60), Constants.scaleHeight(60));
			g.StateChanged += g.changeImage;
			g.SetSizeRequest(Constants.scale(60), Constants.scaleHeight(60));
			this.hbox3.PackStart(g, false, false, (uint)Constants.scale(2));
			g.Clicked += new EventHandler(this.onKeyboardClickEvent);
			KeyBoardButton h = new KeyBoardButton();
			h.ShowLabel = true;
			h.Path1 = this.directory + "quertybutton.png";
			h.Path2 = this.directory + "quertybutton.png";
			h.Caracter = "(";
			h.ShiftCaracter = "(";
			h.SetImage(h.Path1, Constants.scale(60), Constants.scaleHeight(60));
			h.StateChanged += h.changeImage;
			h.SetSizeRequest(Constants.scale(60), Constants.scaleHeight(60));
			this.hbox3.PackStart(h, false, false, (uint)Constants.scale(2));
			h.Clicked += new EventHandler(this.onKeyboardClickEvent);
			KeyBoardButton j = new KeyBoardButton();
			j.ShowLabel = true;
			j.Path1 = this.directory + "quertybutton.png";
			j.Path2 = this.directory + "quertybutton.png";
			j.Caracter = ")";
			j.ShiftCaracter = ")";
			j.SetImage(j.Path1, Constants.scale(60), Constants.scaleHeight(60));
			j.StateChanged += j.changeImage;
			j.SetSizeRequest(Constants.scale(60), Constants.scaleHeight(60));
			this.hbox3.PackStart(j, false, false, (uint)Constants.scale(2));
			j.Clicked += new EventHandler(this.onKeyboardClickEvent);

			KeyBoardButton k = new KeyBoardButton();
			k.ShowLabel = true;
			k.Path1 = this.directory + "quertybutton.png";
			k.Path2 = this.directory + "quertybutton.png";
			k.Caracter = "$";
			k.ShiftCaracter = "$";
			k.SetImage(k.Path1, Constants.scale(60), Constants.scaleHeight(60));
			k.StateChanged += k.changeImage;
			k.SetSizeRequest(Constants.scale(60), Constants.scaleHeight(60));
			this.hbox3.PackStart(k, false, false, (uint)Constants.scale(2));
			k.Clicked += new EventHandler(this.onKeyboardClickEvent);
			KeyBoardButton l = new KeyBoardButton();
			l.ShowLabel = true;
			l.Path1 = this.directory + "quertybutton.png";
			l.Path2 = this.directory + "quertybutton.png";
			l.Caracter = "&";
			l.ShiftCaracter = "&";
			l.SetImage(l.Path1, Constants.scale(60), Constants.scaleHeight(60));
			l.StateChanged += l.changeImage;
			l.SetSizeRequest(Constants.scale(60), Constants.scaleHeight(60));
			this.hbox3.PackStart(l, false, false, (uint)Constants.scale(2));
			l.Clicked += new EventHandler(this.onKeyboardClickEvent);
			KeyBoardButton ccedilla = new KeyBoardButton();
			ccedilla.ShowLabel = true;
			ccedilla.Path1 = this.directory + "quertybutton.png";
			ccedilla.Path2 = this.directory + "quertybutton.png";
			ccedilla.Caracter = "@";
			ccedilla.ShiftCaracter = "@";
			ccedilla.SetImage(ccedilla.Path1, Constants.scale(60), Constants.scaleHeight(60));
			ccedilla.StateChanged += ccedilla.changeImage;
			ccedilla.SetSizeRequest(Constants.scale(60), Constants.scaleHeight(60));
			this.hbox3.PackStart(ccedilla, false, false, (uint)Constants.scale(2));
			ccedilla.Clicked += new EventHandler(this.onKeyboardClickEvent);

			// Another Enter key placed at the same spot as those from earlier builds; it uses the
			// same Enter handling.
			KeyBoardButton enter = new KeyBoardButton();
			enter.Path1 = this.directory + "quertyenter.png";
			enter.Path2 = this.directory + "quertyenter.png";
			enter.Caracter = "\n";
			enter.ShiftCaracter = "\n";
			enter.SetImage(enter.Path1, Constants.scale(96), Constants.scaleHeight(124));
			enter.StateChanged += enter.changeImage;
			enter.SetSizeRequest(Constants.scale(96), Constants.scaleHeight(124));
			this.fx_main.Put(enter, Constants.scale(660), Constants.scaleHeight(70));
			enter.Clicked += new EventHandler(this.onKeyboardClickEvent);

			// This wider invisible spacer fills the space that the letter row's shift column would
			// take, so the punctuation keys start 120 units in.
			EventBox eb2 = new EventBox();
			eb2.SetSizeRequest(Constants.scale(120), Constants.scaleHeight(60));
			eb2.VisibleWindow = false;
			this.hbox4.PackStart(eb2, false, false, (uint)Constants.scale(2));
			KeyBoardButton z = new KeyBoardButton();
			z.ShowLabel = true;
			z.Path1 = this.directory + "quertybutton.png";
			z.Path2 = this.directory + "quertybutton.png";
			z.Caracter = ".";
			z.ShiftCaracter = ".";
			z.SetImage(z.Path1, Constants.scale(60), Constants.scaleHeight(60));
			z.StateChanged += z.changeImage;
			z.SetSizeRequest(Constants.scale(60), Constants.scaleHeight(60));
			this.hbox4.PackStart(z, false, false, (uint)Constants.scale(2));
			z.Clicked += new EventHandler(this.onKeyboardClickEvent);
			KeyBoardButton x = new KeyBoardButton();
			x.ShowLabel = true;
			x.Path1 = this.directory + "quertybutton.png";
			x.Path2 = this.directory + "quertybutton.png";
			x.Caracter = ",";
			x.ShiftCaracter = ",";
			x.SetImage(x.Path1, Constants.scale(60), Constants.scaleHeight(60));
			x.StateChanged += x.changeImage;
			x.SetSizeRequest(Constants.scale(60), Constants.scaleHeight(60));
			this.hbox4.PackStart(x, false, false, (uint)Constants.scale(2));
			x.Clicked += new EventHandler(this.onKeyboardClickEvent);
			KeyBoardButton c = new KeyBoardButton();
			c.ShowLabel = true;
			c.Path1 = this.directory + "quertybutton.png";
			c.Path2 = this.directory + "quertybutton.png";
			c.Caracter = "?";
			c.ShiftCaracter = "?";
			c.SetImage(c.Path1, Constants.scale(60), Constants.scaleHeight(60));
			c.StateChanged += c.changeImage;
			c.SetSizeRequest(Constants.scale(60), Constants.scaleHeight(60));
			this.hbox4.PackStart(c, false, false, (uint)Constants.scale(2));
			c.Clicked += new EventHandler(this.onKeyboardClickEvent);
			KeyBoardButton v = new KeyBoardButton();
			v.ShowLabel = true;
			v.Path1 = this.directory + "quertybutton.png";
			v.Path2 = this.directory + "quertybutton.png";
			v.Caracter = "!";
			v.ShiftCaracter = "!";
			v.SetImage(v.Path1, Constants.scale(60), Constants.scaleHeight(60));
			v.StateChanged += v.changeImage;
			v.SetSizeRequest(Constants.scale(60), Constants.scaleHeight(60));
			this.hbox4.PackStart(v, false, false, (uint)Constants.scale(2));
			v.Clicked += new EventHandler(this.onKeyboardClickEvent);
			KeyBoardButton b = new KeyBoardButton();
			b.ShowLabel = true;
			b.Path1 = this.directory + "quertybutton.png";
			b.Path2 = this.directory + "quertybutton.png";
			b.Caracter = "'";
			b.ShiftCaracter = "'";
			b.SetImage(b.Path1, Constants.scale(60), Constants.scaleHeight(60));
			b.StateChanged += b.changeImage;
			b.SetSizeRequest(Constants.scale(60), Constants.scaleHeight(60));
			this.hbox4.PackStart(b, false, false, (uint)Constants.scale(2));
			b.Clicked += new EventHandler(this.onKeyboardClickEvent);
			KeyBoardButton n = new KeyBoardButton();
			n.ShowLabel = true;
			n.Path1 = this.directory + "quertybutton.png";
			n.Path2 = this.directory + "quertybutton.png";
			// Built from a char because the double-quote character cannot be written in a plain
			// string literal without escaping.
			n.Caracter = '"'.ToString();
			n.ShiftCaracter = '"'.ToString();
			n.SetImage(n.Path1, Constants.scale(60), Constants.scaleHeight(60));
			n.StateChanged += n.changeImage;
			n.SetSizeRequest(Constants.scale(60), Constants.scaleHeight(60));
			this.hbox4.PackStart(n, false, false, (uint)Constants.scale(2));
			n.Clicked += new EventHandler(this.onKeyboardClickEvent);

			// Switch to the symbol layout; it is only 60 units wide, unlike the 120-unit ABC keys.
			this.symbolChange = new KeyBoardButton();
			this.symbolChange.ShowLabel = true;
			this.symbolChange.Path1 = this.directory + "quertychange.png";
			this.symbolChange.Path2 = this.directory + "quertychange.png";
			this.symbolChange.Caracter = "#+=";
			this.symbolChange.ShiftCaracter = "#+=";
			this.symbolChange.SetImage(this.symbolChange.Path1, Constants.scale(60), Constants.scaleHeight(60));
			this.symbolChange.StateChanged += this.symbolChange.changeImage;
			// Replaces this layout with CaracterKeyboard from within this button's click.
			this.symbolChange.Clicked += delegate(object sender, EventArgs args)
			{
				this.CaracterKeyboard();
			};

			this.symbolChange.SetSizeRequest(Constants.scale(60), Constants.scaleHeight(60));
			this.hbox5.PackStart(this.symbolChange, false, false, (uint)Constants.scale(2));

			// First ABC key, left of the space bar; it returns to the letter layout, which shows
			// the shift key again with its saved state.
			this.abcChange = new KeyBoardButton();
			this.abcChange.ShowLabel = true;
			this.abcChange.Path1 = this.directory + "quertychange.png";
			this.abcChange.Path2 = this.directory + "quertychange.png";
			this.abcChange.Caracter = "ABC";
			this.abcChange.ShiftCaracter = "ABC";
			this.abcChange.SetImage(this.abcChange.Path1, Constants.scale(120), Constants.scaleHeight(60));
			this.abcChange.StateChanged += this.abcChange.changeImage;
			this.abcChange.Clicked += delegate(object sender, EventArgs args)
			{
				this.AbcKeyboard();
			};

			this.abcChange.SetSizeRequest(Constants.scale(120), Constants.scaleHeight(60));
			this.hbox5.PackStart(this.abcChange, false, false, (uint)Constants.scale(2));

			// Space bar rebuilt for this layout with the same strings and sizes as in the letter
			// layout.
			this.spaceBar = new KeyBoardButton();
			this.spaceBar.Path1 = this.directory + "quertyspace.png";
			this.spaceBar.Path2 = this.directory + "quertyspace.png";
			this.spaceBar.Caracter = " ";
			this.spaceBar.ShiftCaracter = " ";
			this.spaceBar.SetImage(this.spaceBar.Path1, Constants.scale(380), Constants.scaleHeight(60));
			this.spaceBar.StateChanged += this.spaceBar.changeImage;
			this.spaceBar.SetSizeRequest(Constants.scale(374), Constants.scaleHeight(60));
			this.hbox5.PackStart(this.spaceBar, false, false, (uint)Constants.scale(2));
			this.spaceBar.Clicked += new EventHandler(this.onKeyboardClickEvent);

			// Second ABC key right of the space bar; the field ends up holding this one.
			this.abcChange = new KeyBoardButton();
			this.abcChange.ShowLabel = true;
			this.abcChange.Path1 = this.directory + "quertychange.png";
			this.abcChange.Path2 = this.directory + "quertychange.png";
			this.abcChange.Caracter = "ABC";
			this.abcChange.ShiftCaracter = "ABC";
			this.abcChange.SetImage(this.abcChange.Path1, Constants.scale(120), Constants.scaleHeight(60));
			this.abcChange.StateChanged += this.abcChange.changeImage;
			this.abcChange.Clicked += delegate (object sender, EventArgs args)
			{
				this.AbcKeyboard();
			};

			this.abcChange.SetSizeRequest(Constants.scale(120), Constants.scaleHeight(60));
			this.hbox5.PackStart(this.abcChange, false, false, (uint)Constants.scale(2));

			// Hide key for this layout, closing through OnDeleteEvent like the others.
			this.keyboardHide = new KeyBoardButton();
			this.keyboardHide.Path1 = this.directory + "quertyhide.png";
			this.keyboardHide.Path2 = this.directory + "quertyhide.png";
			this.keyboardHide.SetImage(this.keyboardHide.Path1, Constants.scale(60), Constants.scaleHeight(60));
			this.keyboardHide.StateChanged += this.keyboardHide.changeImage;
			this.keyboardHide.Clicked += this.OnDeleteEvent;
			// This text is set only in this layout; the click goes to OnDeleteEvent, not
			// onKeyboardClickEvent, so it does not reach the target.
			this.keyboardHide.Caracter = "Esc";
			this.keyboardHide.SetSizeRequest(Constants.scale(60), Constants.scaleHeight(60));
			this.hbox5.PackStart(this.keyboardHide, false, false, (uint)Constants.scale(2));

			// Same five-row stacking as the letter layout, including the empty hbox6.
			this.vbox1.PackStart(this.hbox2, false, false, (uint)Constants.scale(2));
			this.vbox1.PackStart(this.hbox3, false, false, (uint)Constants.scale(2));
			this.vbox1.PackStart(this.hbox4, false, false, (uint)Constants.scale(2));
			this.vbox1.PackStart(this.hbox5, false, false, (uint)Constants.scale(2));
			this.vbox1.PackStart(this.hbox6, false, false, (uint)Constants.scale(2));
			// Same (5,5) placement, so switching layouts keeps the rows in place.
			this.fx_main.Put(this.vbox1, 5, 5);

			// Shows the new widgets built while the window is already visible.
			this.ShowAll();
		}

		/// <summary>
		/// Builds the symbol layout with brackets, currency and the "^" and "~" accent keys, plus
		/// switches back to numbers and letters. It replaces the current layout with the same
		/// teardown and row structure as the other two.
		/// </summary>
		private void CaracterKeyboard()
		{
			// The old rows are removed, and previously placed Enter keys stay in fx_main as
			// before.
			if (this.vbox1 != null)
			{
				this.fx_main.Remove(this.vbox1);
			}

			this.vbox1 = new VBox();
			this.hbox2 = new HBox();
			this.hbox3 = new HBox();
			this.hbox4 = new HBox();
			this.hbox5 = new HBox();
			this.hbox6 = new HBox();

			KeyBoardButton q = new KeyBoardButton();
			q.ShowLabel = true;
			q.Path1 = this.directory + "quertybutton.png";
			q.Path2 = this.directory + "quertybutton.png";
			// Brackets and other symbols type the same text with or without shift.
			q.Caracter = "[";
			q.ShiftCaracter = "[";
			q.SetImage(q.Path1, Constants.scale(60), Constants.scaleHeight(60));
			q.StateChanged += q.changeImage;
			q.SetSizeRequest(Constants.scale(60), Constants.scaleHeight(60));
			this.hbox2.PackStart(q, false, false, (uint)Constants.scale(2));
			q.Clicked += new EventHandler(this.onKeyboardClickEvent);
			KeyBoardButton w = new KeyBoardButton();
			w.ShowLabel = true;
			w.Path1 = this.directory + "quertybutton.png";
			w.Path2 = this.directory + "quertybutton.png";
			w.Caracter = "]";
			w.ShiftCaracter = "]";
			w.SetImage(w.Path1, Constants.scale(60), Constants.scaleHeight(60));
			w.StateChanged += w.changeImage;
			w.SetSizeRequest(Constants.scale(60), Constants.scaleHeight(60));
			this.hbox2.PackStart(w, false, false, (uint)Constants.scale(2));
			w.Clicked += new EventHandler(this.onKeyboardClickEvent);
			KeyBoardButton e = new KeyBoardButton();
			e.ShowLabel = true;
			e.Path1 = this.directory + "quertybutton.png";
			e.Path2 = this.directory + "quertybutton.png";
			e.Caracter = "{";
			e.ShiftCaracter = "{";
			e.SetImage(e.Path1, Constants.scale(60), Constants.scaleHeight(60));
			e.StateChanged += e.changeImage;
			e.SetSizeRequest(Constants.scale(60), Constants.scaleHeight(60));
			this.hbox2.PackStart(e, false, false, (uint)Constants.scale(2));
			e.Clicked += new EventHandler(this.onKeyboardClickEvent);
			KeyBoardButton r = new KeyBoardButton();
			r.ShowLabel = true;
			r.Path1 = this.directory + "quertybutton.png";
			r.Path2 = this.directory + "quertybutton.png";
			r.Caracter = "}";
			r.ShiftCaracter = "}";
			r.SetImage(r.Path1, Constants.scale(60), Constants.scaleHeight(60));
			r.StateChanged += r.changeImage;
			r.SetSizeRequest(Constants.scale(60), Constants.scaleHeight(60));
			this.hbox2.PackStart(r, false, false, (uint)Constants.scale(2));
			r.Clicked += new EventHandler(this.onKeyboardClickEvent);
			KeyBoardButton t = new KeyBoardButton();
			t.ShowLabel = true;
			t.Path1 = this.directory + "quertybutton.png";
			t.Path2 = this.directory + "quertybutton.png";
			t.Caracter = "#";
			t.ShiftCaracter = "#";
			t.SetImage(t.Path1, Constants.scale(60), Constants.scaleHeight(60));
			t.StateChanged += t.changeImage;
			t.SetSizeRequest(Constants.scale(60), Constants.scaleHeight(60));
			this.hbox2.PackStart(t, false, false, (uint)Constants.scale(2));
			t.Clicked += new EventHandler(this.onKeyboardClickEvent);
			KeyBoardButton y = new KeyBoardButton();
			y.ShowLabel = true;
			y.Path1 = this.directory + "quertybutton.png";
			y.Path2 = this.directory + "quertybutton.png";
			y.Caracter = "%";
			y.ShiftCaracter = "%";
			y.SetImage(y.Path1, Constants.scale(60), Constants.scaleHeight(60));
			y.StateChanged += y.changeImage;
			y.SetSizeRequest(Constants.scale(60), Constants.scaleHeight(60));
			this.hbox2.PackStart(y, false, false, (uint)Constants.scale(2));
			y.Clicked += new EventHandler(this.onKeyboardClickEvent);

			KeyBoardButton u = new KeyBoardButton();
			u.ShowLabel = true;
			u.Path1 = this.directory + "quertybutton.png";
			u.Path2 = this.directory + "quertybutton.png";
			// Circumflex accent key; the handler below replaces typing, so "^" itself only appears
			// through GetASCIICaracter's fallback.
			u.Caracter = "^";
			u.ShiftCaracter = "^";
			u.SetImage(u.Path1, Constants.scale(60), Constants.scaleHeight(60));
			u.StateChanged += u.changeImage;
			u.SetSizeRequest(Constants.scale(60), Constants.scaleHeight(60));
			this.hbox2.PackStart(u, false, false, (uint)Constants.scale(2));
			// Records "^" as pending; for example "^" then "a" gives "â", and "^" then "5" gives
			// "^5".
			u.Clicked += delegate (object sender, EventArgs args)
			{
				this.specialCaracter = "^";
			};

			KeyBoardButton i = new KeyBoardButton();
			i.ShowLabel = true;
			i.Path1 = this.directory + "quertybutton.png";
			i.Path2 = this.directory + "quertybutton.png";
			i.Caracter = "*";
			i.ShiftCaracter = "*";
			i.SetImage(i.Path1, Constants.scale(60), Constants.scaleHeight(60));
			i.StateChanged += i.changeImage;
			i.SetSizeRequest(Constants.scale(60), Constants.scaleHeight(60));
			this.hbox2.PackStart(i, false, false, (uint)Constants.scale(2));
			i.Clicked += new EventHandler(this.onKeyboardClickEvent);
			KeyBoardButton o = new KeyBoardButton();
			o.ShowLabel = true;
			o.Path1 = this.directory + "quertybutton.png";
			o.Path2 = this.directory + "quertybutton.png";
			o.Caracter = "+";
			o.ShiftCaracter = "+";
			o.SetImage(o.Path1, Constants.scale(60), Constants.scaleHeight(60));
			o.StateChanged += o.changeImage;
			o.SetSizeRequest(Constants.scale(60), Constants.scaleHeight(60));
			this.hbox2.PackStart(o, false, false, (uint)Constants.scale(2));
			o.Clicked += new EventHandler(this.onKeyboardClickEvent);
			KeyBoardButton p = new KeyBoardButton();
			p.ShowLabel = true;
			p.Path1 = this.directory + "quertybutton.png";
			p.Path2 = this.directory + "quertybutton.png";
			p.Caracter = "=";
			p.ShiftCaracter = "=";
			p.SetImage(p.Path1, Constants.scale(60), Constants.scaleHeight(60));
			p.StateChanged += p.changeImage;
			p.SetSizeRequest(Constants.scale(60), Constants.scaleHeight(60));
			this.hbox2.PackStart(p, false, false, (uint)Constants.scale(2));
			p.Clicked += new EventHandler(this.onKeyboardClickEvent);

			KeyBoardButton backspace = new KeyBoardButton();
			backspace.Path1 = this.directory + "quertybackspace.png";
			backspace.Path2 = this.directory + "quertybackspace.png";
			backspace.Caracter = "BackSpace";
			backspace.ShiftCaracter = "BackSpace";
			backspace.SetImage(backspace.Path1, Constants.scale(110), Constants.scaleHeight(60));
			backspace.StateChanged += backspace.changeImage;
			backspace.SetSizeRequest(Constants.scale(110), Constants.scaleHeight(60));
			this.hbox2.PackStart(backspace, false, false, (uint)Constants.scale(2));
			backspace.Clicked += new EventHandler(this.onKeyboardClickEvent);

			// Same 10-unit second-row offset as the other layouts.
			EventBox eb = new EventBox();
			eb.SetSizeRequest(Constants.scale(10), Constants.scaleHeight(60));
			eb.VisibleWindow = false;
			this.hbox3.PackStart(eb, false, false, (uint)Constants.scale(2));
			KeyBoardButton a = new KeyBoardButton();
			a.ShowLabel = true;
			a.Path1 = this.directory + "quertybutton.png";
			a.Path2 = this.directory + "quertybutton.png";
			a.Caracter = "_";
			a.ShiftCaracter = "_";
			a.SetImage(a.Path1, Constants.scale(60), Constants.scaleHeight(60));
			a.StateChanged += a.changeImage;
			a.SetSizeRequest(Constants.scale(60), Constants.scaleHeight(60));
			this.hbox3.PackStart(a, false, false, (uint)Constants.scale(2));
			a.Clicked += new EventHandler(this.onKeyboardClickEvent);
			KeyBoardButton s = new KeyBoardButton();
			s.ShowLabel = true;
			s.Path1 = this.directory + "quertybutton.png";
			s.Path2 = this.directory + "quertybutton.png";
			// Escaped in source, but the key types a single backslash.
			s.Caracter = "\\";
			s.ShiftCaracter = "\\";
			s.SetImage(s.Path1, Constants.scale(60), Constants.scaleHeight(60));
			s.StateChanged += s.changeImage;
			s.SetSizeRequest(Constants.scale(60), Constants.scaleHeight(60));
			this.hbox3.PackStart(s, false, false, (uint)Constants.scale(2));
			s.Clicked += new EventHandler(this.onKeyboardClickEvent);
			KeyBoardButton d = new KeyBoardButton();
			d.ShowLabel = true;
			d.Path1 = this.directory + "quertybutton.png";
			d.Path2 = this.directory + "quertybutton.png";
			d.Caracter = "|";
			d.ShiftCaracter = "|";
			d.SetImage(d.Path1, Constants.scale(60), Constants.scaleHeight(60));
			d.StateChanged += d.changeImage;
			d.SetSizeRequest(Constants.scale(60), Constants.scaleHeight(60));
			this.hbox3.PackStart(d, false, false, (uint)Constants.scale(2));
			d.Clicked += new EventHandler(this.onKeyboardClickEvent);
			KeyBoardButton f = new KeyBoardButton();
			f.ShowLabel = true;
			f.Path1 = this.directory + "quertybutton.png";
			f.Path2 = this.directory + "quertybutton.png";
			// Second tilde accent key, with the same behaviour as the one in the numeric layout.
			f.Caracter = "~";
			f.ShiftCaracter = "~";
			f.SetImage(f.Path1, Constants.scale(60), Constants.scaleHeight(60));
			f.StateChanged += f.changeImage;
			f.SetSizeRequest(Constants.scale(60), Constants.scaleHeight(60));
			this.hbox3.PackStart(f, false, false, (uint)Constants.scale(2));
			// Only sets the pending accent; pressing another accent key before typing replaces it,
			// because the field holds a single value.
			f.Clicked += delegate(object sender, EventArgs args)
			{
				this.specialCaracter = "~";
			};
			KeyBoardButton g = new KeyBoardButton();
			g.ShowLabel = true;
			g.Path1 = this.directory + "quertybutton.png";
			g.Path2 = this.directory + "quertybutton.png";
			g.Caracter = "<";
			g.ShiftCaracter = "<";
			g.SetImage(g.Path1, Constants.scale(60), Constants.scaleHeight(60));
			g.StateChanged += g.changeImage;
			g.SetSizeRequest(Constants.scale(60), Constants.scaleHeight(60));
			this.hbox3.PackStart(g, false, false, (uint)Constants.scale(2));
			g.Clicked += new EventHandler(this.onKeyboardClickEvent);
			KeyBoardButton h = new KeyBoardButton();
			h.ShowLabel = true;
			h.Path1 = this.directory + "quertybutton.png";
			h.Path2 = this.directory + "quertybutton.png";
			h.Caracter = ">";
			h.ShiftCaracter = ">";
			h.SetImage(h.Path1, Constants.scale(60), Constants.scaleHeight(60));
			h.StateChanged += h.changeImage;
			h.SetSizeRequest(Constants.scale(60), Constants.scaleHeight(60));
			this.hbox3.PackStart(h, false, false, (uint)Constants.scale(2));
			h.Clicked += new EventHandler(this.onKeyboardClickEvent);
			KeyBoardButton j = new KeyBoardButton();
			j.ShowLabel = true;
			j.Path1 = this.directory + "quertybutton.png";
			j.Path2 = this.directory + "quertybutton.png";
			// Currency keys are inserted through the shared handler like any other key, and a
			// pending accent is written in front of them.
			j.Caracter = "€";
			j.ShiftCaracter = "€";
			j.SetImage(j.Path1, Constants.scale(60), Constants.scaleHeight(60));
			j.StateChanged += j.changeImage;
			j.SetSizeRequest(Constants.scale(60), Constants.scaleHeight(60));
			this.hbox3.PackStart(j, false, false, (uint)Constants.scale(2));
			j.Clicked += new EventHandler(this.onKeyboardClickEvent);

			KeyBoardButton k = new KeyBoardButton();
			k.ShowLabel = true;
			k.Path1 = this.directory + "quertybutton.png";
			k.Path2 = this.directory + "quertybutton.png";
			k.Caracter = "£";
			k.ShiftCaracter = "£";
			k.SetImage(k.Path1, Constants.scale(60), Constants.scaleHeight(60));
			k.StateChanged += k.changeImage;
			k.SetSizeRequest(Constants.scale(60), Constants.scaleHeight(60));
			this.hbox3.PackStart(k, false, false, (uint)Constants.scale(2));
			k.Clicked += new EventHandler(this.onKeyboardClickEvent);
			KeyBoardButton l = new KeyBoardButton();
			l.ShowLabel = true;
			l.Path1 = this.directory + "quertybutton.png";
			l.Path2 = this.directory + "quertybutton.png";
			l.Caracter = "¥";
			l.ShiftCaracter = "¥";
			l.SetImage(l.Path1, Constants.scale(60), Constants.scaleHeight(60));
			l.StateChanged += l.changeImage;
			l.SetSizeRequest(Constants.scale(60), Constants.scaleHeight(60));
			this.hbox3.PackStart(l, false, false, (uint)Constants.scale(2));
			l.Clicked += new EventHandler(this.onKeyboardClickEvent);
			KeyBoardButton ccedilla = new KeyBoardButton();
			ccedilla.ShowLabel = true;
			ccedilla.Path1 = this.directory + "quertybutton.png";
			ccedilla.Path2 = this.directory + "quertybutton.png";
			// Two-character key: both characters are inserted in one InsertText call, so iniPos
			// moves by 2.
			ccedilla.Caracter = "R$";
			ccedilla.ShiftCaracter = "R$";
			ccedilla.SetImage(ccedilla.Path1, Constants.scale(60), Constants.scaleHeight(60));
			ccedilla.StateChanged += ccedilla.changeImage;
			ccedilla.SetSizeRequest(Constants.scale(60), Constants.scaleHeight(60));
			this.hbox3.PackStart(ccedilla, false, false, (uint)Constants.scale(2));
			ccedilla.Clicked += new EventHandler(this.onKeyboardClickEvent);

			// Enter for the symbol layout, placed at the same spot as the others.
			KeyBoardButton enter = new KeyBoardButton();
			enter.Path1 = this.directory + "quertyenter.png";
			enter.Path2 = this.directory + "quertyenter.png";
			enter.Caracter = "\n";
			enter.ShiftCaracter = "\n";
			enter.SetImage(enter.Path1, Constants.scale(96), Constants.scaleHeight(124));
			enter.StateChanged += enter.changeImage;
			enter.SetSizeRequest(Constants.scale(96), Constants.scaleHeight(124));
			this.fx_main.Put(enter, Constants.scale(660), Constants.scaleHeight(70));
			enter.Clicked += new EventHandler(this.onKeyboardClickEvent);

			// Third-row offset matching the numeric layout, so the shared punctuation keys line
			// up.
			EventBox eb2 = new EventBox();
			eb2.SetSizeRequest(Constants.scale(120), Constants.scaleHeight(60));
			eb2.VisibleWindow = false;
			this.hbox4.PackStart(eb2, false, false, (uint)Constants.scale(2));
			KeyBoardButton z = new KeyBoardButton();
			z.ShowLabel = true;
			z.Path1 = this.directory + "quertybutton.png";
			z.Path2 = this.directory + "quertybutton.png";
			z.Caracter = ".";
			z.ShiftCaracter = ".";
			z.SetImage(z.Path1, Constants.scale(60), Constants.scaleHeight(60));
			z.StateChanged += z.changeImage;
			z.SetSizeRequest(Constants.scale(60), Constants.scaleHeight(60));
			this.hbox4.PackStart(z, false, false, (uint)Constants.scale(2));
			z.Clicked += new EventHandler(this.onKeyboardClickEvent);
			KeyBoardButton x = new KeyBoardButton();
			x.ShowLabel = true;
			x.Path1 = this.directory + "quertybutton.png";
			x.Path2 = this.directory + "quertybutton.png";
			x.Caracter = ",";
			x.ShiftCaracter = ",";
			x.SetImage(x.Path1, Constants.scale(60), Constants.scaleHeight(60));
			x.StateChanged += x.changeImage;
			x.SetSizeRequest(Constants.scale(60), Constants.scaleHeight(60));
			this.hbox4.PackStart(x, false, false, (uint)Constants.scale(2));
			x.Clicked += new EventHandler(this.onKeyboardClickEvent);
			KeyBoardButton c = new KeyBoardButton();
			c.ShowLabel = true;
			c.Path1 = this.directory + "quertybutton.png";
			c.Path2 = this.directory + "quertybutton.png";
			c.Caracter = "?";
			c.ShiftCaracter = "?";
			c.SetImage(c.Path1, Constants.scale(60), Constants.scaleHeight(60));
			c.StateChanged += c.changeImage;
			c.SetSizeRequest(Constants.scale(60), Constants.scaleHeight(60));
			this.hbox4.PackStart(c, false, false, (uint)Constants.scale(2));
			c.Clicked += new EventHandler(this.onKeyboardClickEvent);
			KeyBoardButton v = new KeyBoardButton();
			v.ShowLabel = true;
			v.Path1 = this.directory + "quertybutton.png";
			v.Path2 = this.directory + "quertybutton.png";
			v.Caracter = "!";
			v.ShiftCaracter = "!";
			v.SetImage(v.Path1, Constants.scale(60), Constants.scaleHeight(60));
			v.StateChanged += v.changeImage;
			v.SetSizeRequest(Constants.scale(60), Constants.scaleHeight(60));
			this.hbox4.PackStart(v, false, false, (uint)Constants.scale(2));
			v.Clicked += new EventHandler(this.onKeyboardClickEvent);
			KeyBoardButton b = new KeyBoardButton();
			b.ShowLabel = true;
			b.Path1 = this.directory + "quertybutton.png";
			b.Path2 = this.directory + "quertybutton.png";
			b.Caracter = "'";
			b.ShiftCaracter = "'";
			b.SetImage(b.Path1, Constants.scale(60), Constants.scaleHeight(60));
			b.StateChanged += b.changeImage;
			b.SetSizeRequest(Constants.scale(60), Constants.scaleHeight(60));
			this.hbox4.PackStart(b, false, false, (uint)Constants.scale(2));
			b.Clicked += new EventHandler(this.onKeyboardClickEvent);
			KeyBoardButton n = new KeyBoardButton();
			n.ShowLabel = true;
			n.Path1 = this.directory + "quertybutton.png";
			n.Path2 = this.directory + "quertybutton.png";
			n.Caracter = '"'.ToString();
			n.ShiftCaracter = '"'.ToString();
			n.SetImage(n.Path1, Constants.scale(60), Constants.scaleHeight(60));
			n.StateChanged += n.changeImage;
			n.SetSizeRequest(Constants.scale(60), Constants.scaleHeight(60));
			this.hbox4.PackStart(n, false, false, (uint)Constants.scale(2));
			n.Clicked += new EventHandler(this.onKeyboardClickEvent);

			// Local key, not stored in a field, that returns to the numeric layout.
			KeyBoardButton m = new KeyBoardButton();
			m.ShowLabel = true;
			m.Path1 = this.directory + "quertychange.png";
			m.Path2 = this.directory + "quertychange.png";
			m.Caracter = "123";
			m.ShiftCaracter = "123";
			m.SetImage(m.Path1, Constants.scale(60), Constants.scaleHeight(60));
			m.StateChanged += m.changeImage;
			// Switches to NumericKeyboard from within this key's click; both layouts keep the same
			// pending accent and shift state.
			m.Clicked += delegate(object sender, EventArgs args)
			{
				this.NumericKeyboard();
			};

			m.SetSizeRequest(Constants.scale(60), Constants.scaleHeight(60));
			this.hbox5.PackStart(m, false, false, (uint)Constants.scale(2));

			// First of two ABC keys around the space bar, both rebuilding the letter layout.
			this.abcChange = new KeyBoardButton();
			this.abcChange.ShowLabel = true;
			this.abcChange.Path1 = this.directory + "quertychange.png";
			this.abcChange.Path2 = this.directory + "quertychange.png";
			this.abcChange.Caracter = "ABC";
			this.abcChange.ShiftCaracter = "ABC";
			this.abcChange.SetImage(this.abcChange.Path1, Constants.scale(120), Constants.scaleHeight(60));
			this.abcChange.StateChanged += this.abcChange.changeImage;
			this.abcChange.Clicked += delegate(object sender, EventArgs args)
			{
				this.AbcKeyboard();
			};

			this.abcChange.SetSizeRequest(Constants.scale(120), Constants.scaleHeight(60));
			this.hbox5.PackStart(this.abcChange, false, false, (uint)Constants.scale(2));

			// Space bar for the symbol layout; it also takes up any pending accent.
			this.spaceBar = new KeyBoardButton();
			this.spaceBar.Path1 = this.directory + "quertyspace.png";
			this.spaceBar.Path2 = this.directory + "quertyspace.png";
			this.spaceBar.Caracter = " ";
			this.spaceBar.ShiftCaracter = " ";
			this.spaceBar.SetImage(this.spaceBar.Path1, Constants.scale(380), Constants.scaleHeight(60));
			this.spaceBar.StateChanged += this.spaceBar.changeImage;
			this.spaceBar.SetSizeRequest(Constants.scale(374), Constants.scaleHeight(60));
			this.hbox5.PackStart(this.spaceBar, false, false, (uint)Constants.scale(2));
			this.spaceBar.Clicked += new EventHandler(this.onKeyboardClickEvent);

			// Second ABC key; the abcChange field ends up referring to this one.
			this.abcChange = new KeyBoardButton();
			this.abcChange.ShowLabel = true;
			this.abcChange.Path1 = this.directory + "quertychange.png";
			this.abcChange.Path2 = this.directory + "quertychange.png";
			this.abcChange.Caracter = "ABC";
			this.abcChange.ShiftCaracter = "ABC";
			this.abcChange.SetImage(this.abcChange.Path1, Constants.scale(120), Constants.scaleHeight(60));
			this.abcChange.StateChanged += this.abcChange.changeImage;
			this.abcChange.Clicked += delegate (object sender, EventArgs args)
			{
				this.AbcKeyboard();
			};

			this.abcChange.SetSizeRequest(Constants.scale(120), Constants.scaleHeight(60));
			this.hbox5.PackStart(this.abcChange, false, false, (uint)Constants.scale(2));

			// Hide key for the symbol layout; no Caracter is set here, and its click closes the
			// keyboard.
			this.keyboardHide = new KeyBoardButton();
			this.keyboardHide.Path1 = this.directory + "quertyhide.png";
			this.keyboardHide.Path2 = this.directory + "quertyhide.png";
			this.keyboardHide.SetImage(this.keyboardHide.Path1, Constants.scale(60), Constants.scaleHeight(60));
			this.keyboardHide.StateChanged += this.keyboardHide.changeImage;
			this.keyboardHide.Clicked += this.OnDeleteEvent;
			this.keyboardHide.SetSizeRequest(Constants.scale(60), Constants.scaleHeight(60));
			this.hbox5.PackStart(this.keyboardHide, false, false, (uint)Constants.scale(2));

			// The rows are stacked in the same order as the other layouts so all three layouts
			// share the same vertical structure.
			this.vbox1.PackStart(this.hbox2, false, false, (uint)Constants.scale(2));
			this.vbox1.PackStart(this.hbox3, false, false, (uint)Constants.scale(2));
			this.vbox1.PackStart(this.hbox4, false, false, (uint)Constants.scale(2));
			this.vbox1.PackStart(this.hbox5, false, false, (uint)Constants.scale(2));
			this.vbox1.PackStart(this.hbox6, false, false, (uint)Constants.scale(2));
			this.fx_main.Put(this.vbox1, 5, 5);

			// Makes the new symbol rows visible in the already shown window.
			this.ShowAll();
		}
	}
}
