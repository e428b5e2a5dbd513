/*
 * Reads every item-supplier row from the network sync database on each GetList call and maps it to
 * a mobile supplier record. Prices are cast to double and the cost-price date is turned into whole
 * epoch seconds. Save, Update, Delete and ReloadList throw NotSupportedException.
 */
using System.Collections;
using System.Collections.Generic;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.DataSync.Syncers
{
    public class MobileItemSupplierSynchronizer : InMemoryOperationProvider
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
            ItemSupplierProvider provider = new ItemSupplierProvider(DbContexts.NetworkSync);
            List<ItemSupplier> itemSuppliers = provider.GetAll();

            List<MobileItemSupplier> mobileItemSuppliers = new List<MobileItemSupplier>();
            foreach (var i in itemSuppliers)
            {
                MobileItemSupplier mobile = new MobileItemSupplier();
                // Works like the stock date: seconds since the 1970 epoch, truncated by the cast.
                // Example: 90.9 s after the epoch becomes 90. Dates before the epoch come out
                // negative.
                mobile.CostPriceDate = (long)i.CostPriceDate.Subtract(new System.DateTime(1970, 1, 1)).TotalSeconds;
                mobile.ItemId = i.ItemId;
                mobile.NetPrice = (double)i.NetPrice;
                mobile.RetailPrice = (double)i.RetailPrice;
                mobile.SupplierItemId = i.SupplierItemId;
                mobile.SupplierId = i.SupplierId;
                // The source field is AttributeKey, but the mobile field is named ItemAttributes.
                // The value passes through unchanged.
                mobile.ItemAttributes = i.AttributeKey;
                mobileItemSuppliers.Add(mobile);
            }

            return mobileItemSuppliers;
        }

        public void ReloadList()
        {
            throw new System.NotSupportedException();
        }
    }
}
