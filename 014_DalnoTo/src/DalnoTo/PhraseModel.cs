/*
 * Holds one phrase as a numeric id and a Hashtable mapping language codes to text. SelectedPhrarse
 * reads or writes the entry keyed by the name of selectedLang, which is en by default.
 */
using System.Collections;
using System.Xml.XPath;

namespace DalnoTo
{
	public class PhraseModel
	{
		public enum LangType
		{
			en, pt, br, es, ru
		}
		
		private int _id;			
		private Hashtable _phrases = new Hashtable();
		
		public LangType selectedLang;
		
		public PhraseModel (int _id, Hashtable phrases)
		{
			_phrases = phrases;
			this._id = _id;
		}
		
		public int Id {
			get {
				return _id;
			}
			set {
				_id = value;
			}
		}
		
		public Hashtable Phrases {
			get {
				return _phrases;
			}
			set {
				_phrases = value;
			}
		}		
		
		public string SelectedPhrarse {
			get {
				// If that key is absent from Phrases, the indexer yields null and ToString throws.
				return Phrases[selectedLang.ToString()].ToString();
			}
			set {
				Phrases[selectedLang.ToString()] = value;				
			}
		}
	}
	
	public class PhraseModelUtil
	{
		public static int AVAILABLE_LANGUAGES = 3;
		
		public enum Languages
		{
			en, pt, ch
		}
	}
}
