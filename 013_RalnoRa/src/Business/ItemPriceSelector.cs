using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Business
{
    public static class ItemPriceSelector
    {
        public static Entities.CommonStructures.Price Select(ItemBE item, Entity entity = null, 
            BoardZoneBE boardZone = null, DbUniversal dbContext=null)
        {
            // With no context given, the current global database is used.
            if (dbContext == null)
                dbContext = Db.CurrentDatabase;
            int priceTableLineId = 0;
            if (boardZone != null && boardZone.ItemPrice > 0)
                priceTableLineId = boardZone.ItemPrice;

            if (entity != null && entity.PriceLine > 0)
                priceTableLineId = entity.PriceLine;
            
            PriceTableManager pManager = new PriceTableManager(dbContext);
            // Only the Prices part of the price-and-discount result is returned; discounts are
            // dropped here.
            return pManager.GetPriceAndDiscounts(priceTableLineId, item.KeyId).Prices;
        }
    }
}
