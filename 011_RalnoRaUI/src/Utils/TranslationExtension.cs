/*
 * XAML markup extension that resolves a translated string by id at load time, passing up to three
 * substitution strings; in the designer it returns the placeholder text.
 */
using System;
using System.Windows.Markup;
using static RalnoRa.Utils.Localization;
using static RalnoRa.UI.Utils.Utils;

namespace RalnoRa.UI.Utils
{
    public class TranslationExtension : MarkupExtension
    {
        private readonly int _translationId;
        private readonly string _placeHolder;

        private readonly string _string1;
        private readonly string _string2;
        private readonly string _string3;


        /// <summary>
        /// The shorter constructors fill the missing strings with null, so XAML may pass two to
        /// five arguments.
        /// </summary>
        public TranslationExtension(string placeHolder, int translationId)
            : this(placeHolder, translationId, null, null, null)
        { }

        public TranslationExtension(string placeHolder, int translationId, string string1)
            : this(placeHolder, translationId, string1, null, null)
        { }

        public TranslationExtension(string placeHolder, int translationId, string string1, string string2)
            : this(placeHolder, translationId, string1, string2, null)
        { }

        public TranslationExtension(string placeHolder, int translationId, string string1, string string2, string string3)
        {
            _placeHolder = placeHolder;
            _translationId = translationId;
            _string1 = string1;
            _string2 = string2;
            _string3 = string3;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (DesignMode.IsInDesignMode)
                return _placeHolder;

            // Strings are passed only as a leading run of non-empty values. With string1 and
            // string3 set but string2 empty, only string1 is passed; with string1 empty, none are
            // passed and the plain Translate overload is used.
            if (!String.IsNullOrEmpty(_string1) && !String.IsNullOrEmpty(_string2) && !String.IsNullOrEmpty(_string3))
            {
                return Language.Translate(_translationId, new string[] { _string1, _string2, _string3 });
            }
            else if (!String.IsNullOrEmpty(_string1) && !String.IsNullOrEmpty(_string2))
            {
                return Language.Translate(_translationId, new string[] { _string1, _string2 });
            }
            else if (!String.IsNullOrEmpty(_string1))
            {
                return Language.Translate(_translationId, new string[] { _string1 });
            }
            return Language.Translate(_translationId);
        }
    }
}
