using System.Collections.Generic;
using RalnoRa.Business;
using RalnoRa.Entities;

namespace RalnoRa.Data
{
    /// <summary>
    /// Reads and saves warehouses (table XConfigWarehouses) through the database's warehouse operations.
    /// </summary>
    public class WarehouseProvider
    {
        private readonly DbUniversal _currentDb;

        public WarehouseProvider() : this(Db.CurrentDatabase)
        {
        }

        public WarehouseProvider(DbUniversal context)
        {
            _currentDb = context;
        }

        public WarehouseBE Get(int id)
        {
            return _currentDb.WarehouseSelect(id);
        }

        public bool Save(WarehouseBE warehouse, bool isNew)
        {
            return (isNew ? _currentDb.WarehouseInsert(warehouse) : _currentDb.WarehouseUpdate(warehouse)) > 0;
        }

        public List<WarehouseBE> GetAll()
        {
            return GetList(false);
        }

        /// <summary>The warehouses, with a first "(Nenhum)" entry of Id 0 when addEmpty.</summary>
        public List<WarehouseBE> GetList(bool addEmpty)
        {
            return WarehouseBO.GetInstance().GetList(addEmpty);
        }
    }
}
