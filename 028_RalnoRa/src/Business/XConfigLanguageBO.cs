/*
 * Loads and saves language entries for the current configuration, always keyed by
 * IniFile.ConfigID. Languages are held in five slots filled with ids 1 to 5. GetArrayList reloads
 * all five before copying them out, so every call goes back to the database.
 */
using RalnoRa.Entities;
using RalnoRa.Data;
using RalnoRa.Utils;
using System.Collections;

namespace RalnoRa.Business
{
    public class XConfigLanguageBO
    {
        private LanguageBE[] _languages;

        public XConfigLanguageBO()
        {
            _languages = new LanguageBE[5];
        }

        public ArrayList GetArrayList()
        {
            if (_languages != null)
            {
                // Dropping the array makes LoadLanguages build a new one, so lists handed out
                // earlier keep the objects they already hold.
                _languages = null;
            }

            LoadLanguages();

            ArrayList array = new ArrayList();
            for (int idx = 0; idx < 5; idx++)
            {
                array.Add(_languages[idx]);
            }

            return array;
        }


        public void LoadLanguages()
        {
            if (_languages == null)
            {
                _languages = new LanguageBE[5];
            }

            for (int idx = 0; idx < 5; idx++)
            {
                _languages[idx] = new LanguageBE();
                // Slot idx holds language id idx + 1: slot 0 is id 1 and slot 4 is id 5. The slot
                // ends up with whatever Db returns for that id.
                _languages[idx] = Db.XConfigLanguageSelect(IniFile.ConfigID, idx + 1);
            }
        }

        public int DbInsertOrUpdate(LanguageBE lang)
        {
            return Db.XConfigLanguageInsertOrUpdate(IniFile.ConfigID, lang);
        }
        public int DbDelete(LanguageBE lang)
        {
            return Db.XConfigLanguageDelete(IniFile.ConfigID, lang);
        }
        public LanguageBE DbSelect(int langId)
        {
            return Db.XConfigLanguageSelect(IniFile.ConfigID, langId);
        }
    }
}
