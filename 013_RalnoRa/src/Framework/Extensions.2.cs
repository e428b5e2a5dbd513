using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using RalnoRa.Utils;

namespace RalnoRa.Framework
{
    /// <summary>
    /// Type metadata read from the entity attributes: keys (UniqueKeyId), display names
    /// (ClassTranslation) and the type hierarchy.
    /// </summary>
    public static partial class Extensions
    {
        /// <summary>
        /// The key properties named by the type's UniqueKeyId (none without one). With prefix they
        /// are named as the columns of the type's extra tables: "Entity_KeyId" for Entity.KeyId.
        /// </summary>
        public static List<string> GetKeys(this Type type, bool withPrefix = false)
        {
            UniqueKeyId uniqueKey = type.GetCustomAttributes(typeof(UniqueKeyId), true).FirstOrDefault() as UniqueKeyId;
            if (uniqueKey == null) return new List<string>();
            return uniqueKey.KeyProperties.Select(k => withPrefix ? type.Name + "_" + k : k).ToList();
        }

        /// <summary>
        /// The entity's values of the keys of GetKeys, in the same order (null where the type has no
        /// such property). The prefix only renames keys, so the values are the same either way.
        /// </summary>
        public static object[] GetKeysValues(this Type type, object entity, bool withPrefix = false)
        {
            return type.GetKeys(false).Select(k => entity == null ? null : type.GetProperty(k)?.GetValue(entity, null)).ToArray();
        }

        /// <summary>
        /// True for a type derived from baseType or implementing it; not for baseType itself.
        /// </summary>
        public static bool InheritsFrom(this Type type, Type baseType)
        {
            return type != null && baseType != null && type != baseType && baseType.IsAssignableFrom(type);
        }

        /// <summary>
        /// The base types from the nearest up, then the interfaces.
        /// </summary>
        public static IEnumerable<Type> GetParentTypes(this Type type)
        {
            if (type == null) yield break;
            for (Type current = type.BaseType; current != null; current = current.BaseType) yield return current;
            foreach (Type implemented in type.GetInterfaces()) yield return implemented;
        }

        /// <summary>
        /// The class's name from its ClassTranslation (plural or singular); the type name without one.
        /// </summary>
        public static string GetClassDisplayName(this Type type, bool plural = true)
        {
            ClassTranslation translation = type.GetCustomAttributes(typeof(ClassTranslation), true).FirstOrDefault() as ClassTranslation;
            if (translation == null) return type.Name;
            return plural ? translation.PluralName : translation.SingularName;
        }

        public static IEnumerable<PropertyInfo> GetPropertiesWithAttribute<TAttribute>(this Type type) where TAttribute : Attribute
        {
            return type.GetProperties().Where(p => p.IsDefined(typeof(TAttribute), true));
        }
    }
}
