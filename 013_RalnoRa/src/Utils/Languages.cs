/*
 * Loads a table that maps integer phrase ids to text for one language and answers lookups from it.
 * It also converts phrase files to and from an Excel sheet. Each constructor fixes the language
 * and then calls Init, which reads configuration and branding, loads the language package if
 * needed, and fills the table from the package's file plus an optional custom override file. The
 * Translate overloads read that table, substitute brand placeholders and line-break markers, and
 * fall back to "<id>:TRANSLATE" for unknown ids. Two file layouts appear: an older one with one
 * child element per language inside each phrase, and a flat one-file-per-language layout used by
 * the V2 methods.
 */
using System;
using System.IO;
using RalnoRa;
using System.Xml;
using System.Xml.XPath;
using RalnoRa.Entities;
using SolroMexVersion = RalnoRa.License.XDLicenseVersions;
using System.Collections;
using RalnoRa.Utils;
using System.Collections.Generic;
using System.Web;
using System.Linq;
using System.Configuration;
using System.Drawing.Drawing2D;
using System.Text;
using System.Data;
using ClosedXML.Excel;

namespace RalnoRa.Utils {
    /// <summary>The dictionaries phrases are kept in (the back office's phrases: GC).</summary>
    public enum DictionaryAreas {
        GC
    }

    /// <summary>
    /// Each instance builds its own table. Instances share only the static LanguageSetup package
    /// and Constant.LangFile, and the string constructor may overwrite Constant.LangFile.
    /// </summary>
    public class Languages {
        /// <summary>
        /// Declaration order matters. The Excel methods assign columns 2 onward in this order
        /// (en=2, pt=3, br=4, es=5, ru=6, it=7, fr=8), so reordering the values shifts every
        /// spreadsheet column.
        /// </summary>
        public enum LANG_TYPE { en, pt, br, es, ru, it, fr };

        /// <summary>
        /// Drives the chair wording, the element name queried in the older layout,
        /// MergeFilesLanguages and CurrentLanguage. PopulateHashTableV2 does not pick its file from
        /// this field; Init picks the file from IniFile.Lang.
        /// </summary>
        LANG_TYPE lang;

        /// <summary>
        /// Keys are boxed int phrase ids and values are strings. Init replaces the table, and
        /// CurrentLangTable hands out the same instance, so callers can change it.
        /// </summary>
        Hashtable translationTable;

        /// <summary>
        /// When true, every phrase Translate finds gets "\n[id]" appended, so the id shows next to
        /// the text.
        /// </summary>
        bool _isTranslationEnable = false;

        /// <summary>
        /// These defaults are used for the bracketed placeholders in Translate, and Init overwrites
        /// them when Branding.CurrentBrand is set.
        /// </summary>
        string fullLegalName = "RalnoRa Lda.";
        string shortCompanyName = "XD";
        string productPrefix = "XD";
        string defaultPassword = "xd";
        string ordersProductName = "XD Orders";

        public Languages(LANG_TYPE lang) {
            this.lang = lang;

            Init();
        }

        /// <summary>
        /// The descriptor match below is exact and case-sensitive, while the switch trims and
        /// upper-cases. When a descriptor matches, its file name is written into the static
        /// Constant.LangFile, which the older-layout readers use later.
        /// </summary>
        public Languages(string langString) {
            if (LanguageSetup.CurrentPackage != null) {
                LanguageDescriptor descriptor = LanguageSetup.CurrentPackage.AvailableLanguages.FirstOrDefault(lang => lang.IniFileLanguageCode == langString);
                if(descriptor != null) {
                    Constant.LangFile = descriptor.LanguageFile;
                }
            }

            // Examples: " ao " becomes "AO" and maps to pt; "MZ" also maps to pt; an unlisted code
            // such as "DE" falls to en.
            switch (langString.Trim().ToUpper()) {
                case "EN":
                    lang = LANG_TYPE.en;
                    break;

                case "BR":
                    lang = LANG_TYPE.br;
                    break;

                case "PT":
                case "AO":
                case "MZ":
                    lang = LANG_TYPE.pt;
                    break;

                case "RU":
                    lang = LANG_TYPE.ru;
                    break;

                case "ES":
                    lang = LANG_TYPE.es;
                    break;

                case "IT":
                    lang = LANG_TYPE.it;
                    break;

                case "FR":
                    lang = LANG_TYPE.fr;
                    break;

                default:
                    lang = LANG_TYPE.en;
                    break;
            }

            Init();
        }

        public Languages() {
            lang = LANG_TYPE.en;

            Init();
        }

        #region | Properties |

        public Hashtable CurrentLangTable {
            get {
                return this.translationTable;
            }
        }

        public string CurrentLanguage {
            get {
                return lang.ToString();
            }
        }

        #endregion

        #region | Metodos |

        /// <summary>
        /// Steps run in order: debug flag, brand values, a fresh table, package load, file choice,
        /// then population. A fresh table is needed because Hashtable.Add throws on an id that is
        /// already present.
        /// </summary>
        private void Init() {
            try {
                // The flag is read only when the setting key exists and the plugin DLL is present.
                // A value Convert.ToBoolean cannot parse throws, and the catch then leaves the
                // flag false.
                if(ConfigurationManager.AppSettings.AllKeys.Contains("Spy Enable") && File.Exists(@"plugins\RalnoRa.Localize.Custom.dll")) {
                    _isTranslationEnable = Convert.ToBoolean(ConfigurationManager.AppSettings["Spy Enable"]);
                }
            }
            catch {
                _isTranslationEnable = false;
            }

            if(Branding.CurrentBrand != null) {
                fullLegalName = Branding.CurrentBrand.FullLegalCompanyName;
                shortCompanyName = Branding.CurrentBrand.ShortCompanyName;
                productPrefix = Branding.CurrentBrand.ProductPrefix;
                defaultPassword = Branding.CurrentBrand.DefaultPassword;
                ordersProductName = Branding.CurrentBrand.OrdersProductName;
            }

            translationTable = new Hashtable();

            if (LanguageSetup.CurrentPackage == null) {
                LanguageSetup.LoadPackage();
            }

            // Prefers the package language whose code equals IniFile.Lang, else the first listed
            // language. With no package, currentLang is null.
            LanguageDescriptor currentLang = LanguageSetup.CurrentPackage?.AvailableLanguages.FirstOrDefault(x => x.IniFileLanguageCode == IniFile.Lang) ??
                LanguageSetup.CurrentPackage?.AvailableLanguages[0];

            // A null file name makes Path.Combine throw. PopulateHashTableV2 catches and logs
            // that, so the table stays empty and Translate then returns "<id>:TRANSLATE" for every
            // id.
            PopulateHashTableV2(currentLang?.LanguageFile);
        }

        /// <summary>
        /// Only replaces text for ids already loaded; an unknown id is ignored rather than added.
        /// </summary>
        public void SetTranslationHashTable(int id, string translation) {
            if(translationTable.ContainsKey(id)) {
                translationTable[id] = translation;
            }
        }

        /// <summary>
        /// Reads the older layout, where each phrase element holds one child per language; the
        /// XPath picks the child named after lang. The custom file afterwards overrides only ids
        /// the main file already has. Any exception is logged and ends loading, and the phrases
        /// added so far remain.
        /// </summary>
        void PopulateHashTable() {
            int id;
            string phrase = string.Empty;

            try {
                using (StreamReader sr = new StreamReader(Constant.PathConfig + Constant.LangFile, Encoding.UTF8)) {
                    XPathDocument doc = new XPathDocument(sr);
                    XPathNavigator nav = doc.CreateNavigator();

                    XPathNodeIterator it = nav.Select("//languages/phrase/" + this.lang.ToString());
                    var replaceChairs = false;
                    // The chair wording applies only to pt or br and only when the program is the
                    // restaurant one.
                    if (lang == LANG_TYPE.pt || lang == LANG_TYPE.br) { //altera as mesas para "cadeiras"
                        if (SolroMex.XDProgram == License.XDProg.Restaurant) {
                            replaceChairs = true;
                        }
                    }

                    while (it.MoveNext()) {
                        if (replaceChairs) {
                            // Replacements run left to right. "Abrir Mesa 5" becomes "Abrir
                            // Cadeira 5", and " Mesas" is already caught by the first " Mesa"
                            // replace ("Total Mesas" becomes "Total Cadeiras").
                            phrase = it.Current.Value.Replace(" Mesa", " Cadeira")
                                                     .Replace(" mesa ", " cadeira ")
                                                     .Replace("Mesa ", "Cadeira ")
                                                     .Replace(" Mesas", " Cadeiras")
                                                     .Replace(" mesas ", " cadeiras ");
                            // A phrase that is the bare word in any case, with no surrounding
                            // space to match the patterns above, becomes "Cadeira".
                            if (phrase.ToUpper() == "MESA") phrase = "Cadeira";
                        } else {
                            phrase = it.Current.Value;
                        }
                        // Turns the literal two-character sequences backslash-n and backslash-t
                        // stored in the file into a real newline and tab.
                        phrase = phrase.Replace(@"\n", "\n").Replace(@"\t", "\t");

                        // The iterator sits on the language child, so it moves to the parent
                        // phrase to read the id. Int32.Parse throws on a missing or non-numeric
                        // id, which stops the load through the catch.
                        it.Current.MoveToParent();
                        id = Int32.Parse(it.Current.GetAttribute("id", ""));

                        // Add throws on a repeated id, which also stops loading at that point.
                        translationTable.Add(id, phrase);
                    }
                }

                string tempLangFileCustom = "xdCustom.lng";

                if (File.Exists(Constant.PathConfig + tempLangFileCustom)) {
                    using (StreamReader sr = new StreamReader(Constant.PathConfig + tempLangFileCustom, Encoding.UTF8)) {
                        XPathDocument doc = new XPathDocument(sr);
                        XPathNavigator nav = doc.CreateNavigator();

                        XPathNodeIterator it = nav.Select("//languages/phrase/" + this.lang.ToString());
                        while (it.MoveNext()) {
                            phrase = it.Current.Value;

                            it.Current.MoveToParent();
                            id = Int32.Parse(it.Current.GetAttribute("id", ""));

                            if (translationTable.ContainsKey(id))
                                translationTable[id] = phrase;
                        }
                    }
                }
            }
            catch (Exception ex) {
                Log.Write(ex.Message);
            }
        }

        /// <summary>
        /// Reads the flat layout, where each phrase element carries its id attribute and its text
        /// directly, with one file per language. Here the custom file both overrides existing ids
        /// and adds new ones, and it unescapes \n and \t but gets no chair wording.
        /// </summary>
        void PopulateHashTableV2(string languageFile) {
            int id;
            string phrase = string.Empty;

            try {
                using (StreamReader sr = new StreamReader(Path.Combine(Constant.PathConfig, languageFile), Encoding.UTF8)) {
                    XPathDocument doc = new XPathDocument(sr);
                    XPathNavigator nav = doc.CreateNavigator();

                    XPathNodeIterator it = nav.Select("//phrase");
                    var replaceChairs = false;
                    if (lang == LANG_TYPE.pt || lang == LANG_TYPE.br) { //altera as mesas para "cadeiras"
                        if (SolroMex.XDProgram == License.XDProg.Restaurant) {
                            replaceChairs = true;
                        }
                    }

                    while (it.MoveNext()) {
                        if (replaceChairs) {
                            phrase = it.Current.Value.Replace(" Mesa", " Cadeira")
                                                     .Replace(" mesa ", " cadeira ")
                                                     .Replace("Mesa ", "Cadeira ")
                                                     .Replace(" Mesas", " Cadeiras")
                                                     .Replace(" mesas ", " cadeiras ");
                            if (phrase.ToUpper() == "MESA") phrase = "Cadeira";
                        } else {
                            phrase = it.Current.Value;
                        }
                        phrase = phrase.Replace(@"\n", "\n").Replace(@"\t", "\t");

                        // The id sits on the phrase element itself, so no parent move is needed,
                        // unlike the older layout.
                        id = Int32.Parse(it.Current.GetAttribute("id", ""));

                        translationTable.Add(id, phrase);
                    }
                }

                string tempLangFileCustom = "xdCustom.lng";

                if (File.Exists(Path.Combine(Constant.PathConfig, tempLangFileCustom))) {
                    using (StreamReader sr = new StreamReader(Constant.PathConfig + tempLangFileCustom, Encoding.UTF8)) {
                        XPathDocument doc = new XPathDocument(sr);
                        XPathNavigator nav = doc.CreateNavigator();

                        XPathNodeIterator it = nav.Select("//phrase");
                        while (it.MoveNext()) {
                            phrase = it.Current.Value;
                            phrase = phrase.Replace(@"\n", "\n").Replace(@"\t", "\t");

                            id = Int32.Parse(it.Current.GetAttribute("id", ""));

                            if (translationTable.ContainsKey(id))
                                translationTable[id] = phrase;
                            else
                                translationTable.Add(id, phrase);
                        }
                    }
                }
            }
            catch (Exception ex) {
                Log.Write(ex.Message);
            }
        }

        /// <summary>
        /// Runs only under an attached debugger. It writes the custom file's text for the current
        /// language into the main older-layout file, matching phrases by id and language elements
        /// by child position.
        /// </summary>
        public void MergeFilesLanguages() { //joins custom and original xm files and generates the original file
            if (System.Diagnostics.Debugger.IsAttached) {
                string tempLangFileCustom = "xdCustom.lng";

                if (File.Exists(Constant.PathConfig + tempLangFileCustom)) {
                    int id = 0;

                    XmlDocument doc = new XmlDocument();
                    doc.Load(Constant.PathConfig + Constant.LangFile);

                    using (StreamReader sr = new StreamReader(Constant.PathConfig + tempLangFileCustom, Encoding.UTF8)) {
                        XPathDocument xpdoc = new XPathDocument(sr);
                        XPathNavigator nav = xpdoc.CreateNavigator();

                        XPathNodeIterator it = nav.Select("//languages/phrase/" + this.lang.ToString());
                        XmlNodeList xnl;
                        while (it.MoveNext()) {
                            it.Current.MoveToParent();
                            id = Int32.Parse(it.Current.GetAttribute("id", ""));

                            // Moves from the parent phrase back down to the language child so that
                            // Value below reads the custom text.
                            it.Current.MoveToChild(this.lang.ToString(), "");
                            // Only the first phrase with this id is updated.
                            xnl = doc.SelectNodes("/languages/phrase[@id='" + id + "']");

                            if (xnl != null && xnl.Count > 0) {
                                //update nodes
                                switch (this.lang.ToString()) {
                                    case "en":
                                        xnl[0].ChildNodes[0].InnerText = it.Current.Value;
                                        break;

                                    case "pt":
                                        xnl[0].ChildNodes[1].InnerText = it.Current.Value;
                                        break;

                                    case "br":
                                        xnl[0].ChildNodes[2].InnerText = it.Current.Value;
                                        break;

                                    case "es":
                                        xnl[0].ChildNodes[3].InnerText = it.Current.Value;
                                        break;

                                    case "ru":
                                        xnl[0].ChildNodes[4].InnerText = it.Current.Value;
                                        break;
                                    case "it":
                                        xnl[0].ChildNodes[5].InnerText = it.Current.Value;
                                        break;
                                }
                            }
                        }
                    }

                    doc.Save(Constant.PathConfig + Constant.LangFile);
                }
            }
        }

        /// <summary>
        /// Writes a header row of "Id" plus one column per LANG_TYPE, then one row per phrase with
        /// a numeric id. Child elements whose names match a language fill that column; other
        /// element names are ignored. A phrase without an id attribute throws inside the try, so
        /// the error is logged and no file is saved.
        /// </summary>
        public void GenerateExcelFile(string filePath) {
            var excel = new ExcelWrapper();
            var langSheet = excel.Workbook.Worksheets.Add("languages");

            int id;
            int column;
            var langColNum = new Dictionary<string, int>();
            langSheet.Cell(1, 1).Value = "Id";

            column = 2;
            foreach(LANG_TYPE suportedLang in Enum.GetValues(typeof(LANG_TYPE))) {
                langColNum.Add(suportedLang.ToString(), column);
                langSheet.Cell(1, column++).Value = suportedLang.ToString();
            }

            string elementValue = string.Empty;

            int currentRow = 2;
            try {
                XmlDocument xml = new XmlDocument();
                xml.Load(Constant.PathConfig + Constant.LangFile);
                XmlNodeList phrases = xml.SelectNodes("/languages/phrase");
                if (phrases != null && phrases.Count > 0) {
                    foreach (XmlNode xmlNode in phrases) {
                        // A non-numeric id skips the phrase without using a row, so rows stay
                        // contiguous.
                        if (int.TryParse(xmlNode.Attributes["id"].Value, out id)) {
                            langSheet.Cell(currentRow, 1).Value = id;
                            foreach (XmlNode l in xmlNode.ChildNodes) {
                                if (langColNum.TryGetValue(l.Name, out column)) {
                                    elementValue = l.InnerText;
                                    langSheet.Cell(currentRow, column).Value = elementValue ?? string.Empty;
                                }
                            }

                            currentRow++;
                        }
                    }
                }

                excel.SaveAs(filePath);
            }
            catch (Exception ex) {
                Log.Write(ex.Message);
            }
        }

        /// <summary>
        /// Rebuilds the older layout from the first worksheet. The header row is skipped because
        /// "Id" does not parse as an int. Language columns are taken by LANG_TYPE order, not by
        /// their header text.
        /// </summary>
        public void GenerateXmlFromXls(string excelFile, string xmlFile) {
            if (File.Exists(excelFile)) {
                var excel = new ExcelWrapper(excelFile);
                var langSheet = excel.Workbook.Worksheet(1);
                int id = 0;
                int column = 2;

                //generate xml file skeleton
                var xmlDoc = new XmlDocument();
                xmlDoc.AppendChild(xmlDoc.CreateXmlDeclaration("1.0", "UTF-8", null));
                XmlElement xelRoot = xmlDoc.CreateElement("languages");
                xmlDoc.AppendChild(xelRoot);

                //load col index for the languages
                var langColNum = new Dictionary<string, int>();
                foreach (LANG_TYPE suportedLang in Enum.GetValues(typeof(LANG_TYPE))) {
                    langColNum.Add(suportedLang.ToString(), column++);
                }

                //populate xml file
                foreach (var pvRow in langSheet.RowsUsed()) {
                    if (int.TryParse(pvRow.Cell(1).Value?.ToString(), out id)) {
                        XmlElement xelPhrase = xmlDoc.CreateElement("phrase");

                        XmlAttribute xatId = xmlDoc.CreateAttribute("id");
                        xatId.Value = id.ToString();
                        xelPhrase.Attributes.Append(xatId);

                        var hasPhraseNodes = false;
                        var hasMissingTranslations = false;
                        //and then create inbetween phrases nodes per language
                        foreach (var pair in langColNum) {
                            string phraseValue = pvRow.Cell(pair.Value).Value.ToString(); ;
                            if (string.IsNullOrEmpty(phraseValue)) {
                                hasMissingTranslations = true;
                            } else {
                                hasPhraseNodes = true;
                            }

                            XmlElement xelLang = xmlDoc.CreateElement(pair.Key);
                            xelLang.AppendChild(xmlDoc.CreateTextNode(phraseValue));
                            xelPhrase.AppendChild(xelLang);
                        }

                        //patch missing translations with original id
                        if(hasPhraseNodes && hasMissingTranslations) {
                            foreach(XmlElement childNode in xelPhrase.ChildNodes) {
                                if (string.IsNullOrEmpty(childNode.InnerText)) {
                                    childNode.AppendChild(xmlDoc.CreateTextNode(id.ToString()));
                                }
                            }
                        }

                        xelRoot.AppendChild(xelPhrase);
                    }
                }

                xmlDoc.Save(xmlFile);
            }
        }

        /// <summary>
        /// Writes one flat-layout file per used column after the first, named from that column's
        /// header cell. The whole path is lower-cased, so header "PT" in folder "C:\Out" gives
        /// "c:\out\xd.pt.lng".
        /// </summary>
        public void GenerateXmlFromXlsV2(string excelFile, string filesFolder) {
            if (File.Exists(excelFile)) {
                var excel = new ExcelWrapper(excelFile);
                IXLWorksheet worksheet = excel.Workbook.Worksheet(1);

                foreach (var column in worksheet.ColumnsUsed()) {
                    if (column.ColumnNumber() == 1) continue;
                    string lang = column.Cell(1).Value?.ToString();

                    string outputFilePath = Path.Combine(filesFolder, $"xd.{lang}.lng").ToLower();
                    XmlDocument doc = new XmlDocument();
                    doc.AppendChild(doc.CreateXmlDeclaration("1.0", "UTF-8", null));
                    XmlElement xelRoot = doc.CreateElement("phrases");
                    doc.AppendChild(xelRoot);

                    int id = 0;
                    foreach (var row in worksheet.RowsUsed()) {
                        if (int.TryParse(row.Cell(1).Value?.ToString(), out id)) {
                            string phraseValue = row.Cell(column.ColumnNumber()).Value.ToString(); ;
                            // Skips blank cells and cells equal to the id, which is the
                            // placeholder GenerateXmlFromXls writes. Those ids are left out of
                            // that language's file, and Translate falls back for them.
                            if (string.IsNullOrWhiteSpace(phraseValue) || phraseValue == id.ToString()) continue;

                            XmlElement xelPhrase = doc.CreateElement("phrase");
                            XmlAttribute xatId = doc.CreateAttribute("id");
                            xatId.Value = id.ToString();
                            xelPhrase.Attributes.Append(xatId);

                            xelPhrase.AppendChild(doc.CreateTextNode(phraseValue));
                            xelRoot.AppendChild(xelPhrase);
                        }
                    }

                    doc.Save(outputFilePath);
                }
            }
        }

        /// <summary>
        /// Unknown id 42 returns "42:TRANSLATE". A found phrase gets brand placeholders filled and
        /// both "&lt;&lt;BR&gt;&gt;" and "|BR|" turned into newlines.
        /// </summary>
        public string Translate(int PhraseId) {
            String temp = PhraseId + ":TRANSLATE";

            if (this.translationTable.ContainsKey(PhraseId)) {
                temp = this.translationTable[PhraseId].ToString()
                                                        .Replace("[FULLLEGALNAME]", fullLegalName)
                                                        .Replace("[SHORTCOMPANYNAME]", shortCompanyName)
                                                        .Replace("[PRODUCTPREFIX]", productPrefix)
                                                        .Replace("[DEFAULTPASSWORD]", defaultPassword)
                                                        .Replace("[ORDERSPRODUCTNAME]", ordersProductName)
                                                        .Replace("<<BR>>", "\n")
                                                        .Replace("|BR|", "\n");
                if (_isTranslationEnable) {
                    temp += "\n[" + PhraseId + "]";
                }
            }

            return temp;
        }

        /// <summary>
        /// With arguments, placeholders are filled before string.Format. With an empty args array
        /// only the break markers are replaced, and the bracketed brand placeholders stay as
        /// written.
        /// </summary>
        public string Translate(int PhraseId, params string[] args) {
            try {
                String temp = PhraseId + ":TRANSLATE";

                if (this.translationTable.ContainsKey(PhraseId)) {
                    if (args.Length > 0) {
                        temp = string.Format(this.translationTable[PhraseId].ToString()
                                                        .Replace("[FULLLEGALNAME]", fullLegalName)
                                                        .Replace("[SHORTCOMPANYNAME]", shortCompanyName)
                                                        .Replace("[PRODUCTPREFIX]", productPrefix)
                                                        .Replace("[DEFAULTPASSWORD]", defaultPassword)
                                                        .Replace("[ORDERSPRODUCTNAME]", ordersProductName)
                                                        .Replace("<<BR>>", "\n")
                                                        .Replace("|BR|", "\n"), args);
                    } else {
                        temp = this.translationTable[PhraseId].ToString().Replace("<<BR>>", "\n").Replace("|BR|", "\n");
                    }

                    if (_isTranslationEnable) {
                        temp += "\n[" + PhraseId + "]";
                    }
                }

                return temp;
            }
            catch {
                Log.Write("Missing Arguments on PhraseId - " + PhraseId);
                return this.translationTable[PhraseId].ToString()
                                                        .Replace("[FULLLEGALNAME]", fullLegalName)
                                                        .Replace("[SHORTCOMPANYNAME]", shortCompanyName)
                                                        .Replace("[PRODUCTPREFIX]", productPrefix)
                                                        .Replace("[DEFAULTPASSWORD]", defaultPassword)
                                                        .Replace("[ORDERSPRODUCTNAME]", ordersProductName)
                                                        .Replace("<<BR>>", "\n")
                                                        .Replace("|BR|", "\n");
            }
        }

        /// <summary>
        /// Each extra id is translated first and its text becomes a format argument. Translate(10,
        /// 20, 21) formats phrase 10 with the texts of 20 and 21, and a missing extra id passes
        /// "20:TRANSLATE" as that argument.
        /// </summary>
        public string Translate(int PhraseId, params int[] extraPhraseIds) {
            if (extraPhraseIds.Length > 0) {
                var phrases = new string[extraPhraseIds.Length];
                for (var i = 0; i < extraPhraseIds.Length; i++) {
                    phrases[i] = Translate(extraPhraseIds[i]);
                }

                return Translate(PhraseId, phrases);
            }

            return Translate(PhraseId);
        }

        /// <summary>
        /// Phrases named by a text key "XD" followed by the phrase id. A key that names no id
        /// returns e.g. "XD12:TRANSLATE", as an unknown id does. Any other text is not in the
        /// phrase table (it holds ids only): a number is looked up as an id, and a plain text is
        /// shown as written, with args filling its {0}, {1}... placeholders.
        /// </summary>
        /// <summary>A text key with a phrase id: the id's phrase when the language file holds it, else the key's.</summary>
        public string Translate(string phraseKey, int phraseId) {
            // Translate(phraseKey) binds to the string overload with an empty args array.
            return this.translationTable.ContainsKey(phraseId) ? Translate(phraseId) : Translate(phraseKey);
        }

        /// <summary>A phrase of an area's dictionary by id; the text given when the language file lacks it.</summary>
        public string Translate(DictionaryAreas area, int phraseId, string defaultText) {
            // The area argument is not consulted; every area reads the same single table.
            return this.translationTable.ContainsKey(phraseId) ? Translate(phraseId) : defaultText;
        }

        /// <summary>
        /// The "XD" prefix check is ordinal and case-sensitive, so "xd12" goes down the plain-text
        /// path. A bare "XD" fails both integer parses and is returned unchanged. A null key
        /// returns an empty string.
        /// </summary>
        public string Translate(string phraseKey, params string[] args) {
            if (phraseKey == null) {
                return string.Empty;
            }
            if (phraseKey.StartsWith("XD", StringComparison.Ordinal) && int.TryParse(phraseKey.Substring(2), out int phraseId)) {
                if (this.translationTable.ContainsKey(phraseId)) {
                    return args.Length > 0 ? Translate(phraseId, args) : Translate(phraseId);
                }
                return phraseKey + ":TRANSLATE";
            }
            if (int.TryParse(phraseKey, out int id)) {
                return args.Length > 0 ? Translate(id, args) : Translate(id);
            }
            return args.Length > 0 ? string.Format(phraseKey, args) : phraseKey;
        }
        #endregion
    }
}
