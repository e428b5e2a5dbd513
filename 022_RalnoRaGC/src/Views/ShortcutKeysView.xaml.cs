/*
 * Lets the user view and edit the keyboard shortcuts of one terminal, keyed in a dictionary as
 * "windowType.keyLabel", and save them to a JSON setting for that terminal or copy them to others.
 * The constructor loads the terminal's saved shortcuts, or a copy of the defaults from
 * ShortcutKeyManager, into the view model. A capture mode, started by the read-keys button, lets
 * Window_KeyDown collect the keys held down, and PrintKeys turns them into a label such as
 * "Ctrl+A". Confirming checks that label against the dictionary before the view model stores it.
 * OK saves, refreshes the live global shortcuts when the edited terminal is the local one, and
 * marks the request as handled.
 */
using DevExpress.Xpf.Core;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.IO;
using System.Collections.Generic;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Utils;
using RalnoRa.GC.Core.Utils;
using RalnoRa.Entities;
using static RalnoRa.Utils.Localization;
using Key = System.Windows.Input.Key;
using RalnoRa.Utils;
using System.Configuration;
using System.Reflection;
using RalnoRa.Framework;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for ShortcutKeysView.xaml
    /// </summary>
    public partial class ShortcutKeysView : DXWindow
    {
        /// <summary>
        /// View model bound as DataContext; it holds the shortcut dictionary, the selected window
        /// type and operation, and the current label.
        /// </summary>
        private ShortcutKeysViewModel _viewModel = new ShortcutKeysViewModel();
        /// <summary>
        /// Request that opened the window; TerminalId chooses which terminal's settings are loaded
        /// and saved, and Handled is set only after a successful save through OK.
        /// </summary>
        private RequestShortcutKeysEventArgs _e;
        private ShortcutKeyManager _manager = new ShortcutKeyManager();
        /// <summary>
        /// Default shortcuts, used to fill an empty configuration and to restore single or all
        /// entries.
        /// </summary>
        private Dictionary<string, ShortcutKeysBE> predefinedShortKeys;
        /// <summary>
        /// Keys currently held during capture: the char is the numeric Key value, used only to
        /// sort, and the string is the name shown in the label.
        /// </summary>
        List<KeyValuePair<char, string>> _pressedKeys = new List<KeyValuePair<char, string>>();
        private bool _isModePOS;
        public ShortcutKeysView(RequestShortcutKeysEventArgs e, bool isModePOS = false)
        {
            new DXToolWindow(this, new DXToolWindowStyle { IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/windows-key.png", IconPathType = UriKind.Absolute });
            InitializeComponent();
            // _e and predefinedShortKeys must be set before LoadSettings, which reads TerminalId
            // and falls back to the defaults.
            _e = e;
            DataContext = _viewModel;
            predefinedShortKeys = _manager.DefaultShortcutKeys;
            LoadSettings();
            _isModePOS = isModePOS;

            VerifySpyPlugin();

            // The application-wide shortcut handler also previews keys typed in this window.
            PreviewKeyDown += App.ShortcutKeyManager.KeyDownShortcut;

            this.Loaded += ShortcutKeysView_Loaded;
        }
        private void ShortcutKeysView_Loaded(object sender, RoutedEventArgs e)
        {
            if (_isModePOS)
            {
                // In POS mode the window type list is fixed to its fifth entry and cannot be
                // changed, and shortcuts cannot be copied to other terminals.
                listBoxWindowType.SelectedIndex = 4;
                listBoxWindowType.IsEnabled = false;
                assignAnotherTerminalButton.Visibility = Visibility.Hidden;
            }
        }
        private void VerifySpyPlugin()
        {
            // Reads the "Spy Enable" flag from the executing assembly's config; a missing key or a
            // value that is not a valid boolean leaves the flag false.
            System.Configuration.Configuration config = ConfigurationManager.OpenExeConfiguration(Assembly.GetExecutingAssembly().Location);
            Boolean enable = false;
            try
            {
                if (config.AppSettings.Settings.AllKeys.Contains("Spy Enable"))
                {
                    enable = Convert.ToBoolean(config.AppSettings.Settings["Spy Enable"].Value);
                }
            }
            catch
            {
                enable = false;
            }

            if (enable)
            {
                // Relative path, so the plugin is looked for under the process's current
                // directory.
                string path = String.Format("plugins{0}RalnoRa.Localize.Custom.dll", Path.DirectorySeparatorChar);

                if (File.Exists(path))
                {
                    // Right-clicks in this window are forwarded to the main window view model's
                    // SpyEvent.
                    this.MouseRightButtonDown += (o, e) => { ((MainWindowViewModel)App.Current.MainWindow.DataContext).SpyEvent.MouseDown(); };
                }
            }
        }
        private void btOk_Click(object sender, RoutedEventArgs e)
        {
            MessageResult result = MessageResult.None;

            if (SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation)
            {
                result = MessageDispatcher.Show(RalnoRa.Utils.Localization.Language.Translate(35541), RalnoRa.Utils.Localization.Language.Translate(35542), MessageButton.YesNo, MessageImage.Question);
            }

            // Saves when the user answered Yes, or at once when the preference asks for no
            // confirmation; a No leaves the window open.
            if (result == MessageResult.Yes || (!SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation))
            {
                // A failed save has already shown its message; returning keeps the window open
                // with the edits.
                if (!SaveSettings())
                {
                    return;
                }
                _e.Handled = true;
                this.Close();
            }
        }
        private void btCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        private void listBoxWindowType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Moving to index 1 and back to 0 always raises a selection change, even when index 0
            // was already selected, so the operation panel is refreshed for the new window type.
            listBoxOperations.SelectedIndex = 1;
            listBoxOperations.SelectedIndex = 0;
        }
        private void listBoxOperations_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Key, combination and confirm panels only appear for an operation that has a key;
            // leaving an operation also leaves capture mode by re-enabling the read-keys button.
            if (_viewModel.SelectedOperation.Key != null)
            {
                gridCombination.Visibility = Visibility.Visible;
                gridKey.Visibility = Visibility.Visible;
            }
            else
            {
                gridCombination.Visibility = Visibility.Hidden;
                gridKey.Visibility = Visibility.Hidden;
            }

            gridConfirm.Visibility = Visibility.Hidden;

            activateReadKeys.IsEnabled = true;

            _viewModel.SetSelectedShortcutKey();

            // An empty label means the operation has no shortcut, so delete is hidden and the
            // button offers to assign rather than change.
            if (_viewModel.ShortcutLabel != "")
            {
                activateReadKeys.Content = RalnoRa.Utils.Localization.Language.Translate(35543);
                deleteShortcutKeyButton.Visibility = Visibility.Visible;
                defaultShortcutKeyButton.Visibility = Visibility.Visible;
            }
            else
            {
                activateReadKeys.Content = RalnoRa.Utils.Localization.Language.Translate(35544);
                deleteShortcutKeyButton.Visibility = Visibility.Hidden;
                defaultShortcutKeyButton.Visibility = Visibility.Visible;
            }

        }
        private void activateReadKeys_Click(object sender, RoutedEventArgs e)
        {
            // Disabling this button is the flag that puts Window_KeyDown into capture mode until a
            // confirm or a new operation selection re-enables it.
            activateReadKeys.IsEnabled = false;
            activateReadKeys.Content = RalnoRa.Utils.Localization.Language.Translate(35545);
            gridConfirm.Visibility = Visibility.Visible;
            deleteShortcutKeyButton.Visibility = Visibility.Hidden;
            defaultShortcutKeyButton.Visibility = Visibility.Hidden;
        }
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {

            // Left and right variants of Ctrl, Shift and the Ctrl/Alt keys are folded to one name
            // so either side gives the same label.
            if (!activateReadKeys.IsEnabled) //Si activateRead est false -> il appuie sur le bouton permettant la création de combinaison de touches
            {
                string s = "";

                if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl || e.Key == Key.RightAlt || e.Key == Key.LeftAlt || e.Key == Key.LeftShift || e.Key == Key.RightShift)
                {
                    if (e.Key.ToString().Contains("Ctrl"))
                    {
                        s = "Ctrl";
                    }
                    else if (e.Key.ToString().Contains("Alt"))
                    {
                        s = "Alt";
                    }
                    else if (e.Key.ToString().Contains("Shift"))
                    {
                        s = "Shift";
                    }
                }


                KeyValuePair<char, string> keyPressed;
                if (s != "")
                {
                    keyPressed = new KeyValuePair<char, string>((char)e.Key, s);
                }
                else if (e.Key == Key.System)
                {
                    keyPressed = new KeyValuePair<char, string>((char)e.Key, e.SystemKey.ToString());
                    // Alt with F1 to F20 is marked handled so the window does not act on it, for
                    // example Alt+F4 closing it.
                    e.Handled = IgnoreSystemKey(e.SystemKey);
                }
                else
                {
                    keyPressed = new KeyValuePair<char, string>((char)e.Key, e.Key.ToString());
                }

                // Auto-repeat and left/right duplicates produce the same name; they are dropped so
                // the label does not repeat a key.
                foreach (KeyValuePair<char, string> key in _pressedKeys)
                {
                    if (key.Value == keyPressed.Value)
                    {
                        return;
                    }
                }

                _pressedKeys.Add(keyPressed);

                // The label is rebuilt on each new key, so it grows as keys are added to the
                // chord.
                PrintKeys();

                // Captured keys are consumed so they do not also act as shortcuts inside the
                // window.
                e.Handled = true;
            }
        }
        /// <summary>
        /// Returns true only for F1 through F20; every other key gives false.
        /// </summary>
        private Boolean IgnoreSystemKey(Key systemKey)
        {
            if (systemKey == Key.F1)
            {
                return true;
            }
            else if (systemKey == Key.F2)
            {
                return true;
            }
            else if (systemKey == Key.F3)
            {
                return true;
            }
            else if (systemKey == Key.F4)
            {
                return true;
            }
            else if (systemKey == Key.F5)
            {
                return true;
            }
            else if (systemKey == Key.F6)
            {
                return true;
            }
            else if (systemKey == Key.F7)
            {
                return true;
            }
            else if (systemKey == Key.F8)
            {
                return true;
            }
            else if (systemKey == Key.F9)
            {
                return true;
            }
            else if (systemKey == Key.F10)
            {
                return true;
            }
            else if (systemKey == Key.F11)
            {
                return true;
            }
            else if (systemKey == Key.F12)
            {
                return true;
            }
            else if (systemKey == Key.F13)
            {
                return true;
            }
            else if (systemKey == Key.F14)
            {
                return true;
            }
            else if (systemKey == Key.F15)
            {
                return true;
            }
            else if (systemKey == Key.F16)
            {
                return true;
            }
            else if (systemKey == Key.F17)
            {
                return true;
            }
            else if (systemKey == Key.F18)
            {
                return true;
            }
            else if (systemKey == Key.F19)
            {
                return true;
            }
            else if (systemKey == Key.F20)
            {
                return true;
            }
            else
            {
                return false;
            }

        }
        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            // Releasing any key ends the chord; the label already shown stays in the view model
            // until the next key press.
            if (_pressedKeys.Count > 0)
            {
                _pressedKeys.Clear();
            }
        }
        private void confirmKeyButton_Click(object sender, RoutedEventArgs e)
        {

            // Accepted when the label is free, or already bound to the same action as the selected
            // operation.
            if (VerifyNotExist(true))
            {
                gridConfirm.Visibility = Visibility.Hidden;
                activateReadKeys.IsEnabled = true;
                activateReadKeys.Content = RalnoRa.Utils.Localization.Language.Translate(35543);
                _viewModel.NewShortcutKey();
                if (_viewModel.ShortcutLabel != "")
                {
                    deleteShortcutKeyButton.Visibility = Visibility.Visible;
                    defaultShortcutKeyButton.Visibility = Visibility.Visible;
                }

            }
            else
            {
                // The label is bound to another action; its action name is shown in the warning
                // and nothing is stored.
                string Operation = SearchFunctionShortcutKey(_viewModel.SelectedWindowType.ToString() + "." + _viewModel.ShortcutLabel);
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, RalnoRa.Utils.Localization.Language.Translate(35546), RalnoRa.Utils.Localization.Language.Translate(35547, new string[] { Operation }));
            }

        }
        /// <summary>
        /// Vérifie si la touche que l'utilisateur désire assigner est déjà assignée.
        /// </summary>
        /// <param name="verifyCurrent"> True si doit vérifier s'il s'agit de la même opération similaire, False</param>
        /// <returns></returns>
        private Boolean VerifyNotExist(Boolean verifyCurrent)
        {
            // The lookup key joins the selected window type and the label, so the same chord may
            // be bound once per window type.
            if (_viewModel.DictionaryShortcutKeys.ContainsKey(_viewModel.SelectedWindowType.ToString() + "." + _viewModel.ShortcutLabel))
            {
                if (verifyCurrent)
                {
                    var result = SearchFunctionShortcutKey(_viewModel.SelectedWindowType.ToString() + "." + _viewModel.ShortcutLabel);

                    // Reassigning an operation its own current shortcut is not a conflict.
                    if (_viewModel.SelectedOperation.Key.Action == result)
                    {
                        return true;
                    }
                }

                // When verifyCurrent is false, any existing entry gives false; the delete handler
                // uses this to mean the label is assigned.
                return false;
            }
            else
            {
                return true;
            }
        }
        /// <summary>
        /// Recherche la fonction déjà assigné avec la touche choisie.
        /// </summary>
        /// <param name="shortcutKey"></param>
        /// <returns></returns>
        private string SearchFunctionShortcutKey(string shortcutKey)
        {
            // Throws KeyNotFoundException if the key is absent; callers only reach it after
            // ContainsKey has returned true.
            return _viewModel.DictionaryShortcutKeys[shortcutKey].ActionKey;
        }
        /// <summary>
        /// Transforme la liste des touches en un label.
        /// </summary>
        private void PrintKeys()
        {

            string label = "";
            // Sorting by Key value gives a stable order whatever the order of pressing.
            _pressedKeys.Sort(Compare);
            foreach (KeyValuePair<char, string> pk in _pressedKeys)
            {
                // Modifiers are prepended and other keys appended, each followed by "+". For Ctrl
                // then A, sorting puts A first giving "A+", then Ctrl is prepended to make
                // "Ctrl+A+", and the trailing "+" is removed to give "Ctrl+A".
                if (pk.Value == "Ctrl" || pk.Value == "Alt" || pk.Value == "Shift")
                {
                    label = label.Insert(0, pk.Value + "+");
                }
                else
                {
                    label += pk.Value.ToString();
                    label += "+";
                }

            }

            // Called only after a key has been added, so the label holds at least one "+".
            label = label.Remove(label.LastIndexOf("+"), 1);

            _viewModel.ShortcutLabel = label;

        }
        /// <summary>
        /// Compare les deux touches en paramètres
        /// </summary>
        /// <param name="a"> Kvp gauche</param>
        /// <param name="b"> Kvp droite</param>
        /// <returns></returns>
        private int Compare(KeyValuePair<char, string> a, KeyValuePair<char, string> b)
        {
            return a.Key.CompareTo(b.Key);
        }
        /// <summary>
        /// Sauvergarde les Settings de l'utilisateur dans un JSON.
        /// </summary>
        public bool SaveSettings()
        {
            try
            {
                // Failures are reported and keep the window open so the edits are not lost.
                ConfigHelper.Save(typeof(ShortcutKeysBE).Name, Convert.ToString(_e.TerminalId), _viewModel.DictionaryShortcutKeys, false);

                // Only the local terminal's shortcuts are in effect in this process, so only then
                // is the live global dictionary updated.
                if (_e.TerminalId == IniFile.Terminal)
                {
                    GlobalVars.DictionaryShortcutKeys.UpdateDictionaryShortcutKeys(_viewModel.DictionaryShortcutKeys);
                }
                return true;
            }
            catch (Exception ex)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, this.Title, ex.Message);
                return false;
            }
        }
        /// <summary>
        /// Charge toujours les settings de l'utilisateur dans un JSON
        /// </summary>
        public void LoadSettings()
        {
            // Loads the shortcuts saved for the requested terminal.
            _viewModel.DictionaryShortcutKeys = ConfigHelper.Load<Dictionary<string, ShortcutKeysBE>>(typeof(ShortcutKeysBE).Name, Convert.ToString(_e.TerminalId), false);

            if (_viewModel.DictionaryShortcutKeys == null)
            {
                // A JSON round trip gives a separate copy, so edits never change
                // predefinedShortKeys, which the restore buttons still need.
                _viewModel.DictionaryShortcutKeys = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, ShortcutKeysBE>>(Newtonsoft.Json.JsonConvert.SerializeObject(predefinedShortKeys));
            }
        }
        /// <summary>
        /// Supprime une shortcutKey du dictionary
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void deleteShortcutKeyButton_Click(object sender, RoutedEventArgs e)
        {
            // Deletes only when the current label is present in the dictionary.
            if (!VerifyNotExist(false))
            {
                _viewModel.DeleteShortcutKey();
            }

            activateReadKeys.Content = RalnoRa.Utils.Localization.Language.Translate(35544);
            deleteShortcutKeyButton.Visibility = Visibility.Hidden;

        }
        /// <summary>
        /// Restaure les valeurs par défauts au window et l'operator sélectionner
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void defaultShortcutKeyButton_Click(object sender, RoutedEventArgs e)
        {
            // Restores the default of the selected operation from the predefined set.
            _viewModel.defaultShortcutKey(predefinedShortKeys);
            deleteShortcutKeyButton.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// Restaure les valeurs par défauts au window sélectionner
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void defaultAllShortcutKeyButton_Click(object sender, RoutedEventArgs e)
        {
            // POS mode resets through its own view model method, and the other modes through the
            // general one.
            if (_isModePOS)
            {
                _viewModel.ResetAllShortcutKeysPOS(predefinedShortKeys);
            }
            else
            {
                _viewModel.ResetAllShortcutKeys(predefinedShortKeys);
            }

            // Forces a selection change so the panels and label reflect the reset dictionary.
            listBoxOperations.SelectedIndex = 1;
            listBoxOperations.SelectedIndex = 0;
        }
        /// <summary>
        ///  Supprime les touches assignés au window sélectionnés
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void deleteAllShortcutKeyButton_Click(object sender, RoutedEventArgs e)
        {
            // POS mode clears through its own view model method, and the other modes through the
            // general one.
            if (_isModePOS)
            {
                _viewModel.DeleteAllShortcutKeysPOS();
            }
            else
            {
                _viewModel.DeleteAllShortcutKeys();
            }

            // Forces a selection change so the panels show the cleared state.
            listBoxOperations.SelectedIndex = 1;
            listBoxOperations.SelectedIndex = 0;
        }
        /// <summary>
        /// Sélectionne d'autres terminaux pour leur assigner les mêmes raccourcis.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void assignAnotherTerminalButton_Click(object sender, RoutedEventArgs e)
        {
            // A JSON copy is used so removing the current terminal below leaves the global
            // terminal list untouched.
            List<TerminalBE> terminalList = Newtonsoft.Json.JsonConvert.DeserializeObject<List<TerminalBE>>(Newtonsoft.Json.JsonConvert.SerializeObject(GlobalVars.GlobalListTerminals));

            // At least two terminals are needed: the current one and one target.
            if (terminalList == null || terminalList.Count < 2)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, RalnoRa.Utils.Localization.Language.Translate(37797), RalnoRa.Utils.Localization.Language.Translate(38871));
                return;
            }

            int index = terminalList.FindIndex(x => x.Id == _e.TerminalId);
            if (index >= 0)
            {
                terminalList.RemoveAt(index);
            }

            // Lets the user pick the target terminals from the remaining list.
            var result = RalnoRa.GC.Core.Utils.Search.FindMultiple(terminalList, "");

            if (result != null && result.Count > 0)
            {
                if (MessageDispatcher.Show(RalnoRa.Utils.Localization.Language.Translate(38876), RalnoRa.Utils.Localization.Language.Translate(38872), MessageButton.YesNo, MessageImage.Question, Framework.MessageResult.Yes) == Framework.MessageResult.Yes)
                {
                    foreach (TerminalBE item in result)
                    {
                        // Writes the in-memory dictionary, including edits not yet saved with OK,
                        // to each chosen terminal, replacing its settings.
                        ConfigHelper.Save(typeof(ShortcutKeysBE).Name, Convert.ToString(item.Id), _viewModel.DictionaryShortcutKeys, false);
                    }

                    MessageDispatcher.ViewMessage(RalnoRa.Utils.Localization.Language.Translate(38872), RalnoRa.Utils.Localization.Language.Translate(38874));
                }
            }
        }
    }
}
