using System;

namespace RalnoRa.Utils
{
    /// <summary>
    /// The translated names of an entity class, one item and many: text ids of the language file or
    /// fixed texts. One id or text serves for both. A negative singular id -n names the n-th of a
    /// numbered set: the plural text followed by n.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, AllowMultiple = false, Inherited = true)]
    public class ClassTranslation : Attribute
    {
        private readonly int _singularTextId;
        private readonly int _pluralTextId;
        private readonly string _singularName;
        private readonly string _pluralName;

        public ClassTranslation(int textId) : this(textId, textId)
        {
        }

        public ClassTranslation(int singularTextId, int pluralTextId)
        {
            _singularTextId = singularTextId;
            _pluralTextId = pluralTextId;
        }

        public ClassTranslation(string name) : this(name, name)
        {
        }

        public ClassTranslation(string singularName, string pluralName)
        {
            _singularName = singularName;
            _pluralName = pluralName;
        }

        public string SingularName
        {
            get
            {
                if (_singularName != null) return _singularName;
                if (_singularTextId < 0) return PluralName + " " + (-_singularTextId);
                return Localization.Language.Translate(_singularTextId);
            }
        }

        public string PluralName
        {
            get { return _pluralName ?? Localization.Language.Translate(_pluralTextId); }
        }
    }
}
