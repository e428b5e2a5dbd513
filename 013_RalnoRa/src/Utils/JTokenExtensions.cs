/*
 * JSON helpers for checking and reading values on a JToken.
 */
using Newtonsoft.Json.Linq;
using System;

namespace RalnoRa.Utils
{
    public static class JTokenExtensions
    {
        /// <summary>
        /// key is a JSONPath for SelectToken, so dotted paths work as well as plain names.
        /// </summary>
        public static Boolean Contains(this JToken expected, String key)
        {
            return expected.SelectToken(key) != null;
        }

        /// <summary>
        /// A missing path gives false; otherwise the token is converted to T and compared with
        /// Equals.
        /// </summary>
        public static Boolean AreSame<T>(this JToken expected, String expectedKey, T expectedValue)
        {
            var areEqual = false;
            if (expected.Contains(expectedKey))
            {
                areEqual = expected.SelectToken(expectedKey).Value<T>().Equals(expectedValue);
            }

            return areEqual;
        }

        /// <summary>
        /// Prefix check ignores case using invariant culture.
        /// </summary>
        public static Boolean ValueStartsWith(this JToken expected, String expectedKey, String expectedValue)
        {
            var areEqual = false;
            if (expected.Contains(expectedKey))
            {
                areEqual = expected.SelectToken(expectedKey).Value<String>().StartsWith(expectedValue, StringComparison.InvariantCultureIgnoreCase);
            }

            return areEqual;
        }

        /// <summary>
        /// Looks up a direct child by key, not by path. Null and default(T) both fall back, so a
        /// stored 0 or false returns defaultValue.
        /// </summary>
        public static T GetValueOrDefault<T>(this JToken expected, Object expectedKey, T defaultValue)
        {
            var value = expected.Value<T>(expectedKey);
            if (value != null && !value.Equals(default(T)))
            {
                return value;
            }
            return defaultValue;
        }
    }
}
