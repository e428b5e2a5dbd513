using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;

namespace RalnoRa.Utils
{
    /// <summary>
    /// Extensions of framework types: Unix times, text replacing, JSON, hashes, images, entity
    /// keys and type hierarchy read from attributes, and the fixed-width fields of device protocols.
    /// </summary>
    public static partial class Extensions
    {
        private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Milliseconds since 1970-01-01 UTC of this date (local unless marked UTC).
        /// </summary>
        public static long ToUnix(this DateTime date)
        {
            DateTime utc = date.Kind == DateTimeKind.Utc ? date : DateTime.SpecifyKind(date, DateTimeKind.Local).ToUniversalTime();
            return (long)(utc - UnixEpoch).TotalMilliseconds;
        }

        /// <summary>
        /// Milliseconds since 1970-01-01 UTC of the date given; the date it is called on is not used.
        /// </summary>
        public static long ToUnix(this DateTime unused, DateTime date)
        {
            return date.ToUnix();
        }

        /// <summary>
        /// The local date of a count of milliseconds since 1970-01-01 UTC; the date it is called on is not used.
        /// </summary>
        public static DateTime FromUnix(this DateTime unused, long milliseconds)
        {
            return UnixEpoch.AddMilliseconds(milliseconds).ToLocalTime();
        }

        /// <summary>
        /// The first day (at midnight) of the week of this date, weeks starting on firstDay.
        /// </summary>
        public static DateTime FirstDayOfWeek(this DateTime date, DayOfWeek firstDay)
        {
            int offset = (7 + (date.DayOfWeek - firstDay)) % 7;
            return date.Date.AddDays(-offset);
        }

        public static string ReplaceFirst(this string text, string search, string replace)
        {
            int position = string.IsNullOrEmpty(search) ? -1 : text.IndexOf(search, StringComparison.Ordinal);
            return position < 0 ? text : text.Substring(0, position) + replace + text.Substring(position + search.Length);
        }

        public static string ReplaceLast(this string text, string search, string replace)
        {
            int position = string.IsNullOrEmpty(search) ? -1 : text.LastIndexOf(search, StringComparison.Ordinal);
            return position < 0 ? text : text.Substring(0, position) + replace + text.Substring(position + search.Length);
        }

        public static string RemoveInvalidFileNameAndPathChars(this string text)
        {
            if (string.IsNullOrEmpty(text)) return text;
            char[] invalid = Path.GetInvalidFileNameChars().Union(Path.GetInvalidPathChars()).ToArray();
            return new string(text.Where(c => !invalid.Contains(c)).ToArray());
        }

        public static string ToJson(this object value)
        {
            return JsonConvert.SerializeObject(value);
        }

        public static T ToObject<T>(this string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }

        public static string GetHash(this string text, Hash.HashType hashType, Encoding enc = null)
        {
            return Hash.GetHash(text, hashType, enc);
        }

        public static bool CheckHash(this string original, string hashString, Hash.HashType hashType, Encoding enc = null)
        {
            return Hash.CheckHash(original, hashString, hashType, enc);
        }

        /// <summary>
        /// A copy of the image drawn at width x height pixels with the resolution given (dpi); a
        /// resolution of 0 keeps the image's own.
        /// </summary>
        public static Image ResizeImage(this Image image, int width, int height, float horizontalResolution = 0, float verticalResolution = 0)
        {
            Bitmap result = new Bitmap(width, height);
            result.SetResolution(horizontalResolution > 0 ? horizontalResolution : image.HorizontalResolution,
                                 verticalResolution > 0 ? verticalResolution : image.VerticalResolution);
            using (Graphics graphics = Graphics.FromImage(result))
            {
                graphics.CompositingQuality = CompositingQuality.HighQuality;
                graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                graphics.SmoothingMode = SmoothingMode.HighQuality;
                graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
                graphics.DrawImage(image, 0, 0, width, height);
            }
            return result;
        }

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
        /// A new instance made by the type's parameterless constructor.
        /// </summary>
        public static object NewInstance(this Type type)
        {
            return Activator.CreateInstance(type);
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

        public static IEnumerable<PropertyInfo> GetPropertiesWithAttribute<TAttribute>(this Type type) where TAttribute : Attribute
        {
            return type.GetProperties().Where(p => p.IsDefined(typeof(TAttribute), true));
        }

        /// <summary>The value of the object's property of that name (null when it has none).</summary>
        public static object GetPropertyValue(this object value, string propertyName)
        {
            PropertyInfo property = value?.GetType().GetProperty(propertyName);
            return property == null ? null : property.GetValue(value, null);
        }

        /// <summary>
        /// The assembly's types that can be loaded: when some fail (a missing dependency), the others.
        /// </summary>
        public static IEnumerable<Type> GetLoadableTypes(this Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }

        /// <summary>
        /// The text of the object's property laid out as its StringPadding attribute says (the
        /// plain text without one).
        /// </summary>
        public static string GetStringWithPadding(this object value, string propertyName)
        {
            PropertyInfo property = value.GetType().GetProperty(propertyName);
            if (property == null) throw new ArgumentException("No property " + propertyName, nameof(propertyName));
            string text = Convert.ToString(property.GetValue(value, null));
            StringPadding padding = property.GetCustomAttributes(typeof(StringPadding), true).FirstOrDefault() as StringPadding;
            return padding == null ? text ?? string.Empty : padding.Apply(text);
        }
    }
}
