using System;
using System.Data;
using RalnoRa.Entities;

namespace RalnoRa.Data
{
    /// <summary>
    /// Data operations whose SQL is the same on MySQL and SQLite; MySqlDA and SqliteDA both run
    /// them on their own connection.
    /// </summary>
    internal static partial class CommonDataAccess
    {
        #region ItemType

        public static int ItemTypeInsert(ISqlDA db, ItemTypeBE itemType)
        {
            return db.ExecuteCommand("insert into XConfigItemsTypes (Id, Description) values (@p_id, @p_description);",
                new IDbDataParameter[] { db.CreateParameter("@p_id", itemType.Id), db.CreateParameter("@p_description", itemType.Description) });
        }

        public static int ItemTypeUpdate(ISqlDA db, ItemTypeBE itemType)
        {
            return db.ExecuteCommand("update XConfigItemsTypes set Description = @p_description where Id = @p_id;",
                new IDbDataParameter[] { db.CreateParameter("@p_id", itemType.Id), db.CreateParameter("@p_description", itemType.Description) });
        }

        public static int ItemTypeDelete(ISqlDA db, ItemTypeBE itemType)
        {
            return db.ExecuteCommand("delete from XConfigItemsTypes where Id = @p_id;", new IDbDataParameter[] { db.CreateParameter("@p_id", itemType.Id) });
        }

        /// <summary>
        /// The item type with this id, or null.
        /// </summary>
        public static ItemTypeBE ItemTypeSelect(ISqlDA db, int itemTypeId)
        {
            DataRow row = db.GetDataRow("select Id, Description from XConfigItemsTypes where Id = @p_id;", new IDbDataParameter[] { db.CreateParameter("@p_id", itemTypeId) });
            return row == null ? null : new ItemTypeBE(Convert.ToInt32(row["Id"]), row["Description"].ToString());
        }

        #endregion

        #region Warehouse

        private static IDbDataParameter[] WarehouseParameters(ISqlDA db, WarehouseBE warehouse)
        {
            return new IDbDataParameter[]
            {
                db.CreateParameter("@p_id", warehouse.Id),
                db.CreateParameter("@p_description", warehouse.Description),
                db.CreateParameter("@p_allowWarningMinStock", warehouse.AllowWarningMinStock),
                db.CreateParameter("@p_allowNegativeStock", warehouse.AllowNegativeStock),
                db.CreateParameter("@p_showNegativeStockWarning", warehouse.ShowNegativeStockWarning)
            };
        }

        public static int WarehouseInsert(ISqlDA db, WarehouseBE warehouse)
        {
            return db.ExecuteCommand(@"insert into XConfigWarehouses (Id, Description, AllowWarningMinStock, AllowNegativeStock, ShowNegativeStockWarning)
                values (@p_id, @p_description, @p_allowWarningMinStock, @p_allowNegativeStock, @p_showNegativeStockWarning);", WarehouseParameters(db, warehouse));
        }

        public static int WarehouseUpdate(ISqlDA db, WarehouseBE warehouse)
        {
            return db.ExecuteCommand(@"update XConfigWarehouses set Description = @p_description, AllowWarningMinStock = @p_allowWarningMinStock,
                AllowNegativeStock = @p_allowNegativeStock, ShowNegativeStockWarning = @p_showNegativeStockWarning where Id = @p_id;", WarehouseParameters(db, warehouse));
        }

        public static int WarehouseDelete(ISqlDA db, WarehouseBE warehouse)
        {
            return db.ExecuteCommand("delete from XConfigWarehouses where Id = @p_id;", new IDbDataParameter[] { db.CreateParameter("@p_id", warehouse.Id) });
        }

        /// <summary>
        /// The warehouse with this id, or null.
        /// </summary>
        public static WarehouseBE WarehouseSelect(ISqlDA db, int warehouseId)
        {
            DataRow row = db.GetDataRow("select Id, Description, AllowWarningMinStock, AllowNegativeStock, ShowNegativeStockWarning from XConfigWarehouses where Id = @p_id;",
                new IDbDataParameter[] { db.CreateParameter("@p_id", warehouseId) });
            if (row == null)
            {
                return null;
            }
            return new WarehouseBE
            {
                Id = Convert.ToInt32(row["Id"]),
                Description = row["Description"].ToString(),
                AllowWarningMinStock = row["AllowWarningMinStock"] != DBNull.Value && Convert.ToBoolean(row["AllowWarningMinStock"]),
                AllowNegativeStock = row["AllowNegativeStock"] != DBNull.Value && Convert.ToBoolean(row["AllowNegativeStock"]),
                ShowNegativeStockWarning = row["ShowNegativeStockWarning"] != DBNull.Value && Convert.ToBoolean(row["ShowNegativeStockWarning"])
            };
        }

        #endregion
    }
}
