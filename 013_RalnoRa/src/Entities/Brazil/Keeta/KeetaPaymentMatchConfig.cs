/*
 * Translates between Portuguese display labels and internal keys for Keeta payment types, methods
 * and brands. It also records which brands are already matched for each allowed type and method
 * pair. GetTypes, GetMethods and GetBrands build cascading option lists of labels, each with an
 * out index of the entry to preselect, or -1 when nothing applies. ExistMatch turns a chosen label
 * triple back into keys and reports whether that combination is already recorded.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RalnoRa.Entities.Brazil.Keeta
{
    public class KeetaPaymentMatchConfig
    {
        private readonly Dictionary<string, string> _types;
        private readonly Dictionary<string, string> _methods;
        private readonly Dictionary<string, string> _brands;
        /// <summary>
        /// Type key to method key to recorded brand keys, where the empty method key stands for any
        /// method.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, HashSet<string>>> _matches;

        private string _na => KeetaPaymentMatchTranslation.Na;
        private string _any = KeetaPaymentMatchTranslation.Any;
        /// <summary>
        /// Matches whose type and method are not in the fixed table are dropped silently. A null
        /// brand can be stored, and ExistMatch looks up null for the not-applicable label.
        /// </summary>
        public KeetaPaymentMatchConfig(List<KeetaPaymentMatch> existingMatches)
        {
            _types = KeetaPaymentMatchTranslation.GetTypes().ToDictionary(x => x.Key, x => x.Value);
            _methods = KeetaPaymentMatchTranslation.GetMethods().ToDictionary(x => x.Key, x => x.Value);
            _brands = KeetaPaymentMatchTranslation.GetBrands().ToDictionary(x => x.Key, x => x.Value);
            _matches = KeetaPaymentMatchTranslation.GetMatches()
                .ToDictionary(t => t.Key, t => t.Value.ToDictionary(m => m, m => new HashSet<string>()));

            foreach (var match in existingMatches)
            {
                if (_matches.ContainsKey(match.PaymentType) &&
                    _matches[match.PaymentType].ContainsKey(match.PaymentMethod) &&
                    !_matches[match.PaymentType][match.PaymentMethod].Contains(match.PaymentBrand))
                {
                    _matches[match.PaymentType][match.PaymentMethod].Add(match.PaymentBrand);
                }
            }
        }

        public string[] GetTypes(out int first)
        {
            first = 0;
            return _types.Values.ToArray();
        }

        public string[] GetMethods(string typeValue, out int first)
        {
            if (TryGetTypeKey(typeValue, out var key))
            {
                // The empty key is dropped because the any label inserted at index 0 already
                // stands for it.
                var methods = _matches[key].Keys
                    .Where(x => !string.IsNullOrEmpty(x))
                    .Select(y => _methods.ContainsKey(y) ? _methods[y] : y)
                    .ToList();
                methods.Insert(0, _any);

                // For PREPAID's eight methods the array holds the any label plus eight labels and
                // first is 1, and an any label alone gives 0.
                first = methods.Count > 1 ? 1 : 0;

                return methods.ToArray();
            }
            else
            {
                first = -1;

                return new[] { _na };
            }
        }

        public string[] GetBrands(string typeValue, string methodValue, out int first)
        {
            // Cash, an unknown label and the any method label all land here, since none of them
            // resolves to a method with brands.
            if (!TryGetTypeKey(typeValue, out var typeKey) || 
                !TryGetMethodKey(methodValue, out var methodKey) || 
                "CASH".Equals(methodKey, StringComparison.OrdinalIgnoreCase))
            {
                first = -1;
                return new[] { _na };
            }

            // Brands come only from the matches given to the constructor, and the method must
            // belong to this type's set, as labels from GetMethods for the same type do.
            var brands = _matches[typeKey][methodKey]
                .Where(x => !string.IsNullOrEmpty(x))
                .Select(y => _brands.ContainsKey(y) ? _brands[y] : y)
                .ToList();
            brands.Insert(0, _any);

            first = brands.Count > 1 ? 1 : 0;

            return brands.ToArray();
        }

        /// <summary>
        /// Returns true when the combination is already recorded. When the type is unknown, or the
        /// method label is neither the any label nor a known one, it nulls methodKey and brandKey
        /// and still returns true.
        /// </summary>
        public bool ExistMatch(string typeValue, string methodValue, string brandValue, 
            out string typeKey, out string methodKey, out string brandKey)
        {
            if (TryGetTypeKey(typeValue, out typeKey))
            {
                if (_any.Equals(methodValue))
                {
                    methodKey = string.Empty;
                    brandKey = null;

                    // For the any method the brand is ignored, and the result is true if any brand
                    // was recorded under the empty method key.
                    return _matches[typeKey][methodKey].Any();
                }
                else if (TryGetMethodKey(methodValue, out methodKey))
                {
                    // A real brand label is looked up in the brand list, and a label not in it is
                    // upper-cased to form its key, e.g. "American Express" gives "AMEX".
                    brandKey = _na.Equals(brandValue) ? null :
                        _any.Equals(brandValue) ? string.Empty :
                        _brands.FirstOrDefault(x => x.Value.Equals(brandValue)).Key ?? brandValue.ToUpperInvariant();

                    // For example, the not-applicable label checks for a null brand and the any
                    // label checks for an empty one.
                    return _matches[typeKey][methodKey].Contains(brandKey);
                }
            }

            methodKey = null;
            brandKey = null;

            return true;
        }

        private bool TryGetTypeKey(string typeValue, out string key)
        {
            // Reverse lookup by exact, case-sensitive label: with no match FirstOrDefault yields a
            // default pair whose null key reads as failure.
            var kvp = _types.FirstOrDefault(x => x.Value.Equals(typeValue));
            key = kvp.Key;

            return !string.IsNullOrEmpty(key);
        }

        private bool TryGetMethodKey(string methodValue, out string key)
        {
            var kvp = _methods.FirstOrDefault(x => x.Value.Equals(methodValue));
            key = kvp.Key;

            return !string.IsNullOrEmpty(key);
        }
    }
}
