using System;
using System.Collections.Generic;
using System.Data;
using RalnoRa.Entities;
using RalnoRa.Entities.Items;

namespace RalnoRa.Data
{
    public partial class ItemBatchStockOrdersProvider
    {
        /// <summary>
        /// Rebuilds the stock of an item's batches from their recorded movements (from the given
        /// date on; DateTime.MinValue: all): the batches' stock rows are emptied and every movement
        /// applied again. A null item rebuilds every batch.
        /// </summary>
        public void RebuildItemBatchStockOrders(DateTime fromTaxPointDate, string itemKeyId, bool validateStock, List<int> warehouses)
        {
            string itemFilter = string.IsNullOrEmpty(itemKeyId) ? string.Empty : " AND b.ItemKeyId = @p_itemKeyId";
            _currentDb.ExecuteCommand("UPDATE ItemBatchStock SET AvailableQuantity = 0 WHERE BatchGuid IN (SELECT b.Guid FROM ItemBatch AS b WHERE 1 = 1" + itemFilter + ");",
                _currentDb.CreateParameter("@p_itemKeyId", itemKeyId ?? string.Empty));
            DataTable table = _currentDb.GetDataTable(
                @"SELECT o.DocumentGuid FROM ItemBatchStockOrders AS o INNER JOIN ItemBatch AS b ON b.Guid = o.BatchGuid
                  WHERE o.TaxPointDate >= @p_from" + itemFilter + " GROUP BY o.DocumentGuid;",
                _currentDb.CreateParameter("@p_from", fromTaxPointDate), _currentDb.CreateParameter("@p_itemKeyId", itemKeyId ?? string.Empty));
            if (table == null)
                return;
            foreach (DataRow row in table.Rows)
            {
                List<ItemBatchStockOrders> orders = GetStockOperations(new Guid(row["DocumentGuid"].ToString()), false);
                orders.RemoveAll(o => (!string.IsNullOrEmpty(itemKeyId) && !string.Equals(o.ItemKeyId, itemKeyId, StringComparison.OrdinalIgnoreCase))
                    || (warehouses != null && warehouses.Count > 0 && !warehouses.Contains(o.WarehouseId)));
                ApplyStockOrders(orders, validateStock);
            }
        }
    }

    public partial class ItemIssueStockOrdersProvider
    {
        /// <summary>
        /// Rebuilds the stock of an item's issues (lots of serial-less issue control) from their
        /// recorded movements, as RebuildItemBatchStockOrders does for batches.
        /// </summary>
        public void RebuildItemIssueStockOrders(DateTime fromTaxPointDate, string itemKeyId, bool validateStock, List<int> warehouses)
        {
            string itemFilter = string.IsNullOrEmpty(itemKeyId) ? string.Empty : " AND i.ItemKeyId = @p_itemKeyId";
            _currentDb.ExecuteCommand("UPDATE ItemIssueStock SET AvailableQuantity = 0 WHERE ItemIssueGuid IN (SELECT i.Guid FROM ItemIssue AS i WHERE 1 = 1" + itemFilter + ");",
                _currentDb.CreateParameter("@p_itemKeyId", itemKeyId ?? string.Empty));
            DataTable table = _currentDb.GetDataTable(
                @"SELECT o.DocumentGuid FROM ItemIssueStockOrders AS o INNER JOIN ItemIssue AS i ON i.Guid = o.ItemIssueGuid
                  WHERE o.TaxPointDate >= @p_from" + itemFilter + " GROUP BY o.DocumentGuid;",
                _currentDb.CreateParameter("@p_from", fromTaxPointDate), _currentDb.CreateParameter("@p_itemKeyId", itemKeyId ?? string.Empty));
            if (table == null)
                return;
            foreach (DataRow row in table.Rows)
            {
                List<ItemIssueStockOrders> orders = GetStockOperations(new Guid(row["DocumentGuid"].ToString()), false);
                orders.RemoveAll(o => (!string.IsNullOrEmpty(itemKeyId) && !string.Equals(o.ItemKeyId, itemKeyId, StringComparison.OrdinalIgnoreCase))
                    || (warehouses != null && warehouses.Count > 0 && !warehouses.Contains(o.WarehouseId)));
                ApplyStockOrders(orders, validateStock);
            }
        }
    }
}
