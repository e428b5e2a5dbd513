// Entities and data access
using RalnoRa.Data;
using RalnoRa.Entities;

namespace RalnoRa.Business
{
    /// <summary>
    /// Passes delivery configuration inserts, updates and selects straight to Db, and each method
    /// returns what Db returns.
    /// </summary>
    public class DeliveryConfigBO
    {
        private static DeliveryConfigBO _instance;

        public DeliveryConfigBO()
        { }

        /// <summary>
        /// Creates one shared instance lazily on the first call; the public constructor still lets
        /// callers make separate instances.
        /// </summary>
        public static DeliveryConfigBO GetInstance()
        {
            if(_instance == null)
            {
                _instance = new DeliveryConfigBO();
            }
            return _instance;
        }

        // Insert
        public int DbInsert(DeliveryConfigBE entity)
        {
            return Db.DeliveryConfigInsert(entity);
        }

        // Update
        public int DbUpdate(DeliveryConfigBE entity)
        {
            return Db.DeliveryConfigUpdate(entity);
        }

        // Select
        public DeliveryConfigBE DbSelect(int entityId)
        {
            return Db.DeliveryConfigSelect(entityId);
        }
    }
}
