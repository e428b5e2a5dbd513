using System.Windows.Markup;
using static RalnoRa.Utils.Localization;

namespace RalnoRa
{
    /// <summary>
    /// Inside a WPF element, Language names the element's own Language property (an XmlLanguage), which hides the
    /// phrase table Localization.Language; Language.Translate written there reaches the phrase table through these.
    /// </summary>
    public static class XmlLanguageTranslation
    {
        public static string Translate(this XmlLanguage elementLanguage, int phraseId) => Language.Translate(phraseId);

        public static string Translate(this XmlLanguage elementLanguage, int phraseId, params string[] args) => Language.Translate(phraseId, args);

        public static string Translate(this XmlLanguage elementLanguage, string phraseKey, params string[] args) => Language.Translate(phraseKey, args);

        public static string Translate(this XmlLanguage elementLanguage, RalnoRa.Utils.DictionaryAreas area, int phraseId, string defaultText) => Language.Translate(area, phraseId, defaultText);
    }
}
