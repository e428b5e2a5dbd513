using System;
using System.Reflection;
using RalnoRa.Entities;

namespace RalnoRa.Utils
{
    public static class TypeExtensions
    {
        /// <summary>
        /// The value of the named property of obj (an object of this type), or null when the type
        /// has no such property.
        /// </summary>
        public static object GetValue(this Type type, string propertyName, object obj)
        {
            return type.GetProperty(propertyName)?.GetValue(obj);
        }

        /// <summary>
        /// The text that describes an entity of this type in lookups: the property its
        /// [DescriptionField] names, else its Description, else its Name.
        /// </summary>
        public static object GetDescription(this Type type, object entity)
        {
            string field = type.GetCustomAttribute<DescriptionFieldAttribute>()?.FieldName;
            PropertyInfo property = type.GetProperty(field ?? "Description") ?? type.GetProperty("Name");
            return property?.GetValue(entity);
        }
    }
}
