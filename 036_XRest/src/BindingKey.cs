using Gdk;

namespace RalnoRa.Utils
{
    /// <summary>
    /// A keyboard shortcut of a screen's button (the delivery screen's shortcuts): the button's name, the label
    /// shown in the shortcut settings, the key with its modifiers, and the text that names them ("Ctrl+F2").
    /// </summary>
    public class BindingKey
    {
        public string Name { get; set; }

        public string ConfigLabel { get; set; }

        public Key Key { get; set; }

        public ModifierType KeyModifier { get; set; }

        public string KeyText
        {
            get
            {
                string text = string.Empty;
                if ((KeyModifier & ModifierType.ControlMask) != 0)
                    text += "Ctrl+";
                if ((KeyModifier & ModifierType.Mod1Mask) != 0)
                    text += "Alt+";
                if ((KeyModifier & ModifierType.ShiftMask) != 0)
                    text += "Shift+";
                return Key == 0 ? string.Empty : text + Key;
            }
        }
    }
}
