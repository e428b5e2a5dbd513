using System.Collections.Generic;

namespace RalnoRa.Entities.Brazil.IFood
{
    /// <summary>
    /// iFood's payment codes (keys, as an order's payment gives them: its type, its method code and
    /// its card brand) and the labels the match screens show for them.
    /// </summary>
    public static class IFoodPaymentMatchTranslation
    {
        public const string Na = "<Não aplicável>";
        public const string Any = "<Qualquer>";

        public static Dictionary<string, string> GetTypes()
        {
            return new Dictionary<string, string>
            {
                { "ONLINE", "Online (Pago no iFood)" },
                { "OFFLINE", "Offline (Pagamento na entrega)" }
            };
        }

        public static Dictionary<string, string> GetMethods()
        {
            return new Dictionary<string, string>
            {
                { "CASH", "Dinheiro" },
                { "CREDIT", "Cartão de Crédito" },
                { "DEBIT", "Cartão de Débito" },
                { "MEAL_VOUCHER", "Vale Refeição" },
                { "FOOD_VOUCHER", "Vale Alimentação" },
                { "DIGITAL_WALLET", "Carteira Digital" },
                { "PIX", "Pix" },
                { "GIFT_CARD", "Cartão Presente" },
                { "OTHER", "Outro" }
            };
        }

        public static Dictionary<string, string> GetBrands()
        {
            return new Dictionary<string, string>
            {
                { "VISA", "Visa" },
                { "MASTERCARD", "Mastercard" },
                { "ELO", "Elo" },
                { "AMEX", "American Express" },
                { "HIPERCARD", "Hipercard" },
                { "DINERS", "Diners" },
                { "SODEXO", "Sodexo" },
                { "TICKET", "Ticket" },
                { "VR", "VR" },
                { "ALELO", "Alelo" },
                { "OTHER", "Outro" }
            };
        }

        /// <summary>The methods of each type; the empty key is "any method".</summary>
        public static IReadOnlyDictionary<string, HashSet<string>> GetMatches()
        {
            return new Dictionary<string, HashSet<string>>
            {
                { "ONLINE", new HashSet<string> { string.Empty, "CREDIT", "DEBIT", "MEAL_VOUCHER", "FOOD_VOUCHER", "DIGITAL_WALLET", "PIX", "GIFT_CARD", "OTHER" } },
                { "OFFLINE", new HashSet<string> { string.Empty, "CASH", "CREDIT", "DEBIT", "MEAL_VOUCHER", "FOOD_VOUCHER", "PIX", "OTHER" } }
            };
        }
    }
}
