using System;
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
    /// Extensions of framework types: Unix times, text replacing, JSON, hashes, images and the
    /// fixed-width fields of device protocols.
    /// </summary>
    internal static partial class Extensions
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
        public static Image ResizeImage(this Image image, int width, int height, float horizontalResolution, float verticalResolution)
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
