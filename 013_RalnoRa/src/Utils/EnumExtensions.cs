using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using RalnoRa.License;

namespace RalnoRa.Utils
{
    public static class EnumExtensions
    {
        /// <summary>
        /// The attribute on the value's member. A value can stand under several names (the names its callers
        /// give it), and ToString gives any one of them, so the member is the one of that value that carries it.
        /// </summary>
        internal static T GetMemberAttribute<T>(Type enumType, object value) where T : Attribute
        {
            return enumType.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => Equals(f.GetValue(null), value))
                .Select(f => f.GetCustomAttributes(typeof(T), false).FirstOrDefault() as T).FirstOrDefault(a => a != null);
        }

        public static string GetEnumDisplayName(this Enum value)
        {
            // Combined flags and undefined numbers have no member; for them, as for a member without
            // the attribute, the name (ToString) is returned.
            if (!(GetMemberAttribute<EnumDisplayNameAttribute>(value.GetType(), value) is EnumDisplayNameAttribute attribute))
                return value.ToString();
            return attribute.DisplayName;
        }

        public static string GetEnumValueDescription(this Enum value)
        {
            if (!(GetMemberAttribute<EnumValueDescriptionAttribute>(value.GetType(), value) is EnumValueDescriptionAttribute attribute))
                return value.ToString();
            return attribute.Description;
        }

        public static bool GetEnumBrowsable(this Enum value)
        {
            // A member without BrowsableAttribute counts as visible.
            if (!(value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(BrowsableAttribute), false).FirstOrDefault() is BrowsableAttribute attribute))
                return true;
            return attribute.Browsable;
        }

        public static List<string> GetEnumDisplayNames<T>(this T value) where T : Type
        {
            // Only enum types are accepted; any other Type throws before reflection runs.
            if (!value.IsEnum)
                throw new ArgumentException("Only enumerators are accepted here!");

            // Names follow GetEnumValues order, which sorts by the unsigned magnitude of the
            // values rather than declaration order.
            List<string> list = (from e in value.GetEnumValues().Cast<Enum>() select e.GetEnumDisplayName()).ToList();

            return list;
        }

        public static List<T> GetEnumValuesList<T>(this Type value) where T : Enum
        {
            // T must be the enum type of value; otherwise the cast yields null and ToList throws.
            return (value.GetEnumValues() as IEnumerable<T>).ToList();
        }

        /// <summary>
        /// Verifica se o produto é GC - Gestão Comercial
        /// </summary>
        public static bool IsGC(this XDProducts value)
        {
            // Any product not listed here, including new members, counts as outside the family.
            return value switch
            {
                XDProducts.GCTablet => true,
                XDProducts.GCWeb => true,
                XDProducts.GCDesktopBasic => true,
                XDProducts.GCDesktop => true,
                XDProducts.GCWebBasic => true,
                XDProducts.GCDesktopClientOnly => true,
                XDProducts.GCMobile => true,
                XDProducts.GCMobileBasic => true,
                XDProducts.GCWebMV => true,
                XDProducts.GCCustom => true,
                _ => false,
            };
        }
    }
}
