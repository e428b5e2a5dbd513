using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    public partial class ItemProvider
    {
        /// <summary>
        /// Creates the reserved item (the 9000 range: minimum consumption 9002, service charge 9003,
        /// entry price 9016, transport 9019...) or updates it to this description, price (tax
        /// included) and tax, in the database and in the items held in memory; returns it.
        /// </summary>
        public static ItemBE CreateOrUpdateReservedItem(DbUniversal dbContext, string keyId, string description, decimal price, XConfigTaxesBE tax)
        {
            return CreateOrUpdateReservedItem(dbContext, keyId, description, price, tax?.Id ?? 0);
        }

        public static ItemBE CreateOrUpdateReservedItem(DbUniversal dbContext, string keyId, string description, decimal price, int taxId)
        {
            var provider = new ItemProvider(dbContext);
            ItemBE item = provider.Get(keyId);
            bool isNew = item == null;
            if (isNew)
            {
                item = new ItemBE { KeyId = keyId, GroupId = 1 };
            }

            decimal taxRate = GlobalVars.GlobalListTaxes?.FirstOrDefault(t => t.Id == taxId)?.Tax ?? 0;
            item.Description = description;
            item.Tax1 = taxId;
            item.RetailPrice1 = price;
            item.NetPrice1 = System.Math.Round(price / (1 + taxRate / 100), GlobalVars.GlobalActualCurrency?.DecimalItemPlaces ?? 6);
            provider.Save(item, isNew);

            if (GlobalVars.GlobalListItemBE != null)
            {
                GlobalVars.GlobalListItemBE.RemoveAll(i => i.KeyId == keyId);
                GlobalVars.GlobalListItemBE.Add(item);
            }

            if (GlobalVars.GlobalDictionaryItems != null)
            {
                GlobalVars.GlobalDictionaryItems[keyId] = item;
            }

            return item;
        }
    }
}
