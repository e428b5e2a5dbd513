/*
 * Attributes that give properties a display name or category, translated each time it is read by
 * passing an integer string id to Language.Translate. DisplayNameLocalized can also fill format
 * placeholders from fixed parameters, or pass literal text through Translate(string).
 */
using System;
using System.ComponentModel;

using static RalnoRa.Utils.Localization;

namespace RalnoRa.Utils
{
	/// <summary>
	/// Class for DisplayName Localization on PropertyGrid
	/// </summary>
    public class DisplayNameLocalized : Attribute
    {
		int _stringId;
		string[] _parameters;
		string _text;
		
		public DisplayNameLocalized(int stringId, params string[] parameters)
        {
            _stringId = stringId;
			// An empty or missing parameter list is stored as null, so DisplayName skips
			// string.Format and leaves any braces in the translation as they are.
			_parameters = parameters != null && parameters.Length > 0 ? parameters : null;
        }

		/// <summary>
		/// A name given as text: it goes through Translate(string), which shows it as written.
		/// </summary>
		public DisplayNameLocalized(string text)
		{
			_text = text;
		}

        public string DisplayName
        {
            get
            {
				// Text given to the string constructor wins over the id; otherwise, with id 5 and
				// parameter "A", the {0} in the translation of 5 is replaced by "A".
				if (_text != null)
				{
					return Language.Translate(_text);
				}
				if (_parameters != null)
				{
					return (string.Format(Language.Translate(_stringId), _parameters));
				} 
				return (Language.Translate(_stringId));
		    }
		}
	}
		
	public class CategoryLocalized : CategoryAttribute
	{
		int _stringId;
		
		public CategoryLocalized(int stringId) : base()
		{
			_stringId = stringId;
		}

        /// <summary>
        /// The category value passed in is ignored; the name comes only from the id, looked up
        /// again on each call.
        /// </summary>
        protected override string GetLocalizedString(string value)
        {
            return (Language.Translate(_stringId));
        }
	}
	
	public class PropertyGridDisplayNameLocalized : DisplayNameAttribute
	{
		int _stringId;
		
		public PropertyGridDisplayNameLocalized(int stringId)
		{
			_stringId = stringId;
		}
		
        public override string DisplayName
        {
			get {
				return (Language.Translate(_stringId));
		    }
		}
	}
}
