using RalnoRa.Entities;
using System;
using System.Text;

namespace RalnoRa.Utils {
    public static partial class Extensions {
        /// <summary>
        /// Function <c>ToBase64</c> converts string value to its base64 encoded string
        /// </summary>
        public static string ToBase64(this string value) {
            // Null and empty both yield an empty string rather than an exception.
            if (string.IsNullOrEmpty(value)) {
                return string.Empty;
            }

            var stringArray = Convert.ToBase64String(Encoding.UTF8.GetBytes(value));
            return stringArray;
        }

        /// <summary>
        /// Function <c>FromBase64</c> converts base64 encoded string to its original value
        /// </summary>
        public static string FromBase64(this string encodedString) {
            if (string.IsNullOrEmpty(encodedString)) {
                return string.Empty;
            }

            // Throws FormatException when the input is not valid base64; only null or empty are
            // caught above.
            var bytes = Convert.FromBase64String(encodedString);
            var decodedString = Encoding.UTF8.GetString(bytes);
            return decodedString;
        }

        /// <summary>
        /// Function <c>ParseIntOrDefault</c> tries to convert value to type int, otherwise returns default value
        /// </summary>
        public static int ParseIntOrDefault(this string value) {
            // Null, empty, non-numeric and out-of-range input all return 0, so a stored 0 cannot
            // be told apart from a parse failure.
            if (string.IsNullOrEmpty(value)) {
                return default;
            }

            if (!int.TryParse(value, out int result)) {
                return default;
            }

            return result;
        }

        /// <summary>
        /// Function <c>ToBool</c> converts int to type boolean
        /// </summary>
        public static bool ToBool(this int value) {
            // Any non-zero value, including negatives, counts as true.
            return value != 0;
        }

        /// <summary>
        /// Function <c>ToInt</c> converts boolean to type int
        /// </summary>
        /// <summary>The value of an enum member as a number (what it is stored and sent as).</summary>
        public static int ToInt(this Enum value) {
            return Convert.ToInt32(value);
        }

        public static int ToInt(this bool value) {
            return value ? 1 : 0;
        }

        public static NLog.LogLevel ToNLogLevel(this XDLogLevel logLevel) {
            switch (logLevel) {
                case XDLogLevel.Trace:
                return NLog.LogLevel.Trace;
                case XDLogLevel.Debug:
                return NLog.LogLevel.Debug;
                case XDLogLevel.Info:
                return NLog.LogLevel.Info;
                case XDLogLevel.Warn:
                return NLog.LogLevel.Warn;
                case XDLogLevel.Error:
                return NLog.LogLevel.Error;
                case XDLogLevel.Fatal:
                return NLog.LogLevel.Fatal;
                // Unknown enum values fall back to Info instead of throwing.
                default:
                return NLog.LogLevel.Info;
            }
        }
    }
}
