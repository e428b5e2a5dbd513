/*
 * Stores one phrase-translation setting for a terminal as an IConfig entry. It holds an original
 * phrase, a first and a second phrase, and whether each of those two is required. Id is fixed, and
 * SecondaryId is the terminal id as text. Serialize writes the object as JSON with
 * Newtonsoft.Json. Deserialize reads JSON into a temporary object and copies its six values into
 * this one.
 */
using System;
using Newtonsoft.Json;
using RalnoRa.Entities;

namespace RalnoRa.Entities
{
    public class TranslateConfigLangBE : IConfig
    {
        int _terminalId;
        string _originalPhrase;
        string _firstPhrase;
        string _secoundPhase;
        bool _firstPhraseRequired;
        bool _secoundPhraseRequired;

        public TranslateConfigLangBE() { }

        public int TerminalId { get => _terminalId; set => _terminalId = value; }

        public string Id => "TRANSLATECONFIG";

        public string SecondaryId
        {
            get {
                // Zero or a negative id gives an empty string, while 7 gives "7".
                if (_terminalId <= 0)
                    return "";

                return this._terminalId.ToString();
            }
        }

        public string OriginalPhrase { get => _originalPhrase; set => _originalPhrase = value; }
        public string FirstPhrase { get => _firstPhrase; set => _firstPhrase = value; }
        public string SecoundPhrase { get => _secoundPhase; set => _secoundPhase = value; }
        public bool FirstPhraseRequired { get => _firstPhraseRequired; set => _firstPhraseRequired = value; }
        public bool SecoundPhraseRequired { get => _secoundPhraseRequired; set => _secoundPhraseRequired = value; }

        public TranslateConfigLangBE(int terminalId, string originalPhrase, string firstPhrase, string secoundPhrase, bool firstPhraseRequired, bool secoundPhraseRequired)
        {
            _terminalId = terminalId;
            _originalPhrase = originalPhrase;
            _firstPhrase = firstPhrase;
            _secoundPhase = secoundPhrase;
            _firstPhraseRequired = firstPhraseRequired;
            _secoundPhraseRequired = secoundPhraseRequired;
        }

        /// <summary>
        /// Json.NET also writes the read-only Id and SecondaryId, and skips them when reading
        /// because they have no setter.
        /// </summary>
        public string Serialize()
        {
            if (this != null)                
                return JsonConvert.SerializeObject(this);
            return "";
        }

        public bool Deserialize(string objectString)
        {
            try
            {
                // The JSON text null yields a null object and a false result. A parse error is
                // caught and also gives false, and in both cases this object keeps its old values.
                TranslateConfigLangBE obj = JsonConvert.DeserializeObject<TranslateConfigLangBE>(objectString);
                if (obj != null)
                {
                    // Each value is copied by hand, so a new property must be added here or it is
                    // lost on load.
                    TerminalId = obj.TerminalId;
                    OriginalPhrase = obj.OriginalPhrase;
                    FirstPhrase = obj.FirstPhrase;
                    SecoundPhrase = obj.SecoundPhrase;
                    FirstPhraseRequired = obj.FirstPhraseRequired;
                    SecoundPhraseRequired = obj.SecoundPhraseRequired;
                    return true;
                }
                return false;
            }
            catch (Exception) 
            {
                return false;
            }            
        }

        /// <summary>
        /// Returns OriginalPhrase as it is; the other two phrases are not used here.
        /// </summary>
        public string Translate()
        {
            return OriginalPhrase;
        }
    }
}
