/*
 * Maps every warehouse in the global in-memory list to a mobile record that holds only its Id and
 * its Description as the name, with no filtering. Save, Update, Delete and ReloadList throw
 * NotSupportedException.
 */
using System.Collections;
using System.Collections.Generic;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.DataSync.Syncers
{
    public class MobileWarehouseSynchronizer : InMemoryOperationProvider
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
            List<MobileWarehouse> warehouses = new List<MobileWarehouse>();
            foreach (WarehouseBE warehouse in GlobalVars.GlobalListWarehouses)
            {
                MobileWarehouse w = new MobileWarehouse();
                w.Id = warehouse.Id;
                // Description becomes Name, and no other warehouse fields are sent.
                w.Name = warehouse.Description;
                warehouses.Add(w);
            }

            return warehouses;
        }

        public void ReloadList()
        {
            throw new System.NotSupportedException();
        }
    }
}
