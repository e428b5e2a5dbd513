using System;
using System.Reflection;
using RalnoRa.Entities;

namespace RalnoRa.Utils
{
    public static class TypeExtensions
    {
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
