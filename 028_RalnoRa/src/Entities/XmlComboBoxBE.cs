/*
 * Holds one combo-box entry: a content text in three language variants, a keyboard command string
 * and an optional shortcut password. The read-only properties parse KeyBoardCommand, which holds
 * comma-separated pairs, optionally several joined by '|'. ParameterString and
 * KeyBoardCommandString change behaviour when Content contains "_N".
 */
using static RalnoRa.Utils.Localization;
using System;

namespace RalnoRa.Entities
{


    public class XmlComboBoxBE
    {
        public XmlComboBoxBE()
        {
            // Defaults every string to empty, so the parsing getters can call Split and Contains
            // on a fresh instance.
            this.Content = string.Empty;
            this.ContentEN = string.Empty;
            this.ContentES = string.Empty;
            this.KeyBoardCommand = string.Empty;
            this.KeyboardShortcutPassword = string.Empty;
        }
    

        public XmlComboBoxBE(string content, string contentEn, string contentEs, string keyBoardCommand, string defaultKeyBoardCommand)
        {
            Content = content;
            ContentEN = contentEn;
            ContentES = contentEs;
            KeyBoardCommand = keyBoardCommand;
        }


        public string Content { get; set; }
        public string ContentEN { get; set; }
        public string ContentES { get; set; }
        public string KeyBoardCommand { get; set; }

        public string StructuredBordComand 
        {  
            get
            {
                // Splits on '|' first and keeps the part after the first comma of each pair,
                // ending each with ';'. For example, "A,B|C,D" gives "B;D;" and "Ctrl,S" gives
                // "S;".
                string[] arrayInternalKey = KeyBoardCommand.Split('|');
                string[] arrayKeyBoard;
                string internalKey = "";
                // Pairs without a comma are skipped. A single command with no comma is returned
                // unchanged and gets no ';'.
                if (arrayInternalKey.Length > 1)
                {
                    for(int i=0;i<arrayInternalKey.Length;i++ )
		            {
			            arrayKeyBoard = arrayInternalKey[i].Split(',');
                        if (arrayKeyBoard.Length > 1)
                        {
                            internalKey = internalKey + arrayKeyBoard[1] + ";";
                        }
		            }
                }
                else
                {                   
                    arrayKeyBoard= KeyBoardCommand.Split(',');
                    if (arrayKeyBoard.Length > 1)
                    {
                        internalKey = arrayKeyBoard[1].Replace("|","") + ";";
                    }
                    else
                    {
                        internalKey= KeyBoardCommand;
                    }                   
                }

                return internalKey;
            } 
        }

        public string ParameterString 
        {  
            get
            {
                // Only "_N" entries have a parameter. It is the text before the first comma, e.g.
                // "P1,F5" gives "P1". When that text is empty, translated text 102 is joined to
                // the second part, so ",F5" gives that text plus " + F5".
                if (Content.Contains("_N"))
                {
                    if (!string.IsNullOrEmpty(KeyBoardCommand))
                    {
                        if (!string.IsNullOrEmpty(KeyBoardCommand.Split(',')[0]))
                        {
                            return KeyBoardCommand.Split(',')[0];
                        }
                        else
                        {
                            return Language.Translate(102) + " + " + KeyBoardCommand.Split(',')[1];
                        }
                        
                    }
                    return "";
                }

                return "";                
            } 
        }
        
        public string KeyBoardCommandString 
        {    
            get
            {
                // "_N" entries show only the text after the first comma, while other entries show
                // the whole command.
                if (Content.Contains("_N"))
                { 
                    if (!string.IsNullOrEmpty(KeyBoardCommand))
                    {
                        return KeyBoardCommand.Split(',')[1];
                    }
                    return "";
                }
                else
                {
                    return KeyBoardCommand;
                }
                
            }
        }
        public string KeyboardShortcutPassword { get; set; }
        public string KeyboadShortcutPasswordLabel 
        {  
            get
            {
                // Shows five asterisks whatever the password length, or nothing when no password
                // is set.
                return !string.IsNullOrEmpty(KeyboardShortcutPassword) ? "*****" : ""; ;
            }
        }


        public XmlComboBoxBE Clone()
        {
            // Shallow copy of all properties. Reassigning a string on the copy leaves the original
            // unchanged.
            return this.MemberwiseClone() as XmlComboBoxBE;            
        }
    }
}
