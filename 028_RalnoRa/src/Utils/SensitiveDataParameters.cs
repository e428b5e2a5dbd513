/*
 * Pairs a type with one of its property names, plus a flag that exempts the pair from sensitive
 * handling; all three values are fixed by the constructor and exposed read-only.
 */
using System;


namespace RalnoRa.Utils
{
    public class SensitiveDataParameters
    {
        private Type _dataType;

        private string _property;

        private bool _ignoreAsSensitive;

        /// <summary>
        /// Arguments are stored without checks, so null values are kept; ignoreAsSensitive defaults
        /// to false when left out.
        /// </summary>
        public SensitiveDataParameters(Type dataType, string property, bool ignoreAsSensitive = false)
        {
            this._dataType = dataType;
            this._property = property;
            this._ignoreAsSensitive = ignoreAsSensitive;
        }

        public Type DataType
        {
            get
            {
                return this._dataType;
            }
        }

        public string Property
        {
            get
            {
                return this._property;
            }
        }

        public bool IgnoreAsSensitive
        {
            get
            {
                return this._ignoreAsSensitive;
            }
        }
    }
}
