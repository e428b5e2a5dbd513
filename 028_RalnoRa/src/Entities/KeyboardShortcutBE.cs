/*
 * Describes one keyboard shortcut as four strings (command name, keys, parameters and password),
 * plus two read-only display values: a localized command caption and a masked password label.
 */
using System;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    public class KeyboardShortcutBE
    {
        /// <summary>
        /// All four fields start as empty strings, so a new instance returns "" rather than null
        /// until a property is explicitly set to null.
        /// </summary>
        private string _commandName = "";
        private string _keys = "";
        private string _parameters = "";
        private string _password = "";

        public KeyboardShortcutBE()
        {

        }

        public string CommandCaption
        {
            get
            {
                // A null or empty command name gives an empty caption without calling
                // Localization.
                if (String.IsNullOrEmpty(_commandName))
                {
                    return "";
                }
                else
                {
                    return Localization.TranslateFunction(Localization.PTFunction(_commandName));
                }
            }
        }

        public string CommandName
        {
            get { return _commandName; }
            set { _commandName = value; }
        }

        public string Keys
        {
            get { return _keys; }
            set { _keys = value; }
        }

        public string Parameters
        {
            get { return _parameters; }
            set { _parameters = value; }
        }

        public string Password
        {
            get { return _password; }
            set { _password = value; }
        }

        public string PasswordLabel
        {
            get
            {
                // Shows a fixed five asterisks whenever a password is set, so the label does not
                // reveal the password's length.
                return (!String.IsNullOrEmpty(_password) ? "*****" : "");
            }
        }
    }
}
