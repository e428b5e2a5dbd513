using System.Collections.Generic;
using System.Linq;

namespace RalnoRa.Utils
{
    public static partial class Extensions
    {
        /// <summary>
        /// True when the value equals one of the given values.
        /// </summary>
        public static bool In<T>(this T value, params T[] values)
        {
            return values != null && values.Contains(value, EqualityComparer<T>.Default);
        }
    }
}
