using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    /// <summary>
    /// A keyboard shortcut of the back office: the command (ActionKey) that the key string
    /// (ShortcutKey, e.g. "Ctrl+N") runs on the screens of one window type. Stored per terminal as JSON.
    /// </summary>
    public class ShortcutKeysBE
    {
        public ShortcutKeysBE(WindowTypes type, string actionKey, string shortcutKey)
        {
            Type = type;
            ActionKey = actionKey;
            ShortcutKey = shortcutKey;
        }

        public WindowTypes Type { get; set; }

        public string ActionKey { get; set; }

        public string ShortcutKey { get; set; }
    }
}
