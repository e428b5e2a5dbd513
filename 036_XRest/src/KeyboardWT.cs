/*
 * Shows an on-screen keyboard as a modal, undecorated toplevel window that types into an Entry, an
 * EntryXD or the buffer of a TextView. Each constructor sizes and places the window, sometimes
 * shifting the parent window up so the target stays visible, then builds the letter layout and, on
 * request, a numeric pad beside it. Keys are KeyBoardButtons whose Caracter and ShiftCaracter hold
 * the text to type. Most keys send their Clicked event to one shared handler, which inserts at the
 * cursor or deletes before it; accent keys only set a pending accent that the next inserted key
 * combines with. Switch keys swap the letter, number and symbol layouts by rebuilding the key
 * block in place, and losing focus, Escape, Enter on an entry and every hide key close the window
 * through one handler that first moves the parent back.
 */
using System;
using RalnoRa.Utils;
using Gtk;
using RalnoRa.GC;

namespace XRest {
    /// <summary>
    /// The target widget is held in ModifyEntry or in ModifyTextView plus TextView. Each editing
    /// path checks these for null, so only the target set by the constructor is touched. No
    /// constructor sets both kinds, so one keyboard instance always edits exactly one target.
    /// </summary>
    public class KeyboardWT : Gtk.Window
    {

        /// <summary>
        /// Handlers take no arguments, so subscribers read the target widget themselves. The event
        /// is raised before the window is destroyed, so the target text is still reachable from
        /// inside a handler.
        /// </summary>
        public delegate void EnterKeyPressHandler();
        /// <summary>
        /// Raised when an on-screen Enter is clicked with no TextView target, and when a physical
        /// Return or keypad Enter key is released with any target. Closing follows each time, so a
        /// subscriber sees one call per keyboard.
        /// </summary>
        public event EnterKeyPressHandler OnEnterKeyPress;

        /// <summary>
        /// Single-line target. The titled-entry constructor points it at the keyboard's own _entry;
        /// the other entry constructors store the caller's widget. Both the click handler and the
        /// key-press handler use it only after a null check.
        /// </summary>
        public  Entry ModifyEntry { get; set; }
        /// <summary>
        /// Buffer of the multi-line target. A non-null value changes what Enter does in the click
        /// handler: it inserts a newline instead of raising OnEnterKeyPress and closing.
        /// </summary>
        public  TextBuffer ModifyTextView { get; set; }
        /// <summary>
        /// Kept only so the key-press handler can forward physical key events other than BackSpace
        /// to the TextView itself; all on-screen editing goes through ModifyTextView.
        /// </summary>
        public TextView TextView {get; set;}
        //PATH IMAGE
        string directory = Constant.PathImageKeyboard;
        /// <summary>
        /// Set only by the EntryXD constructor. While true, the click handler drops any key whose
        /// Caracter does not parse as an int. Enter and BackSpace are handled before that check, so
        /// they keep working.
        /// </summary>
        private bool onlyDigits = false;
        /// <summary>
        /// Flipped by the RightShift key on each press. It survives layout rebuilds because the
        /// field is not reset there. It selects ShiftCaracter over Caracter when inserting, and it
        /// makes the accent key set a grave accent instead of an acute one.
        /// </summary>
        private bool shiftActivated = false;
        /// <summary>
        /// Pending accent. An empty string means none. Accent keys set it without inserting
        /// anything; GetASCIICaracter combines it with the next inserted key, and the click handler
        /// clears it after any key that is not filtered out earlier.
        /// </summary>
        private string specialCaracter = "";
        /// <summary>
        /// Extra vertical offset added only to the Enter key of the ABC layout. The titled-entry
        /// constructor sets it to 45 or 70 so that key clears the entry row above the keys; every
        /// other constructor leaves it at 0.
        /// </summary>
        int _extraYSpacing;
        /// <summary>
        /// Holds the rows of whichever layout is showing. AbcKeyboard, NumericKeyboard and
        /// CaracterKeyboard each remove the previous vbox1 from hboxMaster and replace it along
        /// with all of its rows.
        /// </summary>
        Gtk.VBox vbox1;
        /// <summary>
        /// hbox2 to hbox5 take the key rows, and hbox6 is packed as an empty last row. hboxMaster
        /// holds vbox1 and, when requested, the numeric pad's two columns to its right.
        /// </summary>
        Gtk.HBox hbox2, hbox3, hbox4, hbox5, hbox6, hboxMaster;
        /// <summary>
        /// Root container with absolute positions. Key rows reach it through hboxMaster, but each
        /// layout's tall Enter key is put straight into it at fixed coordinates because that key
        /// spans two rows.
        /// </summary>
        Gtk.Fixed fx_main;
        /// <summary>
        /// Numeric pad columns: nVbox1 stacks the digit rows, and nVbox2 stacks a spacer, hide,
        /// backspace and a tall Enter.
        /// </summary>
        Gtk.VBox nVbox1, nVbox2;
        /// <summary>
        /// nHbox1 gets no keys. nHbox2 to nHbox4 hold 7-9, 4-6 and 1-3 from top to bottom, and
        /// nHbox5 holds the wide zero and the dot.
        /// </summary>
        Gtk.HBox nHbox1, nHbox2, nHbox3, nHbox4, nHbox5;
        /// <summary>
        /// Each field is overwritten whenever a layout is rebuilt, so it points at the most
        /// recently built instance of that key. Where a layout builds two keys of the same kind,
        /// the field ends up holding the second one.
        /// </summary>
        KeyBoardButton symbolChange, numericChange, abcChange, spaceBar, keyboardHide, RightShift;

        //Nova entry
        Entry _entry;

        /// <summary>
        /// Parent window position read at construction, before any move. OnDeleteEvent moves the
        /// parent back here. Both stay 0 when there is no parent; _parentwindow is then null, so
        /// they are never used.
        /// </summary>
        int px, py;

        /// <summary>
        /// Default size. A numeric pad widens the window to ViewUtils.scale(1024), and the
        /// titled-entry constructor raises the height. The background and the size request both use
        /// these values, so they must be final before fx_main is created.
        /// </summary>
        int windowWidth = ViewUtils.scale(770);
        int windowHeight = ViewUtils.scaleHeight(270);


        /// <summary>
        /// Cursor offset passed by ref to Entry.InsertText, which leaves it just after the inserted
        /// text. The click handler reloads it from the entry's CursorPosition before every insert,
        /// so the value a constructor stores is replaced on the first key.
        /// </summary>
        int iniPos;
        /// <summary>
        /// The window moved back on close. It is null for the entry-only constructor and whenever
        /// the EntryXD constructor receives a null win; OnDeleteEvent checks for this.
        /// </summary>
        Gtk.Window _parentwindow;

        /// <summary>
        /// Simplest form: no parent, not transient and never moved, so the window stays centred as
        /// set below. Closing moves no other window because _parentwindow remains null.
        /// </summary>
        public KeyboardWT(ref Entry entry, bool haveNumericPad = false) : base(WindowType.Toplevel)
        {

            if (haveNumericPad)
            {
                // Widens the window for the pad. It must happen before SetSizeRequest and before
                // the background is sized, which both read windowWidth.
                windowWidth = ViewUtils.scale(1024);
            }
            ModifyEntry = entry;
            // Any loss of focus runs the close path, so clicking another window dismisses the
            // keyboard and restores the parent's position.
            this.FocusOutEvent += new FocusOutEventHandler (OnDeleteEvent);
            // Make this window not resizable
            this.AllowGrow = false;
            this.SetSizeRequest (windowWidth, windowHeight);
            this.Decorated = false;
            WindowPosition = WindowPosition.Center;
            // Modal with a dialog hint, so input to other windows of the application is blocked
            // while the keyboard is open.
            Modal = true;
            TypeHint = Gdk.WindowTypeHint.Dialog;
            fx_main = new Fixed();
            SkinUtilsUI.Background.SetFixedBackgroundColor(fx_main, windowWidth, windowHeight);
            this.Add(fx_main);

            // hboxMaster must exist before AbcKeyboard and BuildNumericPad run, since both pack
            // into it.
            hboxMaster = new Gtk.HBox(false, 2);
            // The key rows start 4 to the right and 5 down inside the fixed root. The absolute x
            // of each Enter key is chosen to line up with row widths measured from this x.
            fx_main.Put(hboxMaster, 4, 5);

            // Letters are built first, so vbox1 sits left of any numeric pad; later layout
            // switches keep that order through ReorderChild.
            AbcKeyboard();

            if (haveNumericPad)
                BuildNumericPad();


            // Widgets are realized here. Physical keys are wired next: presses edit or forward to
            // the target, and releases of Escape or Enter close the window.
            this.ShowAll ();
            this.KeyPressEvent += new KeyPressEventHandler (OnKeyPressEventHandler);
            this.KeyReleaseEvent += new KeyReleaseEventHandler(OnKeyRelaeseEventHandler);
        }

        #region TEST ANTES NOVO TECLADO
        ///<summary> Construtor para o adicionamento de uma entrada de textos
        /// @params : bigEntry -> Entrada maior (ex. cpf ou Cnpj)
        ///         : title -> Titulo para a entrada de texto(ex. Cpf: )
        /// </summary>
        public KeyboardWT(Gtk.Window win, bool haveNumericPad, bool bigEntry, string title) : base(WindowType.Toplevel)
        {
            // Titled-entry constructor: the keyboard window carries its own entry, with an
            // optional label, above the key rows and types into that entry.
            if (haveNumericPad)
                windowWidth = ViewUtils.scale(1024);

                // This assignment is not under the haveNumericPad check; only the width above
                // depends on the pad. Every window built by this constructor is at least
                // scaleHeight(320) tall.
                windowHeight = ViewUtils.scaleHeight(320);


            // A big entry needs a taller window; the same flag later enlarges the entry font and
            // sets _extraYSpacing.
            if (bigEntry)
                windowHeight = ViewUtils.scaleHeight(340);

            this.FocusOutEvent += new FocusOutEventHandler (OnDeleteEvent);

            // Make this window not resizable
            this.AllowGrow = false;
            this.SetSizeRequest (windowWidth, windowHeight);
            this.Decorated = false;
            WindowPosition = WindowPosition.Center;
            Modal = true;
            TypeHint = Gdk.WindowTypeHint.Dialog;

            fx_main = new Fixed();
            SkinUtilsUI.Background.SetFixedBackgroundColor(fx_main, windowWidth, windowHeight);
            this.Add(fx_main);

            var vboxEntrys = new VBox();
            // vboxEntrys stacks the title and entry row over hboxMaster. Here the keys live inside
            // this box instead of sitting directly in fx_main at (4, 5).
            fx_main.Put(vboxEntrys, 8, 5);

            var hboxEntrys = new HBox();
            hboxEntrys.BorderWidth = (uint)ViewUtils.scale(10);

            // The label is added only for a non-blank title and gets ": " appended; "Name" becomes
            // "Name: ".
            if (!string.IsNullOrWhiteSpace(title))
            {
                var entryTitle = new Label(title + ": ");
                SkinUtilsUI.Font.SetLabelsFont(new Label[] {entryTitle}, false, SkinUtilsUI.Font.FontSize.H1, false);
                hboxEntrys.PackStart(entryTitle, false, true, 0);
            }
            
            // The entry expands to fill the row left over by the label.
            _entry = new Entry();
            hboxEntrys.PackStart(_entry, true, true, 0);

            vboxEntrys.PackStart(hboxEntrys, false, true, 0);

            // ModifyEntry equals _entry here, so the key-press handler does not forward physical
            // keys to it: this entry gets them as the focused widget of this window.
            ModifyEntry = _entry;

            // The larger font makes the entry row taller, so the ABC Enter key is pushed 70 down
            // instead of 45 to stay level with its rows.
            if (bigEntry)
            {
                _entry.ModifyFont(Pango.FontDescription.FromString("Calibri 25"));
                _extraYSpacing = 70;
            }
            else
                _extraYSpacing = 45;

            // Packed below the entry row rather than placed at a fixed point, so the rows follow
            // whatever height the entry row takes.
            hboxMaster = new HBox();
            vboxEntrys.PackStart(hboxMaster, false, true, 0);


        
            AbcKeyboard();

            if (haveNumericPad)
                BuildNumericPad();

            this.ShowAll ();
            this.KeyPressEvent += new KeyPressEventHandler (OnKeyPressEventHandler);
            this.KeyReleaseEvent += new KeyReleaseEventHandler(OnKeyRelaeseEventHandler);

            int x, y;


            // Only x is kept from the current position; the y coordinate is replaced by one of the
            // Move calls below.
            this.GetPosition(out x, out y);

            this._parentwindow = win;
            // The parent position is captured before the parent may be moved, so OnDeleteEvent can
            // put it back exactly.
            win.GetPosition(out px, out py);

            if (py + (windowHeight) > ( py + (ViewUtils.scaleHeight(768)) ) )
            {
                // The parent is raised by the full keyboard height before the keyboard is placed
                // at the bottom of the band.
                win.WindowPosition = WindowPosition.None;
                win.Move(px, py - (windowHeight));
                // The y value puts the keyboard's bottom edge on the bottom of a band of
                // scaleHeight(768) centred on the screen. With a 1080 screen, a band of 768 and a
                // window of 270: (1080 - 768) / 2 = 156, 1080 - 156 = 924, and 924 - 270 = 654.
                this.Move(x, (Gdk.Screen.Default.Height - ((Gdk.Screen.Default.Height - ViewUtils.scaleHeight(768)) / 2)) - (windowHeight));
            }
            else
                this.Move(x, (Gdk.Screen.Default.Height - ((Gdk.Screen.Default.Height - ViewUtils.scaleHeight(768)) / 2)) - (windowHeight));

        }
        #endregion

        ///<summary> Construtor para o adicionamento de uma entrada de textos
        /// @params : win -> Janela parent
        ///         : haveNumericPad -> Define se o teclado deve ser adicionado com um numeric pad
        /// </summary>
        public KeyboardWT(Gtk.Window win, bool haveNumericPad = false) : this(win, haveNumericPad, false, "")
        {           
        
        }

       
        

        /// <summary>
        /// Keyboard for an EntryXD. Any Format other than Text switches on digits-only input.
        /// win may be null here, which is checked before it is used for positioning.
        /// </summary>
        public KeyboardWT(Gtk.Window win, ref EntryXD entry, bool haveNumericPad = false) : base(WindowType.Toplevel)
        
        {
            // Digits-only mode limits on-screen keys only. The key-press handler forwards physical
            // key events to the entry without applying this filter.
            if (entry.Format != EntryXD.FormatType.Text)
                onlyDigits = true;
            
            if (haveNumericPad)
                windowWidth = ViewUtils.scale(1024);
          

            // iniPos starts one past the caret. The click handler reloads it from CursorPosition
            // before each insert.
            this.iniPos = entry.CursorPosition + 1;
            ModifyEntry = entry;

            this.FocusOutEvent += new FocusOutEventHandler (OnDeleteEvent);

            // Make this window not resizable
            this.AllowGrow = false;
            this.SetSizeRequest (windowWidth, windowHeight);
            this.Decorated = false;
            WindowPosition = WindowPosition.Center;
            Modal = true;
            TypeHint = Gdk.WindowTypeHint.Dialog;
            // A null win is accepted here and leaves the keyboard without a transient parent.
            TransientFor = win;

            int x, y;


            // x is read before the window is shown and is reused for every Move below, so only the
            // vertical position changes.
            this.GetPosition(out x, out y);

            fx_main = new Fixed();
            this.Add(fx_main);
            SkinUtilsUI.Background.SetFixedBackgroundColor(fx_main, windowWidth, windowHeight);



            this._parentwindow = win;
            // With no parent, px and py stay 0 and the positioning test below is skipped by its
            // own null check.
            if (win != null)
                win.GetPosition(out px, out py);


            // py cancels in the first clause, so it asks whether entry bottom plus keyboard height
            // exceeds the parent's requested height; the second clause asks whether the parent's
            // requested bottom plus the keyboard passes the screen. Example: entry at 400 with
            // height 40 and keyboard 270 gives 710, more than a request of 600; parent at 300
            // gives 300 + 600 + 270 = 1170, more than a 1080 screen, so a move happens.
            if (win != null && py + entry.Allocation.Y + entry.Allocation.Height + windowHeight > py + win.HeightRequest
                && py + win.HeightRequest + windowHeight > Gdk.Screen.Default.Height)
            {
                // The allocation rectangle supplies the entry height and top used to choose
                // between raising the parent and placing the keyboard above the entry.
                MoveYKeyboardOrParentWhenObstructing(win, entry.Allocation, x);
            }
            else
                this.Move(x, (Gdk.Screen.Default.Height - ((Gdk.Screen.Default.Height - ViewUtils.scaleHeight(768)) / 2)) - (windowHeight) - 5);
            

            // Built after positioning, unlike the entry-only constructor; the order does not
            // affect the layout because placement uses only windowHeight.
            hboxMaster = new Gtk.HBox(false, 2);
            fx_main.Put(hboxMaster, 4, 5);
           
            AbcKeyboard();

            if (haveNumericPad)
                BuildNumericPad();


            this.ShowAll ();
            this.KeyPressEvent += new KeyPressEventHandler (OnKeyPressEventHandler);
            this.KeyReleaseEvent += new KeyReleaseEventHandler(OnKeyRelaeseEventHandler);
        }


        /// <summary>
        /// Entry constructor with a parent. adjustParent false skips the overlap test and always
        /// anchors the keyboard to the bottom of the centred band.
        /// </summary>
        public KeyboardWT(Gtk.Window win, ref Entry entry, bool haveNumericPad = false, bool adjustParent = true) : base(WindowType.Toplevel)

        {

            if (haveNumericPad)
                windowWidth = ViewUtils.scale(1024);
            

            this.iniPos = entry.CursorPosition + 1;
            ModifyEntry = entry;

            this.FocusOutEvent += new FocusOutEventHandler (OnDeleteEvent);

            // Make this window not resizable
            this.AllowGrow = false;
            this.SetSizeRequest (windowWidth, windowHeight);
            this.Decorated = false;
            WindowPosition = WindowPosition.Center;
            Modal = true;
            TypeHint = Gdk.WindowTypeHint.Dialog;
            TransientFor = win;

            int x, y;


            this.GetPosition(out x, out y);

            fx_main = new Fixed();
            this.Add(fx_main);
            SkinUtilsUI.Background.SetFixedBackgroundColor(fx_main, windowWidth, windowHeight);

            this._parentwindow = win;
            // GetPosition is called on win directly here, so this constructor needs a non-null
            // win.
            win.GetPosition(out px, out py);

            // py cancels, so the test is entry bottom plus keyboard height against
            // scaleHeight(768). Example: entry at 500 with height 40 and a 270 keyboard gives 810
            // > 768, so the parent or keyboard is moved; an entry at 300 gives 610 and takes the
            // else branch.
            if (adjustParent && py + entry.Allocation.Y + entry.Allocation.Height + windowHeight > py + ViewUtils.scaleHeight(768))
            {               
                MoveYKeyboardOrParentWhenObstructing(win, entry.Allocation, x);
            }
            else
                this.Move(x, (Gdk.Screen.Default.Height - ((Gdk.Screen.Default.Height - ViewUtils.scaleHeight(768)) / 2)) - (windowHeight) - 5);

            

            hboxMaster = new Gtk.HBox(false, 2);
            fx_main.Put(hboxMaster, 4, 5);

            AbcKeyboard();

            if (haveNumericPad)
                BuildNumericPad();


            this.ShowAll ();
            this.KeyPressEvent += new KeyPressEventHandler (OnKeyPressEventHandler);
            this.KeyReleaseEvent += new KeyReleaseEventHandler(OnKeyRelaeseEventHandler);
        }

        /// <summary>
        /// TextView target: ModifyEntry stays null, so every on-screen edit goes to the buffer, and
        /// Enter inserts a newline instead of closing.
        /// </summary>
        public KeyboardWT(Gtk.Window win, ref TextView textView, bool haveNumericPad = false, bool adjustParent = true) : base(WindowType.Toplevel)
        {
            if (haveNumericPad)
                windowWidth = ViewUtils.scale(1024);
            

            // Edits go through the buffer, while the widget itself is kept for forwarding physical
            // keys.
            ModifyTextView = textView.Buffer;
            TextView = textView;

            this.FocusOutEvent += new FocusOutEventHandler (OnDeleteEvent);

            // Make this window not resizable
            this.AllowGrow = false;
            this.Decorated = false;
            this.SetSizeRequest (windowWidth, windowHeight);
            WindowPosition = WindowPosition.Center;
            fx_main = new Fixed();
            this.Add(fx_main);
            SkinUtilsUI.Background.SetFixedBackgroundColor(fx_main, windowWidth, windowHeight);
            Modal = true;
            TypeHint = Gdk.WindowTypeHint.Dialog;
            TransientFor = win;

            int x, y;


            this.GetPosition(out x, out y);

            this._parentwindow = win;
             win.GetPosition(out px, out py);

            // Same overlap test as the Entry constructor, using the TextView's allocation; a tall
            // TextView is more likely to meet it.
            if (adjustParent && py + textView.Allocation.Y + textView.Allocation.Height + windowHeight > py + ViewUtils.scaleHeight(768))
            {
                MoveYKeyboardOrParentWhenObstructing(win, textView.Allocation, x);
            }
            else
                this.Move(x, (Gdk.Screen.Default.Height - ((Gdk.Screen.Default.Height - ViewUtils.scaleHeight(768)) / 2)) - (windowHeight) - 5);


            hboxMaster = new Gtk.HBox(false, 2);
            fx_main.Put(hboxMaster, 4, 5);
           
            AbcKeyboard();


            if (haveNumericPad)
                BuildNumericPad();


            this.ShowAll ();
            this.KeyPressEvent += new KeyPressEventHandler (OnKeyPressEventHandler);
            this.KeyReleaseEvent += new KeyReleaseEventHandler(OnKeyRelaeseEventHandler);
        }


        /// <summary>
        /// Resolves overlap in one of two ways. A parent below the screen top is raised; a parent
        /// already at or above the top stays put, and the keyboard goes directly above the entry
        /// instead. px and py must already hold the parent position.
        /// </summary>
        void MoveYKeyboardOrParentWhenObstructing(Gtk.Window win, Gdk.Rectangle entryRectangle, int ox)
        {
            if (py > 0)
            {
                win.WindowPosition = WindowPosition.None;
                // The parent is raised by the keyboard height less the entry height. Example:
                // keyboard 270, entry 40 and parent at 200 give 200 - 230 = -30.
                win.Move(px, py - (windowHeight - entryRectangle.Height));
                this.Move(ox, (Gdk.Screen.Default.Height - ((Gdk.Screen.Default.Height - ViewUtils.scaleHeight(768)) / 2)) - (windowHeight) - 5);
            }
            else
                this.Move(ox, py + entryRectangle.Top - windowHeight);
        }

        /// <summary>
        /// Works on key release, so the press has already passed through OnKeyPressEventHandler.
        /// Escape only closes, while Return and keypad Enter raise OnEnterKeyPress first and then
        /// close, whatever the target.
        /// </summary>
        protected void OnKeyRelaeseEventHandler(object o, KeyReleaseEventArgs args)
        {
            if (args.Event.Key == Gdk.Key.Escape)
                OnDeleteEvent(null, args);
            else if (args.Event.Key == Gdk.Key.Return || args.Event.Key == Gdk.Key.KP_Enter)
            {
                OnEnterKeyPress?.Invoke();
                OnDeleteEvent(null, args);
            }
        }

          /// <summary>
          /// ConnectBefore runs this handler ahead of the window's default key handling, which
          /// passes keys on to the focused widget.
          /// </summary>
          [GLib.ConnectBefore]
        protected void OnKeyPressEventHandler(object o, KeyPressEventArgs args)
        {
            if (args.Event.Key == Gdk.Key.BackSpace)
            {
                // Removes the last character of the entry, not the one before the caret. It acts
                // only while the entry lacks focus, leaving a focused entry to its own key
                // handling.
                if (ModifyEntry != null && ModifyEntry.Text.Length > 0 && !ModifyEntry.HasFocus)
                    ModifyEntry.DeleteText(ModifyEntry.Text.Length - 1, ModifyEntry.Text.Length);
                    
                if (ModifyTextView != null && ModifyTextView.Text.Length > 0)
                {
                    // auxpos is the offset just before the caret; a caret at 0 gives -1 and
                    // nothing is removed.
                    int auxpos = ModifyTextView.CursorPosition - 1;
                    if(auxpos >= 0)
                    {
                        // Reassigning Text replaces the whole buffer, which is why the caret is
                        // placed again afterwards. Example: "abc" with the caret at 2 becomes "ac"
                        // with the caret at 1.
                        ModifyTextView.Text = ModifyTextView.Text.Remove(ModifyTextView.CursorPosition - 1, 1);
                        
                        var it = ModifyTextView.GetIterAtOffset(auxpos);
                        ModifyTextView.PlaceCursor(it);
                    }
                }
            }
            else
            {
                // Forwarded only for an external entry; the keyboard's own _entry already receives
                // keys as the focused widget.
                if ((ModifyEntry != null) && (ModifyEntry != _entry))
                    ModifyEntry.ProcessEvent(args.Event);
                
                // The TextView gets the raw event, so typed characters and navigation keys reach
                // it as they would from a real keyboard.
                if (TextView != null)
                    TextView.ProcessEvent(args.Event);
            }
        }

        /// <summary>
        /// Shared close path for focus loss, Escape, Enter and the hide keys; the parameters are
        /// unused, so any sender works. The parent goes back to px, py before the window is
        /// destroyed.
        /// </summary>
        protected void OnDeleteEvent(object sender, EventArgs args)
        {
            if (_parentwindow != null)
                _parentwindow.Move(px, py);

            // Nothing should touch this window after Destroy; callers call it last.
            this.Destroy();
        }


        /// <summary>
        /// Flow for a key: Enter with no TextView target closes; otherwise the digits filter may
        /// return early; the text is chosen by the shift state, passed through GetASCIICaracter and
        /// inserted at the caret; BackSpace keys delete instead. A pending accent is then cleared.
        /// </summary>
        protected void onKeyboardClickEvent(object button, EventArgs args)
        {
            // Only KeyBoardButton senders carry Caracter and ShiftCaracter, so other senders are
            // ignored.
            KeyBoardButton auxButton = button as KeyBoardButton;
            if (auxButton == null)
                return;


            // BackSpace keys are recognised by the literal text "BackSpace" in either field and go
            // to the delete branch below.
            if (auxButton.Caracter != "BackSpace" && ((auxButton.ShiftCaracter != "BackSpace")))
            {
                // Either field may hold the newline: the pad's Enter has Caracter "\n" but
                // ShiftCaracter "Enter", and the OR still matches it.
                if ((auxButton.Caracter == "\n" || auxButton.ShiftCaracter == "\n") && ModifyTextView == null)
                {
                    OnEnterKeyPress?.Invoke();
                    OnDeleteEvent(button, args);
                }
                else
                {

                    int aux;

                    // The check reads Caracter even while shift is on; digit keys have equal
                    // ShiftCaracter values, so "7" passes and "a", "." or " " return. Returning
                    // here skips the accent reset at the end.
                    if (onlyDigits && !int.TryParse(auxButton.Caracter, out aux))
                        return;
                    
                    // An Enter key inserts its Caracter "\n" with or without shift.
                    if (shiftActivated && auxButton.Caracter != "\n")
                    {
                        if (ModifyEntry != null)
                        {
                            // Example: caret at 3 and the key "a" with acute pending; "á" is
                            // inserted at 3, iniPos becomes 4, and Position moves the caret after
                            // it.
                            iniPos = ModifyEntry.CursorPosition;
                            ModifyEntry.InsertText(GetASCIICaracter(auxButton.ShiftCaracter), ref iniPos);
                            ModifyEntry.Position = iniPos;
                        }


                        if (ModifyTextView != null)
                        {
                            // InsertAtCursor moves the buffer caret past the text itself, so no
                            // explicit placement is needed.
                            ModifyTextView.InsertAtCursor(GetASCIICaracter(auxButton.ShiftCaracter));
                        }
                    }
                    else
                    {
                        
                        if (ModifyEntry != null)
                        {
                            // Same insert as the shifted branch but with Caracter.
                            iniPos = ModifyEntry.CursorPosition;
                            ModifyEntry.InsertText(GetASCIICaracter(auxButton.Caracter), ref iniPos);
                            ModifyEntry.Position = iniPos;
                        }

                        if (ModifyTextView != null)
                        {
                            ModifyTextView.InsertAtCursor(GetASCIICaracter(auxButton.Caracter));
                        }
                    }
                }
            }else
            {
                //APAGAR

                //ENTRYS



                    
                if (ModifyEntry != null && ModifyEntry.Text.Length > 0)
                {
                    int start, end;

                    // GetSelectionBounds gives start equal to end when nothing is selected.
                    ModifyEntry.GetSelectionBounds(out start, out end);

                    // A real selection is removed whole; otherwise the character before Position
                    // goes. Example: "hello" with the caret at 5 becomes "hell".
                    if (ModifyEntry.SelectionBound > 0 && start != end)
                        ModifyEntry.DeleteText(start, end);
                    else
                        ModifyEntry.DeleteText(ModifyEntry.Position - 1, ModifyEntry.Position);
                    
                }
                
                if (ModifyTextView != null && ModifyTextView.Text.Length > 0)
                {
                    int auxpos = ModifyTextView.CursorPosition - 1;
                    if(auxpos >= 0)
                    {
                        // Same removal as the physical BackSpace path: the character before the
                        // caret is dropped and the caret is put back at auxpos.
                        ModifyTextView.Text = ModifyTextView.Text.Remove(ModifyTextView.CursorPosition - 1, 1);

                        var it = ModifyTextView.GetIterAtOffset(auxpos);
                        ModifyTextView.PlaceCursor(it);
                    }
                }
            }

            // A pending accent applies to exactly one following key; BackSpace and Enter also
            // consume it. Example: acute, then BackSpace, then "e" gives plain "e".
            if (specialCaracter != "")
            {
                specialCaracter = "";
            }
        }

        /// <summary>
        /// With no pending accent the text is returned unchanged. Otherwise the outer switch picks
        /// the accent and the inner switch maps a vowel in either case to its accented letter.
        /// Examples: acute + "a" gives "á", grave + "E" gives "È", "^" + "o" gives "ô". Anything
        /// else returns the accent followed by the text, so acute + "s" gives "´s" and acute + " "
        /// gives "´ ".
        /// </summary>
        private string GetASCIICaracter(string caracter)
        {
            if (specialCaracter != "")
            {
                switch (specialCaracter)
                {
                    // Grave accent, set by the accent key while shift is on.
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
                                return specialCaracter + caracter;
                        }

                    // Acute accent, set by the accent key while shift is off.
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
                                return specialCaracter + caracter;
                        }

                    // Circumflex, set only by the "^" key in the symbol layout.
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
                                return specialCaracter + caracter;
                        }

                    // Tilde, set by the "~" key in the number and symbol layouts; "a" and "o" in
                    // either case give ã and õ.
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
                                return specialCaracter + caracter;
                        }
                    // Any other pending value is simply prepended.
                    default:
                        return specialCaracter + caracter;
                }
            }
            else
                return caracter;
        }

        /// <summary>
        /// Builds the calculator-style pad next to the letter block: digits in nVbox1, control keys
        /// in nVbox2. It is built once per window and is not touched by layout switches, which
        /// replace only vbox1.
        /// </summary>
        void BuildNumericPad()
        {
            string directory = Constant.PathImageKeyboard;

            nVbox1 = new Gtk.VBox();
            nVbox2 = new Gtk.VBox();
            nHbox1 = new Gtk.HBox();
            nHbox2 = new Gtk.HBox();
            nHbox3 = new Gtk.HBox();
            nHbox4 = new Gtk.HBox();
            nHbox5 = new Gtk.HBox();

            // 1-3 go into nHbox4; 4-6 and 7-9 go into nHbox3 and nHbox2. Because nVbox1 packs
            // nHbox2 first, 7-9 end up on top and 1-3 at the bottom.
            KeyBoardButton one = new KeyBoardButton();
            one.ShowLabel = true;
            one.Path1 = directory + "numbutton.png"; 
            one.Path2 = directory + "numbutton.png"; 
            one.Caracter = "1";
            one.ShiftCaracter = "1";
            one.SetImage(one.Path1, ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            one.StateChanged += one.changeImage;
            one.SetSizeRequest(ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            nHbox4.PackStart(one, false, false, (uint)ViewUtils.scale(2));
            one.Clicked += onKeyboardClickEvent;

            KeyBoardButton two = new KeyBoardButton();
            two.ShowLabel = true;
            two.Path1 = directory + "numbutton.png"; 
            two.Path2 = directory + "numbutton.png"; 
            two.Caracter = "2";
            two.ShiftCaracter = "2";
            two.SetImage(two.Path1, ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            two.StateChanged += two.changeImage;
            two.SetSizeRequest(ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            nHbox4.PackStart(two, false, false, (uint)ViewUtils.scale(2));
            two.Clicked += onKeyboardClickEvent;

            KeyBoardButton three = new KeyBoardButton();
            three.ShowLabel = true;
            three.Path1 = directory + "numbutton.png"; 
            three.Path2 = directory + "numbutton.png"; 
            three.Caracter = "3";
            three.ShiftCaracter = "3";
            three.SetImage(three.Path1, ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            three.StateChanged += three.changeImage;
            three.SetSizeRequest(ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            nHbox4.PackStart(three, false, false, (uint)ViewUtils.scale(2));
            three.Clicked += onKeyboardClickEvent;

            KeyBoardButton four = new KeyBoardButton();
            four.ShowLabel = true;
            four.Path1 = directory + "numbutton.png"; 
            four.Path2 = directory + "numbutton.png"; 
            four.Caracter = "4";
            four.ShiftCaracter = "4";
            four.SetImage(four.Path1, ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            four.StateChanged += four.changeImage;
            four.SetSizeRequest(ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            nHbox3.PackStart(four, false, false, (uint)ViewUtils.scale(2));
            four.Clicked += onKeyboardClickEvent;

            KeyBoardButton five = new KeyBoardButton();
            five.ShowLabel = true;
            five.Path1 = directory + "numbutton.png"; 
            five.Path2 = directory + "numbutton.png"; 
            five.Caracter = "5";
            five.ShiftCaracter = "5";
            five.SetImage(five.Path1, ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            five.StateChanged += five.changeImage;
            five.SetSizeRequest(ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            nHbox3.PackStart(five, false, false, (uint)ViewUtils.scale(2));
            five.Clicked += onKeyboardClickEvent;

            KeyBoardButton six = new KeyBoardButton();
            six.ShowLabel = true;
            six.Path1 = directory + "numbutton.png"; 
            six.Path2 = directory + "numbutton.png"; 
            six.Caracter = "6";
            six.ShiftCaracter = "6";
            six.SetImage(six.Path1, ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            six.StateChanged += six.changeImage;
            six.SetSizeRequest(ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            nHbox3.PackStart(six, false, false, (uint)ViewUtils.scale(2));
            six.Clicked += onKeyboardClickEvent;

            KeyBoardButton seven = new KeyBoardButton();
            seven.ShowLabel = true;
            seven.Path1 = directory + "numbutton.png"; 
            seven.Path2 = directory + "numbutton.png"; 
            seven.Caracter = "7";
            seven.ShiftCaracter = "7";
            seven.SetImage(seven.Path1, ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            seven.StateChanged += seven.changeImage;
            seven.SetSizeRequest(ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            nHbox2.PackStart(seven, false, false, (uint)ViewUtils.scale(2));
            seven.Clicked += onKeyboardClickEvent;

            KeyBoardButton eight = new KeyBoardButton();
            eight.ShowLabel = true;
            eight.Path1 = directory + "numbutton.png"; 
            eight.Path2 = directory + "numbutton.png"; 
            eight.Caracter = "8";
            eight.ShiftCaracter = "8";
            eight.SetImage(eight.Path1, ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            eight.StateChanged += eight.changeImage;
            eight.SetSizeRequest(ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            nHbox2.PackStart(eight, false, false, (uint)ViewUtils.scale(2));
            eight.Clicked += onKeyboardClickEvent;

            KeyBoardButton nine = new KeyBoardButton();
            nine.ShowLabel = true;
            nine.Path1 = directory + "numbutton.png"; 
            nine.Path2 = directory + "numbutton.png"; 
            nine.Caracter = "9";
            nine.ShiftCaracter = "9";
            nine.SetImage(nine.Path1, ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            nine.StateChanged += nine.changeImage;
            nine.SetSizeRequest(ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            nHbox2.PackStart(nine, false, false, (uint)ViewUtils.scale(2));
            nine.Clicked += onKeyboardClickEvent;

            // Taking ViewUtils.scale as returning its argument, zero's 124 plus 2 padding on each
            // side is 128, the same as two 60-wide keys with padding, (60 + 4) * 2.
            KeyBoardButton zero = new KeyBoardButton();
            zero.ShowLabel = true;
            zero.Path1 = directory + "numzero.png"; 
            zero.Path2 = directory + "numzero.png"; 
            zero.Caracter = "0";
            zero.ShiftCaracter = "0";
            zero.SetImage(zero.Path1, ViewUtils.scale(124), ViewUtils.scaleHeight(60));
            zero.StateChanged += zero.changeImage;
            zero.SetSizeRequest(ViewUtils.scale(124), ViewUtils.scaleHeight(60));
            nHbox5.PackStart(zero, false, false, (uint)ViewUtils.scale(2));
            zero.Clicked += onKeyboardClickEvent;

            KeyBoardButton dot = new KeyBoardButton();
            dot.ShowLabel = true;
            dot.Path1 = directory + "numbutton.png"; 
            dot.Path2 = directory + "numbutton.png"; 
            dot.Caracter = ".";
            dot.ShiftCaracter = ".";
            dot.SetImage(dot.Path1, ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            dot.StateChanged += dot.changeImage;
            dot.SetSizeRequest(ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            nHbox5.PackStart(dot, false, false, (uint)ViewUtils.scale(2));
            dot.Clicked += onKeyboardClickEvent;

            // Invisible spacer packed first in the right column; with a requested height of 0 it
            // adds only its width request.
            EventBox ebox = new EventBox();
            ebox.SetSizeRequest(ViewUtils.scale(50), 0);
            ebox.VisibleWindow = false;

            nVbox2.PackStart(ebox, false, false, 0);

            KeyBoardButton hide = new KeyBoardButton();
            hide.Path1 = directory + "numkeyboard.png";
            hide.Path2 = directory + "numkeyboard.png";
            hide.Caracter = "Hide";
            hide.ShiftCaracter = "Hide";
            hide.SetImage(hide.Path1, ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            hide.StateChanged += hide.changeImage;
            // Goes straight to the close path, so it never reaches the click handler and its
            // Caracter is not typed.
            hide.Clicked += OnDeleteEvent;
            hide.SetSizeRequest(ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            nVbox2.PackStart(hide, false, false, (uint)ViewUtils.scale(2));

            KeyBoardButton backspace = new KeyBoardButton();
            backspace.Path1 = directory + "numbackspace.png";
            backspace.Path2 = directory + "numbackspace.png";
            // The "BackSpace" text routes this key to the delete branch of the click handler.
            backspace.Caracter = "BackSpace";
            backspace.ShiftCaracter = "BackSpace";
            backspace.SetImage(backspace.Path1, ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            backspace.StateChanged += backspace.changeImage;
            backspace.SetSizeRequest(ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            nVbox2.PackStart(backspace, false, false, (uint)ViewUtils.scale(2));
            backspace.Clicked += onKeyboardClickEvent;

            KeyBoardButton enter = new KeyBoardButton();
            enter.ShowLabel = true;
            enter.Path1 = directory + "numenter.png";
            enter.Path2 = directory + "numenter.png";
            // Caracter "\n" lets the click handler treat this key as Enter; ShiftCaracter "Enter"
            // matters only when shift is on with a TextView target.
            enter.Caracter = "\n";
            enter.ShiftCaracter = "Enter";
            enter.SetImage(enter.Path1, ViewUtils.scale(60), ViewUtils.scaleHeight(125));
            enter.StateChanged += enter.changeImage;
            enter.SetSizeRequest(ViewUtils.scale(60), ViewUtils.scaleHeight(125));
            nVbox2.PackStart(enter, false, false, (uint)ViewUtils.scale(2));
            enter.Clicked += onKeyboardClickEvent;

            // nHbox1 is packed empty and without padding, ahead of the digit rows.
            nVbox1.PackStart(nHbox1, false, false, 0);
            nVbox1.PackStart(nHbox2, false, false, (uint)ViewUtils.scale(2));
            nVbox1.PackStart(nHbox3, false, false, (uint)ViewUtils.scale(2));
            nVbox1.PackStart(nHbox4, false, false, (uint)ViewUtils.scale(2));
            nVbox1.PackStart(nHbox5, false, false, (uint)ViewUtils.scale(2));


            // Columns are appended after vbox1, so the letter block stays leftmost.
            hboxMaster.PackStart(nVbox1, false, false, 0);
            hboxMaster.PackStart(nVbox2, false, false, 0);
        }

        /// <summary>
        /// Builds the letter layout into a fresh vbox1. Constructors call it once, and the ABC keys
        /// of the other two layouts call it again.
        /// </summary>
        void AbcKeyboard()
        {
            // The first call finds vbox1 null; later calls drop the previous layout together with
            // its keys before new ones are created.
            if (vbox1 != null)
                hboxMaster.Remove(vbox1);
            
            
            // New containers every time, so no key from the previous layout survives the switch.
            vbox1 = new Gtk.VBox();
            hbox2 = new Gtk.HBox();
            hbox3 = new Gtk.HBox();
            hbox4 = new Gtk.HBox();
            hbox5 = new Gtk.HBox();
            hbox6 = new Gtk.HBox();

            /** Linha 1 */

            KeyBoardButton q = new KeyBoardButton();
            // Letter keys use lowercase Caracter and uppercase ShiftCaracter, so shift only
            // changes case. Path1 and Path2 name the same image for ordinary keys.
            q.ShowLabel = true;
            q.Path1 = directory + "quertybutton.png"; 
            q.Path2 = directory + "quertybutton.png"; 
            q.Caracter = "q";
            q.ShiftCaracter = "Q";
            q.SetImage(q.Path1, ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            q.StateChanged += q.changeImage;
            q.SetSizeRequest(ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            hbox2.PackStart(q, false, false, (uint)ViewUtils.scale(2));
            q.Clicked += onKeyboardClickEvent;

            KeyBoardButton w = new KeyBoardButton();
            w.ShowLabel = true;
            w.Path1 = directory + "quertybutton.png"; 
            w.Path2 = directory + "quertybutton.png"; 
            w.Caracter = "w";
            w.ShiftCaracter = "W";
            w.SetImage(w.Path1, ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            w.StateChanged += w.changeImage;
            w.SetSizeRequest(ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            hbox2.PackStart(w, false, false, (uint)ViewUtils.scale(2));
            w.Clicked += onKeyboardClickEvent;

            KeyBoardButton e = new KeyBoardButton();
            e.ShowLabel = true;
            e.Path1 = directory + "quertybutton.png"; 
            e.Path2 = directory + "quertybutton.png"; 
            e.Caracter = "e";
            e.ShiftCaracter = "E";
            e.SetImage(e.Path1, ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            e.StateChanged += e.changeImage;
            e.SetSizeRequest(ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            hbox2.PackStart(e, false, false, (uint)ViewUtils.scale(2));
            e.Clicked += onKeyboardClickEvent;

            KeyBoardButton r = new KeyBoardButton();
            r.ShowLabel = true;
            r.Path1 = directory + "quertybutton.png"; 
            r.Path2 = directory + "quertybutton.png"; 
            r.Caracter = "r";
            r.ShiftCaracter = "R";
            r.SetImage(r.Path1, ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            r.StateChanged += r.changeImage;
            r.SetSizeRequest(ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            hbox2.PackStart(r, false, false, (uint)ViewUtils.scale(2));
            r.Clicked += onKeyboardClickEvent;

            KeyBoardButton t = new KeyBoardButton();
            t.ShowLabel = true;
            t.Path1 = directory + "quertybutton.png"; 
            t.Path2 = directory + "quertybutton.png"; 
            t.Caracter = "t";
            t.ShiftCaracter = "T";
            t.SetImage(t.Path1, ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            t.StateChanged += t.changeImage;
            t.SetSizeRequest(ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            hbox2.PackStart(t, false, false, (uint)ViewUtils.scale(2));
            t.Clicked += onKeyboardClickEvent;

            KeyBoardButton y = new KeyBoardButton();
            y.ShowLabel = true;
            y.Path1 = directory + "quertybutton.png"; 
            y.Path2 = directory + "quertybutton.png"; 
            y.Caracter = "y";
            y.ShiftCaracter = "Y";
            y.SetImage(y.Path1, ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            y.StateChanged += y.changeImage;
            y.SetSizeRequest(ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            hbox2.PackStart(y, false, false, (uint)ViewUtils.scale(2));
            y.Clicked += onKeyboardClickEvent;

            KeyBoardButton u = new KeyBoardButton();
            u.ShowLabel = true;
            u.Path1 = directory + "quertybutton.png"; 
            u.Path2 = directory + "quertybutton.png"; 
            u.Caracter = "u";
            u.ShiftCaracter = "U";
            u.SetImage(u.Path1, ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            u.StateChanged += u.changeImage;
            u.SetSizeRequest(ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            hbox2.PackStart(u, false, false, (uint)ViewUtils.scale(2));
            u.Clicked += onKeyboardClickEvent;

            KeyBoardButton i = new KeyBoardButton();
            i.ShowLabel = true;
            i.Path1 = directory + "quertybutton.png"; 
            i.Path2 = directory + "quertybutton.png"; 
            i.Caracter = "i";
            i.ShiftCaracter = "I";
            i.SetImage(i.Path1, ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            i.StateChanged += i.changeImage;
            i.SetSizeRequest(ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            hbox2.PackStart(i, false, false, (uint)ViewUtils.scale(2));
            i.Clicked += onKeyboardClickEvent;

            KeyBoardButton o = new KeyBoardButton();
            o.ShowLabel = true;
            o.Path1 = directory + "quertybutton.png"; 
            o.Path2 = directory + "quertybutton.png"; 
            o.Caracter = "o";
            o.ShiftCaracter = "O";
            o.SetImage(o.Path1, ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            o.StateChanged += o.changeImage;
            o.SetSizeRequest(ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            hbox2.PackStart(o, false, false, (uint)ViewUtils.scale(2));
            o.Clicked += onKeyboardClickEvent;

            KeyBoardButton p = new KeyBoardButton();
            p.ShowLabel = true;
            p.Path1 = directory + "quertybutton.png"; 
            p.Path2 = directory + "quertybutton.png"; 
            p.Caracter = "p";
            p.ShiftCaracter = "P";
            p.SetImage(p.Path1, ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            p.StateChanged += p.changeImage;
            p.SetSizeRequest(ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            hbox2.PackStart(p, false, false, (uint)ViewUtils.scale(2));
            p.Clicked += onKeyboardClickEvent;

            KeyBoardButton backspace = new KeyBoardButton();
            backspace.Path1 = directory + "quertybackspace.png";
            backspace.Path2 = directory + "quertybackspace.png";
            backspace.Caracter = "BackSpace";
            backspace.ShiftCaracter = "BackSpace";
            // The backspace key is 110 wide, ending row 1 right of the letters.
            backspace.SetImage(backspace.Path1, ViewUtils.scale(110), ViewUtils.scaleHeight(60));
            backspace.StateChanged += backspace.changeImage;
            backspace.SetSizeRequest(ViewUtils.scale(110), ViewUtils.scaleHeight(60));
            hbox2.PackStart(backspace, false, false, (uint)ViewUtils.scale(2));
            backspace.Clicked += onKeyboardClickEvent;

            /** Linha 2 */

            EventBox ebox = new EventBox();
            // A 10-wide invisible spacer shifts row 2 slightly to the right.
            ebox.SetSizeRequest(ViewUtils.scale(10), ViewUtils.scaleHeight(60));
            ebox.VisibleWindow = false;
            hbox3.PackStart(ebox, false, false, (uint)ViewUtils.scale(2));

            KeyBoardButton a = new KeyBoardButton();
            a.ShowLabel = true;
            a.Path1 = directory + "quertybutton.png"; 
            a.Path2 = directory + "quertybutton.png"; 
            a.Caracter = "a";
            a.ShiftCaracter = "A";
            a.SetImage(a.Path1, ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            a.StateChanged += a.changeImage;
            a.SetSizeRequest(ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            hbox3.PackStart(a, false, false, (uint)ViewUtils.scale(2));
            a.Clicked += onKeyboardClickEvent;

            KeyBoardButton s = new KeyBoardButton();
            s.ShowLabel = true;
            s.Path1 = directory + "quertybutton.png"; 
            s.Path2 = directory + "quertybutton.png"; 
            s.Caracter = "s";
            s.ShiftCaracter = "S";
            s.SetImage(s.Path1, ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            s.StateChanged += s.changeImage;
            s.SetSizeRequest(ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            hbox3.PackStart(s, false, false, (uint)ViewUtils.scale(2));
            s.Clicked += onKeyboardClickEvent;

            KeyBoardButton d = new KeyBoardButton();
            d.ShowLabel = true;
            d.Path1 = directory + "quertybutton.png"; 
            d.Path2 = directory + "quertybutton.png"; 
            d.Caracter = "d";
            d.ShiftCaracter = "D";
            d.SetImage(d.Path1, ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            d.StateChanged += d.changeImage;
            d.SetSizeRequest(ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            hbox3.PackStart(d, false, false, (uint)ViewUtils.scale(2));
            d.Clicked += onKeyboardClickEvent;

            KeyBoardButton f = new KeyBoardButton();
            f.ShowLabel = true;
            f.Path1 = directory + "quertybutton.png"; 
            f.Path2 = directory + "quertybutton.png"; 
            f.Caracter = "f";
            f.ShiftCaracter = "F";
            f.SetImage(f.Path1, ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            f.StateChanged += f.changeImage;
            f.SetSizeRequest(ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            hbox3.PackStart(f, false, false, (uint)ViewUtils.scale(2));
            f.Clicked += onKeyboardClickEvent;

            KeyBoardButton g = new KeyBoardButton();
            g.ShowLabel = true;
            g.Path1 = directory + "quertybutton.png"; 
            g.Path2 = directory + "quertybutton.png"; 
            g.Caracter = "g";
            g.ShiftCaracter = "G";
            g.SetImage(g.Path1, ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            g.StateChanged += g.changeImage;
            g.SetSizeRequest(ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            hbox3.PackStart(g, false, false, (uint)ViewUtils.scale(2));
            g.Clicked += onKeyboardClickEvent;

            KeyBoardButton h = new KeyBoardButton();
            h.ShowLabel = true;
            h.Path1 = directory + "quertybutton.png"; 
            h.Path2 = directory + "quertybutton.png"; 
            h.Caracter = "h";
            h.ShiftCaracter = "H";
            h.SetImage(h.Path1, ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            h.StateChanged += h.changeImage;
            h.SetSizeRequest(ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            hbox3.PackStart(h, false, false, (uint)ViewUtils.scale(2));
            h.Clicked += onKeyboardClickEvent;

            KeyBoardButton j = new KeyBoardButton();
            j.ShowLabel = true;
            j.Path1 = directory + "quertybutton.png"; 
            j.Path2 = directory + "quertybutton.png"; 
            j.Caracter = "j";
            j.ShiftCaracter = "J";
            j.SetImage(j.Path1, ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            j.StateChanged += j.changeImage;
            j.SetSizeRequest(ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            hbox3.PackStart(j, false, false, (uint)ViewUtils.scale(2));
            j.Clicked += onKeyboardClickEvent;

            KeyBoardButton k = new KeyBoardButton();
            k.ShowLabel = true;
            k.Path1 = directory + "quertybutton.png"; 
            k.Path2 = directory + "quertybutton.png"; 
            k.Caracter = "k";
            k.ShiftCaracter = "K";
            k.SetImage(k.Path1, ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            k.StateChanged += k.changeImage;
            k.SetSizeRequest(ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            hbox3.PackStart(k, false, false, (uint)ViewUtils.scale(2));
            k.Clicked += onKeyboardClickEvent;

            KeyBoardButton l = new KeyBoardButton();
            l.ShowLabel = true;
            l.Path1 = directory + "quertybutton.png"; 
            l.Path2 = directory + "quertybutton.png"; 
            l.Caracter = "l";
            l.ShiftCaracter = "L";
            l.SetImage(l.Path1, ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            l.StateChanged += l.changeImage;
            l.SetSizeRequest(ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            hbox3.PackStart(l, false, false, (uint)ViewUtils.scale(2));
            l.Clicked += onKeyboardClickEvent;

            KeyBoardButton c = new KeyBoardButton();
            c.ShowLabel = true;
            c.Path1 = directory + "quertybutton.png"; 
            c.Path2 = directory + "quertybutton.png"; 

            // The last key of row 2 depends on ClientCountryCode: 34 gives ñ and Ñ, any other
            // value ç and Ç. The value is read each time the layout is built.
            if ( SolroMex.ClientCountryCode == 34 )
            {
                c.Caracter = "ñ";
                c.ShiftCaracter = "Ñ";
            }else
            {
                c.Caracter = "ç";
                c.ShiftCaracter = "Ç";
            }

            c.SetImage(c.Path1, ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            c.StateChanged += c.changeImage;
            c.SetSizeRequest(ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            hbox3.PackStart(c, false, false, (uint)ViewUtils.scale(2));
            c.Clicked += onKeyboardClickEvent;

            KeyBoardButton enter = new KeyBoardButton();
            enter.Path1 = directory + "quertyenter.png";
            enter.Path2 = directory + "quertyenter.png";
            enter.Caracter = "\n";
            enter.ShiftCaracter = "\n";
            // Taking ViewUtils.scale as returning its argument, row 2 ends at 4 + (10 + 4) + 10 *
            // (60 + 4) = 658, so x 660 puts the tall Enter just past it, over the second and third
            // rows.
            enter.SetImage(enter.Path1, ViewUtils.scale(96), ViewUtils.scaleHeight(124));
            enter.StateChanged += enter.changeImage;
            enter.SetSizeRequest(ViewUtils.scale(96), ViewUtils.scaleHeight(124));
            // _extraYSpacing keeps this key aligned with rows that sit lower when an entry row is
            // above them.
            fx_main.Put(enter, ViewUtils.scale(660), ViewUtils.scaleHeight(70) + _extraYSpacing);
            enter.Clicked += onKeyboardClickEvent;

            /** Linha 3 */

            KeyBoardButton z = new KeyBoardButton();
            // Row 3: seven letters, then "!" and "?" that ignore shift, then the accent key.
            z.ShowLabel = true;
            z.Path1 = directory + "quertybutton.png"; 
            z.Path2 = directory + "quertybutton.png"; 
            z.Caracter = "z";
            z.ShiftCaracter = "Z";
            z.SetImage(z.Path1, ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            z.StateChanged += z.changeImage;
            z.SetSizeRequest(ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            hbox4.PackStart(z, false, false, (uint)ViewUtils.scale(2));
            z.Clicked += onKeyboardClickEvent;

            KeyBoardButton x = new KeyBoardButton();
            x.ShowLabel = true;
            x.Path1 = directory + "quertybutton.png"; 
            x.Path2 = directory + "quertybutton.png"; 
            x.Caracter = "x";
            x.ShiftCaracter = "X";
            x.SetImage(x.Path1, ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            x.StateChanged += x.changeImage;
            x.SetSizeRequest(ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            hbox4.PackStart(x, false, false, (uint)ViewUtils.scale(2));
            x.Clicked += onKeyboardClickEvent;

            // Named c2 because c already holds the country-dependent key of row 2.
            KeyBoardButton c2 = new KeyBoardButton();
            c2.ShowLabel = true;
            c2.Path1 = directory + "quertybutton.png"; 
            c2.Path2 = directory + "quertybutton.png"; 
            c2.Caracter = "c";
            c2.ShiftCaracter = "C";
            c2.SetImage(c2.Path1, ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            c2.StateChanged += c2.changeImage;
            c2.SetSizeRequest(ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            hbox4.PackStart(c2, false, false, (uint)ViewUtils.scale(2));
            c2.Clicked += onKeyboardClickEvent;

            KeyBoardButton v = new KeyBoardButton();
            v.ShowLabel = true;
            v.Path1 = directory + "quertybutton.png"; 
            v.Path2 = directory + "quertybutton.png"; 
            v.Caracter = "v";
            v.ShiftCaracter = "V";
            v.SetImage(v.Path1, ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            v.StateChanged += v.changeImage;
            v.SetSizeRequest(ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            hbox4.PackStart(v, false, false, (uint)ViewUtils.scale(2));
            v.Clicked += onKeyboardClickEvent;

            KeyBoardButton b = new KeyBoardButton();
            b.ShowLabel = true;
            b.Path1 = directory + "quertybutton.png"; 
            b.Path2 = directory + "quertybutton.png"; 
            b.Caracter = "b";
            b.ShiftCaracter = "B";
            b.SetImage(b.Path1, ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            b.StateChanged += b.changeImage;
            b.SetSizeRequest(ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            hbox4.PackStart(b, false, false, (uint)ViewUtils.scale(2));
            b.Clicked += onKeyboardClickEvent;

            KeyBoardButton n = new KeyBoardButton();
            n.ShowLabel = true;
            n.Path1 = directory + "quertybutton.png"; 
            n.Path2 = directory + "quertybutton.png"; 
            n.Caracter = "n";
            n.ShiftCaracter = "N";
            n.SetImage(n.Path1, ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            n.StateChanged += n.changeImage;
            n.SetSizeRequest(ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            hbox4.PackStart(n, false, false, (uint)ViewUtils.scale(2));
            n.Clicked += onKeyboardClickEvent;

            KeyBoardButton m = new KeyBoardButton();
            m.ShowLabel = true;
            m.Path1 = directory + "quertybutton.png"; 
            m.Path2 = directory + "quertybutton.png"; 
            m.Caracter = "m";
            m.ShiftCaracter = "M";
            m.SetImage(m.Path1, ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            m.StateChanged += m.changeImage;
            m.SetSizeRequest(ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            hbox4.PackStart(m, false, false, (uint)ViewUtils.scale(2));
            m.Clicked += onKeyboardClickEvent;

            KeyBoardButton exc = new KeyBoardButton();
            exc.ShowLabel = true;
            exc.Path1 = directory + "quertybutton.png";
            exc.Path2 = directory + "quertybutton.png";
            exc.Caracter = "!";
            exc.ShiftCaracter = "!";
            exc.SetImage(exc.Path1, ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            exc.StateChanged += exc.changeImage;
            exc.SetSizeRequest(ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            hbox4.PackStart(exc, false, false, (uint)ViewUtils.scale(2));
            exc.Clicked += onKeyboardClickEvent;

            KeyBoardButton query = new KeyBoardButton();
            query.ShowLabel = true;
            query.Path1 = directory + "quertybutton.png"; 
            query.Path2 = directory + "quertybutton.png"; 
            query.Caracter = "?";
            query.ShiftCaracter = "?";
            query.SetImage(query.Path1, ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            query.StateChanged += query.changeImage;
            query.SetSizeRequest(ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            hbox4.PackStart(query, false, false, (uint)ViewUtils.scale(2));
            query.Clicked += onKeyboardClickEvent;

            KeyBoardButton acentoAgudo = new KeyBoardButton();
            acentoAgudo.ShowLabel = true;
            acentoAgudo.Path1 = directory + "quertybutton.png"; 
            acentoAgudo.Path2 = directory + "quertybutton.png"; 
            // The acute and grave characters here are not inserted; they are what the Clicked
            // delegate below stores as the pending accent.
            acentoAgudo.Caracter = "´";
            acentoAgudo.ShiftCaracter = "`";
            acentoAgudo.SetImage(acentoAgudo.Path1, ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            acentoAgudo.StateChanged += acentoAgudo.changeImage;
            acentoAgudo.SetSizeRequest(ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            hbox4.PackStart(acentoAgudo, false, false, (uint)ViewUtils.scale(2));
            // Uses its own delegate instead of the click handler, so the press inserts nothing and
            // leaves any pending accent replaced. The accent chosen depends on shift at the moment
            // of the press.
            acentoAgudo.Clicked += delegate(object sender, EventArgs eventArgs)
            {
                if (shiftActivated)
                    specialCaracter = "`";
                else
                    specialCaracter = "´";
            };

            // Has no Caracter and no Clicked handler; all its behaviour is in the StateChanged
            // delegate.
            RightShift = new KeyBoardButton();
            RightShift.Path1 = directory + "quertyshift.png";
            RightShift.Path2 = directory + "quertyshiftsel.png";
            RightShift.SetImage(RightShift.Path1, ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            // A rebuilt layout shows the selected image if shift was left on, so the key's look
            // matches shiftActivated.
            if (shiftActivated)
                RightShift.SetImage(RightShift.Path2, ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            // Toggles only on the change into Active, which a press causes. Example: press moves
            // to Active and shift turns on; release moves to another state and is ignored; the
            // next press turns it off.
            RightShift.StateChanged += delegate(object sender, StateChangedArgs stateArgs)
            {
                if (shiftActivated && RightShift.State == Gtk.StateType.Active)
                {
                    RightShift.SetImage(RightShift.Path1, ViewUtils.scale(60), ViewUtils.scaleHeight(60));
                    shiftActivated = false;
                }
                else if (!shiftActivated && RightShift.State == Gtk.StateType.Active)
                {
                    RightShift.SetImage(RightShift.Path2, ViewUtils.scale(60), ViewUtils.scaleHeight(60));
                    shiftActivated = true;
                }
                
            };
            RightShift.SetSizeRequest(ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            hbox5.PackStart(RightShift, false, false, (uint)ViewUtils.scale(2));

            // Opens the number layout. Clicked calls NumericKeyboard directly, so the "123 ?!"
            // text is never typed.
            numericChange = new KeyBoardButton();
            numericChange.ShowLabel = true;
            numericChange.Path1 = directory + "quertychange.png";
            numericChange.Path2 = directory + "quertychange.png";
            numericChange.Caracter = "123 ?!";
            numericChange.ShiftCaracter = "123 ?!";
            numericChange.SetImage(numericChange.Path1, ViewUtils.scale(120), ViewUtils.scaleHeight(60));
            numericChange.StateChanged += numericChange.changeImage;
            numericChange.Clicked += delegate(object sender, EventArgs eventArgs)
            {
                NumericKeyboard();
            };
            numericChange.SetSizeRequest(ViewUtils.scale(120), ViewUtils.scaleHeight(60));
            hbox5.PackStart(numericChange, false, false, (uint)ViewUtils.scale(2));

            // The space bar goes through the click handler like a letter, so in digits-only mode
            // it is dropped.
            spaceBar = new KeyBoardButton();
            spaceBar.Path1 = directory + "quertyspace.png";
            spaceBar.Path2 = directory + "quertyspace.png";
            spaceBar.SetImage(spaceBar.Path1, ViewUtils.scale(374), ViewUtils.scaleHeight(60));
            spaceBar.StateChanged += spaceBar.changeImage;
            spaceBar.Caracter = " ";
            spaceBar.ShiftCaracter = " ";
            spaceBar.SetSizeRequest(ViewUtils.scale(374), ViewUtils.scaleHeight(60));
            hbox5.PackStart(spaceBar, false, false, (uint)ViewUtils.scale(2));
            spaceBar.Clicked += onKeyboardClickEvent;

            // A second switch key to the right of the space bar; the numericChange field ends up
            // pointing at this one.
            numericChange = new KeyBoardButton();
            numericChange.ShowLabel = true;
            numericChange.Path1 = directory + "quertychange.png";
            numericChange.Path2 = directory + "quertychange.png";
            numericChange.Caracter = "123 ?!";
            numericChange.ShiftCaracter = "123 ?!";
            numericChange.SetImage(numericChange.Path1, ViewUtils.scale(120), ViewUtils.scaleHeight(60));
            numericChange.StateChanged += numericChange.changeImage;
            numericChange.Clicked += delegate(object sender, EventArgs eventArgs)
            {
                NumericKeyboard();
            };
            numericChange.SetSizeRequest(ViewUtils.scale(120), ViewUtils.scaleHeight(60));
            hbox5.PackStart(numericChange, false, false, (uint)ViewUtils.scale(2));

            keyboardHide = new KeyBoardButton();
            keyboardHide.Path1 = directory + "quertyhide.png";
            keyboardHide.Path2 = directory + "quertyhide.png";
            keyboardHide.SetImage(keyboardHide.Path1, ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            keyboardHide.StateChanged += keyboardHide.changeImage;
            // Closes through OnDeleteEvent directly.
            keyboardHide.Clicked += OnDeleteEvent;
            keyboardHide.SetSizeRequest(ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            hbox5.PackStart(keyboardHide, false, false, (uint)ViewUtils.scale(2));

            // Rows are stacked top to bottom in this order; hbox6 holds no keys.
            vbox1.PackStart(hbox2, false, false, (uint)ViewUtils.scale(2));
            vbox1.PackStart(hbox3, false, false, (uint)ViewUtils.scale(2));
            vbox1.PackStart(hbox4, false, false, (uint)ViewUtils.scale(2));
            vbox1.PackStart(hbox5, false, false, (uint)ViewUtils.scale(2));
            vbox1.PackStart(hbox6, false, false, (uint)ViewUtils.scale(2));


            // ReorderChild moves the new block back to index 0, ahead of any numeric pad columns
            // that stayed in hboxMaster.
            hboxMaster.PackStart(vbox1, false, false, 0);
            hboxMaster.ReorderChild(vbox1, 0);
            // ShowAll is needed because these widgets are added after the window was already
            // shown.
            this.ShowAll();
              
        }


        /// <summary>
        /// Number and punctuation layout. Its structure matches AbcKeyboard: it replaces vbox1 and
        /// its rows, puts its own Enter into fx_main and returns to letters or goes on to symbols
        /// through its switch keys.
        /// </summary>
        void NumericKeyboard()
        {
            if (vbox1 != null)
                hboxMaster.Remove(vbox1);

            vbox1 = new Gtk.VBox();
            hbox2 = new Gtk.HBox();
            hbox3 = new Gtk.HBox();
            hbox4 = new Gtk.HBox();
            hbox5 = new Gtk.HBox();
            hbox6 = new Gtk.HBox();

            /** Linha 1 */

            KeyBoardButton one = new KeyBoardButton();
            // Digits 1 to 0 in one row; in digits-only mode these and the pad digits are the only
            // typing keys that pass the filter.
            one.ShowLabel = true;
            one.Path1 = directory + "quertybutton.png"; 
            one.Path2 = directory + "quertybutton.png"; 
            one.Caracter = "1";
            one.ShiftCaracter = "1";
            one.SetImage(one.Path1, ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            one.StateChanged += one.changeImage;
            one.SetSizeRequest(ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            hbox2.PackStart(one, false, false, (uint)ViewUtils.scale(2));
            one.Clicked += onKeyboardClickEvent;

            KeyBoardButton two = new KeyBoardButton();
            two.ShowLabel = true;
            two.Path1 = directory + "quertybutton.png"; 
            two.Path2 = directory + "quertybutton.png"; 
            two.Caracter = "2";
            two.ShiftCaracter = "2";
            two.SetImage(two.Path1, ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            two.StateChanged += two.changeImage;
            two.SetSizeRequest(ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            hbox2.PackStart(two, false, false, (uint)ViewUtils.scale(2));
            two.Clicked += onKeyboardClickEvent;

            KeyBoardButton three = new KeyBoardButton();
            three.ShowLabel = true;
            three.Path1 = directory + "quertybutton.png"; 
            three.Path2 = directory + "quertybutton.png"; 
            three.Caracter = "3";
            three.ShiftCaracter = "3";
            three.SetImage(three.Path1, ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            three.StateChanged += three.changeImage;
            three.SetSizeRequest(ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            hbox2.PackStart(three, false, false, (uint)ViewUtils.scale(2));
            three.Clicked += onKeyboardClickEvent;

            KeyBoardButton four = new KeyBoardButton();
            four.ShowLabel = true;
            four.Path1 = directory + "quertybutton.png"; 
            four.Path2 = directory + "quertybutton.png"; 
            four.Caracter = "4";
            four.ShiftCaracter = "4";
            four.SetImage(four.Path1, ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            four.StateChanged += four.changeImage;
            four.SetSizeRequest(ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            hbox2.PackStart(four, false, false, (uint)ViewUtils.scale(2));
            four.Clicked += onKeyboardClickEvent;

            KeyBoardButton five = new KeyBoardButton();
            five.ShowLabel = true;
            five.Path1 = directory + "quertybutton.png"; 
            five.Path2 = directory + "quertybutton.png"; 
            five.Caracter = "5";
            five.ShiftCaracter = "5";
            five.SetImage(five.Path1, ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            five.StateChanged += five.changeImage;
            five.SetSizeRequest(ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            hbox2.PackStart(five, false, false, (uint)ViewUtils.scale(2));
            five.Clicked += onKeyboardClickEvent;

            KeyBoardButton six = new KeyBoardButton();
            six.ShowLabel = true;
            six.Path1 = directory + "quertybutton.png"; 
            six.Path2 = directory + "quertybutton.png"; 
            six.Caracter = "6";
            six.ShiftCaracter = "6";
            six.SetImage(six.Path1, ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            six.StateChanged += six.changeImage;
            six.SetSizeRequest(ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            hbox2.PackStart(six, false, false, (uint)ViewUtils.scale(2));
            six.Clicked += onKeyboardClickEvent;

            KeyBoardButton seven = new KeyBoardButton();
            seven.ShowLabel = true;
            seven.Path1 = directory + "quertybutton.png"; 
            seven.Path2 = directory + "quertybutton.png"; 
            seven.Caracter = "7";
            seven.ShiftCaracter = "7";
            seven.SetImage(seven.Path1, ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            seven.StateChanged += seven.changeImage;
            seven.SetSizeRequest(ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            hbox2.PackStart(seven, false, false, (uint)ViewUtils.scale(2));
            seven.Clicked += onKeyboardClickEvent;

            KeyBoardButton eight = new KeyBoardButton();
            eight.ShowLabel = true;
            eight.Path1 = directory + "quertybutton.png"; 
            eight.Path2 = directory + "quertybutton.png"; 
            eight.Caracter = "8";
            eight.ShiftCaracter = "8";
            eight.SetImage(eight.Path1, ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            eight.StateChanged += eight.changeImage;
            eight.SetSizeRequest(ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            hbox2.PackStart(eight, false, false, (uint)ViewUtils.scale(2));
            eight.Clicked += onKeyboardClickEvent;

            KeyBoardButton nine = new KeyBoardButton();
            nine.ShowLabel = true;
            nine.Path1 = directory + "quertybutton.png"; 
            nine.Path2 = directory + "quertybutton.png"; 
            nine.Caracter = "9";
            nine.ShiftCaracter = "9";
            nine.SetImage(nine.Path1, ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            nine.StateChanged += nine.changeImage;
            nine.SetSizeRequest(ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            hbox2.PackStart(nine, false, false, (uint)ViewUtils.scale(2));
            nine.Clicked += onKeyboardClickEvent;

            KeyBoardButton zero = new KeyBoardButton();
            zero.ShowLabel = true;
            zero.Path1 = directory + "quertybutton.png"; 
            zero.Path2 = directory + "quertybutton.png"; 
            zero.Caracter = "0";
            zero.ShiftCaracter = "0";
            zero.SetImage(zero.Path1, ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            zero.StateChanged += zero.changeImage;
            zero.SetSizeRequest(ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            hbox2.PackStart(zero, false, false, (uint)ViewUtils.scale(2));
            zero.Clicked += onKeyboardClickEvent;

            KeyBoardButton backspace = new KeyBoardButton();
            backspace.Path1 = directory + "quertybackspace.png";
            backspace.Path2 = directory + "quertybackspace.png";
            backspace.Caracter = "BackSpace";
            backspace.ShiftCaracter = "BackSpace";
            backspace.SetImage(backspace.Path1, ViewUtils.scale(110), ViewUtils.scaleHeight(60));
            backspace.StateChanged += backspace.changeImage;
            backspace.SetSizeRequest(ViewUtils.scale(110), ViewUtils.scaleHeight(60));
            hbox2.PackStart(backspace, false, false, (uint)ViewUtils.scale(2));
            backspace.Clicked += onKeyboardClickEvent;

            /** Linha 2 */

            EventBox ebox = new EventBox();
            ebox.SetSizeRequest(ViewUtils.scale(10), ViewUtils.scaleHeight(60));
            ebox.VisibleWindow = false;
            hbox3.PackStart(ebox, false, false, (uint)ViewUtils.scale(2));

            KeyBoardButton til = new KeyBoardButton();
            til.ShowLabel = true;
            til.Path1 = directory + "quertybutton.png"; 
            til.Path2 = directory + "quertybutton.png"; 
            // The "~" text is not inserted; the Clicked delegate below stores it as the pending
            // accent.
            til.Caracter = "~";
            til.ShiftCaracter = "~";
            til.SetImage(til.Path1, ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            til.StateChanged += til.changeImage;
            til.SetSizeRequest(ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            hbox3.PackStart(til, false, false, (uint)ViewUtils.scale(2));
            // Sets a pending tilde. The vowel must be typed after switching to the letter layout;
            // the switch does not touch specialCaracter, so tilde, ABC, "a" gives "ã".
            til.Clicked += delegate(object a, EventArgs b)
            {

                specialCaracter = "~";
            };

            KeyBoardButton bar = new KeyBoardButton();
            bar.ShowLabel = true;
            bar.Path1 = directory + "quertybutton.png"; 
            bar.Path2 = directory + "quertybutton.png"; 
            bar.Caracter = "-";
            bar.ShiftCaracter = "-";
            bar.SetImage(bar.Path1, ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            bar.StateChanged += bar.changeImage;
            bar.SetSizeRequest(ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            hbox3.PackStart(bar, false, false, (uint)ViewUtils.scale(2));
            bar.Clicked += onKeyboardClickEvent;

            KeyBoardButton slash = new KeyBoardButton();
            slash.ShowLabel = true;
            slash.Path1 = directory + "quertybutton.png"; 
            slash.Path2 = directory + "quertybutton.png"; 
            slash.Caracter = "/";
            slash.ShiftCaracter = "/";
            slash.SetImage(slash.Path1, ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            slash.StateChanged += slash.changeImage;
            slash.SetSizeRequest(ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            hbox3.PackStart(slash, false, false, (uint)ViewUtils.scale(2));
            slash.Clicked += onKeyboardClickEvent;

            KeyBoardButton doubleDot = new KeyBoardButton();
            doubleDot.ShowLabel = true;
            doubleDot.Path1 = directory + "quertybutton.png"; 
            doubleDot.Path2 = directory + "quertybutton.png"; 
            doubleDot.Caracter = ":";
            doubleDot.ShiftCaracter = ":";
            doubleDot.SetImage(doubleDot.Path1, ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            doubleDot.StateChanged += doubleDot.changeImage;
            doubleDot.SetSizeRequest(ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            hbox3.PackStart(doubleDot, false, false, (uint)ViewUtils.scale(2));
            doubleDot.Clicked += onKeyboardClickEvent;

            KeyBoardButton semicolon = new KeyBoardButton();
            semicolon.ShowLabel = true;
            semicolon.Path1 = directory + "quertybutton.png"; 
            semicolon.Path2 = directory + "quertybutton.png"; 
            semicolon.Caracter = ";";
            semicolon.ShiftCaracter = ";";
            semicolon.SetImage(semicolon.Path1, ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            semicolon.StateChanged += semicolon.changeImage;
            semicolon.SetSizeRequest(ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            hbox3.PackStart(semicolon, false, false, (uint)ViewUtils.scale(2));
            semicolon.Clicked += onKeyboardClickEvent;

            KeyBoardButton parentesis1 = new KeyBoardButton();
            parentesis1.ShowLabel = true;
            parentesis1.Path1 = directory + "quertybutton.png"; 
            parentesis1.Path2 = directory + "quertybutton.png"; 
            parentesis1.Caracter = "(";
            parentesis1.ShiftCaracter = "(";
            parentesis1.SetImage(parentesis1.Path1, ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            parentesis1.StateChanged += parentesis1.changeImage;
            parentesis1.SetSizeRequest(ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            hbox3.PackStart(parentesis1, false, false, (uint)ViewUtils.scale(2));
            parentesis1.Clicked += onKeyboardClickEvent;

            KeyBoardButton parentesis2 = new KeyBoardButton();
            parentesis2.ShowLabel = true;
            parentesis2.Path1 = directory + "quertybutton.png"; 
            parentesis2.Path2 = directory + "quertybutton.png"; 
            parentesis2.Caracter = ")";
            parentesis2.ShiftCaracter = ")";
            parentesis2.SetImage(parentesis2.Path1, ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            parentesis2.StateChanged += parentesis2.changeImage;
            parentesis2.SetSizeRequest(ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            hbox3.PackStart(parentesis2, false, false, (uint)ViewUtils.scale(2));
            parentesis2.Clicked += onKeyboardClickEvent;

            KeyBoardButton doll = new KeyBoardButton();
            doll.ShowLabel = true;
            doll.Path1 = directory + "quertybutton.png"; 
            doll.Path2 = directory + "quertybutton.png"; 
            doll.Caracter = "$";
            doll.ShiftCaracter = "$";
            doll.SetImage(doll.Path1, ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            doll.StateChanged += doll.changeImage;
            doll.SetSizeRequest(ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            hbox3.PackStart(doll, false, false, (uint)ViewUtils.scale(2));
            doll.Clicked += onKeyboardClickEvent;

            KeyBoardButton aen = new KeyBoardButton();
            aen.ShowLabel = true;
            aen.Path1 = directory + "quertybutton.png"; 
            aen.Path2 = directory + "quertybutton.png"; 
            aen.Caracter = "&";
            aen.ShiftCaracter = "&";
            aen.SetImage(aen.Path1, ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            aen.StateChanged += aen.changeImage;
            aen.SetSizeRequest(ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            hbox3.PackStart(aen, false, false, (uint)ViewUtils.scale(2));
            aen.Clicked += onKeyboardClickEvent;

            KeyBoardButton arr = new KeyBoardButton();
            arr.ShowLabel = true;
            arr.Path1 = directory + "quertybutton.png"; 
            arr.Path2 = directory + "quertybutton.png"; 
            arr.Caracter = "@";
            arr.ShiftCaracter = "@";
            arr.SetImage(arr.Path1, ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            arr.StateChanged += arr.changeImage;
            arr.SetSizeRequest(ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            hbox3.PackStart(arr, false, false, (uint)ViewUtils.scale(2));
            arr.Clicked += onKeyboardClickEvent;

            KeyBoardButton enter = new KeyBoardButton();
            enter.Path1 = directory + "quertyenter.png";
            enter.Path2 = directory + "quertyenter.png";
            enter.Caracter = "\n";
            enter.ShiftCaracter = "\n";
            enter.SetImage(enter.Path1, ViewUtils.scale(96), ViewUtils.scaleHeight(124));
            enter.StateChanged += enter.changeImage;
            enter.SetSizeRequest(ViewUtils.scale(96), ViewUtils.scaleHeight(124));
            // Same x as the ABC Enter, but this layout adds no _extraYSpacing to its y.
            fx_main.Put(enter, ViewUtils.scale(660), ViewUtils.scaleHeight(70));
            enter.Clicked += onKeyboardClickEvent;

            /** Linha 3 */

            EventBox ebox2 = new EventBox();
            // A 120-wide spacer indents row 3 under the punctuation keys.
            ebox2.SetSizeRequest(ViewUtils.scale(120), ViewUtils.scaleHeight(60));
            ebox2.VisibleWindow = false;
            hbox4.PackStart(ebox2, false, false, (uint)ViewUtils.scale(2));

            KeyBoardButton ponto = new KeyBoardButton();
            ponto.ShowLabel = true;
            ponto.Path1 = directory + "quertybutton.png"; 
            ponto.Path2 = directory + "quertybutton.png"; 
            ponto.Caracter = ".";
            ponto.ShiftCaracter = ".";
            ponto.SetImage(ponto.Path1, ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            ponto.StateChanged += ponto.changeImage;
            ponto.SetSizeRequest(ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            hbox4.PackStart(ponto, false, false, (uint)ViewUtils.scale(2));
            ponto.Clicked += onKeyboardClickEvent;

            KeyBoardButton comma = new KeyBoardButton();
            comma.ShowLabel = true;
            comma.Path1 = directory + "quertybutton.png"; 
            comma.Path2 = directory + "quertybutton.png"; 
            comma.Caracter = ",";
            comma.ShiftCaracter = ",";
            comma.SetImage(comma.Path1, ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            comma.StateChanged += comma.changeImage;
            comma.SetSizeRequest(ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            hbox4.PackStart(comma, false, false, (uint)ViewUtils.scale(2));
            comma.Clicked += onKeyboardClickEvent;

            KeyBoardButton end = new KeyBoardButton();
            end.ShowLabel = true;
            end.Path1 = directory + "quertybutton.png"; 
            end.Path2 = directory + "quertybutton.png"; 
            end.Caracter = "?";
            end.ShiftCaracter = "?";
            end.SetImage(end.Path1, ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            end.StateChanged += end.changeImage;
            end.SetSizeRequest(ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            hbox4.PackStart(end, false, false, (uint)ViewUtils.scale(2));
            end.Clicked += onKeyboardClickEvent;

            KeyBoardButton exc = new KeyBoardButton();
            exc.ShowLabel = true;
            exc.Path1 = directory + "quertybutton.png"; 
            exc.Path2 = directory + "quertybutton.png"; 
            exc.Caracter = "!";
            exc.ShiftCaracter = "!";
            exc.SetImage(exc.Path1, ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            exc.StateChanged += exc.changeImage;
            exc.SetSizeRequest(ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            hbox4.PackStart(exc, false, false, (uint)ViewUtils.scale(2));
            exc.Clicked += onKeyboardClickEvent;

            KeyBoardButton quotation = new KeyBoardButton();
            quotation.ShowLabel = true;
            quotation.Path1 = directory + "quertybutton.png"; 
            quotation.Path2 = directory + "quertybutton.png"; 
            quotation.Caracter = "'";
            quotation.ShiftCaracter = "'";
            quotation.SetImage(quotation.Path1, ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            quotation.StateChanged += quotation.changeImage;
            quotation.SetSizeRequest(ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            hbox4.PackStart(quotation, false, false, (uint)ViewUtils.scale(2));
            quotation.Clicked += onKeyboardClickEvent;

            KeyBoardButton doubleQuote = new KeyBoardButton();
            doubleQuote.ShowLabel = true;
            doubleQuote.Path1 = directory + "quertybutton.png"; 
            doubleQuote.Path2 = directory + "quertybutton.png"; 
            doubleQuote.Caracter = "\"";
            doubleQuote.ShiftCaracter = "\"";
            doubleQuote.SetImage(doubleQuote.Path1, ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            doubleQuote.StateChanged += doubleQuote.changeImage;
            doubleQuote.SetSizeRequest(ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            hbox4.PackStart(doubleQuote, false, false, (uint)ViewUtils.scale(2));
            doubleQuote.Clicked += onKeyboardClickEvent;

            // Opens the symbol layout; its delegate skips the click handler, so "#+=" is never
            // typed.
            symbolChange = new KeyBoardButton();
            symbolChange.ShowLabel = true;
            symbolChange.Path1 = directory + "quertychange.png";
            symbolChange.Path2 = directory + "quertychange.png";
            symbolChange.Caracter = "#+=";
            symbolChange.ShiftCaracter = "#+=";
            symbolChange.SetImage(symbolChange.Path1, ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            symbolChange.StateChanged += symbolChange.changeImage;
            symbolChange.Clicked += delegate(object a, EventArgs b)
            {
                CaracterKeyboard();
            };
            symbolChange.SetSizeRequest(ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            hbox5.PackStart(symbolChange, false, false, (uint)ViewUtils.scale(2));

            // Two ABC keys flank the space bar; each rebuilds the letter layout, and the field
            // keeps the second.
            abcChange = new KeyBoardButton();
            abcChange.ShowLabel = true;
            abcChange.Path1 = directory + "quertychange.png";
            abcChange.Path2 = directory + "quertychange.png";
            abcChange.Caracter = "ABC";
            abcChange.ShiftCaracter = "ABC";
            abcChange.SetImage(abcChange.Path1, ViewUtils.scale(120), ViewUtils.scaleHeight(60));
            abcChange.StateChanged += abcChange.changeImage;
            abcChange.Clicked += delegate(object a, EventArgs b)
            {
                AbcKeyboard();
            };
            abcChange.SetSizeRequest(ViewUtils.scale(120), ViewUtils.scaleHeight(60));
            hbox5.PackStart(abcChange, false, false, (uint)ViewUtils.scale(2));

            spaceBar = new KeyBoardButton();
            spaceBar.Path1 = directory + "quertyspace.png";
            spaceBar.Path2 = directory + "quertyspace.png";
            spaceBar.Caracter = " ";
            spaceBar.ShiftCaracter = " ";
            spaceBar.SetImage(spaceBar.Path1, ViewUtils.scale(380), ViewUtils.scaleHeight(60));
            spaceBar.StateChanged += spaceBar.changeImage;
            spaceBar.SetSizeRequest(ViewUtils.scale(374), ViewUtils.scaleHeight(60));
            hbox5.PackStart(spaceBar, false, false, (uint)ViewUtils.scale(2));
            spaceBar.Clicked += onKeyboardClickEvent;

            abcChange = new KeyBoardButton();
            abcChange.ShowLabel = true;
            abcChange.Path1 = directory + "quertychange.png";
            abcChange.Path2 = directory + "quertychange.png";
            abcChange.Caracter = "ABC";
            abcChange.ShiftCaracter = "ABC";
            abcChange.SetImage(abcChange.Path1, ViewUtils.scale(120), ViewUtils.scaleHeight(60));
            abcChange.StateChanged += abcChange.changeImage;
            abcChange.Clicked += delegate(object a, EventArgs b)
            {
                AbcKeyboard();
            };
            abcChange.SetSizeRequest(ViewUtils.scale(120), ViewUtils.scaleHeight(60));
            hbox5.PackStart(abcChange, false, false, (uint)ViewUtils.scale(2));

            keyboardHide = new KeyBoardButton();
            keyboardHide.Path1 = directory + "quertyhide.png";
            keyboardHide.Path2 = directory + "quertyhide.png";
            keyboardHide.SetImage(keyboardHide.Path1, ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            keyboardHide.StateChanged += keyboardHide.changeImage;
            keyboardHide.Clicked += OnDeleteEvent;
            // Hidden-key text that is never typed, since Clicked goes straight to OnDeleteEvent.
            keyboardHide.Caracter = "Esc";
            keyboardHide.SetSizeRequest(ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            hbox5.PackStart(keyboardHide, false, false, (uint)ViewUtils.scale(2));

            vbox1.PackStart(hbox2, false, false, (uint)ViewUtils.scale(2));
            vbox1.PackStart(hbox3, false, false, (uint)ViewUtils.scale(2));
            vbox1.PackStart(hbox4, false, false, (uint)ViewUtils.scale(2));
            vbox1.PackStart(hbox5, false, false, (uint)ViewUtils.scale(2));
            vbox1.PackStart(hbox6, false, false, (uint)ViewUtils.scale(2));

            hboxMaster.PackStart(vbox1, false, false, 0);
            hboxMaster.ReorderChild(vbox1, 0);

            this.ShowAll();

        }


        /// <summary>
        /// Symbol layout built the same way as the other two. Its "^" and "~" keys only set the
        /// pending accent, and its switch keys lead back to the number or letter layout.
        /// </summary>
        void CaracterKeyboard()
        {
            if (vbox1 != null)
                hboxMaster.Remove(vbox1);


            vbox1 = new Gtk.VBox();
            hbox2 = new Gtk.HBox();
            hbox3 = new Gtk.HBox();
            hbox4 = new Gtk.HBox();
            hbox5 = new Gtk.HBox();
            hbox6 = new Gtk.HBox();

            /** Linha 1 */

            KeyBoardButton suportOpen = new KeyBoardButton();
            suportOpen.ShowLabel = true;
            suportOpen.Path1 = directory + "quertybutton.png"; 
            suportOpen.Path2 = directory + "quertybutton.png"; 
            suportOpen.Caracter = "[";
            suportOpen.ShiftCaracter = "[";
            suportOpen.SetImage(suportOpen.Path1, ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            suportOpen.StateChanged += suportOpen.changeImage;
            suportOpen.SetSizeRequest(ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            hbox2.PackStart(suportOpen, false, false, (uint)ViewUtils.scale(2));
            suportOpen.Clicked += onKeyboardClickEvent;

            KeyBoardButton suportClose = new KeyBoardButton();
            suportClose.ShowLabel = true;
            suportClose.Path1 = directory + "quertybutton.png"; 
            suportClose.Path2 = directory + "quertybutton.png"; 
            suportClose.Caracter = "]";
            suportClose.ShiftCaracter = "]";
            suportClose.SetImage(suportClose.Path1, ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            suportClose.StateChanged += suportClose.changeImage;
            suportClose.SetSizeRequest(ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            hbox2.PackStart(suportClose, false, false, (uint)ViewUtils.scale(2));
            suportClose.Clicked += onKeyboardClickEvent;

            KeyBoardButton keyOpen = new KeyBoardButton();
            keyOpen.ShowLabel = true;
            keyOpen.Path1 = directory + "quertybutton.png"; 
            keyOpen.Path2 = directory + "quertybutton.png"; 
            keyOpen.Caracter = "{";
            keyOpen.ShiftCaracter = "{";
            keyOpen.SetImage(keyOpen.Path1, ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            keyOpen.StateChanged += keyOpen.changeImage;
            keyOpen.SetSizeRequest(ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            hbox2.PackStart(keyOpen, false, false, (uint)ViewUtils.scale(2));
            keyOpen.Clicked += onKeyboardClickEvent;

            KeyBoardButton keyClose = new KeyBoardButton();
            keyClose.ShowLabel = true;
            keyClose.Path1 = directory + "quertybutton.png"; 
            keyClose.Path2 = directory + "quertybutton.png"; 
            keyClose.Caracter = "}";
            keyClose.ShiftCaracter = "}";
            keyClose.SetImage(keyClose.Path1, ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            keyClose.StateChanged += keyClose.changeImage;
            keyClose.SetSizeRequest(ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            hbox2.PackStart(keyClose, false, false, (uint)ViewUtils.scale(2));
            keyClose.Clicked += onKeyboardClickEvent;

            KeyBoardButton hashTag = new KeyBoardButton();
            hashTag.ShowLabel = true;
            hashTag.Path1 = directory + "quertybutton.png"; 
            hashTag.Path2 = directory + "quertybutton.png"; 
            hashTag.Caracter = "#";
            hashTag.ShiftCaracter = "#";
            hashTag.SetImage(hashTag.Path1, ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            hashTag.StateChanged += hashTag.changeImage;
            hashTag.SetSizeRequest(ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            hbox2.PackStart(hashTag, false, false, (uint)ViewUtils.scale(2));
            hashTag.Clicked += onKeyboardClickEvent;

            KeyBoardButton percentual = new KeyBoardButton();
            percentual.ShowLabel = true;
            percentual.Path1 = directory + "quertybutton.png"; 
            percentual.Path2 = directory + "quertybutton.png"; 
            percentual.Caracter = "%";
            percentual.ShiftCaracter = "%";
            percentual.SetImage(percentual.Path1, ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            percentual.StateChanged += percentual.changeImage;
            percentual.SetSizeRequest(ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            hbox2.PackStart(percentual, false, false, (uint)ViewUtils.scale(2));
            percentual.Clicked += onKeyboardClickEvent;

            KeyBoardButton traco = new KeyBoardButton();
            traco.ShowLabel = true;
            traco.Path1 = directory + "quertybutton.png"; 
            traco.Path2 = directory + "quertybutton.png"; 
            // Stores "^" as the pending accent through its delegate; it is never inserted on its
            // own.
            traco.Caracter = "^";
            traco.ShiftCaracter = "^";
            traco.SetImage(traco.Path1, ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            traco.StateChanged += traco.changeImage;
            traco.SetSizeRequest(ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            hbox2.PackStart(traco, false, false, (uint)ViewUtils.scale(2));
            traco.Clicked += delegate(object a, EventArgs b)
            {
                specialCaracter = "^";
            };

            KeyBoardButton multi = new KeyBoardButton();
            multi.ShowLabel = true;
            multi.Path1 = directory + "quertybutton.png"; 
            multi.Path2 = directory + "quertybutton.png"; 
            multi.Caracter = "*";
            multi.ShiftCaracter = "*";
            multi.SetImage(multi.Path1, ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            multi.StateChanged += multi.changeImage;
            multi.SetSizeRequest(ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            hbox2.PackStart(multi, false, false, (uint)ViewUtils.scale(2));
            multi.Clicked += onKeyboardClickEvent;

            KeyBoardButton plus = new KeyBoardButton();
            plus.ShowLabel = true;
            plus.Path1 = directory + "quertybutton.png"; 
            plus.Path2 = directory + "quertybutton.png"; 
            plus.Caracter = "+";
            plus.ShiftCaracter = "+";
            plus.SetImage(plus.Path1, ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            plus.StateChanged += plus.changeImage;
            plus.SetSizeRequest(ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            hbox2.PackStart(plus, false, false, (uint)ViewUtils.scale(2));
            plus.Clicked += onKeyboardClickEvent;

            KeyBoardButton equal = new KeyBoardButton();
            equal.ShowLabel = true;
            equal.Path1 = directory + "quertybutton.png"; 
            equal.Path2 = directory + "quertybutton.png"; 
            equal.Caracter = "=";
            equal.ShiftCaracter = "=";
            equal.SetImage(equal.Path1, ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            equal.StateChanged += equal.changeImage;
            equal.SetSizeRequest(ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            hbox2.PackStart(equal, false, false, (uint)ViewUtils.scale(2));
            equal.Clicked += onKeyboardClickEvent;

            KeyBoardButton backspace = new KeyBoardButton();
            backspace.Path1 = directory + "quertybackspace.png";
            backspace.Path2 = directory + "quertybackspace.png";
            backspace.Caracter = "BackSpace";
            backspace.ShiftCaracter = "BackSpace";
            backspace.SetImage(backspace.Path1, ViewUtils.scale(110), ViewUtils.scaleHeight(60));
            backspace.StateChanged += backspace.changeImage;
            backspace.SetSizeRequest(ViewUtils.scale(110), ViewUtils.scaleHeight(60));
            hbox2.PackStart(backspace, false, false, (uint)ViewUtils.scale(2));
            backspace.Clicked += onKeyboardClickEvent;

            /** Linha 2 */

            EventBox ebox = new EventBox();
            ebox.SetSizeRequest(ViewUtils.scale(10), ViewUtils.scaleHeight(60));
            ebox.VisibleWindow = false;
            hbox3.PackStart(ebox, false, false, (uint)ViewUtils.scale(2));

            KeyBoardButton underline = new KeyBoardButton();
            underline.ShowLabel = true;
            underline.Path1 = directory + "quertybutton.png"; 
            underline.Path2 = directory + "quertybutton.png"; 
            underline.Caracter = "_";
            underline.ShiftCaracter = "_";
            underline.SetImage(underline.Path1, ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            underline.StateChanged += underline.changeImage;
            underline.SetSizeRequest(ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            hbox3.PackStart(underline, false, false, (uint)ViewUtils.scale(2));
            underline.Clicked += onKeyboardClickEvent;

            KeyBoardButton diag = new KeyBoardButton();
            diag.ShowLabel = true;
            diag.Path1 = directory + "quertybutton.png"; 
            diag.Path2 = directory + "quertybutton.png"; 
            diag.Caracter = "\\";
            diag.ShiftCaracter = "\\";
            diag.SetImage(diag.Path1, ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            diag.StateChanged += diag.changeImage;
            diag.SetSizeRequest(ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            hbox3.PackStart(diag, false, false, (uint)ViewUtils.scale(2));
            diag.Clicked += onKeyboardClickEvent;

            KeyBoardButton line = new KeyBoardButton();
            line.ShowLabel = true;
            line.Path1 = directory + "quertybutton.png"; 
            line.Path2 = directory + "quertybutton.png"; 
            line.Caracter = "|";
            line.ShiftCaracter = "|";
            line.SetImage(line.Path1, ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            line.StateChanged += line.changeImage;
            line.SetSizeRequest(ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            hbox3.PackStart(line, false, false, (uint)ViewUtils.scale(2));
            line.Clicked += onKeyboardClickEvent;

            KeyBoardButton til = new KeyBoardButton();
            til.ShowLabel = true;
            til.Path1 = directory + "quertybutton.png"; 
            til.Path2 = directory + "quertybutton.png"; 
            til.Caracter = "~";
            til.ShiftCaracter = "~";
            til.SetImage(til.Path1, ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            til.StateChanged += til.changeImage;
            til.SetSizeRequest(ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            hbox3.PackStart(til, false, false, (uint)ViewUtils.scale(2));
            // Pending tilde, the same as in the number layout.
            til.Clicked += delegate(object a, EventArgs b)
            {
                specialCaracter = "~";
            };

            KeyBoardButton openArrow = new KeyBoardButton();
            openArrow.ShowLabel = true;
            openArrow.Path1 = directory + "quertybutton.png"; 
            openArrow.Path2 = directory + "quertybutton.png"; 
            openArrow.Caracter = "<";
            openArrow.ShiftCaracter = "<";
            openArrow.SetImage(openArrow.Path1, ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            openArrow.StateChanged += openArrow.changeImage;
            openArrow.SetSizeRequest(ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            hbox3.PackStart(openArrow, false, false, (uint)ViewUtils.scale(2));
            openArrow.Clicked += onKeyboardClickEvent;

            KeyBoardButton closeArrow = new KeyBoardButton();
            closeArrow.ShowLabel = true;
            closeArrow.Path1 = directory + "quertybutton.png"; 
            closeArrow.Path2 = directory + "quertybutton.png"; 
            closeArrow.Caracter = ">";
            closeArrow.ShiftCaracter = ">";
            closeArrow.SetImage(closeArrow.Path1, ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            closeArrow.StateChanged += closeArrow.changeImage;
            closeArrow.SetSizeRequest(ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            hbox3.PackStart(closeArrow, false, false, (uint)ViewUtils.scale(2));
            closeArrow.Clicked += onKeyboardClickEvent;

            KeyBoardButton coin = new KeyBoardButton();
            coin.ShowLabel = true;
            coin.Path1 = directory + "quertybutton.png"; 
            coin.Path2 = directory + "quertybutton.png"; 
            // Currency keys are inserted through the same click path as letters.
            coin.Caracter = "€";
            coin.ShiftCaracter = "€";
            coin.SetImage(coin.Path1, ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            coin.StateChanged += coin.changeImage;
            coin.SetSizeRequest(ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            hbox3.PackStart(coin, false, false, (uint)ViewUtils.scale(2));
            coin.Clicked += onKeyboardClickEvent;

            KeyBoardButton pound = new KeyBoardButton();
            pound.ShowLabel = true;
            pound.Path1 = directory + "quertybutton.png"; 
            pound.Path2 = directory + "quertybutton.png"; 
            pound.Caracter = "£";
            pound.ShiftCaracter = "£";
            pound.SetImage(pound.Path1, ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            pound.StateChanged += pound.changeImage;
            pound.SetSizeRequest(ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            hbox3.PackStart(pound, false, false, (uint)ViewUtils.scale(2));
            pound.Clicked += onKeyboardClickEvent;

            KeyBoardButton yen = new KeyBoardButton();
            yen.ShowLabel = true;
            yen.Path1 = directory + "quertybutton.png"; 
            yen.Path2 = directory + "quertybutton.png"; 
            yen.Caracter = "¥";
            yen.ShiftCaracter = "¥";
            yen.SetImage(yen.Path1, ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            yen.StateChanged += yen.changeImage;
            yen.SetSizeRequest(ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            hbox3.PackStart(yen, false, false, (uint)ViewUtils.scale(2));
            yen.Clicked += onKeyboardClickEvent;

            KeyBoardButton moneyBrl = new KeyBoardButton();
            moneyBrl.ShowLabel = true;
            moneyBrl.Path1 = directory + "quertybutton.png"; 
            moneyBrl.Path2 = directory + "quertybutton.png"; 
            // Inserts two characters in one click; one BackSpace removes only the "$", so "R$"
            // becomes "R".
            moneyBrl.Caracter = "R$";
            moneyBrl.ShiftCaracter = "R$";
            moneyBrl.SetImage(moneyBrl.Path1, ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            moneyBrl.StateChanged += moneyBrl.changeImage;
            moneyBrl.SetSizeRequest(ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            hbox3.PackStart(moneyBrl, false, false, (uint)ViewUtils.scale(2));
            moneyBrl.Clicked += onKeyboardClickEvent;

            KeyBoardButton enter = new KeyBoardButton();
            enter.Path1 = directory + "quertyenter.png";
            enter.Path2 = directory + "quertyenter.png";
            enter.Caracter = "\n";
            enter.ShiftCaracter = "\n";
            enter.SetImage(enter.Path1, ViewUtils.scale(96), ViewUtils.scaleHeight(124));
            enter.StateChanged += enter.changeImage;
            enter.SetSizeRequest(ViewUtils.scale(96), ViewUtils.scaleHeight(124));
            // The Enter key again goes into fx_main at the same spot as in the number layout.
            fx_main.Put(enter, ViewUtils.scale(660), ViewUtils.scaleHeight(70));
            enter.Clicked += onKeyboardClickEvent;

            /** Linha 3 */

            EventBox ebox2 = new EventBox();
            ebox2.SetSizeRequest(ViewUtils.scale(120), ViewUtils.scaleHeight(60));
            ebox2.VisibleWindow = false;
            hbox4.PackStart(ebox2, false, false, (uint)ViewUtils.scale(2));

            KeyBoardButton ponto = new KeyBoardButton();
            ponto.ShowLabel = true;
            ponto.Path1 = directory + "quertybutton.png"; 
            ponto.Path2 = directory + "quertybutton.png"; 
            ponto.Caracter = ".";
            ponto.ShiftCaracter = ".";
            ponto.SetImage(ponto.Path1, ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            ponto.StateChanged += ponto.changeImage;
            ponto.SetSizeRequest(ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            hbox4.PackStart(ponto, false, false, (uint)ViewUtils.scale(2));
            ponto.Clicked += onKeyboardClickEvent;

            KeyBoardButton comma = new KeyBoardButton();
            comma.ShowLabel = true;
            comma.Path1 = directory + "quertybutton.png"; 
            comma.Path2 = directory + "quertybutton.png"; 
            comma.Caracter = ",";
            comma.ShiftCaracter = ",";
            comma.SetImage(comma.Path1, ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            comma.StateChanged += comma.changeImage;
            comma.SetSizeRequest(ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            hbox4.PackStart(comma, false, false, (uint)ViewUtils.scale(2));
            comma.Clicked += onKeyboardClickEvent;

            KeyBoardButton end = new KeyBoardButton();
            end.ShowLabel = true;
            end.Path1 = directory + "quertybutton.png"; 
            end.Path2 = directory + "quertybutton.png"; 
            end.Caracter = "?";
            end.ShiftCaracter = "?";
            end.SetImage(end.Path1, ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            end.StateChanged += end.changeImage;
            end.SetSizeRequest(ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            hbox4.PackStart(end, false, false, (uint)ViewUtils.scale(2));
            end.Clicked += onKeyboardClickEvent;

            KeyBoardButton exc = new KeyBoardButton();
            exc.ShowLabel = true;
            exc.Path1 = directory + "quertybutton.png"; 
            exc.Path2 = directory + "quertybutton.png"; 
            exc.Caracter = "!";
            exc.ShiftCaracter = "!";
            exc.SetImage(exc.Path1, ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            exc.StateChanged += exc.changeImage;
            exc.SetSizeRequest(ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            hbox4.PackStart(exc, false, false, (uint)ViewUtils.scale(2));
            exc.Clicked += onKeyboardClickEvent;

            KeyBoardButton quotation = new KeyBoardButton();
            quotation.ShowLabel = true;
            quotation.Path1 = directory + "quertybutton.png"; 
            quotation.Path2 = directory + "quertybutton.png"; 
            quotation.Caracter = "'";
            quotation.ShiftCaracter = "'";
            quotation.SetImage(quotation.Path1, ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            quotation.StateChanged += quotation.changeImage;
            quotation.SetSizeRequest(ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            hbox4.PackStart(quotation, false, false, (uint)ViewUtils.scale(2));
            quotation.Clicked += onKeyboardClickEvent;

            KeyBoardButton doubleQuote = new KeyBoardButton();
            doubleQuote.ShowLabel = true;
            doubleQuote.Path1 = directory + "quertybutton.png"; 
            doubleQuote.Path2 = directory + "quertybutton.png"; 
            doubleQuote.Caracter = "\"";
            doubleQuote.ShiftCaracter = "\"";
            doubleQuote.SetImage(doubleQuote.Path1, ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            doubleQuote.StateChanged += doubleQuote.changeImage;
            doubleQuote.SetSizeRequest(ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            hbox4.PackStart(doubleQuote, false, false, (uint)ViewUtils.scale(2));
            doubleQuote.Clicked += onKeyboardClickEvent;

            // Kept in a local variable, so the numericChange field keeps whatever the ABC layout
            // stored last.
            KeyBoardButton numericChange = new KeyBoardButton();
            numericChange.ShowLabel = true;
            numericChange.Path1 = directory + "quertychange.png";
            numericChange.Path2 = directory + "quertychange.png";
            numericChange.Caracter = "123";
            numericChange.ShiftCaracter = "123";
            numericChange.SetImage(numericChange.Path1, ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            numericChange.StateChanged += numericChange.changeImage;
            numericChange.Clicked += delegate(object a, EventArgs b)
            {
                NumericKeyboard();
            };
            numericChange.SetSizeRequest(ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            hbox5.PackStart(numericChange, false, false, (uint)ViewUtils.scale(2));

            abcChange = new KeyBoardButton();
            abcChange.ShowLabel = true;
            abcChange.Path1 = directory + "quertychange.png";
            abcChange.Path2 = directory + "quertychange.png";
            abcChange.Caracter = "ABC";
            abcChange.ShiftCaracter = "ABC";
            abcChange.SetImage(abcChange.Path1, ViewUtils.scale(120), ViewUtils.scaleHeight(60));
            abcChange.StateChanged += abcChange.changeImage;
            abcChange.Clicked += delegate(object a, EventArgs b)
            {
                AbcKeyboard();
            };
            abcChange.SetSizeRequest(ViewUtils.scale(120), ViewUtils.scaleHeight(60));
            hbox5.PackStart(abcChange, false, false, (uint)ViewUtils.scale(2));

            spaceBar = new KeyBoardButton();
            spaceBar.Path1 = directory + "quertyspace.png";
            spaceBar.Path2 = directory + "quertyspace.png";
            spaceBar.Caracter = " ";
            spaceBar.ShiftCaracter = " ";
            spaceBar.SetImage(spaceBar.Path1, ViewUtils.scale(380), ViewUtils.scaleHeight(60));
            spaceBar.StateChanged += spaceBar.changeImage;
            spaceBar.SetSizeRequest(ViewUtils.scale(374), ViewUtils.scaleHeight(60));
            hbox5.PackStart(spaceBar, false, false, (uint)ViewUtils.scale(2));
            spaceBar.Clicked += onKeyboardClickEvent;

            abcChange = new KeyBoardButton();
            abcChange.ShowLabel = true;
            abcChange.Path1 = directory + "quertychange.png";
            abcChange.Path2 = directory + "quertychange.png";
            abcChange.Caracter = "ABC";
            abcChange.ShiftCaracter = "ABC";
            abcChange.SetImage(abcChange.Path1, ViewUtils.scale(120), ViewUtils.scaleHeight(60));
            abcChange.StateChanged += abcChange.changeImage;
            abcChange.Clicked += delegate(object a, EventArgs b)
            {
                AbcKeyboard();
            };
            abcChange.SetSizeRequest(ViewUtils.scale(120), ViewUtils.scaleHeight(60));
            hbox5.PackStart(abcChange, false, false, (uint)ViewUtils.scale(2));

            keyboardHide = new KeyBoardButton();
            keyboardHide.Path1 = directory + "quertyhide.png";
            keyboardHide.Path2 = directory + "quertyhide.png";
            keyboardHide.SetImage(keyboardHide.Path1, ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            keyboardHide.StateChanged += keyboardHide.changeImage;
            // Closes through OnDeleteEvent directly.
            keyboardHide.Clicked += OnDeleteEvent;
            keyboardHide.SetSizeRequest(ViewUtils.scale(60), ViewUtils.scaleHeight(60));
            hbox5.PackStart(keyboardHide, false, false, (uint)ViewUtils.scale(2));

            vbox1.PackStart(hbox2, false, false, (uint)ViewUtils.scale(2));
            vbox1.PackStart(hbox3, false, false, (uint)ViewUtils.scale(2));
            vbox1.PackStart(hbox4, false, false, (uint)ViewUtils.scale(2));
            vbox1.PackStart(hbox5, false, false, (uint)ViewUtils.scale(2));
            vbox1.PackStart(hbox6, false, false, (uint)ViewUtils.scale(2));

            // As in the other layouts, the block is put back at index 0 and ShowAll makes the new
            // keys visible.
            hboxMaster.PackStart(vbox1, false, false, 0);
            hboxMaster.ReorderChild(vbox1, 0);
            this.ShowAll();

        }
    }
}
