/*
 * Item record for Cloudware, built implicitly from an ItemBE. The conversion copies the code, the
 * description, the three net sales prices and the purchase price. It resolves the tax code through
 * the global tax list and the item type through CloudwareClientIntegration. UnitOfMeasure is not
 * set by it.
 */
using System.Linq;

using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Cloudware
{
    public class CloudwareItem
    {
        private string _code;
        public string Code
        {
            get
            {
                return _code;
            }

            // Every assignment passes through GetValidItemKeyId, so Code never holds null.
            set
            {
                _code = GetValidItemKeyId(value);
            }
        }
        public string Description { get; set; }

        private CloudwareItemType _type = CloudwareItemType.NotValid;
        public CloudwareItemType Type
        {
            get
            {
                return _type;
            }

            set
            {
                _type = value;
            }
        }

        public decimal SalesPrice { get; set; }
        public decimal SalesPrice2 { get; set; }
        public decimal SalesPrice3 { get; set; }
        public decimal PurchasePrice { get; set; }
        public string TaxCode { get; set; }
        public int UnitOfSale { get; set; }

        internal string UnitOfMeasure { get; set; }

        /// <summary>
        /// Null or empty input becomes "", and spaces become underscores, so "AB 12" gives "AB_12".
        /// </summary>
        internal static string GetValidItemKeyId(string keyId)
        {
            return string.IsNullOrEmpty(keyId) ? "" : keyId.Replace(" ", "_");
        }

        public static implicit operator CloudwareItem(ItemBE item)
        {
            // Looks up the tax whose Id equals item.Tax1. With no match, TaxCode is an empty
            // string.
            XConfigTaxesBE itemTax = GlobalVars.GlobalListTaxes.FirstOrDefault(x => x.Id == item.Tax1);
            
            return new CloudwareItem
            {
                Code = item.KeyId,
                Description = item.Description,
                Type = CloudwareClientIntegration.GetCloudwareItemType(item.ItemType),
                SalesPrice = item.NetPrice1,
                SalesPrice2 = item.NetPrice2,
                SalesPrice3 = item.NetPrice3,
                PurchasePrice = item.PurchaseNetPrice,
                TaxCode = itemTax != null ? itemTax.TaxCode : "",
                UnitOfSale = item.UnitOfSale
            };
        }
    }
}
