using RalnoRa.Entities;

namespace RalnoRa.Data
{
    public partial class MySqlDA
    {
        public int ItemTypeInsert(ItemTypeBE itemType)
        {
            return CommonDataAccess.ItemTypeInsert(this, itemType);
        }

        public int ItemTypeUpdate(ItemTypeBE itemType)
        {
            return CommonDataAccess.ItemTypeUpdate(this, itemType);
        }

        public int ItemTypeDelete(ItemTypeBE itemType)
        {
            return CommonDataAccess.ItemTypeDelete(this, itemType);
        }

        public ItemTypeBE ItemTypeSelect(int itemTypeId)
        {
            return CommonDataAccess.ItemTypeSelect(this, itemTypeId);
        }

        public int WarehouseInsert(WarehouseBE warehouse)
        {
            return CommonDataAccess.WarehouseInsert(this, warehouse);
        }

        public int WarehouseUpdate(WarehouseBE warehouse)
        {
            return CommonDataAccess.WarehouseUpdate(this, warehouse);
        }

        public int WarehouseDelete(WarehouseBE warehouse)
        {
            return CommonDataAccess.WarehouseDelete(this, warehouse);
        }

        public WarehouseBE WarehouseSelect(int warehouseId)
        {
            return CommonDataAccess.WarehouseSelect(this, warehouseId);
        }

        /// <summary>
        /// The header held by a row of a header table select.
        /// </summary>
        private static DocumentHeaderBE DocumentHeaderBuild(System.Data.DataRow dr)
        {
            return GetFromDataRow(dr);
        }
    }
}
