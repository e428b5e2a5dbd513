using System;

namespace RalnoRa.Utils
{
    /// <summary>
    /// A longer explanation of an enum value (e.g. of a flag in a settings list): a text id of the
    /// language file or a fixed text; null is none.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class EnumValueDescriptionAttribute : Attribute
    {
        private readonly int? _textId;
        private readonly string _description;

        public EnumValueDescriptionAttribute(int textId)
        {
            _textId = textId;
        }

        public EnumValueDescriptionAttribute(string description)
        {
            _description = description;
        }

        public string Description
        {
            get { return _textId.HasValue ? Localization.Language.Translate(_textId.Value) : _description; }
        }
    }
}
