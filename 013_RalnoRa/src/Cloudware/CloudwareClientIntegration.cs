using System.Linq;
using RalnoRa.Utils;

namespace RalnoRa.Cloudware
{
    /// <summary>
    /// How items and payments are named for Cloudware.
    /// </summary>
    public static class CloudwareClientIntegration
    {
        /// <summary>The SAF-T payment mechanisms, which Cloudware takes as they are.</summary>
        private static readonly string[] PaymentMechanisms = { "CC", "CD", "CH", "CI", "CO", "CS", "DE", "LC", "MB", "NU", "OU", "PR", "TB", "TR" };

        /// <summary>
        /// Services are services, the eco tax a tax descriptor; lines that are no goods (comments,
        /// advances, cash in and out, pizza subtitles, complement screens) are not valid; the rest
        /// are products.
        /// </summary>
        public static CloudwareItemType GetCloudwareItemType(int itemType)
        {
            switch ((ItemType)itemType)
            {
                case ItemType.Service:
                    return CloudwareItemType.Service;
                case ItemType.EcoTax:
                    return CloudwareItemType.TaxDescriptor;
                case ItemType.comment:
                case ItemType.Advance:
                case ItemType.CashIn:
                case ItemType.CashOut:
                case ItemType.PizzaSubtitle:
                case ItemType.ComplementScreen:
                    return CloudwareItemType.NotValid;
                default:
                    return CloudwareItemType.Product;
            }
        }

        /// <summary>The payment mechanism code; "OU" (other) for one SAF-T does not know.</summary>
        public static string GetCloudwarePaymentMechanism(string paymentMechanism)
        {
            string code = (paymentMechanism ?? string.Empty).Trim().ToUpperInvariant();
            return PaymentMechanisms.Contains(code) ? code : "OU";
        }
    }
}
