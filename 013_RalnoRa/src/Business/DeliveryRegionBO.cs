/*
 * Passes delivery region inserts, updates, deletes and selects to Db through a lazily created
 * shared instance, and reads the highest region id directly from the DeliveryRegion table with its
 * own query.
 */
using System;
using System.Collections.Generic;
using System.Data;
// Entities and data access
using RalnoRa.Data;
using RalnoRa.Entities;

namespace RalnoRa.Business
{
    public class DeliveryRegionBO
    {
        private static DeliveryRegionBO _instance;

        public DeliveryRegionBO()
        { }

        public static DeliveryRegionBO GetInstance()
        {
            if(_instance == null)
            {
                _instance = new DeliveryRegionBO();
            }
            return _instance;
        }

        // Insert
        public int DbInsert(DeliveryRegionBE entity)
        {
            return Db.DeliveryRegionInsert(entity);
        }

        // Update
        public int DbUpdate(DeliveryRegionBE entity)
        {
            return Db.DeliveryRegionUpdate(entity);
        }

        // Delete
        public int DbDelete(DeliveryRegionBE entity)
        {
            return Db.DeliveryRegionDelete(entity);
        }

        // Select
        public DeliveryRegionBE DbSelect(int entityId)
        {
            return Db.DeliveryRegionSelect(entityId);
        }
        
        // Select All
        public List<DeliveryRegionBE> DeliveryRegionSelectAll()
        {
            // Takes no filter, so the whole list comes from Db.DeliveryRegionSelectAll.
            return Db.DeliveryRegionSelectAll();
        }

        // Get the last ID
        public int GetLastId()
        {
            // ifnull turns the max of an empty table into 0, so an empty table yields 0 instead of
            // a null cell.
            DataRow id = Db.CurrentDatabase.GetDataRow("select ifnull(max(id),0) from DeliveryRegion;");
            // If no row comes back the result is also 0; otherwise the first column is converted
            // through its string form, so "12" becomes 12.
            if(id != null)
                return Convert.ToInt32(id[0].ToString());
            return 0;
        }
    }
}
