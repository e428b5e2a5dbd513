/*
 * Reads every stock row from the network sync database through ItemStockProvider and maps each one
 * to a mobile stock record. Every GetList call performs a fresh read, and the rows are returned in
 * the order the provider gives them. Save, Update, Delete and ReloadList throw
 * NotSupportedException.
 */
using System.Collections;
using System.Collections.Generic;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.DataSync.Syncers
{
    public class MobileItemStockSynchronizer : InMemoryOperationProvider
    {
        public void Save(object entity)
        {
            throw new System.NotSupportedException();
        }

        public void Update(object entity)
        {
            throw new System.NotSupportedException();
        }

        public void Delete(object entity)
        {
            throw new System.NotSupportedException();
        }

        public IEnumerable GetList()
        {
            ItemStockProvider provider = new ItemStockProvider(DbContexts.NetworkSync);
            List<ItemStock> stocks = provider.GetAll();

            List<MobileItemStock> mobileStocks = new List<MobileItemStock>();
            foreach(var i in stocks)
            {
                MobileItemStock mobile = new MobileItemStock();
                mobile.AvailableQuantity = (double)i.AvailableQuantity;
                // Converts LastEntrance to seconds since the 1970 epoch, and the long cast
                // truncates any fraction. Example: one day, 30 seconds and 0.7 s after the epoch
                // gives 86430. Earlier dates give negative values, and the date's Kind is not
                // consulted.
                mobile.LastEntrance = (long)i.LastEntrance.Subtract(new System.DateTime(1970, 1, 1)).TotalSeconds;
                mobile.ItemId = i.ItemKeyId;
                mobile.WarehouseId = i.WarehouseId;
                mobile.Attributes = i.Attributes;
                mobileStocks.Add(mobile);
            }

            return mobileStocks;
        }

        public void ReloadList()
        {
            throw new System.NotSupportedException();
        }
    }
}
