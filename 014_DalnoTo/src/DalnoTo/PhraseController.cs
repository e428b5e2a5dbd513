/*
 * Keeps an in-memory list of PhraseModel objects for one language file and moves it between that
 * file and memory. LoadPhrasesFromFile appends one PhraseModel for each phrase element under a
 * languages element. SavePhrasesToFile overwrites the file with the whole list. Loading appends
 * rather than replacing, so calling it twice on one instance doubles the list.
 */
using System.Collections;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Collections.Generic;

namespace DalnoTo
{
	public class PhraseController
	{				
		private List<PhraseModel> _listPhrases;
		private string _langFilePath;
		
		public PhraseController (string langFilePath)
		{
			_listPhrases = new List<PhraseModel> ();			
			_langFilePath = langFilePath;
		}
		#region Properties
		public List<PhraseModel> ListPhrases {
			get {
				return _listPhrases;
			}
			set {
				_listPhrases = value;
			}
		}
		#endregion
		#region Procedures
		public void LoadPhrasesFromFile ()
		{
			PhraseModel phrase;
			Hashtable phrases;
			int id;
							
			//Loading a document object model
		    using (StreamReader sr = new StreamReader (_langFilePath)) {
				XmlReaderSettings readerSettings = new XmlReaderSettings ();
				// DTDs are ignored and no resolver is set, so external entities or schemas named
				// in the file are not fetched.
				readerSettings.DtdProcessing = DtdProcessing.Ignore;
				readerSettings.XmlResolver = null;
				XPathDocument doc = new XPathDocument (XmlReader.Create (sr, readerSettings));
				XPathNavigator nav = doc.CreateNavigator ();
				
		        // Matches phrase elements that are direct children of a languages element anywhere
		        // in the document.
		        XPathNodeIterator nodesPhrases = nav.Select ("//languages/phrase");          
		
				while (nodesPhrases.MoveNext ()) {
				  			
					//id of the phrase
					id = int.Parse (nodesPhrases.Current.GetAttribute ("id", ""));
			        
					//Setting the translation for each language
					phrases = new Hashtable ();
					// Each of the five language keys starts empty, so saving and SelectedPhrarse
					// find a string even when the file lacks that language. Child elements with
					// any other name are skipped by the switch below.
					phrases["en"] = "";
					phrases["pt"] = "";
					phrases["br"] = "";
					phrases["es"] = "";
					phrases["ru"] = "";
			          		
					XPathNodeIterator nodesPhrase = nodesPhrases.Current.SelectChildren (XPathNodeType.Element);
					while (nodesPhrase.MoveNext ()) {
						switch (nodesPhrase.Current.Name) {
				            case "en":
								phrases["en"] =	nodesPhrase.Current.Value;
				                break;
				            case "pt":
								phrases["pt"] = nodesPhrase.Current.Value;
				                break;
							case "br":
								phrases["br"] = nodesPhrase.Current.Value;
				                break;
							case "es":
								phrases["es"] = nodesPhrase.Current.Value;
				                break;
							case "ru":
								phrases["ru"] = nodesPhrase.Current.Value;
				                break;
				        }
					}   

					phrase = new PhraseModel (id, phrases);
					_listPhrases.Add (phrase);			
				}
			}			
		}
		
		/// <summary>
		/// XmlWriter.Create truncates the existing file. Each phrase becomes a phrase element with
		/// an id attribute and exactly five children, in the order en, pt, br, es, ru.
		/// </summary>
		public void SavePhrasesToFile ()
		{
			XmlWriterSettings xmlSettings = new XmlWriterSettings ();
			xmlSettings.Indent = true;
			XmlWriter writer = XmlWriter.Create (_langFilePath, xmlSettings);	
			writer.WriteStartDocument ();
			writer.WriteStartElement ("languages");
			
			foreach (PhraseModel phraseModel in ListPhrases) {
				writer.WriteStartElement ("phrase");
				// For a phrase with id 7 and only en set to Hello, the output is phrase id="7"
				// holding en Hello followed by four empty elements.
				writer.WriteAttributeString ("id", phraseModel.Id.ToString ());
				
				writer.WriteStartElement ("en");
				writer.WriteString ((phraseModel.Phrases["en"]).ToString ());
				writer.WriteEndElement ();
				
				writer.WriteStartElement ("pt");
				writer.WriteString ((phraseModel.Phrases["pt"]).ToString ());
				writer.WriteEndElement ();
				
				writer.WriteStartElement ("br");
				writer.WriteString ((phraseModel.Phrases["br"]).ToString ());
				writer.WriteEndElement ();
				
				writer.WriteStartElement ("es");
				writer.WriteString ((phraseModel.Phrases["es"]).ToString ());
				writer.WriteEndElement ();
				
				writer.WriteStartElement ("ru");
				writer.WriteString ((phraseModel.Phrases["ru"]).ToString ());
				writer.WriteEndElement ();				
				
				writer.WriteEndElement ();			
			}
			
			writer.WriteEndElement ();
			writer.WriteEndDocument ();
			writer.Flush ();
			writer.Close ();
		}
		#endregion
	}
}
