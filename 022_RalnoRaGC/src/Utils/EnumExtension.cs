/*
 * A XAML markup extension that turns an enum type into an array of EnumMember items for binding,
 * such as a combo box source. Members for which GetEnumBrowsable returns false are left out, and
 * each item pairs the member's value with its text from GetEnumTranslation.
 */
using System;
using System.Linq;
using System.Windows.Markup;
using RalnoRa.Utils;
using RalnoRa.GC.Core.Utils;
using static RalnoRa.GC.Utils.Utils;

namespace RalnoRa.GC.Utils
{
    public class EnumExtension : MarkupExtension
    {
        private readonly Type _enumType;
        private readonly Boolean _isInteger;

        /// <summary>
        /// With this constructor _isInteger stays false, so each Value holds the enum member
        /// itself.
        /// </summary>
        public EnumExtension(Type enumType)
        {
            this._enumType = enumType;
        }

        public EnumExtension(Type enumType, Boolean isInteger)
        {
            this._enumType = enumType;
            this._isInteger = isInteger;
        }

        public override object ProvideValue(System.IServiceProvider serviceProvider)
        {
            // In the designer the Type object is returned instead of a member list.
            if (DesignMode.IsInDesignMode)
                return (_enumType);

            // Integer mode unboxes each value to Int32, which only succeeds for enums whose
            // underlying type is int.
            if (_isInteger)
                return Enum.GetValues(_enumType).Cast<Object>().Where(enumValue => EnumExtensions.GetEnumBrowsable((Enum)enumValue))
                    .Select(enumValue => new EnumMember { Value = (Int32)enumValue, Description = ((Enum)enumValue).GetEnumTranslation() })
                    .ToArray();
            else
                return Enum.GetValues(_enumType).Cast<Object>().Where(enumValue => EnumExtensions.GetEnumBrowsable((Enum)enumValue))
                    .Select(enumValue => new EnumMember { Value = enumValue, Description = ((Enum)enumValue).GetEnumTranslation() })
                    .ToArray();
        }

        /// <summary>
        /// The item type built by ProvideValue; Description holds the translated text and Value
        /// holds either the enum member or its Int32.
        /// </summary>
        public class EnumMember
        {
            public string Description { get; set; }
            public object Value { get; set; }
        }
    }

}
