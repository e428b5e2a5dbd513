/*
 * Turns WPF key events into shortcut strings such as "Ctrl+D+L" and runs the command bound to that
 * string for the view that raised the event. KeyDownShortcut records each pressed key in a shared
 * list, though an unmodified Return may instead move focus to the next control. KeyUpShortcut
 * builds the string with GetKeysString, clears the list, and looks for a command first through
 * CommandBroker by view id, then through a "<window type>.<keys>" dictionary. That dictionary
 * starts empty until LoadShortcutKeys fills it from stored configuration or from the built-in
 * defaults, or UpdateDictionaryShortcutKeys replaces it with a copy. The IgnoreReturn attached
 * property lets a branch of the visual tree keep Return for itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows.Input;
using System.Windows.Media;
using System.Windows;
using System.Windows.Controls;

using RalnoRa.Framework;
using RalnoRa.Entities;
using RalnoRa.Utils;

using Newtonsoft.Json;
using RalnoRa.Business;

namespace RalnoRa.GC.Utils
{
    /// <summary>
    /// Holds one chord of pressed keys at a time, so a single instance should serve one stream of
    /// key events; KeyDownShortcut and KeyUpShortcut must both be wired for a chord to be recorded
    /// and then consumed.
    /// </summary>
    public class ShortcutKeyManager : IShortcutKeyManager
    {
        /// <summary>
        /// Attached flag, false by default; setting it true on an element makes that element and
        /// every visual descendant let Return through instead of turning it into focus movement.
        /// </summary>
        public static readonly DependencyProperty IgnoreReturnProperty =
            DependencyProperty.RegisterAttached("IgnoreReturn", typeof(bool), typeof(ShortcutKeyManager),
                                                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Marks an element so that Return pressed inside it or its descendants is left to the
        /// control itself.
        /// </summary>
        public static void SetIgnoreReturn(UIElement element, Boolean value)
        {
            element.SetValue(IgnoreReturnProperty, value);
        }

        /// <summary>
        /// Walks up the visual tree, returning true as soon as any element on the path has the flag
        /// set, and false once the walk reaches an element with no UIElement parent.
        /// </summary>
        public static Boolean GetIgnoreReturn(UIElement element)
        {
            // A null element counts as ignoring Return, so a sender or focused element that is not
            // a UIElement never triggers focus movement.
            if (element == null) return true;

            if ((bool)element.GetValue(IgnoreReturnProperty))
                return true;

            // GetParent can return a non-UIElement visual parent; the cast turns that into null,
            // which ends the walk with false.
            var parent = VisualTreeHelper.GetParent(element) as UIElement;
            if (parent == null)
                return false;

            return GetIgnoreReturn(parent);
        }

        /// <summary>
        /// Active bindings keyed "&lt;window type&gt;.&lt;keys&gt;", for example "Sale.F10"; it
        /// stays empty, so no dictionary shortcut fires, until LoadShortcutKeys or
        /// UpdateDictionaryShortcutKeys assigns it.
        /// </summary>
        Dictionary<string, ShortcutKeysBE> myShortcutKeys = new Dictionary<string, ShortcutKeysBE>();
        /// <summary>
        /// Built-in bindings, built once in the constructor and used as the fallback when loading
        /// fails or returns nothing.
        /// </summary>
        Dictionary<string, ShortcutKeysBE> defaultShortcutKeys = new Dictionary<string, ShortcutKeysBE>();

        public ShortcutKeyManager()
        {
            this.defaultShortcutKeys = FillDefaultShortcutKeys();
        }

        /// <summary>
        /// Returns the same dictionary instance that LoadShortcutKeys may install as the active
        /// one, so changes made through it also change the active bindings in that case.
        /// </summary>
        public Dictionary<string, ShortcutKeysBE> DefaultShortcutKeys
        {
            get { return defaultShortcutKeys; }
        }

        /// <summary>
        /// The current chord: each entry pairs a sort key taken from the Key enum value with the
        /// text used in the shortcut string, and no two entries share the same text.
        /// </summary>
        List<KeyValuePair<char, string>> _pressedKeys = new List<KeyValuePair<char, string>>();

        /// <summary>
        /// Key-down handler: an unmodified Return either passes through untouched or moves focus
        /// and stops there, while every other key, and Return in the remaining case, is added to
        /// the chord.
        /// </summary>
        public void KeyDownShortcut(object sender, KeyEventArgs e)
        {
            // Shift or Ctrl held with Return keeps Return out of the focus-movement logic, so
            // combinations such as Ctrl+Return are recorded like any other key.
            bool shiftKey = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);
            bool ctrlKey = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);

            if (e.Key == Key.Return && !(shiftKey || ctrlKey))
            {
                // The sender, or one of its ancestors, owns Return: leave the event unhandled and
                // do not record the key.
                if (GetIgnoreReturn(sender as UIElement))
                {
                    e.Handled = false;
                    return;
                }
                else if (!GetIgnoreReturn((Keyboard.FocusedElement as UIElement)))
                {
                    // Reached when neither the sender nor the focused element's tree ignores
                    // Return; the key is consumed here and never becomes part of a chord. If only
                    // the focused element's tree ignores Return, control falls through and Return
                    // is recorded as "Return".
                    RalnoRa.GC.Utils.Utils.FocusNext();
                    e.Handled = true;
                    return;
                }
            }

            // Here the key joins the chord; nothing runs until the matching key-up.
            AddKeyPressed(e);
        }

        /// <summary>
        /// Maps one key event to a (sort key, text) pair and appends it unless an entry with the
        /// same text is already present.
        /// </summary>
        public void AddKeyPressed(KeyEventArgs e)
        {
            string key = "";

            // Left and right variants collapse to "Ctrl", "Alt" or "Shift", so both Ctrl keys
            // produce the same shortcut text.
            if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl || e.Key == Key.RightAlt || e.Key == Key.LeftAlt || e.Key == Key.LeftShift || e.Key == Key.RightShift)
            {
                if (e.Key.ToString().Contains("Ctrl"))
                    key = "Ctrl";
                else if (e.Key.ToString().Contains("Alt"))
                    key = "Alt";
                else if (e.Key.ToString().Contains("Shift"))
                    key = "Shift";
            }

            KeyValuePair<char, string> keyPressed;

            if (key != "")
            {
                // Modifier entries keep their own Key value as the sort key, but GetKeysString
                // moves them to the front of the string whatever that value is.
                keyPressed = new KeyValuePair<char, string>(((char)e.Key), key);
            }
            else if (e.Key == Key.System)
            {
                // WPF reports Alt, Alt combinations and a bare F10 as Key.System with the real key
                // in SystemKey, so the text here is that key's name, for example "LeftAlt" and
                // "D", giving strings like "LeftAlt+D". Every entry from this branch shares the
                // sort key of Key.System.
                keyPressed = new KeyValuePair<char, string>((char)(short)e.Key, e.SystemKey.ToString());

                // Alt with F1 to F20, and a bare F10, are marked handled so they stop routing to
                // other handlers; other system keys are left unhandled.
                e.Handled = this.IgnoreSystemKey(e.SystemKey);
            }
            else
                keyPressed = new KeyValuePair<char, string>(((char)(short)e.Key), e.Key.ToString());


            // Holding a key fires repeated key-downs; comparing by text keeps each key in the
            // chord once, so holding Ctrl while pressing N still yields "Ctrl+N".
            foreach (KeyValuePair<char, string> tecla in _pressedKeys)
            {
                if (tecla.Value == keyPressed.Value)
                    return;
            }

            _pressedKeys.Add(keyPressed);
        }

        /// <summary>
        /// True only for F1 through F20, checked one key at a time; every other system key gives
        /// false.
        /// </summary>
        private bool IgnoreSystemKey(Key systemKey)
        {
            if (systemKey == Key.F1)
                return true;

            if (systemKey == Key.F2)
                return true;

            if (systemKey == Key.F3)
                return true;

            if (systemKey == Key.F4)
                return true;

            if (systemKey == Key.F5)
                return true;

            if (systemKey == Key.F6)
                return true;

            if (systemKey == Key.F7)
                return true;

            if (systemKey == Key.F8)
                return true;

            if (systemKey == Key.F9)
                return true;

            if (systemKey == Key.F10)
                return true;

            if (systemKey == Key.F11)
                return true;

            if (systemKey == Key.F12)
                return true;

            if (systemKey == Key.F13)
                return true;

            if (systemKey == Key.F14)
                return true;

            if (systemKey == Key.F15)
                return true;

            if (systemKey == Key.F16)
                return true;

            if (systemKey == Key.F17)
                return true;

            if (systemKey == Key.F18)
                return true;

            if (systemKey == Key.F19)
                return true;

            if (systemKey == Key.F20)
                return true;

            return false;
        }

        /// <summary>
        /// Key-up handler: releasing any key ends the chord, so a three-key shortcut such as
        /// Ctrl+D+L fires only if all three keys are down before any is released; releasing D early
        /// would fire "Ctrl+D" instead.
        /// </summary>
        public void KeyUpShortcut(object sender, KeyEventArgs e)
        {
            // Only a sender that implements IView can resolve commands; any other sender leaves
            // the chord untouched for a later key-up.
            IView currentView = sender as IView;

            if (currentView == null)
                return;

            if (GetKeysString() != "")
            {
                string keysString = GetKeysString();

                // The chord is cleared before any command runs, so a command that throws or opens
                // another window cannot leave stale keys behind for the next shortcut.
                if (_pressedKeys.Count > 0)
                    _pressedKeys.Clear();

                // First choice is a command registered for this view id under the exact key
                // string; it receives the string as its parameter together with the view model and
                // the command id.
                DelegateCommand<CommandParameter> myCmd = CommandBroker.FindCommand(currentView.ViewId, keysString);

                // Any exception from lookup, CanExecute or Execute is swallowed, so a failing
                // shortcut never propagates out of the key event.
                try
                {
                    if (myCmd != null)
                    {
                        CommandParameter commandParameter = new CommandParameter(keysString) { ExtraData = currentView.ViewModel, CommandId = myCmd.Id };

                        if (myCmd.CanExecute(commandParameter))
                            myCmd.Execute(commandParameter);
                    }
                    else if (myShortcutKeys.ContainsKey(currentView.Type.ToString() + "." + keysString))
                    {
                        // Fallback: the view's Type, rendered as text, plus "." plus the keys must
                        // match a dictionary key, as in "Sale" + "." + "F10" giving "Sale.F10".
                        // The entry's ActionKey, here "save", then names the command to fetch for
                        // this view id.
                        myCmd = CommandBroker.Command(myShortcutKeys[currentView.Type.ToString() + "." + keysString].ActionKey, currentView.ViewId); //Get command writed in keyDictionary

                        if (myCmd != null)
                        {
                            // Unlike the first path, this parameter carries only the ActionKey,
                            // with no view model or command id.
                            CommandParameter parameter = new CommandParameter(myShortcutKeys[currentView.Type.ToString() + "." + keysString].ActionKey);

                            if (myCmd.CanExecute(parameter))
                                myCmd.Execute(parameter);
                        }
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Reads and resets the chord the same way KeyUpShortcut does and computes whether the
        /// dictionary has a matching "&lt;type&gt;.&lt;keys&gt;" entry; it executes no command
        /// itself.
        /// </summary>
        public void KeyUpShortcutStaticViewId(object sender, KeyEventArgs e)
        {
            IView currentView = sender as IView;
            if (currentView == null) return;

            if (GetKeysString() != "")
            {
                string keysString = GetKeysString();

                if (_pressedKeys.Count > 0)
                    _pressedKeys.Clear();

                bool dictContainKey = myShortcutKeys.ContainsKey(currentView.Type.ToString() + "." + keysString);
            }
        }

        /// <summary>
        /// Builds the chord text: entries are sorted by their Key value, modifiers are pushed to
        /// the front, and the other keys follow in sort order joined by "+". For example, pressing
        /// Ctrl, then L, then D gives entries Ctrl, L and D; after sorting D comes before L, so the
        /// result is "Ctrl+D+L" whichever letter was pressed first.
        /// </summary>
        public string GetKeysString()
        {
            string keysString = "";

            // Sorting modifies the shared list in place, so repeated calls see the same order and
            // return the same string.
            _pressedKeys.Sort(Compare);

            foreach (KeyValuePair<char, string> tecla in _pressedKeys)
            {
                // Each modifier is inserted at position 0, so a modifier processed later lands
                // before one processed earlier, and the prefix order is the reverse of the sort
                // order.
                if (tecla.Value == "Ctrl" || tecla.Value == "Alt" || tecla.Value == "Shift")
                    keysString = keysString.Insert(0, tecla.Value + "+");
                else
                {
                    // Non-modifiers always carry a trailing "+", and modifiers carry one too; the
                    // single excess "+" is removed below.
                    keysString += tecla.Value.ToString();
                    keysString += "+";
                }
            }

            // An empty chord returns "" without touching the string. Otherwise only the last "+"
            // is removed; with modifiers alone, as in "Ctrl+", that is the modifier's own
            // separator, giving "Ctrl".
            if (keysString != "")
                keysString = keysString.Remove(keysString.LastIndexOf("+"), 1);

            return keysString;
        }

        /// <summary>
        /// Orders entries by the char cast of their Key enum value, which for letters follows
        /// alphabetical order.
        /// </summary>
        private int Compare(KeyValuePair<char, string> x, KeyValuePair<char, string> y)
        {
            return x.Key.CompareTo(y.Key);
        }

        /// <summary>
        /// Builds a fresh dictionary on each call, keyed "&lt;window type&gt;.&lt;keys&gt;". The
        /// ContainsKey guards make a repeated key keep its first entry instead of throwing. A key
        /// string only fires if it equals what GetKeysString produces, including the alphabetical
        /// order of non-modifier keys.
        /// </summary>
        public Dictionary<string, ShortcutKeysBE> FillDefaultShortcutKeys()
        {
            Dictionary<string, ShortcutKeysBE> defaultShcorutKeys = new Dictionary<string, ShortcutKeysBE>();

            // Each ShortcutKeysBE stores the window type, the command id (ActionKey) and the
            // shortcut text, so GetShortcutKey can reverse a command id back to its keys.
            if (!defaultShcorutKeys.ContainsKey("Listing.Ctrl+N")) defaultShcorutKeys.Add("Listing.Ctrl+N", new ShortcutKeysBE(WindowTypes.Listing, "new", "Ctrl+N"));
            if (!defaultShcorutKeys.ContainsKey("Listing.Ctrl+E")) defaultShcorutKeys.Add("Listing.Ctrl+E", new ShortcutKeysBE(WindowTypes.Listing, "edit", "Ctrl+E"));
            if (!defaultShcorutKeys.ContainsKey("Listing.Ctrl+D")) defaultShcorutKeys.Add("Listing.Ctrl+D", new ShortcutKeysBE(WindowTypes.Listing, "delete", "Ctrl+D"));
            if (!defaultShcorutKeys.ContainsKey("Listing.Ctrl+D+L")) defaultShcorutKeys.Add("Listing.Ctrl+D+L", new ShortcutKeysBE(WindowTypes.Listing, "DesignLayout", "Ctrl+D+L"));
            if (!defaultShcorutKeys.ContainsKey("Listing.Ctrl+P")) defaultShcorutKeys.Add("Listing.Ctrl+P", new ShortcutKeysBE(WindowTypes.Listing, "PrintLayout", "Ctrl+P"));
            if (!defaultShcorutKeys.ContainsKey("Listing.F4")) defaultShcorutKeys.Add("Listing.F4", new ShortcutKeysBE(WindowTypes.Listing, "PreviewLayout", "F4"));
            if (!defaultShcorutKeys.ContainsKey("Listing.Ctrl+E+P")) defaultShcorutKeys.Add("Listing.Ctrl+E+P", new ShortcutKeysBE(WindowTypes.Listing, "ExportPDF", "Ctrl+E+P"));
            if (!defaultShcorutKeys.ContainsKey("Listing.Ctrl+E+X")) defaultShcorutKeys.Add("Listing.Ctrl+E+X", new ShortcutKeysBE(WindowTypes.Listing, "ExportXLS", "Ctrl+E+X"));
            if (!defaultShcorutKeys.ContainsKey("Listing.Ctrl+E+O")) defaultShcorutKeys.Add("Listing.Ctrl+E+O", new ShortcutKeysBE(WindowTypes.Listing, "Outros", "Ctrl+E+O"));
            if (!defaultShcorutKeys.ContainsKey("Listing.F2")) defaultShcorutKeys.Add("Listing.F2", new ShortcutKeysBE(WindowTypes.Listing, "quickfilter", "F2"));
            if (!defaultShcorutKeys.ContainsKey("Listing.Ctrl+F+G")) defaultShcorutKeys.Add("Listing.Ctrl+F+G", new ShortcutKeysBE(WindowTypes.Listing, "ManagerFilters", "Ctrl+F+G"));
            if (!defaultShcorutKeys.ContainsKey("Listing.Ctrl+A+F")) defaultShcorutKeys.Add("Listing.Ctrl+A+F", new ShortcutKeysBE(WindowTypes.Listing, "ApplyFilter", "Ctrl+A+F"));
            if (!defaultShcorutKeys.ContainsKey("Listing.F3")) defaultShcorutKeys.Add("Listing.F3", new ShortcutKeysBE(WindowTypes.Listing, "CleanFilter", "F3"));
            if (!defaultShcorutKeys.ContainsKey("Listing.F7")) defaultShcorutKeys.Add("Listing.F7", new ShortcutKeysBE(WindowTypes.Listing, "SortColumns", "F7"));
            if (!defaultShcorutKeys.ContainsKey("Listing.Ctrl+M+V")) defaultShcorutKeys.Add("Listing.Ctrl+M+V", new ShortcutKeysBE(WindowTypes.Listing, "ManageViews", "Ctrl+M+V"));
            if (!defaultShcorutKeys.ContainsKey("Listing.Ctrl+A+V")) defaultShcorutKeys.Add("Listing.Ctrl+A+V", new ShortcutKeysBE(WindowTypes.Listing, "ApplyView", "Ctrl+A+V"));
            if (!defaultShcorutKeys.ContainsKey("Listing.Escape")) defaultShcorutKeys.Add("Listing.Escape", new ShortcutKeysBE(WindowTypes.Listing, "close", "Escape"));

            // Report windows reuse most of the listing command ids, with "executeButton" on F5 in
            // place of new, edit and delete.
            if (!defaultShcorutKeys.ContainsKey("Report.F5")) defaultShcorutKeys.Add("Report.F5", new ShortcutKeysBE(WindowTypes.Report, "executeButton", "F5"));
            if (!defaultShcorutKeys.ContainsKey("Report.Ctrl+D+L")) defaultShcorutKeys.Add("Report.Ctrl+D+L", new ShortcutKeysBE(WindowTypes.Report, "DesignLayout", "Ctrl+D+L"));
            if (!defaultShcorutKeys.ContainsKey("Report.Ctrl+P")) defaultShcorutKeys.Add("Report.Ctrl+P", new ShortcutKeysBE(WindowTypes.Report, "PrintLayout", "Ctrl+P"));
            if (!defaultShcorutKeys.ContainsKey("Report.F4")) defaultShcorutKeys.Add("Report.F4", new ShortcutKeysBE(WindowTypes.Report, "PreviewLayout", "F4"));
            if (!defaultShcorutKeys.ContainsKey("Report.Ctrl+E+P")) defaultShcorutKeys.Add("Report.Ctrl+E+P", new ShortcutKeysBE(WindowTypes.Report, "ExportPDF", "Ctrl+E+P"));
            if (!defaultShcorutKeys.ContainsKey("Report.Ctrl+E+X")) defaultShcorutKeys.Add("Report.Ctrl+E+X", new ShortcutKeysBE(WindowTypes.Report, "ExportXLS", "Ctrl+E+X"));
            if (!defaultShcorutKeys.ContainsKey("Report.Ctrl+E+O")) defaultShcorutKeys.Add("Report.Ctrl+E+O", new ShortcutKeysBE(WindowTypes.Report, "Outros", "Ctrl+E+O"));
            if (!defaultShcorutKeys.ContainsKey("Report.F2")) defaultShcorutKeys.Add("Report.F2", new ShortcutKeysBE(WindowTypes.Report, "quickfilter", "F2"));
            if (!defaultShcorutKeys.ContainsKey("Report.Ctrl+G+F")) defaultShcorutKeys.Add("Report.Ctrl+G+F", new ShortcutKeysBE(WindowTypes.Report, "ManagerFilters", "Ctrl+G+F"));
            if (!defaultShcorutKeys.ContainsKey("Report.Ctrl+A+F")) defaultShcorutKeys.Add("Report.Ctrl+A+F", new ShortcutKeysBE(WindowTypes.Report, "ApplyFilter", "Ctrl+A+F"));
            if (!defaultShcorutKeys.ContainsKey("Report.F3")) defaultShcorutKeys.Add("Report.F3", new ShortcutKeysBE(WindowTypes.Report, "CleanFilter", "F3"));
            if (!defaultShcorutKeys.ContainsKey("Report.F7")) defaultShcorutKeys.Add("Report.F7", new ShortcutKeysBE(WindowTypes.Report, "SortColumns", "F7"));
            if (!defaultShcorutKeys.ContainsKey("Report.Ctrl+M+V")) defaultShcorutKeys.Add("Report.Ctrl+M+V", new ShortcutKeysBE(WindowTypes.Report, "ManageViews", "Ctrl+M+V"));
            if (!defaultShcorutKeys.ContainsKey("Report.Ctrl+A+V")) defaultShcorutKeys.Add("Report.Ctrl+A+V", new ShortcutKeysBE(WindowTypes.Report, "ApplyView", "Ctrl+A+V"));
            if (!defaultShcorutKeys.ContainsKey("Report.Escape")) defaultShcorutKeys.Add("Report.Escape", new ShortcutKeysBE(WindowTypes.Report, "close", "Escape"));

            if (!defaultShcorutKeys.ContainsKey("Entity.Ctrl+N")) defaultShcorutKeys.Add("Entity.Ctrl+N", new ShortcutKeysBE(WindowTypes.Entity, "new", "Ctrl+N"));
            if (!defaultShcorutKeys.ContainsKey("Entity.Ctrl+S")) defaultShcorutKeys.Add("Entity.Ctrl+S", new ShortcutKeysBE(WindowTypes.Entity, "save", "Ctrl+S"));
            if (!defaultShcorutKeys.ContainsKey("Entity.Ctrl+D")) defaultShcorutKeys.Add("Entity.Ctrl+D", new ShortcutKeysBE(WindowTypes.Entity, "delete", "Ctrl+D"));
            if (!defaultShcorutKeys.ContainsKey("Entity.Escape")) defaultShcorutKeys.Add("Entity.Escape", new ShortcutKeysBE(WindowTypes.Entity, "close", "Escape"));

            if (!defaultShcorutKeys.ContainsKey("CRM.Ctrl+N")) defaultShcorutKeys.Add("CRM.Ctrl+N", new ShortcutKeysBE(WindowTypes.CRM, "new", "Ctrl+N"));
            if (!defaultShcorutKeys.ContainsKey("CRM.Ctrl+S")) defaultShcorutKeys.Add("CRM.Ctrl+S", new ShortcutKeysBE(WindowTypes.CRM, "save", "Ctrl+S"));
            if (!defaultShcorutKeys.ContainsKey("CRM.Ctrl+D")) defaultShcorutKeys.Add("CRM.Ctrl+D", new ShortcutKeysBE(WindowTypes.CRM, "delete", "Ctrl+D"));
            if (!defaultShcorutKeys.ContainsKey("CRM.F2")) defaultShcorutKeys.Add("CRM.F2", new ShortcutKeysBE(WindowTypes.CRM, "quickfilter", "F2"));
            if (!defaultShcorutKeys.ContainsKey("CRM.F3")) defaultShcorutKeys.Add("CRM.F3", new ShortcutKeysBE(WindowTypes.CRM, "CleanFilter", "F3"));
            if (!defaultShcorutKeys.ContainsKey("CRM.Escape")) defaultShcorutKeys.Add("CRM.Escape", new ShortcutKeysBE(WindowTypes.CRM, "close", "Escape"));

            // Sale bindings include bare function keys such as F10; these arrive through the
            // Key.System branch of AddKeyPressed but still produce plain text such as "F10".
            if (!defaultShcorutKeys.ContainsKey("Sale.F5")) defaultShcorutKeys.Add("Sale.F5", new ShortcutKeysBE(WindowTypes.Sale, "cancel", "F5"));
            if (!defaultShcorutKeys.ContainsKey("Sale.F10")) defaultShcorutKeys.Add("Sale.F10", new ShortcutKeysBE(WindowTypes.Sale, "save", "F10"));
            if (!defaultShcorutKeys.ContainsKey("Sale.Ctrl+D")) defaultShcorutKeys.Add("Sale.Ctrl+D", new ShortcutKeysBE(WindowTypes.Sale, "delete", "Ctrl+D"));
            if (!defaultShcorutKeys.ContainsKey("Sale.Ctrl+F3")) defaultShcorutKeys.Add("Sale.Ctrl+F3", new ShortcutKeysBE(WindowTypes.Sale, "saveSuspended", "Ctrl+F3"));
            if (!defaultShcorutKeys.ContainsKey("Sale.Ctrl+F4")) defaultShcorutKeys.Add("Sale.Ctrl+F4", new ShortcutKeysBE(WindowTypes.Sale, "openSuspended", "Ctrl+F4"));
            if (!defaultShcorutKeys.ContainsKey("Sale.Ctrl+P")) defaultShcorutKeys.Add("Sale.Ctrl+P", new ShortcutKeysBE(WindowTypes.Sale, "print", "Ctrl+P"));
            if (!defaultShcorutKeys.ContainsKey("Sale.F4")) defaultShcorutKeys.Add("Sale.F4", new ShortcutKeysBE(WindowTypes.Sale, "preview", "F4"));
            if (!defaultShcorutKeys.ContainsKey("Sale.Ctrl+E")) defaultShcorutKeys.Add("Sale.Ctrl+E", new ShortcutKeysBE(WindowTypes.Sale, "send", "Ctrl+E"));
            if (!defaultShcorutKeys.ContainsKey("Sale.Ctrl+O")) defaultShcorutKeys.Add("Sale.Ctrl+O", new ShortcutKeysBE(WindowTypes.Sale, "origin", "Ctrl+O"));
            if (!defaultShcorutKeys.ContainsKey("Sale.Ctrl+C+D")) defaultShcorutKeys.Add("Sale.Ctrl+C+D", new ShortcutKeysBE(WindowTypes.Sale, "conversion", "Ctrl+C+D"));
            if (!defaultShcorutKeys.ContainsKey("Sale.Ctrl+C+L")) defaultShcorutKeys.Add("Sale.Ctrl+C+L", new ShortcutKeysBE(WindowTypes.Sale, "copy", "Ctrl+C+L"));
            if (!defaultShcorutKeys.ContainsKey("Sale.Ctrl+W")) defaultShcorutKeys.Add("Sale.Ctrl+W", new ShortcutKeysBE(WindowTypes.Sale, "ManagerFilterRules", "Ctrl+W"));
            if (!defaultShcorutKeys.ContainsKey("Sale.Ctrl+O+T")) defaultShcorutKeys.Add("Sale.Ctrl+O+T", new ShortcutKeysBE(WindowTypes.Sale, "SetTabOrder", "Ctrl+O+T"));
            if (!defaultShcorutKeys.ContainsKey("Sale.Ctrl+C+P")) defaultShcorutKeys.Add("Sale.Ctrl+C+P", new ShortcutKeysBE(WindowTypes.Sale, "PanelConfig", "Ctrl+C+P"));
            if (!defaultShcorutKeys.ContainsKey("Sale.Ctrl+I")) defaultShcorutKeys.Add("Sale.Ctrl+I", new ShortcutKeysBE(WindowTypes.Sale, "editItem", "Ctrl+I"));
            if (!defaultShcorutKeys.ContainsKey("Sale.F6")) defaultShcorutKeys.Add("Sale.F6", new ShortcutKeysBE(WindowTypes.Sale, "setDocument", "F6"));
            if (!defaultShcorutKeys.ContainsKey("Sale.F7")) defaultShcorutKeys.Add("Sale.F7", new ShortcutKeysBE(WindowTypes.Sale, "setSeries", "F7"));
            if (!defaultShcorutKeys.ContainsKey("Sale.Ctrl+F1")) defaultShcorutKeys.Add("Sale.Ctrl+F1", new ShortcutKeysBE(WindowTypes.Sale, "setSalesperson", "Ctrl+F1"));
            if (!defaultShcorutKeys.ContainsKey("Sale.F8")) defaultShcorutKeys.Add("Sale.F8", new ShortcutKeysBE(WindowTypes.Sale, "setCustomer", "F8"));
            if (!defaultShcorutKeys.ContainsKey("Sale.Ctrl+F8")) defaultShcorutKeys.Add("Sale.Ctrl+F8", new ShortcutKeysBE(WindowTypes.Sale, "setCustomerNIF", "Ctrl+F8"));
            if (!defaultShcorutKeys.ContainsKey("Sale.F12")) defaultShcorutKeys.Add("Sale.F12", new ShortcutKeysBE(WindowTypes.Sale, "savecredit", "F12"));
            if (!defaultShcorutKeys.ContainsKey("Sale.F9")) defaultShcorutKeys.Add("Sale.F9", new ShortcutKeysBE(WindowTypes.Sale, "showDiscount", "F9"));
            if (!defaultShcorutKeys.ContainsKey("Sale.Ctrl+P+T")) defaultShcorutKeys.Add("Sale.Ctrl+P+T", new ShortcutKeysBE(WindowTypes.Sale, "printTickets", "Ctrl+P+T"));
            if (!defaultShcorutKeys.ContainsKey("Sale.Ctrl+I+Q")) defaultShcorutKeys.Add("Sale.Ctrl+I+Q", new ShortcutKeysBE(WindowTypes.Sale, "numericQuantityValue", "Ctrl+I+Q"));
            if (!defaultShcorutKeys.ContainsKey("Sale.Ctrl+I+P")) defaultShcorutKeys.Add("Sale.Ctrl+I+P", new ShortcutKeysBE(WindowTypes.Sale, "numericPriceValue", "Ctrl+I+P"));
            if (!defaultShcorutKeys.ContainsKey("Sale.Ctrl+D+I")) defaultShcorutKeys.Add("Sale.Ctrl+D+I", new ShortcutKeysBE(WindowTypes.Sale, "showDocInfo", "Ctrl+D+I"));
            if (!defaultShcorutKeys.ContainsKey("Sale.Ctrl+S+T")) defaultShcorutKeys.Add("Sale.Ctrl+S+T", new ShortcutKeysBE(WindowTypes.Sale, "saveTempTicket", "Ctrl+S+T"));
            if (!defaultShcorutKeys.ContainsKey("Sale.Ctrl+R+T")) defaultShcorutKeys.Add("Sale.Ctrl+R+T", new ShortcutKeysBE(WindowTypes.Sale, "getTempTicket", "Ctrl+R+T"));
            if (!defaultShcorutKeys.ContainsKey("Sale.Ctrl+E+R")) defaultShcorutKeys.Add("Sale.Ctrl+E+R", new ShortcutKeysBE(WindowTypes.Sale, "IssueReceipt", "Ctrl+E+R"));
            if (!defaultShcorutKeys.ContainsKey("Sale.Ctrl+D+E")) defaultShcorutKeys.Add("Sale.Ctrl+D+E", new ShortcutKeysBE(WindowTypes.Sale, "loadDocument", "Ctrl+D+E"));
            // Alt-based shortcuts are written with "LeftAlt" because the Key.System branch records
            // SystemKey names, and only the left Alt key produces that text.
            if (!defaultShcorutKeys.ContainsKey("Sale.LeftAlt+D")) defaultShcorutKeys.Add("Sale.LeftAlt+D", new ShortcutKeysBE(WindowTypes.Sale, "deleteDocument", "LeftAlt+D"));
            if (!defaultShcorutKeys.ContainsKey("Sale.LeftAlt+T")) defaultShcorutKeys.Add("Sale.LeftAlt+T", new ShortcutKeysBE(WindowTypes.Sale, "TerminalTotals", "LeftAlt+T"));
            if (!defaultShcorutKeys.ContainsKey("Sale.LeftAlt+I")) defaultShcorutKeys.Add("Sale.LeftAlt+I", new ShortcutKeysBE(WindowTypes.Sale, "importInventoryCount", "LeftAlt+I"));
            if (!defaultShcorutKeys.ContainsKey("Sale.LeftAlt+I+P")) defaultShcorutKeys.Add("Sale.LeftAlt+I+P", new ShortcutKeysBE(WindowTypes.Sale, "importPDT", "LeftAlt+I+P"));
            if (!defaultShcorutKeys.ContainsKey("Sale.LeftAlt+L")) defaultShcorutKeys.Add("Sale.LeftAlt+L", new ShortcutKeysBE(WindowTypes.Sale, "LockUser", "LeftAlt+L"));
            if (!defaultShcorutKeys.ContainsKey("Sale.LeftAlt+S")) defaultShcorutKeys.Add("Sale.LeftAlt+S", new ShortcutKeysBE(WindowTypes.Sale, "showShortcutConfig", "LeftAlt+S"));
            if (!defaultShcorutKeys.ContainsKey("Sale.LeftAlt+B")) defaultShcorutKeys.Add("Sale.LeftAlt+B", new ShortcutKeysBE(WindowTypes.Sale, "showBackoffice", "LeftAlt+B"));
            if (!defaultShcorutKeys.ContainsKey("Sale.LeftAlt+U")) defaultShcorutKeys.Add("Sale.LeftAlt+U", new ShortcutKeysBE(WindowTypes.Sale, "changeUser", "LeftAlt+U"));
            if (!defaultShcorutKeys.ContainsKey("Sale.Ctrl+S+V")) defaultShcorutKeys.Add("Sale.Ctrl+S+V", new ShortcutKeysBE(WindowTypes.Sale, "GetScaleValue", "Ctrl+S+V"));
            if (!defaultShcorutKeys.ContainsKey("Sale.Ctrl+F5")) defaultShcorutKeys.Add("Sale.Ctrl+F5", new ShortcutKeysBE(WindowTypes.Sale, "OpenDrawer", "Ctrl+F5"));
            if (!defaultShcorutKeys.ContainsKey("Sale.Ctrl+A+M")) defaultShcorutKeys.Add("Sale.Ctrl+A+M", new ShortcutKeysBE(WindowTypes.Sale, "manualCheckingAccount", "Ctrl+A+M"));
            if (!defaultShcorutKeys.ContainsKey("Sale.Ctrl+C+M")) defaultShcorutKeys.Add("Sale.Ctrl+C+M", new ShortcutKeysBE(WindowTypes.Sale, "businessAccountLedger", "Ctrl+C+M"));
            if (!defaultShcorutKeys.ContainsKey("Sale.Ctrl+L")) defaultShcorutKeys.Add("Sale.Ctrl+L", new ShortcutKeysBE(WindowTypes.Sale, "profitFunction", "Ctrl+L"));
            if (!defaultShcorutKeys.ContainsKey("Sale.Ctrl+C+O")) defaultShcorutKeys.Add("Sale.Ctrl+C+O", new ShortcutKeysBE(WindowTypes.Sale, "openCashier", "Ctrl+C+O"));
            if (!defaultShcorutKeys.ContainsKey("Sale.Ctrl+C+X")) defaultShcorutKeys.Add("Sale.Ctrl+C+X", new ShortcutKeysBE(WindowTypes.Sale, "closeCashier", "Ctrl+C+X"));
            if (!defaultShcorutKeys.ContainsKey("Sale.Ctrl+M+R")) defaultShcorutKeys.Add("Sale.Ctrl+M+R", new ShortcutKeysBE(WindowTypes.Sale, "configRubyMaxima", "Ctrl+M+R"));
            if (!defaultShcorutKeys.ContainsKey("Sale.Ctrl+A+P")) defaultShcorutKeys.Add("Sale.Ctrl+A+P", new ShortcutKeysBE(WindowTypes.Sale, "attributeSearch", "Ctrl+A+P"));
            if (!defaultShcorutKeys.ContainsKey("Sale.Ctrl+T")) defaultShcorutKeys.Add("Sale.Ctrl+T", new ShortcutKeysBE(WindowTypes.Sale, "setTaxFree", "Ctrl+T"));
            if (!defaultShcorutKeys.ContainsKey("Sale.Ctrl+C+T")) defaultShcorutKeys.Add("Sale.Ctrl+C+T", new ShortcutKeysBE(WindowTypes.Sale, "closeWithTaxFree", "Ctrl+C+T"));
            if (!defaultShcorutKeys.ContainsKey("Sale.Ctrl+M+T")) defaultShcorutKeys.Add("Sale.Ctrl+M+T", new ShortcutKeysBE(WindowTypes.Sale, "tpaMenuRequest", "Ctrl+M+T"));
            if (!defaultShcorutKeys.ContainsKey("Sale.Ctrl+A+T")) defaultShcorutKeys.Add("Sale.Ctrl+A+T", new ShortcutKeysBE(WindowTypes.Sale, "tpaOpenAccountingPeriod", "Ctrl+A+T"));
            if (!defaultShcorutKeys.ContainsKey("Sale.Ctrl+F+T")) defaultShcorutKeys.Add("Sale.Ctrl+F+T", new ShortcutKeysBE(WindowTypes.Sale, "tpaCloseAccountingPeriod", "Ctrl+F+T"));

            if (!defaultShcorutKeys.ContainsKey("Receipt.Ctrl+C+R")) defaultShcorutKeys.Add("Receipt.Ctrl+C+R", new ShortcutKeysBE(WindowTypes.Receipt, "cancel", "Ctrl+C+R"));
            if (!defaultShcorutKeys.ContainsKey("Receipt.F10")) defaultShcorutKeys.Add("Receipt.F10", new ShortcutKeysBE(WindowTypes.Receipt, "save", "F10"));
            if (!defaultShcorutKeys.ContainsKey("Receipt.Ctrl+D")) defaultShcorutKeys.Add("Receipt.Ctrl+D", new ShortcutKeysBE(WindowTypes.Receipt, "delete", "Ctrl+D"));
            if (!defaultShcorutKeys.ContainsKey("Receipt.Ctrl+P")) defaultShcorutKeys.Add("Receipt.Ctrl+P", new ShortcutKeysBE(WindowTypes.Receipt, "print", "Ctrl+P"));
            if (!defaultShcorutKeys.ContainsKey("Receipt.F4")) defaultShcorutKeys.Add("Receipt.F4", new ShortcutKeysBE(WindowTypes.Receipt, "preview", "F4"));
            if (!defaultShcorutKeys.ContainsKey("Receipt.Ctrl+E")) defaultShcorutKeys.Add("Receipt.Ctrl+E", new ShortcutKeysBE(WindowTypes.Receipt, "email", "Ctrl+E"));
            if (!defaultShcorutKeys.ContainsKey("Receipt.F2")) defaultShcorutKeys.Add("Receipt.F2", new ShortcutKeysBE(WindowTypes.Receipt, "quickfilter", "F2"));
            if (!defaultShcorutKeys.ContainsKey("Receipt.F3")) defaultShcorutKeys.Add("Receipt.F3", new ShortcutKeysBE(WindowTypes.Receipt, "CleanFilter", "F3"));

            // The caller receives a new dictionary that no other instance shares.
            return defaultShcorutKeys;
        }

        /// <summary>
        /// Installs the active bindings; until this runs or UpdateDictionaryShortcutKeys is called,
        /// only commands found through CommandBroker.FindCommand can fire.
        /// </summary>
        public void LoadShortcutKeys()
        {
            try
            {
                // Loads a stored dictionary named after the ShortcutKeysBE type, with
                // IniFile.Terminal as the second argument and false as the third.
                myShortcutKeys = ConfigHelper.Load<Dictionary<string, ShortcutKeysBE>>(typeof(ShortcutKeysBE).Name, IniFile.Terminal.ToString(), false);

                // A null result falls back to the defaults, so the active dictionary is never left
                // null by this method.
                if (myShortcutKeys == null)
                    myShortcutKeys = defaultShortcutKeys;
            }
            catch (Exception) 
            { 
                // Any load failure also falls back to the defaults; the fallback is the default
                // dictionary instance itself, not a copy.
                myShortcutKeys = defaultShortcutKeys;
            }
        }
        
        /// <summary>
        /// Reverse lookup by linear scan: returns the shortcut text of the first entry whose
        /// command id and window type both match, or null when none does, including before any
        /// bindings are loaded.
        /// </summary>
        public string GetShortcutKey(WindowTypes windowType, string commandId)
        {
            foreach (var item in myShortcutKeys)
            {
                if (item.Value.ActionKey == commandId && item.Value.Type == windowType)
                    return item.Value.ShortcutKey;
            }

            return null;
        }

        public void UpdateDictionaryShortcutKeys(Dictionary<string, ShortcutKeysBE> shortcutKeys)
        {
            // The JSON round trip builds new dictionary and ShortcutKeysBE objects, so later edits
            // to the caller's dictionary do not change the active bindings.
            myShortcutKeys = JsonConvert.DeserializeObject<Dictionary<string, ShortcutKeysBE>>(JsonConvert.SerializeObject(shortcutKeys));
        }

        /// <summary>
        /// Drops any partly entered chord so the next key-down starts a new combination.
        /// </summary>
        public void ClearPressedKeys()
        {
            _pressedKeys.Clear();
        }
    }
}
