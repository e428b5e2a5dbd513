/*
 * Declares looking up a shortcut key by window type and command id, and replacing the known keys
 * from a string-keyed dictionary of ShortcutKeysBE.
 */
using System.Collections.Generic;
using RalnoRa.Entities;

namespace RalnoRa.Business
{
    public interface IShortcutKeyManager
    {
        string GetShortcutKey(Utils.WindowTypes windowType, string commandId);
        void UpdateDictionaryShortcutKeys(Dictionary<string, ShortcutKeysBE> shortcutKeys);
    }
}
