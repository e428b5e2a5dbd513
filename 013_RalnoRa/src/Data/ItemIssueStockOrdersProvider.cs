using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Entities.Items;
using RalnoRa.Exceptions;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Data
{
    /// <summary>
    /// The stock of item issues (editions of a periodical): the movements the document lines make
    /// on each issue and warehouse (table ItemIssueStockOrders; consignments in the customer or
    /// supplier column) and the available quantity they add up to (table ItemIssueStock).
    /// </summary>
    public partial class ItemIssueStockOrdersProvider
    {
        private readonly DbUniversal _currentDb;

        public ItemIssueStockOrdersProvider()
        {
            _currentDb = Db.CurrentDatabase;
        }

        public ItemIssueStockOrdersProvider(DbUniversal context)
        {
            _currentDb = context;
        }

        public List<ItemIssueStockOrders> GenerateItemIssueOrders(List<SalesDocumentDetail> details, XConfigDocumentsTypesBE docType, bool delete, bool isUndoOperation)
        {
            var orders = new List<ItemIssueStockOrders>();
            if (details == null)
                return orders;

            foreach (SalesDocumentDetail detail in details)
                orders.AddRange(GenerateItemIssueOrder(detail, docType, delete, isUndoOperation));

            return orders;
        }

        /// <summary>
        /// The movements of the line's issues: a transfer takes the issue out of the origin
        /// warehouse and into the destination. A negative quantity, and delete (undoing what the
        /// line booked), turn the direction round.
        /// </summary>
        public List<ItemIssueStockOrders> GenerateItemIssueOrder(DocumentDetail detail, XConfigDocumentsTypesBE docType, bool delete, bool isUndoOperation)
        {
            var orders = new List<ItemIssueStockOrders>();
            StockFlow flow = detail?.StockFlow ?? StockFlow.none;
            if (detail == null || string.IsNullOrEmpty(detail.ItemKeyId) || detail.ItemIssues == null
                || (flow != StockFlow.ingoing && flow != StockFlow.outgoing && flow != StockFlow.transfer))
                return orders;

            int entityType = docType != null && docType.DocumentType == (int)EDocumentType.Sales ? EntityTypes.CUSTOMER : EntityTypes.SUPPLIER;
            foreach (ItemIssue issue in detail.ItemIssues.Where(i => i != null && i.Quantity != 0))
            {
                StockFlow originFlow = flow == StockFlow.transfer ? StockFlow.outgoing : flow;
                if (detail.Quantity < 0)
                    originFlow = Invert(originFlow);
                if (delete)
                    originFlow = Invert(originFlow);

                var order = new ItemIssueStockOrders
                {
                    ItemIssueGuid = issue.Guid,
                    ItemIssueId = issue.IssueId,
                    ItemKeyId = detail.ItemKeyId,
                    WarehouseId = detail.OriginWarehouse,
                    DestinationWarehouseId = detail.DestinationWarehouse,
                    DocumentGuid = detail.DocumentGuid,
                    DetailGuid = detail.Guid,
                    Quantity = Math.Abs(issue.Quantity),
                    StockFlow = originFlow,
                    StockBehaviour = detail.StockBehavior,
                    EntityType = entityType,
                    TaxPointDate = detail.TaxPointDate,
                    IsTransfer = flow == StockFlow.transfer,
                    IsUndoOperation = isUndoOperation
                };
                orders.Add(order);

                if (flow == StockFlow.transfer && detail.DestinationWarehouse > 0 && detail.DestinationWarehouse != detail.OriginWarehouse)
                {
                    ItemIssueStockOrders destination = order.Clone();
                    destination.WarehouseId = detail.DestinationWarehouse;
                    destination.StockFlow = Invert(originFlow);
                    orders.Add(destination);
                }
            }

            return orders;
        }

        /// <summary>
        /// Adds each movement of available stock to ItemIssueStock and records it, unless it undoes
        /// a recorded one. With validateStock an exit that leaves the issue below zero is refused.
        /// </summary>
        public void ApplyStockOrders(List<ItemIssueStockOrders> orders, bool validateStock)
        {
            if (orders == null)
                return;

            foreach (ItemIssueStockOrders order in orders)
            {
                if (order.StockBehaviour == StockBehaviour.Available && order.Quantity != 0)
                {
                    decimal quantity = order.StockFlow == StockFlow.ingoing ? order.Quantity : -order.Quantity;
                    IDbDataParameter[] parameters =
                    {
                        _currentDb.CreateParameter("@p_guid", order.ItemIssueGuid),
                        _currentDb.CreateParameter("@p_warehouseId", order.WarehouseId),
                        _currentDb.CreateParameter("@p_quantity", quantity)
                    };
                    if (_currentDb.ExecuteCommand("UPDATE ItemIssueStock SET AvailableQuantity = AvailableQuantity + @p_quantity WHERE ItemIssueGuid = @p_guid AND WarehouseId = @p_warehouseId;", parameters) == 0)
                        _currentDb.ExecuteCommand("INSERT INTO ItemIssueStock (ItemIssueGuid, WarehouseId, AvailableQuantity) VALUES (@p_guid, @p_warehouseId, @p_quantity);", parameters);

                    if (validateStock && order.StockFlow == StockFlow.outgoing && GetAvailableQuantity(order.ItemIssueGuid, order.WarehouseId) < 0)
                        throw new NoStockException(Language.Translate(41481, order.ItemKeyId));
                }

                if (!order.IsUndoOperation)
                    Insert(order);
            }
        }

        /// <summary>
        /// The recorded movements of a document; with revert, in the opposite direction, so that
        /// applying them undoes the document.
        /// </summary>
        public List<ItemIssueStockOrders> GetStockOperations(Guid documentGuid, bool revert)
        {
            DataTable table = _currentDb.GetDataTable(
                @"SELECT o.*, i.ItemKeyId, i.IssueId FROM ItemIssueStockOrders AS o
                  LEFT JOIN ItemIssue AS i ON i.Guid = o.ItemIssueGuid
                  WHERE o.DocumentGuid = @p_documentGuid;",
                _currentDb.CreateParameter("@p_documentGuid", documentGuid));

            var orders = new List<ItemIssueStockOrders>();
            if (table == null)
                return orders;

            foreach (DataRow row in table.Rows)
            {
                var flow = (StockFlow)Convert.ToInt32(row["StockFlow"]);
                decimal customerConsignment = Convert.ToDecimal(row["CustomerConsignmentQuantity"]);
                decimal supplierConsignment = Convert.ToDecimal(row["SupplierConsignmentQuantity"]);
                var order = new ItemIssueStockOrders
                {
                    DocumentGuid = new Guid(row["DocumentGuid"].ToString()),
                    DetailGuid = new Guid(row["DetailGuid"].ToString()),
                    ItemIssueGuid = new Guid(row["ItemIssueGuid"].ToString()),
                    ItemKeyId = row["ItemKeyId"] == DBNull.Value ? null : row["ItemKeyId"].ToString(),
                    ItemIssueId = row["IssueId"] == DBNull.Value ? null : row["IssueId"].ToString(),
                    WarehouseId = Convert.ToInt32(row["WarehouseId"]),
                    Quantity = Convert.ToDecimal(row["Quantity"]),
                    CustomerConsignmentQuantity = customerConsignment,
                    SupplierConsignmentQuantity = supplierConsignment,
                    StockFlow = revert ? Invert(flow) : flow,
                    TaxPointDate = Convert.ToDateTime(row["TaxPointDate"]),
                    IsUndoOperation = true
                };

                // A consignment is kept in its own column; the quantity then comes from there.
                if (customerConsignment != 0 || supplierConsignment != 0)
                {
                    order.StockBehaviour = StockBehaviour.Consignment;
                    order.EntityType = customerConsignment != 0 ? EntityTypes.CUSTOMER : EntityTypes.SUPPLIER;
                    order.Quantity = customerConsignment != 0 ? customerConsignment : supplierConsignment;
                }

                orders.Add(order);
            }

            return orders;
        }

        public void UpdateItemIssueStockFromDocument(Guid documentGuid, bool revert)
        {
            ApplyStockOrders(GetStockOperations(documentGuid, revert), false);
        }

        public void DeleteItemIssueStockOrders(Guid documentGuid)
        {
            _currentDb.ExecuteCommand("DELETE FROM ItemIssueStockOrders WHERE DocumentGuid = @p_documentGuid;",
                _currentDb.CreateParameter("@p_documentGuid", documentGuid));
        }

        /// <summary>
        /// Removes the recorded movements that match these (same line, issue, warehouse and
        /// direction).
        /// </summary>
        public void DeleteStockOrders(List<ItemIssueStockOrders> orders)
        {
            if (orders == null)
                return;

            foreach (ItemIssueStockOrders order in orders)
            {
                _currentDb.ExecuteCommand(@"DELETE FROM ItemIssueStockOrders WHERE DocumentGuid = @p_documentGuid AND DetailGuid = @p_detailGuid
                                            AND ItemIssueGuid = @p_guid AND WarehouseId = @p_warehouseId AND StockFlow = @p_stockFlow;",
                    _currentDb.CreateParameter("@p_documentGuid", order.DocumentGuid),
                    _currentDb.CreateParameter("@p_detailGuid", order.DetailGuid),
                    _currentDb.CreateParameter("@p_guid", order.ItemIssueGuid),
                    _currentDb.CreateParameter("@p_warehouseId", order.WarehouseId),
                    _currentDb.CreateParameter("@p_stockFlow", (int)order.StockFlow));
            }
        }

        private static StockFlow Invert(StockFlow flow)
        {
            if (flow == StockFlow.ingoing)
                return StockFlow.outgoing;
            if (flow == StockFlow.outgoing)
                return StockFlow.ingoing;
            return flow;
        }

        private decimal GetAvailableQuantity(Guid issueGuid, int warehouseId)
        {
            object value = _currentDb.ExecuteScalarCommand("SELECT AvailableQuantity FROM ItemIssueStock WHERE ItemIssueGuid = @p_guid AND WarehouseId = @p_warehouseId;",
                _currentDb.CreateParameter("@p_guid", issueGuid),
                _currentDb.CreateParameter("@p_warehouseId", warehouseId));
            return value == null || value == DBNull.Value ? 0 : Convert.ToDecimal(value);
        }

        private void Insert(ItemIssueStockOrders order)
        {
            bool consignment = order.StockBehaviour == StockBehaviour.Consignment;
            decimal customerConsignment = consignment && order.EntityType == EntityTypes.CUSTOMER ? order.Quantity : 0;
            decimal supplierConsignment = consignment && order.EntityType != EntityTypes.CUSTOMER ? order.Quantity : 0;
            decimal quantity = order.StockBehaviour == StockBehaviour.Available ? order.Quantity : 0;

            _currentDb.ExecuteCommand(@"INSERT INTO ItemIssueStockOrders (DocumentGuid, DetailGuid, ItemIssueGuid, WarehouseId, Quantity, CustomerConsignmentQuantity, SupplierConsignmentQuantity, StockFlow, TaxPointDate)
                                        VALUES (@p_documentGuid, @p_detailGuid, @p_guid, @p_warehouseId, @p_quantity, @p_customerConsignment, @p_supplierConsignment, @p_stockFlow, @p_taxPointDate);",
                _currentDb.CreateParameter("@p_documentGuid", order.DocumentGuid),
                _currentDb.CreateParameter("@p_detailGuid", order.DetailGuid),
                _currentDb.CreateParameter("@p_guid", order.ItemIssueGuid),
                _currentDb.CreateParameter("@p_warehouseId", order.WarehouseId),
                _currentDb.CreateParameter("@p_quantity", quantity),
                _currentDb.CreateParameter("@p_customerConsignment", customerConsignment),
                _currentDb.CreateParameter("@p_supplierConsignment", supplierConsignment),
                _currentDb.CreateParameter("@p_stockFlow", (int)order.StockFlow),
                _currentDb.CreateParameter("@p_taxPointDate", order.TaxPointDate));
        }
    }
}
