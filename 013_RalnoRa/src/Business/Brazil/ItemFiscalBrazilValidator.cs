using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Business.Brazil
{
    /// <summary>
    /// The fiscal data an item needs before it goes on a Brazilian fiscal document.
    /// </summary>
    public static class ItemFiscalBrazilValidator
    {
        /// <summary>
        /// The item's fiscal data (its Brazilian taxes row, or else what the item holds) have an NCM
        /// (up to eight digits) and a four-digit CFOP.
        /// </summary>
        public static bool ItemMeetsMinimumFiscalRequirements(string itemKeyId)
        {
            ItemTaxesBrazil taxes = null;
            try
            {
                taxes = new ItemTaxesBrazilProvider().Get(itemKeyId);
            }
            catch (System.Exception ex)
            {
                Log.Write(ex);
            }

            if (taxes == null && GlobalVars.GlobalDictionaryItems != null && GlobalVars.GlobalDictionaryItems.TryGetValue(itemKeyId ?? string.Empty, out ItemBE item))
            {
                taxes = ItemTaxesBrazil.FromItem(item);
            }

            return MeetsMinimumFiscalRequirements(taxes);
        }

        public static bool MeetsMinimumFiscalRequirements(ItemTaxesBrazil taxes)
        {
            return taxes != null
                && taxes.NcmCode > 0 && taxes.NcmCode <= 99999999
                && taxes.Cfop >= 1000 && taxes.Cfop <= 7999;
        }
    }
}
