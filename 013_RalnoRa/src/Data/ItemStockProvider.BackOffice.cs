using System;
using System.Collections.Generic;
using System.Data.Common;
using RalnoRa.Entities;

namespace RalnoRa.Data
{
    public partial class ItemStockProvider
    {
        /// <summary>
        /// The item's stock in each warehouse that holds a row of it (the item itself, not its
        /// attribute variants), with the warehouse description.
        /// </summary>
        public List<ItemStock> GetAllForItem(string itemKeyId)
        {
            string query = "SELECT s.*, w.Description AS WarehouseDescription FROM " + _tableName + " AS s" +
                " LEFT JOIN XConfigWarehouses AS w ON w.id = s." + c_WarehouseId +
                " WHERE s." + c_ItemKeyId + "=@p_itemKeyId AND (s.AttributeCode IS NULL OR s.AttributeCode = '') ORDER BY s." + c_WarehouseId + ";";
            return GetFromDataTable(query, true, _currentDb.CreateParameter("@p_itemKeyId", itemKeyId));
        }

        /// <summary>
        /// Stores the warehouse settings of an item's stock row (minimum and restock quantities,
        /// location): a new row is inserted with no stock; with onlySettings an existing row keeps
        /// its quantities and costs (they come from the documents). True when a row was written.
        /// </summary>
        public bool Save(ItemStock stock, bool isNew, bool onlySettings)
        {
            DbParameter[] parameters =
            {
                _currentDb.CreateParameter("@p_itemKeyId", stock.ItemKeyId),
                _currentDb.CreateParameter("@p_warehouseId", stock.WarehouseId),
                _currentDb.CreateParameter("@p_attributeCode", stock.AttributeCode ?? string.Empty),
                _currentDb.CreateParameter("@p_minimum", stock.MinimumQuantity),
                _currentDb.CreateParameter("@p_restock", stock.RestockQuantity),
                _currentDb.CreateParameter("@p_location", stock.WarehouseLocation ?? string.Empty),
                _currentDb.CreateParameter("@p_available", onlySettings ? 0m : stock.AvailableQuantity),
            };
            string where = " WHERE ItemKeyId = @p_itemKeyId AND WarehouseId = @p_warehouseId AND COALESCE(AttributeCode, '') = @p_attributeCode;";
            if (!isNew)
            {
                string update = "UPDATE " + _tableName + " SET MinimumQuantity = @p_minimum, RestockQuantity = @p_restock, WarehouseLocation = @p_location" +
                    (onlySettings ? string.Empty : ", AvailableQuantity = @p_available") + where;
                if (_currentDb.ExecuteCommand(update, parameters) > 0)
                    return true;
            }
            return _currentDb.ExecuteCommand("INSERT INTO " + _tableName +
                " (ItemKeyId, WarehouseId, AttributeCode, MinimumQuantity, RestockQuantity, WarehouseLocation, AvailableQuantity) VALUES" +
                " (@p_itemKeyId, @p_warehouseId, @p_attributeCode, @p_minimum, @p_restock, @p_location, @p_available);", parameters) > 0;
        }
    }
}
