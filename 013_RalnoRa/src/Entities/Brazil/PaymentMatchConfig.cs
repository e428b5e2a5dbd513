using System;
using System.Collections.Generic;
using System.Linq;

namespace RalnoRa.Entities.Brazil
{
    /// <summary>
    /// The choices of a delivery platform's new payment match (type, method, brand), as labels of
    /// its translation, and whether a chosen combination is already matched. The platform's config
    /// (iFood, PediZap) gives its translation and the matches already made. A null brand means not
    /// applicable and an empty method or brand means any.
    /// </summary>
    public abstract class PaymentMatchConfig
    {
        private readonly IReadOnlyDictionary<string, string> _types;
        private readonly IReadOnlyDictionary<string, string> _methods;
        private readonly IReadOnlyDictionary<string, string> _brands;
        private readonly Dictionary<string, Dictionary<string, HashSet<string>>> _matches;
        private readonly string _na;
        private readonly string _any;

        protected PaymentMatchConfig(IReadOnlyDictionary<string, string> types, IReadOnlyDictionary<string, string> methods,
            IReadOnlyDictionary<string, string> brands, IReadOnlyDictionary<string, HashSet<string>> matches,
            string na, string any, IEnumerable<Tuple<string, string, string>> existingMatches)
        {
            _types = types;
            _methods = methods;
            _brands = brands;
            _na = na;
            _any = any;
            _matches = matches.ToDictionary(t => t.Key, t => t.Value.ToDictionary(m => m, m => new HashSet<string>()));

            foreach (var match in existingMatches)
            {
                if (match.Item1 != null && match.Item2 != null && _matches.ContainsKey(match.Item1) &&
                    _matches[match.Item1].ContainsKey(match.Item2))
                {
                    _matches[match.Item1][match.Item2].Add(match.Item3);
                }
            }
        }

        public string[] GetTypes(out int first)
        {
            first = 0;
            return _types.Values.ToArray();
        }

        /// <summary>first: 1 the first method after "any", 0 only "any", -1 only "not applicable".</summary>
        public string[] GetMethods(string typeValue, out int first)
        {
            if (!TryGetKey(_types, typeValue, out var key))
            {
                first = -1;
                return new[] { _na };
            }

            var methods = _matches[key].Keys.Where(x => !string.IsNullOrEmpty(x))
                .Select(y => _methods.ContainsKey(y) ? _methods[y] : y).ToList();
            methods.Insert(0, _any);
            first = methods.Count > 1 ? 1 : 0;
            return methods.ToArray();
        }

        /// <summary>Cash and "any method" take no brand; the brands offered are the platform's.</summary>
        public string[] GetBrands(string typeValue, string methodValue, out int first)
        {
            if (!TryGetKey(_types, typeValue, out _) || !TryGetKey(_methods, methodValue, out var methodKey) ||
                IsCash(methodKey))
            {
                first = -1;
                return new[] { _na };
            }

            var brands = _brands.Values.ToList();
            brands.Insert(0, _any);
            first = brands.Count > 1 ? 1 : 0;
            return brands.ToArray();
        }

        /// <summary>
        /// Whether the chosen combination is matched already; the platform's keys of the choice come
        /// out. An unknown type or method counts as matched (it can't be added).
        /// </summary>
        public bool ExistMatch(string typeValue, string methodValue, string brandValue,
            out string typeKey, out string methodKey, out string brandKey)
        {
            if (TryGetKey(_types, typeValue, out typeKey))
            {
                if (_any.Equals(methodValue))
                {
                    methodKey = string.Empty;
                    brandKey = null;
                    return _matches[typeKey].ContainsKey(methodKey) && _matches[typeKey][methodKey].Any();
                }

                if (TryGetKey(_methods, methodValue, out methodKey) && _matches[typeKey].ContainsKey(methodKey))
                {
                    brandKey = _na.Equals(brandValue) ? null :
                        _any.Equals(brandValue) ? string.Empty :
                        TryGetKey(_brands, brandValue, out var key) ? key : brandValue;
                    return _matches[typeKey][methodKey].Contains(brandKey);
                }
            }

            methodKey = null;
            brandKey = null;
            return true;
        }

        protected abstract bool IsCash(string methodKey);

        private static bool TryGetKey(IReadOnlyDictionary<string, string> labels, string value, out string key)
        {
            key = labels.FirstOrDefault(x => x.Value.Equals(value)).Key;
            return !string.IsNullOrEmpty(key);
        }
    }
}
