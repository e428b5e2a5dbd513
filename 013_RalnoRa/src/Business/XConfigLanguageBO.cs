/*
 * Loads the five language slots of the current configuration, numbered 1 to 5, and saves or
 * deletes single languages, each call scoped to IniFile.ConfigID.
 */
using System.Collections;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Business
{
    public class XConfigLanguageBO
    {
        LanguageBE[] _languages;

        public XConfigLanguageBO()
        {
            _languages = new LanguageBE[5];
         }
       
        /// <summary>
        /// Discards any languages loaded before and reloads all five, so each call reflects the
        /// database at that moment. The list always has five entries, each holding whatever
        /// XConfigLanguageSelect returned for its number.
        /// </summary>
        public ArrayList GetArrayList()
        {
            if (_languages != null)
                _languages = null;

            LoadLanguages();
            ArrayList array = new ArrayList();


            for(int i = 0; i < 5; i++)
                array.Add(_languages[i]);

            return array;
        }

        /// <summary>
        /// Slot i holds language number i + 1, so index 0 is language 1 and index 4 is language 5.
        /// </summary>
        public void LoadLanguages()
        {
            if(_languages == null)
                _languages = new LanguageBE[5];

            for (int i = 0; i < 5; i++)
            {
                _languages[i] = new LanguageBE();
                _languages[i] = Db.XConfigLanguageSelect(IniFile.ConfigID, (i + 1));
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
