using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using RalnoRa.Utils.Printing;

namespace RalnoRa.Utils
{
    /// <summary>
    /// Builds sample data of a type for the layout designers (an object whose lists hold one
    /// element each, two levels deep), and tells what a list or dictionary holds.
    /// </summary>
    public class EntityFiller
    {
        private const int MaxDepth = 2;

        private readonly Type _type;

        public EntityFiller(Type type)
        {
            _type = type;
        }

        /// <summary>
        /// A new object of the type; the first metadata entry with a content type names the type to
        /// build instead.
        /// </summary>
        public object FillObject(List<LayoutMetaData> metaData = null)
        {
            Type type = metaData?.FirstOrDefault(x => x != null && x.ContentType != null)?.ContentType ?? _type;
            return Fill(type, 0);
        }

        /// <summary>
        /// The element type of a list (of its generic argument, or of its first element); null for
        /// anything else.
        /// </summary>
        public static Type ListOfWhat(object list)
        {
            if (list == null)
                return null;
            Type type = list.GetType();
            if (type.IsArray)
                return type.GetElementType();
            Type generic = type.GetInterfaces().Concat(new[] { type })
                .FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>));
            if (generic != null)
                return generic.GetGenericArguments()[0];
            if (list is IEnumerable enumerable)
                return enumerable.Cast<object>().FirstOrDefault(x => x != null)?.GetType();
            return null;
        }

        /// <summary>
        /// The key and value types of a dictionary; both null for anything else.
        /// </summary>
        public static void DictionaryOfWhat(object dictionary, out Type keyType, out Type valueType)
        {
            keyType = null;
            valueType = null;
            if (dictionary == null)
                return;
            Type type = dictionary.GetType();
            Type generic = type.GetInterfaces().Concat(new[] { type })
                .FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IDictionary<,>));
            if (generic != null)
            {
                keyType = generic.GetGenericArguments()[0];
                valueType = generic.GetGenericArguments()[1];
            }
        }

        private static object Fill(Type type, int depth)
        {
            if (type == null || type.IsAbstract || type.IsInterface || type.GetConstructor(Type.EmptyTypes) == null)
                return null;
            object obj;
            try
            {
                obj = Activator.CreateInstance(type);
            }
            catch (Exception)
            {
                return null;
            }
            if (depth >= MaxDepth)
                return obj;

            foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (!property.CanRead || property.GetIndexParameters().Length > 0)
                    continue;
                try
                {
                    Type propertyType = property.PropertyType;
                    if (propertyType.IsGenericType && propertyType.GetGenericTypeDefinition() == typeof(List<>))
                    {
                        IList list = (property.GetValue(obj) as IList) ?? (property.CanWrite ? (IList)Activator.CreateInstance(propertyType) : null);
                        object element = Fill(propertyType.GetGenericArguments()[0], depth + 1);
                        if (list != null && element != null && list.Count == 0)
                        {
                            list.Add(element);
                            if (property.CanWrite)
                                property.SetValue(obj, list);
                        }
                    }
                    else if (property.CanWrite && propertyType.IsClass && propertyType != typeof(string) && property.GetValue(obj) == null)
                    {
                        object value = Fill(propertyType, depth + 1);
                        if (value != null)
                            property.SetValue(obj, value);
                    }
                }
                catch (Exception)
                {
                    // A property that cannot be read or set is left as the constructor made it.
                }
            }
            return obj;
        }
    }
}
