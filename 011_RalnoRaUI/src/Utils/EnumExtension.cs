/*
 * XAML markup extension that turns an enum type into an array of EnumMember pairs, each holding a
 * value and its translated description, for use as an items source; in the designer it returns the
 * type itself instead.
 */
using System;
using System.Linq;
using System.Windows.Markup;
using RalnoRa.GC.Core.Utils;
using static RalnoRa.UI.Utils.Utils;

namespace RalnoRa.UI.Utils
{
    public class EnumExtension : MarkupExtension
    {
        private readonly Type _enumType;

        public EnumExtension(Type enumType)
        {
            _enumType = enumType;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (DesignMode.IsInDesignMode)
                return _enumType;

            // The order follows Enum.GetValues, which sorts by underlying value.
            return Enum.GetValues(_enumType).Cast<object>().Select(enumValue => new EnumMember
            {
                Value = enumValue,
                Description = ((Enum)enumValue).GetEnumTranslation()
            }).ToArray();
        }

        public class EnumMember
        {
            public string Description { get; set; }
            public object Value { get; set; }
        }
    }
}
