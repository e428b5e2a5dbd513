using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Entities.Items;
using RalnoRa.Exceptions;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Data
{
    /// <summary>
    /// The stock of item batches: the movements the document lines make on each batch and
    /// warehouse (table ItemBatchStockOrders) and their sum with the first and last entry and the
    /// last exit (table ItemBatchStock), kept as ItemStockProvider keeps the item stock.
    /// </summary>
    public partial class ItemBatchStockOrdersProvider
    {
        private readonly DbUniversal _currentDb;

        public ItemBatchStockOrdersProvider()
        {
            _currentDb = Db.CurrentDatabase;
        }

        public ItemBatchStockOrdersProvider(DbUniversal context)
        {
            _currentDb = context;
        }

        public List<ItemBatchStockOrders> GenerateBatchOrders(List<SalesDocumentDetail> details, XConfigDocumentsTypesBE docType, bool delete, bool isUndoOperation)
        {
            var orders = new List<ItemBatchStockOrders>();
            if (details == null)
                return orders;

            foreach (SalesDocumentDetail detail in details)
                orders.AddRange(GenerateBatchOrder(detail, docType, delete, isUndoOperation));

            return orders;
        }

        /// <summary>
        /// The movements of the line's batches (and of its components' batches): a transfer takes
        /// the batch out of the origin warehouse and into the destination; an inventory line moves
        /// the difference between the counted and the held quantity. A negative quantity, and
        /// delete (undoing what the line booked), turn the direction round.
        /// </summary>
        public List<ItemBatchStockOrders> GenerateBatchOrder(DocumentDetail detail, XConfigDocumentsTypesBE docType, bool delete, bool isUndoOperation)
        {
            var orders = new List<ItemBatchStockOrders>();
            if (detail == null || string.IsNullOrEmpty(detail.ItemKeyId))
                return orders;

            StockFlow flow = detail.StockFlow;
            if (detail.Batches != null && (flow == StockFlow.ingoing || flow == StockFlow.outgoing || flow == StockFlow.transfer || flow == StockFlow.inventory))
            {
                foreach (ItemBatch batch in detail.Batches.Where(b => b != null && b.Quantity != 0))
                {
                    decimal quantity = Math.Abs(batch.Quantity);
                    StockFlow originFlow = flow == StockFlow.transfer ? StockFlow.outgoing : flow;

                    if (flow == StockFlow.inventory)
                    {
                        decimal held = GetAvailableQuantity(batch.Guid, detail.OriginWarehouse);
                        originFlow = batch.Quantity >= held ? StockFlow.ingoing : StockFlow.outgoing;
                        quantity = Math.Abs(batch.Quantity - held);
                        if (quantity == 0)
                            continue;
                    }
                    else if (detail.Quantity < 0)
                    {
                        originFlow = Invert(originFlow);
                    }

                    if (delete)
                        originFlow = Invert(originFlow);

                    orders.Add(NewOrder(detail, batch, detail.OriginWarehouse, originFlow, quantity, isUndoOperation));

                    if (flow == StockFlow.transfer && detail.DestinationWarehouse > 0 && detail.DestinationWarehouse != detail.OriginWarehouse)
                        orders.Add(NewOrder(detail, batch, detail.DestinationWarehouse, Invert(originFlow), quantity, isUndoOperation));
                }
            }

            var salesDetail = detail as SalesDocumentDetail;
            if (salesDetail != null && salesDetail.HasComponents)
            {
                foreach (SalesDocumentDetailComponent component in salesDetail.Components)
                    orders.AddRange(GenerateBatchOrder(component, docType, delete, isUndoOperation));
            }

            return orders;
        }

        /// <summary>
        /// Adds each movement of available stock to ItemBatchStock, with its dates, and records
        /// it, unless it undoes a recorded one. With validateStock an exit that leaves the batch
        /// below zero is refused.
        /// </summary>
        public void ApplyStockOrders(List<ItemBatchStockOrders> orders, bool validateStock)
        {
            if (orders == null)
                return;

            foreach (ItemBatchStockOrders order in orders)
            {
                if (order.StockBehaviour == StockBehaviour.Available && order.Quantity != 0)
                {
                    ApplyToStock(order);
                    if (validateStock && order.StockFlow == StockFlow.outgoing && GetAvailableQuantity(order.BatchGuid, order.WarehouseId) < 0)
                        throw new NoStockException(Language.Translate(41481, order.ItemKeyId));
                }

                if (!order.IsUndoOperation)
                    Insert(order);
            }
        }

        /// <summary>
        /// The batch movements of the POS's lines (DocumentBodyBE: one batch a line), applied and
        /// recorded: each line with a batch moves its quantity in or out of its origin warehouse by the
        /// line's stock flow (the document type's when the line has none), a negative quantity the
        /// other way round; a transfer takes it out. Lines without a batch, a flow or a quantity move
        /// nothing.
        /// </summary>
        public void ApplyStockOrdersXD(List<DocumentBodyBE> bodies, XConfigDocumentsTypesBE docType)
        {
            if (bodies == null)
                return;

            var orders = new List<ItemBatchStockOrders>();
            foreach (DocumentBodyBE body in bodies)
            {
                if (body == null || body.ItemBatch == null || body.ItemBatch.Guid == Guid.Empty || body.Quantity == 0)
                    continue;

                StockFlow flow = body.StockFlow != (int)StockFlow.none ? (StockFlow)body.StockFlow : (StockFlow)(docType?.StockFlow ?? 0);
                if (flow == StockFlow.transfer)
                    flow = StockFlow.outgoing;
                if (flow != StockFlow.ingoing && flow != StockFlow.outgoing)
                    continue;
                if (body.Quantity < 0)
                    flow = Invert(flow);

                orders.Add(new ItemBatchStockOrders
                {
                    BatchGuid = body.ItemBatch.Guid,
                    BatchKeyId = body.ItemBatch.KeyId,
                    ItemKeyId = body.ItemKeyId,
                    AttributeCode = body.ItemBatch.AttributeCode,
                    WarehouseId = body.OriginWarehouse,
                    DocumentGuid = body.DocumentGuid,
                    DetailGuid = body.Guid,
                    Quantity = Math.Abs(body.Quantity),
                    StockFlow = flow,
                    StockBehaviour = (StockBehaviour)body.StockBehavior,
                    TaxPointDate = body.TaxPointDate,
                    IsUndoOperation = false
                });
            }

            ApplyStockOrders(orders, false);
        }

        /// <summary>
        /// The recorded movements of a document; with revert, in the opposite direction, so that
        /// applying them undoes the document.
        /// </summary>
        public List<ItemBatchStockOrders> GetStockOperations(Guid documentGuid, bool revert)
        {
            DataTable table = _currentDb.GetDataTable(
                @"SELECT o.*, b.KeyId, b.ItemKeyId, b.AttributeCode FROM ItemBatchStockOrders AS o
                  LEFT JOIN ItemBatch AS b ON b.Guid = o.BatchGuid
                  WHERE o.DocumentGuid = @p_documentGuid;",
                _currentDb.CreateParameter("@p_documentGuid", documentGuid));

            var orders = new List<ItemBatchStockOrders>();
            if (table == null)
                return orders;

            foreach (DataRow row in table.Rows)
            {
                var flow = (StockFlow)Convert.ToInt32(row["StockFlow"]);
                orders.Add(new ItemBatchStockOrders
                {
                    DocumentGuid = new Guid(row["DocumentGuid"].ToString()),
                    DetailGuid = new Guid(row["DetailGuid"].ToString()),
                    BatchGuid = new Guid(row["BatchGuid"].ToString()),
                    BatchKeyId = row["KeyId"] == DBNull.Value ? null : row["KeyId"].ToString(),
                    ItemKeyId = row["ItemKeyId"] == DBNull.Value ? null : row["ItemKeyId"].ToString(),
                    AttributeCode = row["AttributeCode"] == DBNull.Value ? null : row["AttributeCode"].ToString(),
                    WarehouseId = Convert.ToInt32(row["WarehouseId"]),
                    Quantity = Convert.ToDecimal(row["Quantity"]),
                    StockBehaviour = (StockBehaviour)Convert.ToInt32(row["StockBehaviour"]),
                    StockFlow = revert ? Invert(flow) : flow,
                    TaxPointDate = Convert.ToDateTime(row["TaxPointDate"]),
                    IsUndoOperation = true
                });
            }

            return orders;
        }

        public void UpdateItemBatchStockFromDocument(Guid documentGuid, bool revert)
        {
            ApplyStockOrders(GetStockOperations(documentGuid, revert), false);
        }

        /// <summary>
        /// Works the dates of the document's batches out again from the movements of the other
        /// documents, as when the document is taken away.
        /// </summary>
        public void UpdateItemBatchStockDatesFromDocument(Guid documentGuid)
        {
            RecalcDates(GetStockOperations(documentGuid, false), documentGuid);
        }

        /// <summary>
        /// Works the first and last entry and the last exit of the batches out again from their
        /// recorded movements.
        /// </summary>
        public void RecalcItemBatchStockDates(List<ItemBatchStockOrders> orders)
        {
            RecalcDates(orders, Guid.Empty);
        }

        public void DeleteBatchStockOrders(Guid documentGuid)
        {
            _currentDb.ExecuteCommand("DELETE FROM ItemBatchStockOrders WHERE DocumentGuid = @p_documentGuid;",
                _currentDb.CreateParameter("@p_documentGuid", documentGuid));
        }

        /// <summary>
        /// Removes the recorded movements that match these (same line, batch, warehouse and
        /// direction).
        /// </summary>
        public void DeleteStockOrders(List<ItemBatchStockOrders> orders)
        {
            if (orders == null)
                return;

            foreach (ItemBatchStockOrders order in orders)
            {
                _currentDb.ExecuteCommand(@"DELETE FROM ItemBatchStockOrders WHERE DocumentGuid = @p_documentGuid AND DetailGuid = @p_detailGuid
                                            AND BatchGuid = @p_batchGuid AND WarehouseId = @p_warehouseId AND StockFlow = @p_stockFlow;",
                    _currentDb.CreateParameter("@p_documentGuid", order.DocumentGuid),
                    _currentDb.CreateParameter("@p_detailGuid", order.DetailGuid),
                    _currentDb.CreateParameter("@p_batchGuid", order.BatchGuid),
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

        private static ItemBatchStockOrders NewOrder(DocumentDetail detail, ItemBatch batch, int warehouseId, StockFlow flow, decimal quantity, bool isUndoOperation)
        {
            return new ItemBatchStockOrders
            {
                BatchGuid = batch.Guid,
                BatchKeyId = batch.KeyId,
                ItemKeyId = detail.ItemKeyId,
                AttributeCode = batch.AttributeCode,
                WarehouseId = warehouseId,
                DocumentGuid = detail.DocumentGuid,
                DetailGuid = detail.Guid,
                Quantity = quantity,
                StockFlow = flow,
                StockBehaviour = detail.StockBehavior,
                TaxPointDate = detail.TaxPointDate,
                IsUndoOperation = isUndoOperation
            };
        }

        private decimal GetAvailableQuantity(Guid batchGuid, int warehouseId)
        {
            object value = _currentDb.ExecuteScalarCommand("SELECT AvailableQuantity FROM ItemBatchStock WHERE Guid = @p_guid AND WarehouseId = @p_warehouseId;",
                _currentDb.CreateParameter("@p_guid", batchGuid),
                _currentDb.CreateParameter("@p_warehouseId", warehouseId));
            return value == null || value == DBNull.Value ? 0 : Convert.ToDecimal(value);
        }

        private void ApplyToStock(ItemBatchStockOrders order)
        {
            bool entry = order.StockFlow == StockFlow.ingoing;
            decimal quantity = entry ? order.Quantity : -order.Quantity;
            IDbDataParameter[] parameters =
            {
                _currentDb.CreateParameter("@p_guid", order.BatchGuid),
                _currentDb.CreateParameter("@p_warehouseId", order.WarehouseId),
                _currentDb.CreateParameter("@p_quantity", quantity),
                _currentDb.CreateParameter("@p_date", order.TaxPointDate)
            };

            string dates = entry
                ? "FirstEntryDate = CASE WHEN FirstEntryDate IS NULL OR FirstEntryDate > @p_date THEN @p_date ELSE FirstEntryDate END, " +
                  "LastEntryDate = CASE WHEN LastEntryDate IS NULL OR LastEntryDate < @p_date THEN @p_date ELSE LastEntryDate END"
                : "LastExitDate = CASE WHEN LastExitDate IS NULL OR LastExitDate < @p_date THEN @p_date ELSE LastExitDate END";

            if (_currentDb.ExecuteCommand("UPDATE ItemBatchStock SET AvailableQuantity = AvailableQuantity + @p_quantity, " + dates +
                    " WHERE Guid = @p_guid AND WarehouseId = @p_warehouseId;", parameters) == 0)
            {
                string insert = entry
                    ? "INSERT INTO ItemBatchStock (Guid, WarehouseId, AvailableQuantity, FirstEntryDate, LastEntryDate) VALUES (@p_guid, @p_warehouseId, @p_quantity, @p_date, @p_date);"
                    : "INSERT INTO ItemBatchStock (Guid, WarehouseId, AvailableQuantity, LastExitDate) VALUES (@p_guid, @p_warehouseId, @p_quantity, @p_date);";
                _currentDb.ExecuteCommand(insert, parameters);
            }
        }

        private void Insert(ItemBatchStockOrders order)
        {
            _currentDb.ExecuteCommand(@"INSERT INTO ItemBatchStockOrders (DocumentGuid, DetailGuid, BatchGuid, WarehouseId, Quantity, StockBehaviour, StockFlow, TaxPointDate)
                                        VALUES (@p_documentGuid, @p_detailGuid, @p_batchGuid, @p_warehouseId, @p_quantity, @p_stockBehaviour, @p_stockFlow, @p_taxPointDate);",
                _currentDb.CreateParameter("@p_documentGuid", order.DocumentGuid),
                _currentDb.CreateParameter("@p_detailGuid", order.DetailGuid),
                _currentDb.CreateParameter("@p_batchGuid", order.BatchGuid),
                _currentDb.CreateParameter("@p_warehouseId", order.WarehouseId),
                _currentDb.CreateParameter("@p_quantity", order.Quantity),
                _currentDb.CreateParameter("@p_stockBehaviour", (int)order.StockBehaviour),
                _currentDb.CreateParameter("@p_stockFlow", (int)order.StockFlow),
                _currentDb.CreateParameter("@p_taxPointDate", order.TaxPointDate));
        }

        /// <summary>
        /// The dates of each batch and warehouse of the movements, from the recorded movements of
        /// available stock, leaving out those of excludedDocument.
        /// </summary>
        private void RecalcDates(List<ItemBatchStockOrders> orders, Guid excludedDocument)
        {
            if (orders == null)
                return;

            foreach (var key in orders.Select(o => new { o.BatchGuid, o.WarehouseId }).Distinct())
            {
                IDbDataParameter[] parameters =
                {
                    _currentDb.CreateParameter("@p_guid", key.BatchGuid),
                    _currentDb.CreateParameter("@p_warehouseId", key.WarehouseId),
                    _currentDb.CreateParameter("@p_excluded", excludedDocument),
                    _currentDb.CreateParameter("@p_entry", (int)StockFlow.ingoing),
                    _currentDb.CreateParameter("@p_exit", (int)StockFlow.outgoing),
                    _currentDb.CreateParameter("@p_available", (int)StockBehaviour.Available)
                };
                const string movements = "FROM ItemBatchStockOrders WHERE BatchGuid = @p_guid AND WarehouseId = @p_warehouseId AND DocumentGuid <> @p_excluded AND StockBehaviour = @p_available";
                _currentDb.ExecuteCommand("UPDATE ItemBatchStock SET " +
                    "FirstEntryDate = (SELECT MIN(TaxPointDate) " + movements + " AND StockFlow = @p_entry), " +
                    "LastEntryDate = (SELECT MAX(TaxPointDate) " + movements + " AND StockFlow = @p_entry), " +
                    "LastExitDate = (SELECT MAX(TaxPointDate) " + movements + " AND StockFlow = @p_exit) " +
                    "WHERE Guid = @p_guid AND WarehouseId = @p_warehouseId;", parameters);
            }
        }
    }
}
