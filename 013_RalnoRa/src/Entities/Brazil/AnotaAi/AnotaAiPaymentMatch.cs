/*
 * Turns saved AnotaAi payment matches into dropdown choices and checks whether a chosen
 * combination exists. AnotaAiPaymentMatchTranslation maps API keys for payment types and methods
 * to display text and lists the methods allowed for each type. AnotaAiPaymentMatchConfig builds a
 * type → method → brand-set table from those lists and fills in the brands of the saved matches.
 * Its public methods take display text, turn it back into keys through TypeExists and
 * MethodExists, and answer from the table.
 */
using System.Collections.Generic;
using System.Linq;

namespace RalnoRa.Entities.Brazil.AnotaAi
{
    public class AnotaAiPaymentMatch
    {
        public int PaymentId { get; set; }
        // Padrão o retorno do que a anota-ai recebe de parametro para pedidos ONLINE/OFFLINE
        public string PaymentType { get; set; }
        // Padrão o retorno do que a anota-ai recebe de parametro para pedidos (Métodos): card/money/ifood-online-pix-payin/ifood-online-credit-payin/ifood-online-nupay-payin(Nubank)
        public string PaymentMethod { get; set; }
        // Padrão o retorno do que a anota-ai recebe de parametro para pedidos online(Bandeira): "VISA", "MASTER", ...
        public string PaymentBrand { get; set; }
    }

    // Pega as traduções de pagamentos na anota-ai para o menu de configurações da integração (Dropdowns)
    public static class AnotaAiPaymentMatchTranslation
    {
        /// <summary>
        /// These sentinel texts appear in dropdowns for "not applicable" and "any"; the config
        /// turns them into null and empty keys.
        /// </summary>
        public const string Na = "<Não aplicável>";
        public const string Any = "<Qualquer>"; 
        public static IReadOnlyDictionary<string, string> GetTypes() => 
            new Dictionary<string, string>
            {
                {"ONLINE", "plataforma"},
                {"OFFLINE", "pagamento na entrega"}
            };

        public static IReadOnlyDictionary<string, string> GetMethods() => 
            new Dictionary<string, string>
            {
                {"money", "dinheiro"},
                {"card", "cartão"},
                {"ifood-online-pix-payin", "Pix"},
                {"ifood-online-credit-payin", "Crédito"},
                {"ifood-online-nupay-payin", "Nubank"}
            };

        /// <summary>
        /// Each call builds a fresh dictionary. The empty string is included as a method key under
        /// each type and stands for "any method" of that type.
        /// </summary>
        public static IReadOnlyDictionary<string, HashSet<string>> GetMatches() =>
            new Dictionary<string, HashSet<string>>()
            {
                { "OFFLINE", new HashSet<string>() { string.Empty, "card", "money" }},
                { "ONLINE", new HashSet<string>() { string.Empty, "ifood-online-pix-payin", "ifood-online-credit-payin", "ifood-online-nupay-payin" }}
            };
    }

    public class AnotaAiPaymentMatchConfig
    {
        private string _na => AnotaAiPaymentMatchTranslation.Na;
        private string _any = AnotaAiPaymentMatchTranslation.Any;

        private IReadOnlyDictionary<string, string> _types = AnotaAiPaymentMatchTranslation.GetTypes();
        private IReadOnlyDictionary<string, string> _methods = AnotaAiPaymentMatchTranslation.GetMethods();
        
        /// <summary>
        /// Every allowed type/method pair, including the empty "any method" key, starts with an
        /// empty brand set, so lookups of known keys never miss.
        /// </summary>
        private IReadOnlyDictionary<string, Dictionary<string, HashSet<string>>> _matches = AnotaAiPaymentMatchTranslation.GetMatches()
            .ToDictionary(t => t.Key, x => x.Value.ToDictionary(m => m, y => new HashSet<string>()));

        /// <summary>
        /// Brands are added only for known type and method keys. PaymentType and PaymentMethod must
        /// be non-null, because dictionary lookups throw on null keys. For example, a saved ONLINE
        /// match with method ifood-online-credit-payin and brand VISA puts VISA into that pair's
        /// set.
        /// </summary>
        public AnotaAiPaymentMatchConfig(List<AnotaAiPaymentMatch> paymentsMatch)
        {
            foreach (var paymentMatch in paymentsMatch)
            {
                if (_matches.ContainsKey(paymentMatch.PaymentType) &&
                    _matches[paymentMatch.PaymentType].ContainsKey(paymentMatch.PaymentMethod) &&
                    !_matches[paymentMatch.PaymentType][paymentMatch.PaymentMethod].Contains(paymentMatch.PaymentBrand))
                {
                    _matches[paymentMatch.PaymentType][paymentMatch.PaymentMethod].Add(paymentMatch.PaymentBrand);
                }
            }
        }

        /// <summary>
        /// Returns the display names of all types with the first entry preselected.
        /// </summary>
        public string[] GetTypes(out int first)
        {
            first = 0;
            return _types.Values.ToArray();
        }
        
        /// <summary>
        /// Takes a type's display text. For "plataforma" it returns "&lt;Qualquer&gt;" followed by
        /// Pix, Crédito and Nubank, with first set to 1. An unknown type returns only "&lt;Não
        /// aplicável&gt;" with first set to -1.
        /// </summary>
        public string[] GetMethods(string typeValue, out int first)
        {
            if (TypeExists(typeValue, out var typeKey))
            {
                var result = _matches[typeKey].Keys.Where(x => !string.IsNullOrEmpty(x)).Select(y => _methods[y]).ToList();
                result.Insert(0, _any);
                first = result.Count > 1 ? 1 : 0;
                return result.ToArray();
            }

            first = -1;
            return new string[] { _na };
        }
        
        /// <summary>
        /// Returns "&lt;Não aplicável&gt;" with first set to -1 when the type or method text is
        /// unknown (including the "&lt;Qualquer&gt;" method) or the method key is "money" or "pix".
        /// Otherwise it lists the stored non-empty brands after "&lt;Qualquer&gt;", with first set
        /// to 1 when at least one brand exists.
        /// </summary>
        public string[] GetBrands(string typeValue, string methodValue, out int first)
        {
            if (!TypeExists(typeValue, out var typeKey) || 
                !MethodExists(methodValue, out var methodKey) ||
                methodKey.Equals("money") || methodKey.Equals("pix"))
            {
                first = -1;
                return new string[] { _na };
            }

            var result = _matches[typeKey][methodKey].Where(x => !string.IsNullOrEmpty(x)).ToList();
            result.Insert(0, _any);
            first = result.Count > 1 ? 1 : 0;
            return result.ToArray();
        }

        /// <summary>
        /// With method "&lt;Qualquer&gt;", it reports whether the type's empty-method set has any
        /// entry. With a known method, the brand "&lt;Não aplicável&gt;" is looked up as null,
        /// "&lt;Qualquer&gt;" as empty, and any other value in upper case, which then must be
        /// non-null. For example, "visa" becomes "VISA" and matches the saved entry. An unknown
        /// type or method falls through and returns true with null method and brand keys.
        /// </summary>
        public bool ExistMatch(string typeValue, string methodValue, string brandValue, out string typeKey, out string methodKey, out string brandKey)
        {
            if (TypeExists(typeValue, out typeKey))
            {
                if (_any.Equals(methodValue))
                {
                    methodKey = string.Empty;
                    brandKey = null;
                    return _matches[typeKey][methodKey].Any();
                }
                else if (MethodExists(methodValue, out methodKey))
                {
                    brandKey = _na.Equals(brandValue) ? null : _any.Equals(brandValue) ? string.Empty : brandValue.ToUpper();
                    return _matches[typeKey][methodKey].Contains(brandKey);
                }
            }
        
            methodKey = null; brandKey = null;
            return true;
        }

        /// <summary>
        /// Searches by display value; a default (null) pair means nothing matched, because real
        /// entries never have null keys or values.
        /// </summary>
        private bool TypeExists(string typeValue, out string typeKey)
        {
            var value = _types.FirstOrDefault(x => x.Value.Equals(typeValue));
            if (value.Equals(default(KeyValuePair<string, string>)))
            {
                typeKey = null;
                return false;
            }

            typeKey = value.Key;
            return true;
        }

        private bool MethodExists(string methodValue, out string methodKey)
        {
            var value = _methods.FirstOrDefault(x => x.Value.Equals(methodValue));
            if (value.Equals(default(KeyValuePair<string, string>)))
            {
                methodKey = null;
                return false;
            }

            methodKey = value.Key;
            return true;
        }
    }
}
