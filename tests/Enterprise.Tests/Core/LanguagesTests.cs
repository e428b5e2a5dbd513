using System;
using System.IO;
using RalnoRa.Utils;
using Xunit;

namespace Enterprise.Tests.Core
{
    [Collection(CoreSettingsCollection.Name)]
    public class LanguagesTests : IDisposable
    {
        private readonly string _config = Path.Combine(Path.GetTempPath(), "lng-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
        private readonly string _pathConfig = Constant.PathConfig;
        private readonly string _lang = IniFile.Lang;
        private readonly string _langFile = Constant.LangFile;

        public LanguagesTests()
        {
            Directory.CreateDirectory(_config);
            Constant.PathConfig = _config;
            LanguageSetup.CurrentPackage = null;
            Write("languages.json", "{\"AvailableLanguages\":[{\"IniFileLanguageCode\":\"EN\",\"LanguageFile\":\"xd.en.lng\"},{\"IniFileLanguageCode\":\"PT\",\"LanguageFile\":\"xd.pt.lng\"}]}");
            Write("xd.en.lng", "<phrases><phrase id=\"4\">Payment</phrase><phrase id=\"6\">{0} of [SHORTCOMPANYNAME]\\n</phrase></phrases>");
            Write("xd.pt.lng", "<phrases><phrase id=\"4\">Pagamento</phrase></phrases>");
        }

        public void Dispose()
        {
            Constant.PathConfig = _pathConfig;
            IniFile.Lang = _lang;
            Constant.LangFile = _langFile;
            LanguageSetup.CurrentPackage = null;
            Directory.Delete(_config, true);
        }

        private void Write(string file, string xml)
        {
            File.WriteAllText(Path.Combine(_config, file), xml);
        }

        /// <summary>As the programs start: the ini's language, then the phrases of that language.</summary>
        private static Languages Start(string lang)
        {
            IniFile.Lang = lang;
            return new Languages(IniFile.Lang);
        }

        [Fact]
        public void PhrasesComeFromTheFileOfTheIniLanguage()
        {
            Assert.Equal("Payment", Start("EN").Translate(4));
            Assert.Equal("Pagamento", Start("PT").Translate(4));
            Assert.Equal("5:TRANSLATE", Start("PT").Translate(5));
        }

        [Fact]
        public void CustomPhrasesWinAndMissingLanguagesFallBack()
        {
            Write("xdCustom.lng", "<phrases><phrase id=\"4\">Pay</phrase><phrase id=\"7\">Tip</phrase></phrases>");
            Languages en = Start("EN");
            Assert.Equal("Pay", en.Translate(4));
            Assert.Equal("Tip", en.Translate(7));
            Assert.Equal("2 of " + (Branding.CurrentBrand?.ShortCompanyName ?? "XD") + "\n", en.Translate(6, "2"));

            // A language the package does not list gets the package's first language.
            Assert.Equal("Pay", Start("ES").Translate(4));

            // Without the package no phrase file is known: every id shows as untranslated.
            File.Delete(Path.Combine(_config, LanguageSetup.PackageFile));
            LanguageSetup.CurrentPackage = null;
            Assert.Equal("4:TRANSLATE", Start("EN").Translate(4));
        }
    }
}
