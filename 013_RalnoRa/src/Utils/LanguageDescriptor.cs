namespace RalnoRa.Utils
{
    /// <summary>
    /// One language of the installed language package: the code the ini file's Lang holds, its
    /// phrase file (in the config folder), culture, country and display name; the first run's language screen
    /// shows its flag (a file of images/common/flags) and its "choose the language" text.
    /// </summary>
    public class LanguageDescriptor
    {
        public string IniFileLanguageCode { get; set; }
        public string LanguageFile { get; set; }
        public string CultureInfoName { get; set; }
        public int CountryCode { get; set; }
        public string UniqueDisplayName { get; set; }
        public string FlagFilename { get; set; }
        public string InitialSelectionText { get; set; }
    }
}
