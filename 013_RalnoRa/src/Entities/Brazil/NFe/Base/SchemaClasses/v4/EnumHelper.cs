using System;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4
{
    public static class EnumHelper
    {
        // Convert raw XML value to matching enum
        public static TEnum FromXmlValue<TEnum>(this object rawValue) where TEnum : struct, Enum
        {
            // A null rawValue throws here, before the type check.
            Type valueType = rawValue.GetType();

            if (valueType != typeof(string) && valueType != typeof(int) && !valueType.IsEnum)
            {
                throw new ArgumentException("Invalid raw value type: " + valueType.Name + ". Expected string, int, or enum type.");
            }

            Type enumType = typeof(TEnum);

            // Loop through all fields in the enum
            foreach (var field in enumType.GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static))
            {
                // Fields without XmlEnum are never matched, even when their member name equals the
                // raw value.
                var xmlAttribute = field.GetCustomAttribute<XmlEnumAttribute>();

                if (xmlAttribute != null)
                {

                    // The enum check runs first; for an enum input the int/string check always
                    // returns null, so only one of the two can match.
                    TEnum? result = TryMatchByEnum<TEnum>(field, rawValue, xmlAttribute)
                        ?? TryMatchByIntOrString<TEnum>(field, rawValue, xmlAttribute);

                    if (result.HasValue)
                    {
                        // The first matching field in declaration order wins, so duplicate XML
                        // names resolve to the earlier member.
                        return result.Value;
                    }
                }
            }

            throw new ArgumentException($"No matching enum value found for {rawValue} in {enumType.Name}");
        }

        // Get XML value from enum, converted to the desired type (string or int)
        public static TValue GetXmlValueAs<TValue>(this Enum value)
        {
            if (typeof(TValue) != typeof(string) && typeof(TValue) != typeof(int))
            {
                throw new ArgumentException("Invalid raw value type: " + typeof(TValue).Name + ". Expected string or int.");
            }

            // Get the field corresponding to the enum value
            var field = value.GetType().GetField(value.ToString());

            // The value must be a single defined member carrying XmlEnum; a combined or undefined
            // value makes the field or attribute lookup null.
            var xmlAttribute = field.GetCustomAttribute<XmlEnumAttribute>();

            // Use the Name property of the XmlEnumAttribute and convert it to the desired type
            return (TValue)Convert.ChangeType(xmlAttribute.Name, typeof(TValue));
        }


        // Try to match by enum type
        private static TEnum? TryMatchByEnum<TEnum>(System.Reflection.FieldInfo field, object rawValue, XmlEnumAttribute xmlAttribute) where TEnum : struct, Enum
        {
            if (rawValue.GetType().IsEnum)
            {
                // Try to match int or string name for enum rawValue                
                bool intRawValue = int.TryParse(xmlAttribute.Name, out int tryIntValue) && tryIntValue == (int)rawValue;
                // Lets an enum of another type map by its member name, e.g. a member named "A"
                // matches the XML name "A".
                bool stringNameRawValue = xmlAttribute.Name.Equals(rawValue.ToString());
                if (intRawValue || stringNameRawValue)
                {
                    return (TEnum)field.GetValue(null);
                }
            }

            return null;
        }

        // Try to match by int or string
        private static TEnum? TryMatchByIntOrString<TEnum>(System.Reflection.FieldInfo field, object rawValue, XmlEnumAttribute xmlAttribute) where TEnum : struct, Enum
        {
            Type valueType = rawValue.GetType();
            if (!valueType.IsEnum)
            {
                // For int input every attributed field's XML name must parse as int, or ChangeType
                // throws before later fields are tried.
                if (Convert.ChangeType(xmlAttribute.Name, valueType).Equals(rawValue))
                {
                    return (TEnum)field.GetValue(null);
                }
            }
            return null;

        }
    }
}
