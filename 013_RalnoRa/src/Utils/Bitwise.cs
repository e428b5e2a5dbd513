using System.Collections.Generic;

namespace RalnoRa.Utils
{
    /// <summary>
    /// A set of bits stored as one number, such as the sensitive-data levels an entity type, an
    /// address or a contact is marked with (bit 1 read, bit 2 write), or the answers chosen to a
    /// consent question. Converts to and from its number.
    /// </summary>
    public struct Bitwise
    {
        public static readonly Bitwise NoReadNoWrite = new Bitwise(0);
        public static readonly Bitwise ReadNoWrite = new Bitwise(1);
        public static readonly Bitwise NoReadWrite = new Bitwise(2);
        public static readonly Bitwise ReadWrite = new Bitwise(3);

        private readonly int _value;

        public Bitwise(int value)
        {
            _value = value;
        }

        public static implicit operator int(Bitwise value)
        {
            return value._value;
        }

        public static implicit operator Bitwise(int value)
        {
            return new Bitwise(value);
        }

        /// <summary>The bits set in a number, e.g. 5 gives 1 and 4.</summary>
        public static HashSet<int> GetValues(int value)
        {
            var values = new HashSet<int>();
            for (int bit = 1; bit > 0 && bit <= value; bit <<= 1)
            {
                if ((value & bit) == bit)
                    values.Add(bit);
            }
            return values;
        }

        /// <summary>
        /// Whether bit number n (the value 2^n) is set: sensitive data level n is bit n, so level 1
        /// is 2.
        /// </summary>
        public bool HasIntFlag(int n)
        {
            return n >= 0 && n < 31 && (_value & (1 << n)) != 0;
        }

        public override string ToString()
        {
            return _value.ToString();
        }
    }
}
