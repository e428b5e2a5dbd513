using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>An operation a shortcut key can be given on a kind of screen (its action key).</summary>
    public class ShortcutOperation
    {
        public WindowTypes Type { get; set; }
        public string Action { get; set; }
    }

    /// <summary>
    /// The shortcut keys screen: for each kind of screen (WindowTypes) its operations (the actions
    /// that have a default key), and the key combinations of a terminal (DictionaryShortcutKeys,
    /// keyed "WindowType.Combination", which the screen loads and stores). The combination being
    /// typed or shown is ShortcutLabel. The POS screen's keys are those of WindowTypes.Sale.
    /// Operations offered are those of the keys loaded and of the defaults handed in.
    /// </summary>
    public class ShortcutKeysViewModel : BindableBase
    {
        private readonly Dictionary<string, ShortcutKeysBE> _offered = new Dictionary<string, ShortcutKeysBE>();
        private WindowTypes _selectedWindowType = RalnoRa.Utils.WindowTypes.Listing;
        private KeyValuePair<ShortcutOperation, string> _selectedOperation;
        private string _shortcutLabel = string.Empty;

        private Dictionary<string, ShortcutKeysBE> _dictionaryShortcutKeys = new Dictionary<string, ShortcutKeysBE>();

        /// <summary>The terminal's combinations; the operations they name stay offered even when their key is removed.</summary>
        public Dictionary<string, ShortcutKeysBE> DictionaryShortcutKeys
        {
            get { return _dictionaryShortcutKeys; }
            set { _dictionaryShortcutKeys = value ?? new Dictionary<string, ShortcutKeysBE>(); Remember(_dictionaryShortcutKeys); }
        }

        public List<WindowTypes> WindowTypes { get; } = Enum.GetValues(typeof(WindowTypes)).Cast<WindowTypes>().Where(x => x != RalnoRa.Utils.WindowTypes.None).ToList();

        public WindowTypes SelectedWindowType
        {
            get { return _selectedWindowType; }
            set
            {
                SetProperty(ref _selectedWindowType, value, "SelectedWindowType");
                RaisePropertyChanged("Operations");
            }
        }

        /// <summary>The operations of the selected kind of screen, each with its caption (its action key).</summary>
        public List<KeyValuePair<ShortcutOperation, string>> Operations =>
            _offered.Values.Where(x => x.Type == _selectedWindowType).Select(x => x.ActionKey).Distinct()
                .Select(x => new KeyValuePair<ShortcutOperation, string>(new ShortcutOperation { Type = _selectedWindowType, Action = x }, x)).ToList();

        public KeyValuePair<ShortcutOperation, string> SelectedOperation
        {
            get { return _selectedOperation; }
            set { _selectedOperation = value; RaisePropertyChanged("SelectedOperation"); }
        }

        public string ShortcutLabel
        {
            get { return _shortcutLabel; }
            set { SetProperty(ref _shortcutLabel, value ?? string.Empty, "ShortcutLabel"); }
        }

        /// <summary>The operations of these keys are offered from now on.</summary>
        private void Remember(Dictionary<string, ShortcutKeysBE> keys)
        {
            foreach (var entry in keys)
                _offered[entry.Value.Type + "." + entry.Value.ActionKey] = entry.Value;
            RaisePropertyChanged("Operations");
        }

        private static string Key(WindowTypes type, string combination) => type + "." + combination;

        private List<string> KeysOf(WindowTypes type, string action) =>
            DictionaryShortcutKeys.Where(x => x.Value.Type == type && (action == null || x.Value.ActionKey == action)).Select(x => x.Key).ToList();

        /// <summary>ShortcutLabel becomes the combination the selected operation has (empty when none).</summary>
        public void SetSelectedShortcutKey()
        {
            string action = _selectedOperation.Key?.Action;
            ShortcutLabel = action == null ? string.Empty
                : DictionaryShortcutKeys.Values.FirstOrDefault(x => x.Type == _selectedWindowType && x.ActionKey == action)?.ShortcutKey ?? string.Empty;
        }

        /// <summary>The selected operation takes the combination typed (ShortcutLabel) instead of its former one.</summary>
        public void NewShortcutKey()
        {
            string action = _selectedOperation.Key?.Action;
            if (action == null || string.IsNullOrEmpty(_shortcutLabel))
                return;
            foreach (string key in KeysOf(_selectedWindowType, action))
                DictionaryShortcutKeys.Remove(key);
            DictionaryShortcutKeys[Key(_selectedWindowType, _shortcutLabel)] = new ShortcutKeysBE(_selectedWindowType, action, _shortcutLabel);
        }

        /// <summary>The selected operation loses its combination.</summary>
        public void DeleteShortcutKey()
        {
            string action = _selectedOperation.Key?.Action;
            if (action == null)
                return;
            foreach (string key in KeysOf(_selectedWindowType, action))
                DictionaryShortcutKeys.Remove(key);
            ShortcutLabel = string.Empty;
        }

        /// <summary>The selected operation gets its default combination back.</summary>
        public void defaultShortcutKey(Dictionary<string, ShortcutKeysBE> defaults)
        {
            Remember(defaults);
            string action = _selectedOperation.Key?.Action;
            if (action == null)
                return;
            foreach (string key in KeysOf(_selectedWindowType, action))
                DictionaryShortcutKeys.Remove(key);
            foreach (var entry in defaults.Where(x => x.Value.Type == _selectedWindowType && x.Value.ActionKey == action))
                DictionaryShortcutKeys[entry.Key] = new ShortcutKeysBE(entry.Value.Type, entry.Value.ActionKey, entry.Value.ShortcutKey);
            SetSelectedShortcutKey();
        }

        private void Reset(WindowTypes type, Dictionary<string, ShortcutKeysBE> defaults)
        {
            Remember(defaults);
            Delete(type);
            foreach (var entry in defaults.Where(x => x.Value.Type == type))
                DictionaryShortcutKeys[entry.Key] = new ShortcutKeysBE(entry.Value.Type, entry.Value.ActionKey, entry.Value.ShortcutKey);
            RaisePropertyChanged("Operations");
        }

        private void Delete(WindowTypes type)
        {
            foreach (string key in KeysOf(type, null))
                DictionaryShortcutKeys.Remove(key);
        }

        /// <summary>The selected kind of screen gets its default combinations back.</summary>
        public void ResetAllShortcutKeys(Dictionary<string, ShortcutKeysBE> defaults) => Reset(_selectedWindowType, defaults);

        /// <summary>The POS screen gets its default combinations back.</summary>
        public void ResetAllShortcutKeysPOS(Dictionary<string, ShortcutKeysBE> defaults) => Reset(RalnoRa.Utils.WindowTypes.Sale, defaults);

        /// <summary>The selected kind of screen loses all its combinations.</summary>
        public void DeleteAllShortcutKeys() => Delete(_selectedWindowType);

        /// <summary>The POS screen loses all its combinations.</summary>
        public void DeleteAllShortcutKeysPOS() => Delete(RalnoRa.Utils.WindowTypes.Sale);
    }
}
