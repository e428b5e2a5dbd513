/*
 * Turns key presses on a GTK widget into scanned or typed codes and into keyboard shortcut
 * commands. Press events build a code string, either straight from each key's Unicode value or, in
 * alt mode, from decimal digit runs that Shift and Enter turn into characters. Enter passes the
 * code to BarcodeRead and, unless a handler marks it handled, to BarcodeReadCompleted on the next
 * key release. Other releases look up the key and its modifiers in a static shortcut table loaded
 * through ConfigProvider and raise CommandFound. A Shift+Ctrl+Alt(+Win)+T chord flips the
 * terminal's keyboard-only setting, which also drives the stored DirectBarcode value and reloads
 * the table.
 */
using Gdk;
using Gtk;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using Key = Gdk.Key;

namespace XRest
{
    /// <summary>A code read by a scanner (or typed), as it grows, completes or is cancelled.</summary>
    public delegate void KeyboardMapperEventHandler(string barcode);

    /// <summary>A keyboard shortcut recognised in the key presses.</summary>
    public delegate void CommandFoundEventHandler(KeyboardShortcutBE command);

    public class KeyboardMapper
    {
        /// <summary>
        /// Raised after each key that neither ends nor cancels the code, with a copy of the code so
        /// far; never raised while AltBarcodeMode is on.
        /// </summary>
        public event KeyboardMapperEventHandler    StringCodeChange;
        /// <summary>
        /// Raised from the key release that follows Enter, with the code parked in _pressedString,
        /// unless a BarcodeRead handler set Handled.
        /// </summary>
        public event KeyboardMapperEventHandler    BarcodeReadCompleted;
        /// <summary>
        /// Raised on Enter with the finished code; a handler that sets Handled stops
        /// BarcodeReadCompleted for that code.
        /// </summary>
        public event EventHandler<KeyboardMapperEventArgs> BarcodeRead;
        /// <summary>
        /// Raised on Escape with the code typed so far, just before it is discarded.
        /// </summary>
        public event KeyboardMapperEventHandler    StringCodeCanceled;
        public event CommandFoundEventHandler      CommandFound;

        /// <summary>
        /// Name fragments of modifier keys: a released key whose name contains any of them, such as
        /// Shift_L or Control_R, is not looked up as a plain shortcut.
        /// </summary>
        private static List<string> _keyModifyersList = new List<string>() { "Alt_", "Shift_", "Control_", "Meta_", "Super_", "Caps_", "Scroll", "ISO_Level3_" };

        /// <summary>
        /// Keys whose shortcut label is their Gdk enum name, e.g. "F5" or "Page_Up", instead of a
        /// character taken from the hardware keycode; filled by the constructor.
        /// </summary>
        private static List<Key> ToStringExectionsKeys = new List<Key>();

        /// <summary>
        /// Set on Enter when the code was not handled, so the next key release delivers it through
        /// BarcodeReadCompleted; it is only cleared there while that event has subscribers.
        /// </summary>
        private bool _finishedPressing;

        private volatile Widget _context;

        private Thread mapperThread;

        /// <summary>
        /// _readString starts as null and becomes empty on the first key press, which is why the
        /// release handler checks it for null; _pressedString holds the last completed code between
        /// the Enter press and its release.
        /// </summary>
        private string _readString, _pressedString = "";
        /// <summary>
        /// Decimal digits collected in alt mode until Shift or Enter turns them into one character.
        /// </summary>
        private string _altString;

        private volatile bool _readBarcodes,
                              _readFunctions;
        /// <summary>
        /// _altMode starts true, so by default typed characters go to _altString rather than
        /// straight into the code.
        /// </summary>
        private bool _listening = true,
                     _altMode = true;
        /// <summary>
        /// Set when the toggle chord is seen; the same key press then calls ToggleKeyboardOnly.
        /// </summary>
        private static volatile bool _toggleKeyboardOnly;

        /// <summary>
        /// Result of the last shortcut lookup; null when the released key combination is not in
        /// commandList.
        /// </summary>
        private KeyboardShortcutBE _command = null;
        /// <summary>
        /// Shortcut table keyed by labels such as "Ctrl + F5"; static, so every instance and
        /// ToggleKeyboardOnly share it, and each constructor replaces it.
        /// </summary>
        private static Dictionary<string, KeyboardShortcutBE> commandList = null;
        /// <summary>
        /// DirectBarcode as read by the latest constructor; ToggleKeyboardOnly restores it when
        /// keyboard-only mode is switched off.
        /// </summary>
        private static bool _oldDirectBarcodeValue = false;
        /// <summary>
        /// Set by RefreshComandList; the reload it asks for happens on the next key press while
        /// ReadFunctions is on.
        /// </summary>
        private static bool _needRefresh;
        private ConfigProvider _configProvider = new ConfigProvider();
        /// <summary>
        /// Loads the shortcut table, using an empty one when the configuration has none, records
        /// DirectBarcode and subscribes the press and release handlers. The subscription is made
        /// from a separately started thread that is not joined, so it may not be in place when the
        /// constructor returns.
        /// </summary>
        public KeyboardMapper(Widget widgetToListen)
        {
            ToStringExectionsKeys.Add(Key.F1);
            ToStringExectionsKeys.Add(Key.F2);
            ToStringExectionsKeys.Add(Key.F3);
            ToStringExectionsKeys.Add(Key.F4);
            ToStringExectionsKeys.Add(Key.F5);
            ToStringExectionsKeys.Add(Key.F6);
            ToStringExectionsKeys.Add(Key.F7);
            ToStringExectionsKeys.Add(Key.F8);
            ToStringExectionsKeys.Add(Key.F9);
            ToStringExectionsKeys.Add(Key.F10);
            ToStringExectionsKeys.Add(Key.F11);
            ToStringExectionsKeys.Add(Key.F12);
            ToStringExectionsKeys.Add(Key.Delete);
            ToStringExectionsKeys.Add(Key.Page_Down);
            ToStringExectionsKeys.Add(Key.End);
            ToStringExectionsKeys.Add(Key.Page_Up);
            ToStringExectionsKeys.Add(Key.Insert);
            ToStringExectionsKeys.Add(Key.Home);
            ToStringExectionsKeys.Add(Key.Up);
            ToStringExectionsKeys.Add(Key.Down);
            ToStringExectionsKeys.Add(Key.Left);
            ToStringExectionsKeys.Add(Key.Right);
            ToStringExectionsKeys.Add(Key.Pause);
            ToStringExectionsKeys.Add(Key.Break);
            TerminalKeyboardShortcut terminaShortcut = new TerminalKeyboardShortcut();
            _configProvider.Get(terminaShortcut);
            commandList = new Dictionary<string, KeyboardShortcutBE>();
            if (terminaShortcut.KeyboardShortcuts != null)
            {
                commandList = terminaShortcut.KeyboardShortcuts;
            }
            // The table was just loaded, so a pending refresh request is dropped.
            _needRefresh = false;
            _oldDirectBarcodeValue = IniFile.TerminalConfiguration.DirectBarcode;
            _context = widgetToListen;
            mapperThread = new Thread(new ThreadStart(() =>
            {
                _context.KeyPressEvent += OnKeyPressEvent;
                _context.KeyReleaseEvent += ContextOnKeyReleaseEvent;
            }));
            mapperThread.Start();
        }

        /// <summary>
        /// ConnectBefore lets this run before the widget's own handlers. A release right after an
        /// unhandled Enter only delivers the completed code and skips shortcut lookup. Otherwise
        /// shortcuts are checked only while ReadFunctions is on and the typed code is at most one
        /// character long, so releases during a scan do not trigger commands; in alt mode the
        /// digits sit in _altString, so this length check does not hold lookups back.
        /// </summary>
        [GLib.ConnectBefore]
        private void ContextOnKeyReleaseEvent(object o, KeyReleaseEventArgs args)
        {
            if (BarcodeReadCompleted != null)
            {
                if (_finishedPressing)
                {
                    _finishedPressing = false;
                    BarcodeReadCompleted.Invoke(string.Copy(_pressedString));
                    return;
                }
            }
            if (!_readFunctions)
                return;
            if (_readString != null)
            {
                if (_readString.Length > 1)
                {
                    return;
                }
            }

            ReadShortcutFunction(args);
        }

        public static List<string> KeyModifyersList => _keyModifyersList;

        /// <summary>
        /// When false, key presses are ignored; key releases are still processed.
        /// </summary>
        public bool Listening
        {
            get
            {
                return _listening;
            }
            set
            {
                _listening = value;
            }
        }
        public bool ReadBarcodes
        {
            get
            {
                return _readBarcodes;
            }
            set
            {
                _readBarcodes = value;
            }
        }
        /// <summary>
        /// When true, characters are collected as decimal codes in _altString and converted on
        /// Shift or Enter; when false, each key's Unicode value is appended directly and
        /// StringCodeChange fires.
        /// </summary>
        public bool AltBarcodeMode
        {
            get
            {
                return _altMode;
            }
            set
            {
                _altMode = value;
            }
        }
        /// <summary>
        /// Enables the toggle chord, pending shortcut-table refreshes and shortcut lookup on
        /// release.
        /// </summary>
        public bool ReadFunctions
        {
            get
            {
                return _readFunctions;
            }
            set
            {
                _readFunctions = value;
            }
        }

        /// <summary>
        /// Runs before the widget's own handlers. It returns at once while Listening is off or
        /// ItemsSelectionWT's flagConfiguration is set; otherwise it handles the keyboard-only
        /// chord and then feeds each key event in args.Args into the code being built.
        /// </summary>
        [GLib.ConnectBefore]
        protected void OnKeyPressEvent(object o, KeyPressEventArgs args)
        {
            if (!Listening) { return; }
            if (ItemsSelectionWT.GetInstance().flagConfiguration) { return; }
            uint keyValue;
            if (_readFunctions)
            {
                if (Platform.IsWindows)
                {
                    // On Windows the chord is Shift+Ctrl+Alt+T; the check below also accepts it
                    // with Win held on any platform. The exact string compare relies on
                    // GetKeyModifyers' ordering, e.g. Shift, Ctrl and Alt with Mod2Mask also set
                    // give "Shift + Ctrl + Alt + ", since Mod2Mask is dropped.
                    if (args.Event.Key == Gdk.Key.t || args.Event.Key == Gdk.Key.T)
                    {
                        if (GetKeyModifyers(args.Event.State) == "Shift + Ctrl + Alt + ")
                        {
                            _toggleKeyboardOnly = true;
                        }
                    }
                }
                if (args.Event.Key == Gdk.Key.t || args.Event.Key == Gdk.Key.T)
                {
                    if (GetKeyModifyers(args.Event.State) == "Shift + Ctrl + Alt + Win + ")
                    {
                        _toggleKeyboardOnly = true;
                    }
                }
                // Deferred refresh from RefreshComandList: in keyboard-only mode DirectBarcode is
                // forced on and saved to the terminal's row, then the shortcut table is reloaded.
                if (_needRefresh)
                {
                    if (IniFile.TerminalConfiguration.KeyboardOnly)
                    {
                        IniFile.TerminalConfiguration.DirectBarcode = true;
                        Db.CurrentDatabase.ExecuteCommand("Update XConfigTerminals " +
                                              "  Set DirectBarcode = 1 " +
                                              "  Where Id = " + IniFile.TerminalConfiguration.Id + ";");
                    }
                    TerminalKeyboardShortcut terminaShortcut = new TerminalKeyboardShortcut();
                    _configProvider.Get(terminaShortcut);
                    commandList = new Dictionary<string, KeyboardShortcutBE>();
                    if (terminaShortcut.KeyboardShortcuts != null)
                    {
                        commandList = terminaShortcut.KeyboardShortcuts;
                    }
                    _needRefresh = false;
                }
                // Returning here keeps the T of the chord out of the code.
                if (_toggleKeyboardOnly)
                {
                    ToggleKeyboardOnly();
                    return;
                }
            }
            keyValue = 0;
            // A null or whitespace-only code is reset to empty, so a code made only of spaces is
            // dropped when the next key arrives.
            if (string.IsNullOrWhiteSpace(_readString))
            {
                _readString = string.Empty;
            }
            // Only Gdk.EventKey entries are handled; other arguments are skipped.
            foreach (object obj in (object[])args.Args)
            {
                var eventArgs = obj as Gdk.EventKey;
                if (eventArgs == null)
                {
                    continue;
                }

                switch (eventArgs.Key)
                {
                    // Escape reports and discards the code; alt digits already in _altString are
                    // kept.
                    case Gdk.Key.Escape:
                        if (StringCodeCanceled != null)
                        {
                            StringCodeCanceled.Invoke(string.Copy(_readString));
                        }
                        _readString = string.Empty;
                        return;
                    case Gdk.Key.Return:
                    case Gdk.Key.KP_Enter:
                        bool handled = false;
                        // In alt mode the pending digits first become one character, e.g.
                        // _altString "65" appends 'A'; empty or non-numeric digits leave keyValue
                        // at 0 and add nothing.
                        if (AltBarcodeMode)
                        {
                            uint.TryParse(_altString, out keyValue);
                            if (keyValue > 0)
                            {
                                _readString += ((char)keyValue).ToString();
                            }
                        }
                        if (BarcodeRead != null)
                        {
                            KeyboardMapperEventArgs kmea = new KeyboardMapperEventArgs { Barcode = string.Copy(_readString) };
                            BarcodeRead.Invoke(this, kmea);
                            handled = kmea.Handled;
                        }
                        // An unhandled code is parked for BarcodeReadCompleted, which fires on the
                        // matching key release.
                        if (!handled)
                        {
                            _pressedString = _readString;
                            _finishedPressing = true;
                        }
                        // Both buffers are emptied whether or not a handler took the code.
                        _readString = string.Empty;
                        _altString = string.Empty;
                        return;
                    // Backspace trims only _readString; alt digits already collected are not
                    // affected.
                    case Gdk.Key.BackSpace:
                        if (_readString.Length > 0)
                        {
                            _readString = _readString.Substring(0, _readString.Length - 1);
                        }

                        break;
                    case Gdk.Key.Shift_L:
                    case Gdk.Key.Shift_R:
                        // Shift separates alt codes: the digits so far become one character and
                        // _altString restarts, e.g. "52" then Shift appends '4'. Outside alt mode,
                        // the Shift key's own Unicode value is appended only if it is nonzero.
                        if (AltBarcodeMode)
                        {
                            uint.TryParse(_altString, out keyValue);
                            _altString = string.Empty;
                        }
                        else
                        {
                            keyValue = Gdk.Keyval.ToUnicode(eventArgs.KeyValue);
                        }
                        if (keyValue > 0)
                        {
                            _readString += ((char)keyValue).ToString();
                        }
                        break;
                    default:
                        // Keys with no Unicode value, for which ToUnicode returns 0, such as
                        // arrows or function keys, add nothing.
                        keyValue = Gdk.Keyval.ToUnicode(eventArgs.KeyValue);
                        if (keyValue > 0)
                        {
                            if (AltBarcodeMode)
                            {
                                _altString += ((char)keyValue).ToString();
                            }
                            else
                            {
                                _readString += ((char)keyValue).ToString();
                            }
                        }
                        break;
                }

                // Fires for every key that reaches this point, including keys that added nothing,
                // but never in alt mode.
                if (StringCodeChange != null && !AltBarcodeMode)
                {
                    StringCodeChange.Invoke(string.Copy(_readString));
                }
            }
        }

        /// <summary>
        /// Static so other screens can flip the mode too. The flag is cleared here, so after
        /// the chord it returns to false and the next chord can fire.
        /// </summary>
        public static void ToggleKeyboardOnly()
        {
            _toggleKeyboardOnly = false;
            try
            {
                // The in-memory setting is flipped first, and the shortcut table is reloaded so
                // lookups follow the new mode.
                IniFile.TerminalConfiguration.KeyboardOnly = !IniFile.TerminalConfiguration.KeyboardOnly;
                var db = new TerminalKeyboardShortcut();
                new ConfigProvider().Get(db);
                commandList = new Dictionary<string, KeyboardShortcutBE>();
                if (db.KeyboardShortcuts != null)
                {
                    commandList = db.KeyboardShortcuts;
                }
                int directBarcodeValue = 0;
                // Turning keyboard-only on forces DirectBarcode on; turning it off restores the
                // value captured in _oldDirectBarcodeValue by the last constructor.
                if (IniFile.TerminalConfiguration.KeyboardOnly)
                {
                    IniFile.TerminalConfiguration.DirectBarcode = true;
                    directBarcodeValue = 1;
                    Db.CurrentDatabase.ExecuteCommand("Update XConfigTerminals " +
                                              "  Set DirectBarcode = " + directBarcodeValue + " " +
                                              "  Where Id = " + IniFile.TerminalConfiguration.Id + ";");
                }
                else
                {
                    IniFile.TerminalConfiguration.DirectBarcode = _oldDirectBarcodeValue;
                    int _oldDirectBarcodeValue_NewValue = 0;
                    if (_oldDirectBarcodeValue)
                    {
                        _oldDirectBarcodeValue_NewValue = 1;
                    }
                    Db.CurrentDatabase.ExecuteCommand("Update XConfigTerminals " +
                                              "  Set DirectBarcode = " + _oldDirectBarcodeValue_NewValue + " " +
                                              "  Where Id = " + IniFile.TerminalConfiguration.Id + ";");
                }
                // The table was just reloaded, so any pending refresh is dropped.
                _needRefresh = false;
                // directBarcodeValue is 1 only in the keyboard-only branch, so KeyboardOnly is
                // stored as 1 when the mode was switched on and 0 when it was switched off.
                Db.CurrentDatabase.ExecuteCommand("Update XConfigTerminals " +
                                          "  Set KeyboardOnly = " + directBarcodeValue + " " +
                                          "  Where Id = " + IniFile.TerminalConfiguration.Id + ";");
                if (IniFile.TerminalConfiguration.KeyboardOnly)
                {
                    MessageDG.ShowSuccess(null, Constant.ApplicationName, Language.Translate(14445));
                }
                else
                {
                    MessageDG.ShowSuccess(null, Constant.ApplicationName, Language.Translate(14446));
                }
            }
            catch (Exception ex)
            {
                // A failure in the reload or in the updates shows an error and is logged instead
                // of propagating.
                MessageDG.ShowError(null, "", Language.Translate(14447));
                Log.Write(ex);
                return;
            }
        }

        /// <summary>
        /// Builds the modifier prefix for shortcut labels from the flag names of state. LockMask,
        /// Mod2Mask and Mod4Mask are ignored; Ctrl, Shift, Alt, Win and AltGr are renamed, and
        /// other flag names pass through unchanged. Each kept name is followed by " + ", so the
        /// result can be put straight in front of a key label, e.g. ShiftMask|ControlMask|Mod2Mask
        /// gives "Shift + Ctrl + ", and a zero state gives "".
        /// </summary>
        public static string GetKeyModifyers(Gdk.ModifierType state)
        {
            string keyModifyers = state == 0 ? "" : state.ToString();
            string[] array2 = new string[0];
            if (keyModifyers.Length > 0)
            {
                array2 = keyModifyers.Split(new[] { ',' });
            }
            keyModifyers = "";
            for (int i = 0; i < array2.Length; i++)
            {
                if (array2[i].Trim() != "LockMask" && array2[i].Trim() != "Mod2Mask" && array2[i].Trim() != "Mod4Mask")
                {
                    keyModifyers = keyModifyers + array2[i].Trim().Replace("ControlMask", "Ctrl").Replace("ShiftMask", "Shift").Replace("Mod1Mask", "Alt").Replace("SuperMask", "Win").Replace("Mod5Mask", "AltGr") + " + ";
                }
            }
            return keyModifyers;
        }

        /// <summary>
        /// Resets only _readString; _altString and a parked completed code are kept.
        /// </summary>
        public void ClearString()
        {
            _readString = "";
        }

        /// <summary>
        /// Only sets a flag; the reload happens in OnKeyPressEvent.
        /// </summary>
        public static void RefreshComandList()
        {
            _needRefresh = true;
        }

        public static bool IsNumber(Key key)
        {
            if (
                ((int)key >= (int)Key.Key_0 && (int)key <= (int)Key.Key_9)
                || ((int)key >= (int)Key.KP_0 && (int)key <= (int)Key.KP_9)
                )
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Plain ASCII letter keyvals only; accented letters fall outside both ranges.
        /// </summary>
        public static bool IsLetter(Key key)
        {
            if (
                ((int)key >= (int)Key.a && (int)key <= (int)Key.z)
                || ((int)key >= (int)Key.A && (int)key <= (int)Key.Z)
                )
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// For keyvals 32 to 254, read as Latin-1 code points, puts the character into a throwaway
        /// Gtk.Entry and returns true when the entry holds exactly one character; any other keyval
        /// gives false.
        /// </summary>
        public static bool IsSpecialCharacter(uint keyValue)
        {
            if (
                keyValue >= 32 && keyValue <= 254
                )
            {
                Gtk.Entry entry = new Gtk.Entry();
                entry.Text = string.Empty;
                entry.Text = Convert.ToChar(keyValue).ToString();
                if (entry.Text.Length > 0 && entry.Text.Length < 2)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// True for the dead-key keyvals from dead_acute to dead_diaeresis inclusive.
        /// </summary>
        public static bool IsAccentCharacter(uint keyValue)
        {
            if (
                keyValue >= (uint)Key.dead_acute && keyValue <= (uint)Key.dead_diaeresis
                )
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// ASCII letters and digits map to themselves because their keyvals equal their character
        /// codes. KP_Decimal gives the current UI culture's decimal separator, e.g. "," under
        /// de-DE. Keypad digits give the last character of their enum name, so KP_7 gives "7".
        /// Other keyvals from 32 to 254 become the matching Latin-1 character, and anything else
        /// gives an empty string.
        /// </summary>
        public static string GetCharFromKey(uint keyValue)
        {
            if (
                (keyValue >= (int)Key.a && keyValue <= (int)Key.z)
                || (keyValue >= (int)Key.A && keyValue <= (int)Key.Z)
                || (keyValue >= (int)Key.Key_0 && keyValue <= (int)Key.Key_9)
                )
            {
                return Convert.ToChar(keyValue).ToString();
            }
            else if (keyValue == (uint)Key.KP_Decimal)
            {
                return System.Globalization.CultureInfo.CurrentUICulture.NumberFormat.NumberDecimalSeparator;
            }
            else if (keyValue >= (uint)Key.KP_0 && keyValue <= (uint)Key.KP_9)
            {
                Key k = (Key)(int)keyValue;
                return k.ToString().Substring(k.ToString().Length - 1, 1);
            }
            else if (keyValue < 255 && keyValue >= 32)
            {
                return Convert.ToChar(keyValue).ToString();
            }
            return "";
        }

        /// <summary>
        /// Produces the key part of a shortcut label. Keypad keys become "Num " plus the text after
        /// the first underscore, e.g. KP_5 gives "Num 5"; listed function and navigation keys use
        /// their enum name; dead tilde and circumflex map to their symbols; any other key is the
        /// character that CommandReceiver.GetKeyWithoutModifyers returns for the hardware keycode.
        /// </summary>
        public static string GetCorrectKey(Key key, ushort hardwareKeycode)
        {
            string k;
            if (key.ToString().Contains("KP_"))
            {
                k = "Num " + key.ToString().Split('_')[1];
            }
            else if (ToStringExectionsKeys.Contains(key))
            {
                k = key.ToString();
            }
            else if (key == Key.dead_tilde)
            {
                k = "~";
            }
            else if (key == Key.dead_circumflex)
            {
                k = "^";
            }
            else
            {
                k = Convert.ToString((char)CommandReceiver.GetKeyWithoutModifyers(hardwareKeycode));
            }
            return k;
        }

        /// <summary>
        /// Decodes a run of three-digit decimal codes into characters, e.g. "065066" gives "AB". A
        /// trailing group shorter than three digits is ignored, so "06507" gives "A". A group that
        /// is not a number throws inside the loop and is logged, and the characters decoded before
        /// it are returned.
        /// </summary>
        public static string GetFromAltString(string altString)
        {
            if (string.IsNullOrEmpty(altString))
            {
                return string.Empty;
            }
            int count = 0;
            string code = string.Empty;
            string decodedString = string.Empty;
            try
            {
                foreach (var c in altString)
                {
                    code += c.ToString();
                    count++;
                    if (count >= 3)
                    {
                        decodedString += ((char)(Convert.ToInt32(code))).ToString();
                        code = string.Empty;
                        count = 0;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
            return decodedString;
        }

        /// <summary>
        /// Two lookups are tried. A state of exactly Ctrl, or Ctrl with Mod2Mask, gives "Ctrl + "
        /// plus the key label, except on the release of a Ctrl key itself. Otherwise, for keys that
        /// are not modifiers, the GetKeyModifyers prefix is used, e.g. Ctrl with LockMask and F5
        /// still gives "Ctrl + F5" because LockMask is dropped.
        /// </summary>
        private void ReadShortcutFunction(KeyReleaseEventArgs args)
        {
            _command = null;
            string newKey = "";
            string k = GetCorrectKey(args.Event.Key, args.Event.HardwareKeycode);
            bool ctrlShortcut = false;
            if (args.Event.State == (Gdk.ModifierType.ControlMask | Gdk.ModifierType.Mod2Mask) || args.Event.State == Gdk.ModifierType.ControlMask)
            {
                if (args.Event.Key != Key.Control_L && args.Event.Key != Key.Control_R)
                {
                    newKey = "Ctrl + " + k;
                    if (!commandList.TryGetValue(newKey, out _command))
                    {
                        _command = null;
                    }
                    ctrlShortcut = true;
                }
            }
            if (!ctrlShortcut && !KeyModifyersList.Any((string x) => args.Event.Key.ToString().Contains(x)))
            {
                string keyModifyers = GetKeyModifyers(args.Event.State);
                // In keyboard-only mode an unmodified letter is never looked up, so letters can be
                // typed without triggering shortcuts.
                if (!IsLetter(args.Event.Key) || keyModifyers.Length > 0 || !IniFile.TerminalConfiguration.KeyboardOnly)
                {
                    newKey = keyModifyers + k;
                    if (!commandList.TryGetValue(newKey, out _command))
                    {
                        _command = null;
                    }
                }
            }
            // A hit raises CommandFound and discards the code typed so far.
            if (_command != null)
            {
                CommandFound?.Invoke(_command);
                _readString = string.Empty;
                return;
            }
        }
    }
}
