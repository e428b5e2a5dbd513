/*
 * Reads notification card templates by key from a XAML resource dictionary in this assembly.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace RalnoRa.GC.Factories
{
    internal static class NotificationItemDataTemplates
    {
        private static System.Uri resourceDictionaryUri = new System.Uri("/RalnoRa.GC;component/DataTemplates/NotificationCardTemplates.xaml", System.UriKind.RelativeOrAbsolute);
        /// <summary>
        /// The key list is read once, when the class initializes, so Contains reflects the
        /// dictionary as it was loaded then.
        /// </summary>
        private static IEnumerable<string> _templatesKeys = new ResourceDictionary() { Source = resourceDictionaryUri }.Keys.Cast<string>();
        public static bool Contains(string resourceKey) => _templatesKeys.Contains(resourceKey);

        /// <summary>
        /// Builds a new dictionary from the same source on each call.
        /// </summary>
        public static object Get(string resourceKey) => new ResourceDictionary() { Source = resourceDictionaryUri }[resourceKey];
    }
}
