/*
 * Loads the phrases of one language from an XML language file into a table keyed by phrase id and
 * returns them by id, with line-break markers turned into newlines. The constructor picks the
 * language. Init decides whether ids are appended to returned text and fills the table from the
 * main file, then lets a custom file replace phrases already present. MergeFilesLanguages, run
 * only under a debugger, copies the custom texts into the main file on disk.
 */
using System;
using System.Collections;
using System.Xml;
using System.Xml.XPath;
using System.IO;
using System.Linq;
using System.Diagnostics;
using System.Configuration;
using System.Reflection;
using System.Data;
using RalnoRa.Utils;

namespace RalnoRa.Utils {
	public class Languages {
		public enum LANG_TYPE { en, pt, br, es, ru, it, fr }

		private LANG_TYPE lang;
		private Hashtable translationTable;
		private bool _isTranslationEnable = false;

		public Languages(LANG_TYPE lang) {
			this.lang=lang;
			Init();
		}

		/// <summary>
		/// AO, MZ and PT all map to pt; an unknown code maps to en, and a null string throws on
		/// Trim.
		/// </summary>
		public Languages(string langString) {
			switch(langString.Trim().ToUpper()) {
				case "EN":
					lang = LANG_TYPE.en;
					break;
				case "BR":
					lang = LANG_TYPE.br;
					break;
				case "AO":
				case "MZ":
				case "PT":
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

		public string CurrentLanguage{
			get { return lang.ToString(); }	
		}
		
		/// <summary>
		/// Id tagging is on only when the app setting "Spy Enable" exists and the plugin file is
		/// present; a value Convert.ToBoolean rejects lands in the catch and leaves it off.
		/// </summary>
		private void Init() {
			// Inicializar definições de processo de tradução
			try {
				if (ConfigurationManager.AppSettings.AllKeys.Contains("Spy Enable") &&
						File.Exists("plugins\\RalnoRa.Localize.Custom.dll")) {
					_isTranslationEnable = Convert.ToBoolean(ConfigurationManager.AppSettings["Spy Enable"]);
				}
			} catch {
				_isTranslationEnable = false;
			}

			translationTable = new Hashtable();
			PopulateHashTable();
		}

		/// <summary>
		/// Only replaces an existing entry; an unknown id is ignored, so no phrase can be added
		/// here.
		/// </summary>
		public void SetTranslationHashTable(int id, string translation) {
			if(translationTable.ContainsKey(id))
				translationTable[id] = translation;
		}

		/// <summary>
		/// Each phrase/&lt;lang&gt; element gives the text, and its parent phrase gives the numeric
		/// id attribute. A missing file, a non-numeric id or a duplicate id throws, is logged by
		/// message and stops loading, keeping whatever was added so far.
		/// </summary>
		private void PopulateHashTable() {
			int PhraseID;
			string langText = string.Empty;
			XPathDocument doc;
			XPathNavigator nav;
			XPathNodeIterator iter;

			try {
			using (StreamReader sr = new StreamReader(Constant.PathConfig + Constant.LangFile, System.Text.Encoding.UTF8)) {
				doc = new XPathDocument(sr); 
				nav = doc.CreateNavigator();

				iter = nav.Select("//languages/phrase/"+lang.ToString());

				bool replaceInClientiz = false;
				// For pt and br under XDPDA5 the listed forms of Mesa are replaced by Cadeira, and
				// a phrase equal to MESA in any case becomes Cadeira.
				if (lang == LANG_TYPE.pt || lang == LANG_TYPE.br) {
					if (License.SolroMex.XDProgram == RalnoRa.License.XDProg.XDPDA5) {
						replaceInClientiz = true;
					}
				}

				while(iter.MoveNext())
				{
					if (replaceInClientiz) {

						langText = iter.Current.Value.Replace(" Mesa", " Cadeira").Replace(" mesa ", " cadeira ").Replace("Mesa ", "Cadeira ").Replace(" Mesas", " Cadeiras").Replace(" mesas ", " cadeiras ");
						if (langText.ToUpper() == "MESA") {
							langText = "Cadeira";
						}

					} else {
						langText = iter.Current.Value;
					}
					
					iter.Current.MoveToParent();
					PhraseID = Int32.Parse(iter.Current.GetAttribute("id", ""));
					translationTable.Add(PhraseID,langText);
				}
			}

			string filename = "xdCustom.lng";
			// Custom texts only replace ids already in the table; new ids in the custom file are
			// ignored.
			if (File.Exists(Constant.PathConfig + filename)) {
				using (StreamReader sr2 = new StreamReader(Constant.PathConfig + filename, System.Text.Encoding.UTF8)) {
					doc = new XPathDocument(sr2); 
					nav = doc.CreateNavigator();
					iter = nav.Select("//languages/phrase/"+lang.ToString());
					while (iter.MoveNext()) {
						langText = iter.Current.Value;
						iter.Current.MoveToParent();
						PhraseID = Int32.Parse(iter.Current.GetAttribute("id", ""));
						if (translationTable.ContainsKey(PhraseID)) {
							translationTable[PhraseID] = langText;
						}
					}
				}
			}

			} catch (Exception ex) {
				Log.Write(ex.Message);
			}
		}

		/// <summary>
		/// Writes each custom text into the matching phrase of the main file by child position: en
		/// 0, pt 1, br 2, es 3, ru 4, it 5; fr is not written. The main file must list its language
		/// children in that order, and it is saved even when nothing matched.
		/// </summary>
		public void MergeFilesLanguages() {

			if (!Debugger.IsAttached)
				return;
			
			string filename = "xdCustom.lng";
			if (File.Exists(Constant.PathConfig + filename)) {

				int PhraseID = 0;
				XmlDocument newLangFile = new XmlDocument();
				newLangFile.Load(Constant.PathConfig + Constant.LangFile);
				XmlNodeList oldLangFile;

				XPathDocument doc;
				XPathNavigator nav;
				XPathNodeIterator iter;
				using (StreamReader sr = new StreamReader(Constant.PathConfig + filename, System.Text.Encoding.UTF8)) {
					doc = new XPathDocument(sr);
					nav = doc.CreateNavigator();
					iter = nav.Select("//languages/phrase/" + lang.ToString());
					while (iter.MoveNext()) {
						iter.Current.MoveToParent();
						PhraseID = Int32.Parse(iter.Current.GetAttribute("id", ""));
						iter.Current.MoveToChild(lang.ToString(), "");
						oldLangFile = newLangFile.SelectNodes("/languages/phrase[@id='" + @PhraseID + "']");
						if (oldLangFile != null && oldLangFile.Count > 0) {
							switch (lang.ToString()) {
								case "en":
									oldLangFile[0].ChildNodes[0].InnerText = iter.Current.Value;
									break;
								case "pt":
									oldLangFile[0].ChildNodes[1].InnerText = iter.Current.Value;
									break;
								case "br":
									oldLangFile[0].ChildNodes[2].InnerText = iter.Current.Value;
									break;
								case "es":
									oldLangFile[0].ChildNodes[3].InnerText = iter.Current.Value;
									break;
								case "ru":
									oldLangFile[0].ChildNodes[4].InnerText = iter.Current.Value;
									break;
								case "it":
									oldLangFile[0].ChildNodes[5].InnerText = iter.Current.Value;
									break;
								default:
									break;
							}
						}

					}

				}
				newLangFile.Save(Constant.PathConfig + Constant.LangFile);

			}
		}

		/// <summary>
		/// Returns the stored text with &lt;&lt;BR&gt;&gt; and |BR| as newlines, or e.g.
		/// "12:TRANSLATE" for an unknown id 12; with tagging on, the id follows in brackets on a
		/// new line.
		/// </summary>
		public string Translate(int PhraseId) {
			string returnValue = PhraseId.ToString() + ":TRANSLATE";

			if(translationTable.ContainsKey(PhraseId)) {
				returnValue = translationTable[PhraseId].ToString().Replace("<<BR>>","\n").Replace("|BR|","\n");
				
				if (_isTranslationEnable) {
					returnValue += "\n[" + PhraseId.ToString() + "]";
				}
			}
			return returnValue;
		}

		/// <summary>
		/// Fills {0}, {1} and so on from args; if formatting throws, e.g. when the text refers to
		/// more arguments than given, the unformatted text is returned without the id tag.
		/// </summary>
		public string Translate(int PhraseId, params string[] args) {

			try {
			string returnValue = PhraseId.ToString() + ":TRANSLATE";

			if(translationTable.ContainsKey(PhraseId)) {
				if(args.Length > 0)
					returnValue = String.Format(translationTable[PhraseId].ToString().Replace("<<BR>>","\n").Replace("|BR|","\n"), args);
				else
					returnValue = translationTable[PhraseId].ToString().Replace("<<BR>>","\n").Replace("|BR|","\n");

				if (_isTranslationEnable) {
					returnValue += "\n[" + PhraseId.ToString() + "]";
				}
			}
			return returnValue;
			} catch {
				Log.Write("Missing Arguments on PhraseId - " + PhraseId);
				return translationTable[PhraseId].ToString().Replace("<<BR>>","\n").Replace("|BR|","\n");
			}
		}
	}
}
