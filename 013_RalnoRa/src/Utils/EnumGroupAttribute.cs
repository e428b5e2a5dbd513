using System;

namespace RalnoRa.Utils
{
    /// <summary>
    /// The group (a text id of the language file) an enum value is listed under.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class EnumGroupAttribute : Attribute
    {
        private readonly int _textId;

        public EnumGroupAttribute(int textId)
        {
            _textId = textId;
        }

        public string Name
        {
            get { return Localization.Language.Translate(_textId); }
        }
    }
}
