using System;
using System.Collections.Generic;

namespace RalnoRa.Utils
{
    /// <summary>
    /// Compares by the given rule. Every object gets the same hash code, so sets and dictionaries
    /// built with it decide by the rule alone.
    /// </summary>
    public class GenericEqualityComparer<T> : IEqualityComparer<T>
    {
        private readonly Func<T, T, bool> _equals;

        public GenericEqualityComparer(Func<T, T, bool> equals)
        {
            _equals = equals ?? throw new ArgumentNullException(nameof(equals));
        }

        public bool Equals(T x, T y)
        {
            if (ReferenceEquals(x, y))
                return true;
            if (x == null || y == null)
                return false;
            return _equals(x, y);
        }

        public int GetHashCode(T obj)
        {
            return 0;
        }
    }
}
