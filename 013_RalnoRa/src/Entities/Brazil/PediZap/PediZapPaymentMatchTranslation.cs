using System.Collections.Generic;

namespace RalnoRa.Entities.Brazil.PediZap
{
    /// <summary>
    /// PediZap's payment codes (keys, as an order gives them: PaymentType, PaymentMethod,
    /// PaymentBrand) and the labels the match screens show for them.
    /// </summary>
    public static class PediZapPaymentMatchTranslation
    {
        public const string Na = "<Não aplicável>";
        public const string Any = "<Qualquer>";

        public static IReadOnlyDictionary<string, string> Types { get; } = new Dictionary<string, string>
        {
            { "pagtoentrega", "Pagamento na entrega" },
            { "online", "Pagamento online" }
        };

        public static IReadOnlyDictionary<string, string> Methods { get; } = new Dictionary<string, string>
        {
            { "dinheiro", "Dinheiro" },
            { "credito", "Cartão de Crédito" },
            { "debito", "Cartão de Débito" },
            { "pix", "Pix" },
            { "vale", "Vale Refeição" }
        };

        public static IReadOnlyDictionary<string, string> Brands { get; } = new Dictionary<string, string>
        {
            { "visa", "Visa" },
            { "mastercard", "Mastercard" },
            { "elo", "Elo" },
            { "amex", "American Express" },
            { "hipercard", "Hipercard" }
        };

        /// <summary>The methods of each type; the empty key is "any method".</summary>
        public static IReadOnlyDictionary<string, HashSet<string>> GetMatches()
        {
            return new Dictionary<string, HashSet<string>>
            {
                { "pagtoentrega", new HashSet<string> { string.Empty, "dinheiro", "credito", "debito", "pix", "vale" } },
                { "online", new HashSet<string> { string.Empty, "credito", "debito", "pix" } }
            };
        }
    }
}
