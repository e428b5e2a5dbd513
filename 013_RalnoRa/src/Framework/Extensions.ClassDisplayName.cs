using System;
using System.Linq;
using RalnoRa.Utils;

namespace RalnoRa.Framework
{
    /// <summary>
    /// The display names of entity types, from their ClassTranslation attribute.
    /// </summary>
    public static partial class Extensions
    {
        /// <summary>
        /// The class's name from its ClassTranslation (plural or singular); the type name without one.
        /// </summary>
        public static string GetClassDisplayName(this Type type, bool plural = true)
        {
            ClassTranslation translation = type.GetCustomAttributes(typeof(ClassTranslation), true).FirstOrDefault() as ClassTranslation;
            if (translation == null) return type.Name;
            return plural ? translation.PluralName : translation.SingularName;
        }
    }
}
