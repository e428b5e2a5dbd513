/*
 * Exposes the whole global in-memory item list to mobile clients by mapping each item through
 * MobileItem.Transform. There is no filtering here, so this list is not limited by the visibility
 * or discontinued checks used for item groups. Save, Update, Delete and ReloadList throw
 * NotSupportedException.
 */
using System.Collections;
using System.Collections.Generic;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.DataSync.Syncers
{
    public class MobileItemSynchronizer : InMemoryOperationProvider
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
            List<MobileItem> mobileItems = new List<MobileItem>();
            foreach (var i in GlobalVars.GlobalListItemBE)
            {
                // Transform decides which fields reach the mobile copy. This loop only keeps the
                // source order.
                MobileItem m = MobileItem.Transform(i);
                mobileItems.Add(m);
            }

            return mobileItems;
        }

        public void ReloadList()
        {
            throw new System.NotSupportedException();
        }
    }
}
