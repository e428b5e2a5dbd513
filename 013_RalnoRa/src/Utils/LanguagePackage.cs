using System.Collections.Generic;

namespace RalnoRa.Utils
{
    /// <summary>
    /// The languages installed with the program.
    /// </summary>
    public class LanguagePackage
    {
        public List<LanguageDescriptor> AvailableLanguages { get; set; } = new List<LanguageDescriptor>();
    }
}
