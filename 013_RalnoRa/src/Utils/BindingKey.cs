using Newtonsoft.Json;

namespace RalnoRa.Utils
{
    /// <summary>
    /// A keyboard shortcut of a screen button: the button's widget name, the caption the shortcut
    /// screen shows for it, and the key with its modifiers.
    /// </summary>
    public class BindingKey
    {
        public BindingKey()
        {
        }

        public BindingKey(string name, string configLabel, Gdk.Key key, Gdk.ModifierType keyModifier = Gdk.ModifierType.None)
        {
            Name = name;
            ConfigLabel = configLabel;
            Key = key;
            KeyModifier = keyModifier;
        }

        public string Name { get; set; }

        public string ConfigLabel { get; set; }

        public Gdk.Key Key { get; set; }

        public Gdk.ModifierType KeyModifier { get; set; }

        /// <summary>
        /// The shortcut as the buttons show it, e.g. "Ctrl+F2"; empty when no key is set.
        /// </summary>
        [JsonIgnore]
        public string KeyText
        {
            get
            {
                if (Key == 0 || Key == Gdk.Key.VoidSymbol)
                    return string.Empty;
                string text = string.Empty;
                if ((KeyModifier & Gdk.ModifierType.ControlMask) != 0) text += "Ctrl+";
                if ((KeyModifier & Gdk.ModifierType.Mod1Mask) != 0) text += "Alt+";
                if ((KeyModifier & Gdk.ModifierType.ShiftMask) != 0) text += "Shift+";
                return text + Key;
            }
        }
    }
}
