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
    public class ShortcutKeyManager : IShortcutKeyManager
    {
        public static readonly DependencyProperty IgnoreReturnProperty =
            DependencyProperty.RegisterAttached("IgnoreReturn", typeof(bool), typeof(ShortcutKeyManager),
                                                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));

        public static void SetIgnoreReturn(UIElement element, Boolean value)
        {
            element.SetValue(IgnoreReturnProperty, value);
        }

        /// <summary>
        /// Walks up the visual tree, so setting IgnoreReturn on a container covers every element
        /// inside it. A null element counts as ignoring Enter. Reaching the root with no flag set
        /// gives false.
        /// </summary>
        public static Boolean GetIgnoreReturn(UIElement element)
        {
            if (element == null) return true;

            if ((bool)element.GetValue(IgnoreReturnProperty))
                return true;

            var parent = VisualTreeHelper.GetParent(element) as UIElement;
            if (parent == null)
                return false;

            return GetIgnoreReturn(parent);
        }

        Dictionary<string, ShortcutKeysBE> myShortcutKeys = new Dictionary<string, ShortcutKeysBE>();
        Dictionary<string, ShortcutKeysBE> defaultShortcutKeys = new Dictionary<string, ShortcutKeysBE>();

        public ShortcutKeyManager()
        {
            this.defaultShortcutKeys = FillDefaultShortcutKeys();
        }

        public Dictionary<string, ShortcutKeysBE> DefaultShortcutKeys
        {
            get { return defaultShortcutKeys; }
        }

        List<KeyValuePair<char, string>> _pressedKeys = new List<KeyValuePair<char, string>>();

        /// <summary>
        /// Enter without Shift or Ctrl is handled here and never reaches the pressed-key list,
        /// except when the sender does not ignore Enter but the focused element does. In that case
        /// it falls through and "Return" is recorded like any other key.
        /// </summary>
        public void KeyDownShortcut(object sender, KeyEventArgs e)
        {
            bool shiftKey = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);
            bool ctrlKey = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);

            if (e.Key == Key.Return && !(shiftKey || ctrlKey))
            {
                // If the sender or any visual ancestor of it sets IgnoreReturn, Enter is left
                // unhandled so the control can use it, for example to add a new line. It is also
                // not recorded as a shortcut key.
                if (GetIgnoreReturn(sender as UIElement))
                {
                    e.Handled = false;
                    return;
                }
                else if (!GetIgnoreReturn((Keyboard.FocusedElement as UIElement)))
                {
                    RalnoRa.GC.Utils.Utils.FocusNext();
                    e.Handled = true;
                    return;
                }
            }

            AddKeyPressed(e);
        }

        /// <summary>
        /// Records one key of the current combination. The Value string is the name used in the
        /// shortcut tables. The char Key is the enum value cast to char and is only used for
        /// sorting in GetKeysString.
        /// </summary>
        public void AddKeyPressed(KeyEventArgs e)
        {
            string key = "";

            // Left and right Ctrl or Shift are collapsed to one name, so either side matches
            // "Ctrl+..." or "Shift+...".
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
                keyPressed = new KeyValuePair<char, string>(((char)e.Key), key);
            }
            else if (e.Key == Key.System)
            {
                // The sort char is Key.System for every key in this branch, so these keys are
                // ordered only among the rest, not by their real key.
                keyPressed = new KeyValuePair<char, string>((char)(short)e.Key, e.SystemKey.ToString());

                // Only Alt with F1 to F20 is marked handled, which stops further routing of that
                // key. Other Alt combinations keep routing.
                e.Handled = this.IgnoreSystemKey(e.SystemKey);
            }
            else
                keyPressed = new KeyValuePair<char, string>(((char)(short)e.Key), e.Key.ToString());


            // Duplicates are matched by name, so auto-repeat while a key is held, or both Ctrl
            // keys down together, add the key only once.
            foreach (KeyValuePair<char, string> tecla in _pressedKeys)
            {
                if (tecla.Value == keyPressed.Value)
                    return;
            }

            _pressedKeys.Add(keyPressed);
        }

        /// <summary>
        /// Returns true only for F1 to F20.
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
        /// Runs on the first key release after a combination is built. The list is cleared before
        /// the command runs, so the next combination starts empty even if the command opens another
        /// window or throws.
        /// </summary>
        public void KeyUpShortcut(object sender, KeyEventArgs e)
        {
            // Only views that implement IView can trigger shortcuts. Any other sender is ignored,
            // and its pressed keys stay recorded.
            IView currentView = sender as IView;

            if (currentView == null)
                return;

            if (GetKeysString() != "")
            {
                string keysString = GetKeysString();

                if (_pressedKeys.Count > 0)
                    _pressedKeys.Clear();

                // A command registered with the broker for this exact view and key string takes
                // priority over the configured table.
                DelegateCommand<CommandParameter> myCmd = CommandBroker.FindCommand(currentView.ViewId, keysString);

                try
                {
                    if (myCmd != null)
                    {
                        // ExtraData carries the view model, so the command can act on this view's
                        // data.
                        CommandParameter commandParameter = new CommandParameter(keysString) { ExtraData = currentView.ViewModel, CommandId = myCmd.Id };

                        if (myCmd.CanExecute(commandParameter))
                            myCmd.Execute(commandParameter);
                    }
                    else if (myShortcutKeys.ContainsKey(currentView.Type.ToString() + "." + keysString))
                    {
                        // The table maps the key string to an ActionKey. The broker then resolves
                        // that ActionKey to the command for this view.
                        myCmd = CommandBroker.Command(myShortcutKeys[currentView.Type.ToString() + "." + keysString].ActionKey, currentView.ViewId); //Get command writed in keyDictionary

                        if (myCmd != null)
                        {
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
        /// Clears the pressed keys the same way KeyUpShortcut does, but runs no command.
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
        /// Builds the key string that table keys and broker lookups use. Modifiers go first and
        /// other keys follow in enum order. Example: pressing L, D, then Ctrl gives "Ctrl+D+L". No
        /// keys gives "".
        /// </summary>
        public string GetKeysString()
        {
            string keysString = "";

            // Sorting by enum value makes the string independent of press order, so D then L and L
            // then D both give "D+L".
            _pressedKeys.Sort(Compare);

            foreach (KeyValuePair<char, string> tecla in _pressedKeys)
            {
                if (tecla.Value == "Ctrl" || tecla.Value == "Alt" || tecla.Value == "Shift")
                    keysString = keysString.Insert(0, tecla.Value + "+");
                else
                {
                    keysString += tecla.Value.ToString();
                    keysString += "+";
                }
            }

            // Drops the trailing "+" left by the last non-modifier key, or the one left by the
            // first-inserted modifier.
            if (keysString != "")
                keysString = keysString.Remove(keysString.LastIndexOf("+"), 1);

            return keysString;
        }

        /// <summary>
        /// Orders by the char Key, which is the Key enum value, not by the name.
        /// </summary>
        private int Compare(KeyValuePair<char, string> x, KeyValuePair<char, string> y)
        {
            return x.Key.CompareTo(y.Key);
        }

        /// <summary>
        /// Built-in tables for each window type. They are used when no terminal configuration
        /// loads. Keys follow "&lt;WindowTypes name&gt;.&lt;key string&gt;", and the stored
        /// ShortcutKey repeats the key string part.
        /// </summary>
        public Dictionary<string, ShortcutKeysBE> FillDefaultShortcutKeys()
        {
            // The ContainsKey guards keep Add from throwing if the same key is listed twice. Only
            // the first entry for a key is kept.
            Dictionary<string, ShortcutKeysBE> defaultShcorutKeys = new Dictionary<string, ShortcutKeysBE>();

            if (!defaultShcorutKeys.ContainsKey("List.Ctrl+N")) defaultShcorutKeys.Add("List.Ctrl+N", new ShortcutKeysBE(WindowTypes.List, "new", "Ctrl+N"));
            if (!defaultShcorutKeys.ContainsKey("List.Ctrl+E")) defaultShcorutKeys.Add("List.Ctrl+E", new ShortcutKeysBE(WindowTypes.List, "edit", "Ctrl+E"));
            if (!defaultShcorutKeys.ContainsKey("List.Ctrl+D")) defaultShcorutKeys.Add("List.Ctrl+D", new ShortcutKeysBE(WindowTypes.List, "delete", "Ctrl+D"));
            if (!defaultShcorutKeys.ContainsKey("List.Ctrl+D+L")) defaultShcorutKeys.Add("List.Ctrl+D+L", new ShortcutKeysBE(WindowTypes.List, "DesignLayout", "Ctrl+D+L"));
            if (!defaultShcorutKeys.ContainsKey("List.Ctrl+P")) defaultShcorutKeys.Add("List.Ctrl+P", new ShortcutKeysBE(WindowTypes.List, "PrintLayout", "Ctrl+P"));
            if (!defaultShcorutKeys.ContainsKey("List.F4")) defaultShcorutKeys.Add("List.F4", new ShortcutKeysBE(WindowTypes.List, "PreviewLayout", "F4"));
            if (!defaultShcorutKeys.ContainsKey("List.Ctrl+E+P")) defaultShcorutKeys.Add("List.Ctrl+E+P", new ShortcutKeysBE(WindowTypes.List, "ExportPDF", "Ctrl+E+P"));
            if (!defaultShcorutKeys.ContainsKey("List.Ctrl+E+X")) defaultShcorutKeys.Add("List.Ctrl+E+X", new ShortcutKeysBE(WindowTypes.List, "ExportXLS", "Ctrl+E+X"));
            if (!defaultShcorutKeys.ContainsKey("List.Ctrl+E+O")) defaultShcorutKeys.Add("List.Ctrl+E+O", new ShortcutKeysBE(WindowTypes.List, "Outros", "Ctrl+E+O"));
            if (!defaultShcorutKeys.ContainsKey("List.F2")) defaultShcorutKeys.Add("List.F2", new ShortcutKeysBE(WindowTypes.List, "quickfilter", "F2"));
            if (!defaultShcorutKeys.ContainsKey("List.Ctrl+F+G")) defaultShcorutKeys.Add("List.Ctrl+F+G", new ShortcutKeysBE(WindowTypes.List, "ManagerFilters", "Ctrl+F+G"));
            if (!defaultShcorutKeys.ContainsKey("List.Ctrl+A+F")) defaultShcorutKeys.Add("List.Ctrl+A+F", new ShortcutKeysBE(WindowTypes.List, "ApplyFilter", "Ctrl+A+F"));
            if (!defaultShcorutKeys.ContainsKey("List.F3")) defaultShcorutKeys.Add("List.F3", new ShortcutKeysBE(WindowTypes.List, "CleanFilter", "F3"));
            if (!defaultShcorutKeys.ContainsKey("List.F7")) defaultShcorutKeys.Add("List.F7", new ShortcutKeysBE(WindowTypes.List, "SortColumns", "F7"));
            if (!defaultShcorutKeys.ContainsKey("List.Ctrl+M+V")) defaultShcorutKeys.Add("List.Ctrl+M+V", new ShortcutKeysBE(WindowTypes.List, "ManageViews", "Ctrl+M+V"));
            if (!defaultShcorutKeys.ContainsKey("List.Ctrl+A+V")) defaultShcorutKeys.Add("List.Ctrl+A+V", new ShortcutKeysBE(WindowTypes.List, "ApplyView", "Ctrl+A+V"));
            // Escape has no modifier, so it arrives as a plain key named "Escape".
            if (!defaultShcorutKeys.ContainsKey("List.Escape")) defaultShcorutKeys.Add("List.Escape", new ShortcutKeysBE(WindowTypes.List, "close", "Escape"));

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

            if (!defaultShcorutKeys.ContainsKey("Details.Ctrl+N")) defaultShcorutKeys.Add("Details.Ctrl+N", new ShortcutKeysBE(WindowTypes.Details, "new", "Ctrl+N"));
            if (!defaultShcorutKeys.ContainsKey("Details.Ctrl+S")) defaultShcorutKeys.Add("Details.Ctrl+S", new ShortcutKeysBE(WindowTypes.Details, "save", "Ctrl+S"));
            if (!defaultShcorutKeys.ContainsKey("Details.Ctrl+D")) defaultShcorutKeys.Add("Details.Ctrl+D", new ShortcutKeysBE(WindowTypes.Details, "delete", "Ctrl+D"));
            if (!defaultShcorutKeys.ContainsKey("Details.Escape")) defaultShcorutKeys.Add("Details.Escape", new ShortcutKeysBE(WindowTypes.Details, "close", "Escape"));

            if (!defaultShcorutKeys.ContainsKey("Grid.Ctrl+N")) defaultShcorutKeys.Add("Grid.Ctrl+N", new ShortcutKeysBE(WindowTypes.Grid, "new", "Ctrl+N"));
            if (!defaultShcorutKeys.ContainsKey("Grid.Ctrl+S")) defaultShcorutKeys.Add("Grid.Ctrl+S", new ShortcutKeysBE(WindowTypes.Grid, "save", "Ctrl+S"));
            if (!defaultShcorutKeys.ContainsKey("Grid.Ctrl+D")) defaultShcorutKeys.Add("Grid.Ctrl+D", new ShortcutKeysBE(WindowTypes.Grid, "delete", "Ctrl+D"));
            if (!defaultShcorutKeys.ContainsKey("Grid.F2")) defaultShcorutKeys.Add("Grid.F2", new ShortcutKeysBE(WindowTypes.Grid, "quickfilter", "F2"));
            if (!defaultShcorutKeys.ContainsKey("Grid.F3")) defaultShcorutKeys.Add("Grid.F3", new ShortcutKeysBE(WindowTypes.Grid, "CleanFilter", "F3"));
            if (!defaultShcorutKeys.ContainsKey("Grid.Escape")) defaultShcorutKeys.Add("Grid.Escape", new ShortcutKeysBE(WindowTypes.Grid, "close", "Escape"));

            if (!defaultShcorutKeys.ContainsKey("Document.F5")) defaultShcorutKeys.Add("Document.F5", new ShortcutKeysBE(WindowTypes.Document, "cancel", "F5"));
            if (!defaultShcorutKeys.ContainsKey("Document.F10")) defaultShcorutKeys.Add("Document.F10", new ShortcutKeysBE(WindowTypes.Document, "save", "F10"));
            if (!defaultShcorutKeys.ContainsKey("Document.Ctrl+D")) defaultShcorutKeys.Add("Document.Ctrl+D", new ShortcutKeysBE(WindowTypes.Document, "delete", "Ctrl+D"));
            if (!defaultShcorutKeys.ContainsKey("Document.Ctrl+F3")) defaultShcorutKeys.Add("Document.Ctrl+F3", new ShortcutKeysBE(WindowTypes.Document, "saveSuspended", "Ctrl+F3"));
            if (!defaultShcorutKeys.ContainsKey("Document.Ctrl+F4")) defaultShcorutKeys.Add("Document.Ctrl+F4", new ShortcutKeysBE(WindowTypes.Document, "openSuspended", "Ctrl+F4"));
            if (!defaultShcorutKeys.ContainsKey("Document.Ctrl+P")) defaultShcorutKeys.Add("Document.Ctrl+P", new ShortcutKeysBE(WindowTypes.Document, "print", "Ctrl+P"));
            if (!defaultShcorutKeys.ContainsKey("Document.F4")) defaultShcorutKeys.Add("Document.F4", new ShortcutKeysBE(WindowTypes.Document, "preview", "F4"));
            if (!defaultShcorutKeys.ContainsKey("Document.Ctrl+E")) defaultShcorutKeys.Add("Document.Ctrl+E", new ShortcutKeysBE(WindowTypes.Document, "send", "Ctrl+E"));
            if (!defaultShcorutKeys.ContainsKey("Document.Ctrl+O")) defaultShcorutKeys.Add("Document.Ctrl+O", new ShortcutKeysBE(WindowTypes.Document, "origin", "Ctrl+O"));
            if (!defaultShcorutKeys.ContainsKey("Document.Ctrl+C+D")) defaultShcorutKeys.Add("Document.Ctrl+C+D", new ShortcutKeysBE(WindowTypes.Document, "conversion", "Ctrl+C+D"));
            if (!defaultShcorutKeys.ContainsKey("Document.Ctrl+C+L")) defaultShcorutKeys.Add("Document.Ctrl+C+L", new ShortcutKeysBE(WindowTypes.Document, "copy", "Ctrl+C+L"));
            if (!defaultShcorutKeys.ContainsKey("Document.Ctrl+W")) defaultShcorutKeys.Add("Document.Ctrl+W", new ShortcutKeysBE(WindowTypes.Document, "ManagerFilterRules", "Ctrl+W"));
            if (!defaultShcorutKeys.ContainsKey("Document.Ctrl+O+T")) defaultShcorutKeys.Add("Document.Ctrl+O+T", new ShortcutKeysBE(WindowTypes.Document, "SetTabOrder", "Ctrl+O+T"));
            if (!defaultShcorutKeys.ContainsKey("Document.Ctrl+C+P")) defaultShcorutKeys.Add("Document.Ctrl+C+P", new ShortcutKeysBE(WindowTypes.Document, "PanelConfig", "Ctrl+C+P"));
            if (!defaultShcorutKeys.ContainsKey("Document.Ctrl+I")) defaultShcorutKeys.Add("Document.Ctrl+I", new ShortcutKeysBE(WindowTypes.Document, "editItem", "Ctrl+I"));
            if (!defaultShcorutKeys.ContainsKey("Document.F6")) defaultShcorutKeys.Add("Document.F6", new ShortcutKeysBE(WindowTypes.Document, "setDocument", "F6"));
            if (!defaultShcorutKeys.ContainsKey("Document.F7")) defaultShcorutKeys.Add("Document.F7", new ShortcutKeysBE(WindowTypes.Document, "setSeries", "F7"));
            if (!defaultShcorutKeys.ContainsKey("Document.Ctrl+F1")) defaultShcorutKeys.Add("Document.Ctrl+F1", new ShortcutKeysBE(WindowTypes.Document, "setSalesperson", "Ctrl+F1"));
            if (!defaultShcorutKeys.ContainsKey("Document.F8")) defaultShcorutKeys.Add("Document.F8", new ShortcutKeysBE(WindowTypes.Document, "setCustomer", "F8"));
            if (!defaultShcorutKeys.ContainsKey("Document.Ctrl+F8")) defaultShcorutKeys.Add("Document.Ctrl+F8", new ShortcutKeysBE(WindowTypes.Document, "setCustomerNIF", "Ctrl+F8"));
            if (!defaultShcorutKeys.ContainsKey("Document.F12")) defaultShcorutKeys.Add("Document.F12", new ShortcutKeysBE(WindowTypes.Document, "savecredit", "F12"));
            if (!defaultShcorutKeys.ContainsKey("Document.F9")) defaultShcorutKeys.Add("Document.F9", new ShortcutKeysBE(WindowTypes.Document, "showDiscount", "F9"));
            if (!defaultShcorutKeys.ContainsKey("Document.Ctrl+P+T")) defaultShcorutKeys.Add("Document.Ctrl+P+T", new ShortcutKeysBE(WindowTypes.Document, "printTickets", "Ctrl+P+T"));
            if (!defaultShcorutKeys.ContainsKey("Document.Ctrl+I+Q")) defaultShcorutKeys.Add("Document.Ctrl+I+Q", new ShortcutKeysBE(WindowTypes.Document, "numericQuantityValue", "Ctrl+I+Q"));
            if (!defaultShcorutKeys.ContainsKey("Document.Ctrl+I+P")) defaultShcorutKeys.Add("Document.Ctrl+I+P", new ShortcutKeysBE(WindowTypes.Document, "numericPriceValue", "Ctrl+I+P"));
            if (!defaultShcorutKeys.ContainsKey("Document.Ctrl+D+I")) defaultShcorutKeys.Add("Document.Ctrl+D+I", new ShortcutKeysBE(WindowTypes.Document, "showDocInfo", "Ctrl+D+I"));
            if (!defaultShcorutKeys.ContainsKey("Document.Ctrl+S+T")) defaultShcorutKeys.Add("Document.Ctrl+S+T", new ShortcutKeysBE(WindowTypes.Document, "saveTempTicket", "Ctrl+S+T"));
            if (!defaultShcorutKeys.ContainsKey("Document.Ctrl+R+T")) defaultShcorutKeys.Add("Document.Ctrl+R+T", new ShortcutKeysBE(WindowTypes.Document, "getTempTicket", "Ctrl+R+T"));
            if (!defaultShcorutKeys.ContainsKey("Document.Ctrl+E+R")) defaultShcorutKeys.Add("Document.Ctrl+E+R", new ShortcutKeysBE(WindowTypes.Document, "IssueReceipt", "Ctrl+E+R"));
            if (!defaultShcorutKeys.ContainsKey("Document.Ctrl+D+E")) defaultShcorutKeys.Add("Document.Ctrl+D+E", new ShortcutKeysBE(WindowTypes.Document, "loadDocument", "Ctrl+D+E"));
            // These keys match only when Alt is pressed before the letter, since the Alt press is
            // what records "LeftAlt".
            if (!defaultShcorutKeys.ContainsKey("Document.LeftAlt+D")) defaultShcorutKeys.Add("Document.LeftAlt+D", new ShortcutKeysBE(WindowTypes.Document, "deleteDocument", "LeftAlt+D"));
            if (!defaultShcorutKeys.ContainsKey("Document.LeftAlt+T")) defaultShcorutKeys.Add("Document.LeftAlt+T", new ShortcutKeysBE(WindowTypes.Document, "TerminalTotals", "LeftAlt+T"));
            if (!defaultShcorutKeys.ContainsKey("Document.LeftAlt+I")) defaultShcorutKeys.Add("Document.LeftAlt+I", new ShortcutKeysBE(WindowTypes.Document, "importInventoryCount", "LeftAlt+I"));
            if (!defaultShcorutKeys.ContainsKey("Document.LeftAlt+I+P")) defaultShcorutKeys.Add("Document.LeftAlt+I+P", new ShortcutKeysBE(WindowTypes.Document, "importPDT", "LeftAlt+I+P"));
            if (!defaultShcorutKeys.ContainsKey("Document.LeftAlt+L")) defaultShcorutKeys.Add("Document.LeftAlt+L", new ShortcutKeysBE(WindowTypes.Document, "LockUser", "LeftAlt+L"));
            if (!defaultShcorutKeys.ContainsKey("Document.LeftAlt+S")) defaultShcorutKeys.Add("Document.LeftAlt+S", new ShortcutKeysBE(WindowTypes.Document, "showShortcutConfig", "LeftAlt+S"));
            if (!defaultShcorutKeys.ContainsKey("Document.LeftAlt+B")) defaultShcorutKeys.Add("Document.LeftAlt+B", new ShortcutKeysBE(WindowTypes.Document, "showBackoffice", "LeftAlt+B"));
            if (!defaultShcorutKeys.ContainsKey("Document.LeftAlt+U")) defaultShcorutKeys.Add("Document.LeftAlt+U", new ShortcutKeysBE(WindowTypes.Document, "changeUser", "LeftAlt+U"));
            if (!defaultShcorutKeys.ContainsKey("Document.Ctrl+S+V")) defaultShcorutKeys.Add("Document.Ctrl+S+V", new ShortcutKeysBE(WindowTypes.Document, "GetScaleValue", "Ctrl+S+V"));
            if (!defaultShcorutKeys.ContainsKey("Document.Ctrl+F5")) defaultShcorutKeys.Add("Document.Ctrl+F5", new ShortcutKeysBE(WindowTypes.Document, "OpenDrawer", "Ctrl+F5"));
            if (!defaultShcorutKeys.ContainsKey("Document.Ctrl+A+M")) defaultShcorutKeys.Add("Document.Ctrl+A+M", new ShortcutKeysBE(WindowTypes.Document, "manualCheckingAccount", "Ctrl+A+M"));
            if (!defaultShcorutKeys.ContainsKey("Document.Ctrl+C+M")) defaultShcorutKeys.Add("Document.Ctrl+C+M", new ShortcutKeysBE(WindowTypes.Document, "businessAccountLedger", "Ctrl+C+M"));
            if (!defaultShcorutKeys.ContainsKey("Document.Ctrl+L")) defaultShcorutKeys.Add("Document.Ctrl+L", new ShortcutKeysBE(WindowTypes.Document, "profitFunction", "Ctrl+L"));
            if (!defaultShcorutKeys.ContainsKey("Document.Ctrl+C+O")) defaultShcorutKeys.Add("Document.Ctrl+C+O", new ShortcutKeysBE(WindowTypes.Document, "openCashier", "Ctrl+C+O"));
            if (!defaultShcorutKeys.ContainsKey("Document.Ctrl+C+X")) defaultShcorutKeys.Add("Document.Ctrl+C+X", new ShortcutKeysBE(WindowTypes.Document, "closeCashier", "Ctrl+C+X"));
            if (!defaultShcorutKeys.ContainsKey("Document.Ctrl+M+R")) defaultShcorutKeys.Add("Document.Ctrl+M+R", new ShortcutKeysBE(WindowTypes.Document, "configRubyMaxima", "Ctrl+M+R"));
            if (!defaultShcorutKeys.ContainsKey("Document.Ctrl+A+P")) defaultShcorutKeys.Add("Document.Ctrl+A+P", new ShortcutKeysBE(WindowTypes.Document, "attributeSearch", "Ctrl+A+P"));
            if (!defaultShcorutKeys.ContainsKey("Document.Ctrl+T")) defaultShcorutKeys.Add("Document.Ctrl+T", new ShortcutKeysBE(WindowTypes.Document, "setTaxFree", "Ctrl+T"));
            if (!defaultShcorutKeys.ContainsKey("Document.Ctrl+C+T")) defaultShcorutKeys.Add("Document.Ctrl+C+T", new ShortcutKeysBE(WindowTypes.Document, "closeWithTaxFree", "Ctrl+C+T"));
            if (!defaultShcorutKeys.ContainsKey("Document.Ctrl+M+T")) defaultShcorutKeys.Add("Document.Ctrl+M+T", new ShortcutKeysBE(WindowTypes.Document, "tpaMenuRequest", "Ctrl+M+T"));
            if (!defaultShcorutKeys.ContainsKey("Document.Ctrl+A+T")) defaultShcorutKeys.Add("Document.Ctrl+A+T", new ShortcutKeysBE(WindowTypes.Document, "tpaOpenAccountingPeriod", "Ctrl+A+T"));
            if (!defaultShcorutKeys.ContainsKey("Document.Ctrl+F+T")) defaultShcorutKeys.Add("Document.Ctrl+F+T", new ShortcutKeysBE(WindowTypes.Document, "tpaCloseAccountingPeriod", "Ctrl+F+T"));

            if (!defaultShcorutKeys.ContainsKey("Payment.Ctrl+C+R")) defaultShcorutKeys.Add("Payment.Ctrl+C+R", new ShortcutKeysBE(WindowTypes.Payment, "cancel", "Ctrl+C+R"));
            if (!defaultShcorutKeys.ContainsKey("Payment.F10")) defaultShcorutKeys.Add("Payment.F10", new ShortcutKeysBE(WindowTypes.Payment, "save", "F10"));
            if (!defaultShcorutKeys.ContainsKey("Payment.Ctrl+D")) defaultShcorutKeys.Add("Payment.Ctrl+D", new ShortcutKeysBE(WindowTypes.Payment, "delete", "Ctrl+D"));
            if (!defaultShcorutKeys.ContainsKey("Payment.Ctrl+P")) defaultShcorutKeys.Add("Payment.Ctrl+P", new ShortcutKeysBE(WindowTypes.Payment, "print", "Ctrl+P"));
            if (!defaultShcorutKeys.ContainsKey("Payment.F4")) defaultShcorutKeys.Add("Payment.F4", new ShortcutKeysBE(WindowTypes.Payment, "preview", "F4"));
            if (!defaultShcorutKeys.ContainsKey("Payment.Ctrl+E")) defaultShcorutKeys.Add("Payment.Ctrl+E", new ShortcutKeysBE(WindowTypes.Payment, "email", "Ctrl+E"));
            if (!defaultShcorutKeys.ContainsKey("Payment.F2")) defaultShcorutKeys.Add("Payment.F2", new ShortcutKeysBE(WindowTypes.Payment, "quickfilter", "F2"));
            if (!defaultShcorutKeys.ContainsKey("Payment.F3")) defaultShcorutKeys.Add("Payment.F3", new ShortcutKeysBE(WindowTypes.Payment, "CleanFilter", "F3"));

            return defaultShcorutKeys;
        }

        /// <summary>
        /// Until this runs, the active table is empty and only broker commands fire on KeyUp.
        /// </summary>
        public void LoadShortcutKeys()
        {
            try
            {
                // Reads the terminal-level setting named after ShortcutKeysBE.
                myShortcutKeys = ConfigHelper.Load<Dictionary<string, ShortcutKeysBE>>(typeof(ShortcutKeysBE).Name, IniFile.Terminal.ToString(), false);

                // A missing or unreadable setting falls back to the defaults. The active table is
                // then the same dictionary instance as DefaultShortcutKeys.
                if (myShortcutKeys == null)
                    myShortcutKeys = defaultShortcutKeys;
            }
            catch (Exception) 
            { 
                myShortcutKeys = defaultShortcutKeys;
            }
        }
        
        /// <summary>
        /// Looks up which key string runs commandId in a window type. The search is linear and
        /// returns the first match. Returns null when nothing matches or before LoadShortcutKeys.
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

        /// <summary>
        /// Replaces the active table with a copy of the given one.
        /// </summary>
        public void UpdateDictionaryShortcutKeys(Dictionary<string, ShortcutKeysBE> shortcutKeys)
        {
            myShortcutKeys.Clear();
            // The JSON round trip builds new dictionary and ShortcutKeysBE objects, so later edits
            // to the caller's dictionary do not change the active shortcuts.
            myShortcutKeys = JsonConvert.DeserializeObject<Dictionary<string, ShortcutKeysBE>>(JsonConvert.SerializeObject(shortcutKeys));
        }

        /// <summary>
        /// Lets callers drop a half-built combination, for example when focus leaves a view before
        /// any key is released.
        /// </summary>
        public void ClearPressedKeys()
        {
            _pressedKeys.Clear();
        }
    }
}
