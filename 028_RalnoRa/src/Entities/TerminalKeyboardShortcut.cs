/*
 * Stores a terminal's keyboard shortcuts as one IConfig record: a dictionary of KeyboardShortcutBE
 * entries keyed by string. The record is identified by Id "KeyboardShortcut" and a SecondaryId
 * taken from IniFile.Terminal, so each terminal number gets its own record. Serialize writes the
 * object as JSON with Json.NET, and Deserialize reads it back onto this instance.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    public class TerminalKeyboardShortcut : IConfig
    {
        /// <summary>
        /// Null until assigned; the constructor does not create a dictionary.
        /// </summary>
        private Dictionary<string, KeyboardShortcutBE> _keyboardShortcuts;

        public TerminalKeyboardShortcut()
        {
        }

        public Dictionary<string, KeyboardShortcutBE> KeyboardShortcuts
        {
            get { return _keyboardShortcuts; }
            set { _keyboardShortcuts = value; }
        }

        public string Serialize()
        {
            if (this != null)
            {
                return JsonConvert.SerializeObject(this);
            }
            else
            {
                return "";
            }
        }

        public bool Deserialize(string objectString)
        {
            TerminalKeyboardShortcut obj;
            try
            {
                obj = JsonConvert.DeserializeObject<TerminalKeyboardShortcut>(objectString);
            }
            catch (Exception)
            {
                return false;
            }
            if (obj != null)
            {
                // Replaces the whole dictionary reference instead of merging entries, and the
                // dictionary becomes null if the JSON carried no shortcuts.
                KeyboardShortcuts = obj.KeyboardShortcuts;
                return true;
            }
            else
            {
                return false;
            }
        }
        public string Id
        {
            get { return "KeyboardShortcut"; }
        }

        public string SecondaryId
        {
            get { return IniFile.Terminal.ToString(); }
        }
    }
}
