/*
 * Passes delivery item inserts, updates, deletes and selects straight to Db, and adds one bulk SQL
 * update that moves every item still at status -1 to a new status and production order. Items are
 * selected by a string id, while the other delivery classes use int ids.
 */
using System.Collections.Generic;
// Entities and data access
using RalnoRa.Data;
using RalnoRa.Entities;

namespace RalnoRa.Business
{
    public class DeliveryItemBO
    {
        private static DeliveryItemBO _instance;

        public DeliveryItemBO()
        { }

        /// <summary>
        /// Returns the same lazily created shared instance on every call, as the other delivery
        /// classes do.
        /// </summary>
        public static DeliveryItemBO GetInstance()
        {
            if(_instance == null)
            {
                _instance = new DeliveryItemBO();
            }
            return _instance;
        }

        // Insert
        public int DbInsert(DeliveryItemBE entity)
        {
            return Db.DeliveryItemInsert(entity);
        }

        // Update
        public int DbUpdate(DeliveryItemBE entity)
        {
            return Db.DeliveryItemUpdate(entity);
        }

        // Delete
        public int DbDelete(DeliveryItemBE entity)
        {
            return Db.DeliveryItemDelete(entity);
        }

        // Select
        public DeliveryItemBE DbSelect(string entityId)
        {
            return Db.DeliveryItemSelect(entityId);
        }
        
        // Select All
        public List<DeliveryItemBE> DbSelectAll(string strSelect, string strWhere)
        {
            // strSelect and strWhere are passed through unchanged to Db.DeliveryItemSelectAll.
            return Db.DeliveryItemSelectAll(strSelect, strWhere);
        }

        // Update One or All items to a specific DeliveryStatusId
        public void UpdateAllItems(int newDeliveryStatusId, int productionOrder, DbUniversal _currentDb = null)
        {
            // Changes every row whose status is -1, not one chosen item. Both values are ints, so
            // they go into the SQL as plain numbers; for example, 2 and 5 give SET
            // DeliveryStatusId = 2, ProductionOrder = 5.
            string query = "UPDATE DeliveryItem SET DeliveryStatusId = " + newDeliveryStatusId + ", ProductionOrder = " + productionOrder + " WHERE DeliveryStatusId = -1";
            // A caller can pass its own database object so the update runs on it; otherwise
            // Db.CurrentDatabase is used.
            if(_currentDb != null)
                _currentDb.ExecuteCommand(query);
            else
                Db.CurrentDatabase.ExecuteCommand(query);
        }
    }
}
