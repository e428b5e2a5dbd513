/*
 * A markup extension that resolves text through Language.Translate using a numeric translation id
 * and up to three optional strings. In the designer it returns the given placeholder string
 * instead.
 */
using System;
using System.Windows.Markup;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.GC.Core.Utils;
using static RalnoRa.GC.Utils.Utils;

namespace RalnoRa.GC.Utils
{
    public class TranslationExtension : MarkupExtension
    {
        private readonly Int32 _translationId;
        private readonly String _placeHolder;
        private readonly String _string1;
        private readonly String _string2;
        private readonly String _string3;

        /// <summary>
        /// The shorter constructors pass null for the missing strings, so every instance is set up
        /// by the five-argument constructor.
        /// </summary>
        public TranslationExtension(string placeHolder, Int32 translationId) : this(placeHolder, translationId, null, null, null) { }
        public TranslationExtension(string placeHolder, Int32 translationId, string string1) : this(placeHolder, translationId, string1, null, null) { }
        public TranslationExtension(string placeHolder, Int32 translationId, string string1, string string2) : this(placeHolder, translationId, string1, string2, null) { }
        public TranslationExtension(string placeHolder, Int32 translationId, string string1, string string2, string string3)
        {
            _placeHolder = placeHolder;
            _translationId = translationId;
            _string1 = string1;
            _string2 = string2;
            _string3 = string3;
        }

        /// <summary>
        /// The strings are checked in order, and only a leading run of non-empty strings is passed
        /// on. For example, if string1 and string3 are set but string2 is empty, Translate receives
        /// only string1, and a null or empty string1 means no strings are passed at all.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (DesignMode.IsInDesignMode)
                return _placeHolder;
            else if (!string.IsNullOrEmpty(_string1) && !string.IsNullOrEmpty(_string2) && !string.IsNullOrEmpty(_string3))
                return Language.Translate(_translationId, _string1, _string2, _string3);
            else if (!string.IsNullOrEmpty(_string1) && !string.IsNullOrEmpty(_string2))
                return Language.Translate(_translationId, _string1, _string2);
            else if (!string.IsNullOrEmpty(_string1))
                return Language.Translate(_translationId, _string1);
            else
                return Language.Translate(_translationId);
        }
    }
}
