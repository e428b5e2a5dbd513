/*
 * Fixed tables map internal keys of payment types, methods and brands to Portuguese display
 * labels, alongside the two sentinel labels for not applicable and any. Every call builds a fresh
 * dictionary, so changes a caller makes to one copy never reach another.
 */
using System.Collections.Generic;

namespace RalnoRa.Entities.Brazil.Keeta
{
    public static class KeetaPaymentMatchTranslation
    {
        /// <summary>
        /// Sentinel labels that sit beside real labels in option lists, and neither is a key in any
        /// table.
        /// </summary>
        public const string Na = "<Não aplicável>";
        public const string Any = "<Qualquer>";

        public static IReadOnlyDictionary<string, string> GetTypes()
        {
            return new Dictionary<string, string>
            {
                { "PREPAID", "Plataforma (Pré-pago)" },
                { "PENDING", "Loja (Pagamento na entrega)" }
            };
        }

        public static IReadOnlyDictionary<string, string> GetMethods()
        {
            return new Dictionary<string, string>
            {
                { "CASH", "Dinheiro" },
                { "CREDIT", "Cartão de Crédito" },
                { "DEBIT", "Cartão de Débito" },
                { "PIX", "Pix" },
                { "MEAL_VOUCHER", "Vale Refeição" },
                { "FOOD_VOUCHER", "Vale Alimentação" },
                { "DIGITAL_WALLET", "Carteira Digital" },
                { "COUPON", "Cupom" },
                { "REDEEM", "Resgate Fidelidade" },
                { "PREPAID_REDEEM", "Resgate Pré-Pago" },
                { "OTHER", "Outro" }
            };
        }

        public static IReadOnlyDictionary<string, string> GetBrands()
        {
            return new Dictionary<string, string>
            {
                { "VISA", "Visa" },
                { "MASTERCARD", "Mastercard" },
                { "ELO", "Elo" },
                { "AMEX", "American Express" },
                { "HIPERCARD", "Hipercard" },
                { "SODEXO", "Sodexo" },
                { "TICKET", "Ticket" },
                { "VR_BENEFICIOS", "VR Benefícios" },
                { "GOOD_CARD", "Good Card" },
                { "BANESCARD", "Banescard" },
                { "CABAL", "Cabal" },
                { "GREEN_CARD", "Green Card" },
                { "OTHER", "Outro" }
            };
        }

        /// <summary>
        /// Lists the method keys each type key allows, with the empty string meaning any method.
        /// CASH, MEAL_VOUCHER and FOOD_VOUCHER appear only under PENDING, while DIGITAL_WALLET,
        /// COUPON, REDEEM and PREPAID_REDEEM appear only under PREPAID.
        /// </summary>
        public static IReadOnlyDictionary<string, HashSet<string>> GetMatches()
        {
            return new Dictionary<string, HashSet<string>>
            {
                { "PREPAID", new HashSet<string> { string.Empty, "CREDIT", "DEBIT", "PIX", "DIGITAL_WALLET", "COUPON", "REDEEM", "PREPAID_REDEEM", "OTHER" } },
                { "PENDING", new HashSet<string> { string.Empty, "CASH", "CREDIT", "DEBIT", "MEAL_VOUCHER", "FOOD_VOUCHER", "PIX", "OTHER" } }
            };
        }
    }
}
