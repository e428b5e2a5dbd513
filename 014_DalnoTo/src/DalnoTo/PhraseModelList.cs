/*
 * A list of PhraseModel objects tagged with a language chosen from its own three-value enum.
 */
using System.Collections.Generic;

namespace DalnoTo
{
	public class PhraseModelList : List<PhraseModel>
	{
		public enum LangType
		{
			en, pt, ch
		}
		public LangType SelectedLangType;
		
		public PhraseModelList (LangType selectedLangType)
		{
			SelectedLangType = selectedLangType;
		}
	}
}
