/*
 * Keeps per-warehouse stock in ItemStock, the per-item stock and average cost in Items and the
 * in-memory item caches, and records each applied operation in the ItemStockOrders table by
 * document. GenerateStockOrders builds operations from document details, and ApplyStockOrders
 * applies each one through ApplyStockOrder and then records it with InsertItemStockOrder.
 * GetStockOperations reads a document's recorded operations back, and can swap their flow and mark
 * them as undo operations so that applying them cancels the original without recording them again.
 * DeleteStockOrders removes recorded rows, GroupStockOrders nets operations into one movement per
 * key, and GetAlternativeItems lists an item's alternatives with their stock. All database work
 * goes through the shared _currentDb.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Exceptions;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Data
{
    public partial class ItemStockProvider
    {
        /// <summary>
        /// Applies one operation to the ItemStock row keyed by item, warehouse and attribute code,
        /// updating that row or inserting one when none matched. Available-stock movements also
        /// recompute the row's average cost, update the Items row's stock and average cost, can
        /// check for negative stock, and refresh the item caches. Order and consignment movements
        /// change only one quantity column and a date. Operations whose entity type is neither
        /// customer nor supplier change nothing. The operation is changed in place: its date loses
        /// sub-second precision and, for available stock, it takes the new average cost.
        /// </summary>
        private void ApplyStockOrder(RalnoRa.Entities.StockOperation op, bool isSpecialStockCalc, decimal discount = 0, bool validateStock = false)
        {
            // force the date to discard the millisecond precision, since some providers don't keep it. better do it here than every where we invoke this method
            op.OperationDate = new DateTime(op.OperationDate.Year, op.OperationDate.Month, op.OperationDate.Day, op.OperationDate.Hour, op.OperationDate.Minute, op.OperationDate.Second);

            // {0} is the quantity column and {1} the last-date column, both filled by
            // String.Format below; the quantity is added signed, so outgoing movements subtract.
            string updateQueryOrder01 = "UPDATE ItemStock SET {0}={0}+@p_quantity WHERE ItemKeyId=@p_itemKeyId AND WarehouseId=@p_warehouseId AND AttributeCode=@p_attributeCode; UPDATE ItemStock SET {1}=@p_lastDate WHERE ItemKeyId=@p_itemKeyId AND WarehouseId=@p_warehouseId AND AttributeCode=@p_attributeCode AND ({1}<@p_lastDate OR {1} IS NULL);";

            string insertQueryOrder01 = "INSERT INTO ItemStock (ItemKeyId, WarehouseId, AttributeCode,{0},{1}) VALUES (@p_itemKeyId, @p_warehouseId, @p_attributeCode, @p_quantity, @p_lastDate);";

            // {0} receives an SQL expression for the new average cost; AverageCostPrice is
            // assigned before AvailableQuantity, so that expression sees the quantity from before
            // this movement. Unlike the order query, the last date and LastCostPrice also change
            // when the date equals the stored one.
            string updateQueryOrder0 = @"UPDATE ItemStock SET 
                                    AverageCostPrice = {0},
                                    AvailableQuantity = AvailableQuantity + @p_quantity
                                    WHERE ItemKeyId=@p_itemKeyId AND WarehouseId=@p_warehouseId AND AttributeCode=@p_attributeCode;
                                 UPDATE ItemStock SET {1}=@p_lastDate, LastCostPrice=@p_lastcostprice WHERE ItemKeyId=@p_itemKeyId AND WarehouseId=@p_warehouseId AND AttributeCode=@p_attributeCode AND ({1}<=@p_lastDate OR {1} IS NULL);";

            // Run after the update, so it returns the quantity left once this movement is applied.
            string validateStockOrder0 = @"Select AvailableQuantity FROM ItemStock
                                    WHERE ItemKeyId=@p_itemKeyId AND WarehouseId=@p_warehouseId AND AttributeCode=@p_attributeCode;";

            // A new row takes the operation's own AverageCostPrice, not the expression used on
            // update.
            string insertQueryOrder0 = @"INSERT INTO ItemStock(ItemKeyId, WarehouseId, AttributeCode, AvailableQuantity,{0},LastCostPrice,AverageCostPrice) VALUES(@p_itemKeyId, @p_warehouseId, @p_attributeCode, @p_quantity, @p_lastDate, @p_lastcostprice, @p_averagecostprice); ";

            // Defaults for available stock; replaced below for orders and consignments.
            string fieldQuantity = c_AvailableQuantity;
            string fieldLastDate = c_LastEntrance;

            // The Items row is keyed by the item alone, so its currentstock and average span every
            // warehouse and attribute code. {0} is the cost used when stock goes from negative to
            // positive, {1} the cost of the incoming units; a result at or below zero gives 0. For
            // example currentstock 20 at 4 plus 10 at 7 gives (80 + 70) / 30 = 5. The trailing
            // SELECT returns the new average for the cache.
            string updateAverageInItems = @"UPDATE Items 
                                    SET 
                                        AverageCostPrice = 
                                            Case
                                                when currentstock < 0 and currentstock + @p_quantity > 0
                                                    then {0}
                                                when currentstock + @p_quantity > 0 
                                                    then ((AverageCostPrice * currentstock) + (@p_quantity * {1})) / (currentstock + @p_quantity)
                                            else 0
                                        end,
                                        currentstock = currentstock + @p_quantity
                                    where
                                        KeyId = @p_itemKeyId;
                                    SELECT AverageCostPrice FROM Items where KeyId = @p_itemKeyId;";

            // Sign applied to the quantity parameter and to the cached stock.
            int auxMultiplier = 1;

            // Picks the ItemStock quantity column from entity type and behaviour; available stock
            // keeps AvailableQuantity.
            if (op.EntityType == (int)EntityTypes.CUSTOMER)
            {
                if (op.StockBehaviour == StockBehaviour.Order)
                {
                    fieldQuantity = c_CustomerOrderQuantity;
                }
                else if (op.StockBehaviour == StockBehaviour.Consignment)
                {
                    fieldQuantity = c_CustomerConsignmentQuantity;
                }
            }
            else if (op.EntityType == (int)EntityTypes.SUPPLIER)
            {
                if (op.StockBehaviour == StockBehaviour.Order)
                {
                    fieldQuantity = c_SupplierOrderQuantity;
                }
                else if (op.StockBehaviour == StockBehaviour.Consignment)
                {
                    fieldQuantity = c_SupplierConsignmentQuantity;
                }
            }
            else
            {
                // Other entity types leave stock untouched, even for available stock.
                return;
            }
            // Outgoing movements subtract and stamp the last exit date instead of the last
            // entrance.
            if (op.StockFlow == StockFlow.outgoing)
            {
                auxMultiplier = -1;
                fieldLastDate = c_LastExit;
            }


            // The same seven parameters serve every query below. A null attribute code becomes an
            // empty string, so the WHERE clauses match rows stored with an empty code and inserts
            // store an empty code.
            DbParameter[] parameters = new DbParameter[7]
                                {
                                    _currentDb.CreateParameter("@p_itemKeyId", op.ItemKeyId),
                                    _currentDb.CreateParameter("@p_warehouseId", op.WarehouseId),
                                    _currentDb.CreateParameter("@p_quantity", op.Quantity * auxMultiplier),
                                    _currentDb.CreateParameter("@p_lastDate", op.OperationDate),
                                    _currentDb.CreateParameter("@p_lastcostprice", op.LastCostPrice),
                                    _currentDb.CreateParameter("@p_averagecostprice", op.AverageCostPrice),
                                    _currentDb.CreateParameter("@p_attributeCode", op.AttributeCode??String.Empty),

                                };
            // Only available stock carries cost; orders and consignments take the else branch.
            if (op.StockBehaviour == StockBehaviour.Available)
            {
                string averageCost = "";

                // for bundles avergae cost price is already calculated.
                if (isSpecialStockCalc || op.IsTransfer)
                {
                    // Transfers, like bundles, also keep the given cost, so ItemStock and Items
                    // take @p_averagecostprice as is and only their stock changes.
                    averageCost = "@p_averagecostprice";
                    updateAverageInItems = @"UPDATE Items 
                                    SET 
                                        AverageCostPrice = @p_averagecostprice,
                                        currentstock = currentstock + @p_quantity
                                    where
                                        KeyId = @p_itemKeyId;
                                    SELECT AverageCostPrice FROM Items where KeyId = @p_itemKeyId;";


                }

                else if (op.StockFlow == StockFlow.ingoing)
                {
                    // ApplyStockOrders passes 0, so calls from there always take this branch.
                    if (discount < 100)
                    {
                        // Example: 10 units at 5 plus 5 at 8 gives (50 + 40) / 15 = 6. From -3,
                        // adding 5 leaves 2, so the cost becomes the last cost price 8. A result
                        // below zero, or exactly zero, gives 0.
                        averageCost = @"Case 
                                                when AvailableQuantity + @p_quantity < 0 
                                                    then 0 
                                                when AvailableQuantity < 0 and AvailableQuantity + @p_quantity > 0
                                                    then @p_lastcostprice
                                                when AvailableQuantity + @p_quantity > 0
                                                     then ((AverageCostPrice * AvailableQuantity) + (@p_quantity * @p_lastcostprice)) / (AvailableQuantity + @p_quantity) 
                                                else 0 
                                                end";

                        updateAverageInItems = string.Format(updateAverageInItems, "@p_lastcostprice", "@p_lastcostprice");
                    }
                    else
                    {
                        // Fully discounted units enter at zero cost: 10 at 5 plus 5 gives 50 / 15,
                        // about 3.333333. Stock rising from negative to positive still takes the
                        // last cost price.
                        averageCost = @"Case 
                                                when AvailableQuantity + @p_quantity < 0 
                                                    then 0 
                                                when AvailableQuantity < 0 and AvailableQuantity + @p_quantity > 0
                                                    then @p_lastcostprice
                                                when AvailableQuantity + @p_quantity > 0
                                                     then ((AverageCostPrice * AvailableQuantity) + (@p_quantity * 0)) / (AvailableQuantity + @p_quantity) 
                                                else 0 
                                                end";
                        // The Items average likewise counts the incoming units at zero cost.
                        updateAverageInItems = string.Format(updateAverageInItems, "@p_lastcostprice", 0);
                    }
                }
                else if (op.StockFlow == StockFlow.outgoing)
                {
                    // With a negative quantity this reduces to the current average while stock
                    // stays positive: 10 at 5 minus 4 gives (50 - 20) / 6 = 5. Reaching zero or
                    // below resets the cost to 0.
                    averageCost = @"Case 
                                                when AvailableQuantity + @p_quantity > 0 
                                                    then ((AverageCostPrice * AvailableQuantity) + (@p_quantity * AverageCostPrice)) / (AvailableQuantity + @p_quantity) 
                                                else 0 
                                                end";
                    // The quantity is negative here, so the negative-to-positive case cannot match
                    // and the weighted average equals the current average.
                    updateAverageInItems = string.Format(updateAverageInItems, "AverageCostPrice", "AverageCostPrice");
                }
                var uq0 = string.Format(updateQueryOrder0, averageCost, fieldLastDate);
                var iq0 = string.Format(insertQueryOrder0, fieldLastDate);
                // A zero count means no ItemStock row matched, so one is inserted with the signed
                // quantity.
                if (_currentDb.ExecuteCommand(uq0, parameters) == 0)
                {                   

                    _currentDb.ExecuteCommand(iq0, parameters);                    
                }

                // The check runs after the update, so it judges the quantity left after this exit;
                // bundle calculations and items missing from the cache are not checked.
                if (op.StockFlow == StockFlow.outgoing && validateStock == true && !isSpecialStockCalc && GlobalVars.GlobalDictionaryItems.ContainsKey(op.ItemKeyId))
                {
                    var item = GlobalVars.GlobalDictionaryItems[op.ItemKeyId];
                    var valid = false;

                    // Permission 1 allows negative stock, and 0 defers to the warehouse setting.
                    // Any other value, or an unknown warehouse, leaves valid false, so the
                    // quantity is checked.
                    if (item.NegativeStockPermission == 1) //permite stock negativo
                    {
                        valid = true;
                    }
                    else if (item.NegativeStockPermission == 0)
                    {
                        var wh = GlobalVars.GlobalListWarehouses.FirstOrDefault(x => x.Id == op.WarehouseId);
                        if (wh != null)
                        {
                            valid = wh.AllowNegativeStock;
                        }
                    }

                    if (!valid)
                    {
                        // A null or DBNull result does not throw. When it throws, the ItemStock
                        // row has already been changed, while the Items update and cache refresh
                        // below are skipped.
                        var avail = _currentDb.ExecuteScalarCommand(validateStockOrder0, parameters);
                        if (avail != null && avail != DBNull.Value && (decimal)avail < 0)
                        {
                            throw new NoStockException(Language.Translate(41481, op.ItemKeyId));
                        }
                    }


                }

                // Returns the Items average after the update, from the SELECT at the end of the
                // batch.
                var aux = _currentDb.ExecuteScalarCommand(updateAverageInItems, parameters);

                //update also in globalist for the report iten stock
                if (GlobalVars.GlobalDictionaryItems.ContainsKey(op.ItemKeyId))
                {
                    var item = GlobalVars.GlobalDictionaryItems[op.ItemKeyId];
                    // Adds the signed quantity, so the cache follows Items.currentstock.
                    item.CurrentStock += op.Quantity * auxMultiplier;

                    // With no average returned, the cached cost and the operation's cost stay as
                    // they were.
                    if (aux != null && aux != DBNull.Value)
                    {
                        item.AverageCostPrice = (decimal)aux;
                        op.AverageCostPrice = item.AverageCostPrice;
                    }
                    // The entry is replaced by KeyId; an item missing from the list is not added.
                    var globalItemIndex = GlobalVars.GlobalListItemBE.FindIndex(x => x.KeyId == item.KeyId);
                    
                    if (globalItemIndex >= 0)
                    {
                        GlobalVars.GlobalListItemBE[globalItemIndex] = item;
                    }

                }

            }
            else
            {
                // Order and consignment movements only shift the column chosen above and the last
                // date, which here moves only to a strictly later date. Cost prices are untouched.
                var uq = String.Format(updateQueryOrder01, fieldQuantity, fieldLastDate);
                var iq = String.Format(insertQueryOrder01, fieldQuantity, fieldLastDate);
                if (_currentDb.ExecuteCommand(uq, parameters) == 0)
                {

                    // No matching row: only the chosen quantity column and the date are given on
                    // insert.
                    _currentDb.ExecuteCommand(iq, parameters);
                }
            }

        }


        /// <summary>
        /// Records one row per operation. The quantity is unsigned; direction lives in StockFlow.
        /// Quantity carries the movements of available stock, and one of the four per-type
        /// columns the order and consignment ones; GetStockOperations relies on this to rebuild
        /// behaviour and entity type.
        /// </summary>
        private void InsertItemStockOrder(RalnoRa.Entities.StockOperation op)
        {
            // Stores one row per operation; the attribute code and cost prices are not stored.
            string iq = "INSERT INTO ItemStockOrders(ItemKeyId, WarehouseId, DocumentGuid, DetailGuid, Quantity, CustomerOrderQuantity, CustomerConsignmentQuantity, SupplierOrderQuantity, SupplierConsignmentQuantity, StockFlow, TaxPointDate) VALUES (@p_itemKeyId, @p_warehouseId, @p_documentGuid, @p_detailGuid, @p_quantity, @p_customerOrderQuantity, @p_customerConsignmentQuantity, @p_supplierOrderQuantity, @p_supplierConsignmentQuantity, @p_stockFlow, @p_taxPointDate);";

            decimal quantity = 0;
            decimal coq = 0;
            decimal ccq = 0;
            decimal soq = 0;
            decimal scq = 0;

            // Example: an outgoing customer order of 3 stores Quantity 0, CustomerOrderQuantity 3
            // and StockFlow outgoing.
            if (op.StockBehaviour == StockBehaviour.Available)
            {
                quantity = op.Quantity;
            }

            if (op.EntityType == (int)EntityTypes.CUSTOMER)
            {
                if (op.StockBehaviour == StockBehaviour.Order)
                {
                    coq = op.Quantity;
                }
                else if (op.StockBehaviour == StockBehaviour.Consignment)
                {
                    ccq = op.Quantity;
                }
            }
            else if (op.EntityType == (int)EntityTypes.SUPPLIER)
            {
                if (op.StockBehaviour == StockBehaviour.Order)
                {
                    soq = op.Quantity;
                }
                else if (op.StockBehaviour == StockBehaviour.Consignment)
                {
                    scq = op.Quantity;
                }
            }
            else
            {
                // Other entity types are not recorded, which matches ApplyStockOrder ignoring
                // them.
                return;
            }

            // On SQLite the GUIDs are passed as strings; other providers get Guid values.
            DbParameter[] parameters = new DbParameter[]
                                {
                                    _currentDb.CreateParameter("@p_itemKeyId", op.ItemKeyId),
                                    _currentDb.CreateParameter("@p_warehouseId", op.WarehouseId),
                                    IniFile.DbType == DbTypes.SQLITE ? _currentDb.CreateParameter("@p_documentGuid", op.DocumentGuid.ToString()) : _currentDb.CreateParameter("@p_documentGuid", op.DocumentGuid),
                                    IniFile.DbType == DbTypes.SQLITE ? _currentDb.CreateParameter("@p_detailGuid", op.DetailGuid.ToString()) : _currentDb.CreateParameter("@p_detailGuid", op.DetailGuid),
                                    _currentDb.CreateParameter("@p_quantity", quantity ),
                                    _currentDb.CreateParameter("@p_customerOrderQuantity", coq) ,
                                    _currentDb.CreateParameter("@p_customerConsignmentQuantity",ccq) ,
                                    _currentDb.CreateParameter("@p_supplierOrderQuantity", soq) ,
                                    _currentDb.CreateParameter("@p_supplierConsignmentQuantity", scq) ,
                                    _currentDb.CreateParameter("@p_stockFlow",op.StockFlow),
                                    _currentDb.CreateParameter("@p_taxPointDate",op.OperationDate)
                                };

            _currentDb.ExecuteCommand(iq, parameters);


        }


        /// <summary>
        /// Removes every recorded row of the document; ItemStock and Items are not changed, so any
        /// undo must be applied separately.
        /// </summary>
        public void DeleteStockOrders(Guid DocumentGuid)
        {
            string deleteQuery = "DELETE FROM ItemStockOrders WHERE DocumentGuid=@p_documentGuid";

            DbParameter[] parameters = new DbParameter[1]
                                {
                                    _currentDb.CreateParameter("@p_documentGuid", DocumentGuid)
                                };

            _currentDb.ExecuteCommand(deleteQuery, parameters);
        }

        /// <summary>
        /// A null list does nothing; each operation is deleted by its own key.
        /// </summary>
        public void DeleteStockOrders(List<StockOperation> stockOrders)
        {
            if (stockOrders == null) return;

            foreach (StockOperation op in stockOrders)
            {
                DeleteStockOrders(op);
            }
        }

        /// <summary>
        /// Matches on item, warehouse, document, detail and flow; quantities are not compared, so
        /// every row sharing those five values is removed.
        /// </summary>
        public void DeleteStockOrders(StockOperation stockOrder)
        {
            string deleteQuery = "DELETE FROM ItemStockOrders WHERE ItemKeyId = @p_itemKeyId and WarehouseId = @p_warehouseId and DocumentGuid = @p_documentGuid and DetailGuid = @p_detailGuid and StockFlow = @p_stockFlow;";

            DbParameter[] parameters = new DbParameter[]
                                {
                                    _currentDb.CreateParameter("@p_itemKeyId",stockOrder.ItemKeyId ),
                                    _currentDb.CreateParameter("@p_warehouseId", stockOrder.WarehouseId),
                                    _currentDb.CreateParameter("@p_documentGuid", stockOrder.DocumentGuid),
                                    _currentDb.CreateParameter("@p_detailGuid", stockOrder.DetailGuid),
                                    _currentDb.CreateParameter("@p_stockFlow", stockOrder.StockFlow)
                                };

            _currentDb.ExecuteCommand(deleteQuery, parameters);
        }

        /// <summary>
        /// Rebuilds a document's operations from ItemStockOrders; with revertStockFlow they come
        /// back reversed and flagged as undo operations.
        /// </summary>
        public List<StockOperation> GetStockOperations(Guid DocumentGuid, bool revertStockFlow)
        {
            string query = @"SELECT 
   ItemKeyId,
   WarehouseId,
   DocumentGuid,
   DetailGuid,
   Quantity,
   CustomerOrderQuantity,
   CustomerConsignmentQuantity,
   SupplierOrderQuantity,
   SupplierConsignmentQuantity,
   StockFlow,
   TaxPointDate
FROM ItemStockOrders 
WHERE DocumentGuid = @p_documentGuid;";

            List<StockOperation> lstResult = new List<RalnoRa.Entities.StockOperation>();

            DbParameter[] parameters = new DbParameter[1]
                                {
                                    _currentDb.CreateParameter("@p_documentGuid", DocumentGuid.ToString())
                                };

            DbDataReader reader = null;

            try
            {
                using (reader = _currentDb.GetDataReader(query, parameters))
                {
                    if (reader != null && reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            StockOperation op = new RalnoRa.Entities.StockOperation();
                            op.ItemKeyId = reader.GetString(0);
                            op.WarehouseId = reader.GetInt32(1);
                            op.DocumentGuid = reader.GetGuid(2);
                            op.DetailGuid = reader.GetGuid(3);
                            // Holds the available-stock quantity, which the first non-zero
                            // per-type column below replaces. The columns are checked in the order
                            // customer order, supplier order, customer consignment, supplier
                            // consignment. When all are zero, behaviour and entity type keep the
                            // new object's defaults. Attribute code and cost prices are not
                            // stored, so they are not set.
                            op.Quantity = reader.GetDecimal(4);

                            var cOrderQuantity = reader.GetDecimal(5);
                            var cConsignmentQuantity = reader.GetDecimal(6);
                            var sOrderQuantity = reader.GetDecimal(7);
                            var sConsignQuantity = reader.GetDecimal(8);

                            if (cOrderQuantity != 0)
                            {
                                op.Quantity = cOrderQuantity;
                                op.StockBehaviour = StockBehaviour.Order;
                                op.EntityType = (int)EntityTypes.CUSTOMER;
                            }
                            else if (sOrderQuantity != 0)
                            {
                                op.Quantity = sOrderQuantity;
                                op.StockBehaviour = StockBehaviour.Order;
                                op.EntityType = (int)EntityTypes.SUPPLIER;
                            }
                            else if (cConsignmentQuantity != 0)
                            {
                                op.Quantity = cConsignmentQuantity;
                                op.StockBehaviour = StockBehaviour.Consignment;
                                op.EntityType = (int)EntityTypes.CUSTOMER;

                            }
                            else if (sConsignQuantity != 0)
                            {
                                op.Quantity = sConsignQuantity;
                                op.StockBehaviour = StockBehaviour.Consignment;
                                op.EntityType = (int)EntityTypes.SUPPLIER;
                            }

                            // Stored as an integer by InsertItemStockOrder.
                            op.StockFlow = (StockFlow)reader.GetInt32(9);

                            // Example: a stored ingoing supplier order of 10 comes back as
                            // outgoing 10, so applying it subtracts from the supplier order
                            // quantity. A flow of none is left as is.
                            if (revertStockFlow)
                            {
                                if (op.StockFlow == StockFlow.ingoing)
                                {
                                    op.StockFlow = StockFlow.outgoing;
                                }
                                else if (op.StockFlow == StockFlow.outgoing)
                                {
                                    op.StockFlow = StockFlow.ingoing;
                                }
                            }

                            op.OperationDate = reader.GetDateTime(10);
                            // The flag stops ApplyStockOrders from recording the reversed
                            // operations again.
                            op.IsUndoOperation = revertStockFlow;

                            lstResult.Add(op);
                        }

                    }

                }
            }
            catch (Exception e)
            {
                // Closes the reader if it is still open, logs the error and rethrows it, so
                // callers still see the failure.
                if (reader != null && !reader.IsClosed)
                {
                    reader.Close();
                }
                Log.Write(e);
                throw e;
            }
            return lstResult;
        }

        /// <summary>
        /// Nets the operations into one movement per key, signed by flow, and returns only non-zero
        /// results with their direction restored.
        /// </summary>
        private List<StockOperation> GroupStockOrders(List<StockOperation> stockOrders)
        {
            var stockOrderDictionary = new Dictionary<string, StockOperation>();
            var result = new List<StockOperation>();

            for (int i = 0; i < stockOrders.Count; i++)
            {
                StockOperation stockOrder = stockOrders[i];


                //Existing affected workflow where stock flow is None
                if (stockOrder.StockFlow == StockFlow.none)
                    continue;

                // Costs that are equal to six decimals merge. A null and an empty attribute code
                // give the same key. EntityType is not part of the key, so customer and supplier
                // movements with the same behaviour merge and keep the first one's EntityType.
                string key = string.Format("{0}|{1}|{2}|{3}|{4}", stockOrder.ItemKeyId, stockOrder.WarehouseId.ToString(), (stockOrder.AttributeCode??string.Empty), stockOrder.StockBehaviour.ToString(), stockOrder.AverageCostPrice.ToString("N6"));

                if (stockOrderDictionary.ContainsKey(key))
                {
                    StockOperation item = stockOrderDictionary[key];

                    // Ingoing adds and anything else subtracts, which keeps a signed running
                    // total.
                    if (stockOrder.StockFlow == StockFlow.ingoing)
                    {
                        item.Quantity += stockOrder.Quantity;
                    }
                    else
                    {
                        item.Quantity -= stockOrder.Quantity;
                    }

                    // The latest date wins, with its detail and document; on a tie the earlier
                    // entry is kept.
                    if (item.OperationDate < stockOrder.OperationDate)
                    {
                        item.OperationDate = stockOrder.OperationDate;
                        item.DetailGuid = stockOrder.DetailGuid;
                        item.DocumentGuid = stockOrder.DocumentGuid;
                    }

                }
                else
                {
                    // Flow, entity type, last cost, the transfer flag and ForceSaveZero all come
                    // from the first operation with this key.
                    var newItem = new StockOperation()
                    {
                        ItemKeyId = stockOrder.ItemKeyId,
                        WarehouseId = stockOrder.WarehouseId,
                        StockFlow = stockOrder.StockFlow,
                        StockBehaviour = stockOrder.StockBehaviour,
                        EntityType = stockOrder.EntityType,
                        LastCostPrice = stockOrder.LastCostPrice,
                        IsTransfer = stockOrder.IsTransfer,
                        ForceSaveZero = stockOrder.ForceSaveZero
                    };




                    if (stockOrder.StockFlow == StockFlow.ingoing)
                    {
                        newItem.Quantity = stockOrder.Quantity;
                    }
                    else
                    {
                        newItem.Quantity = -stockOrder.Quantity;
                    }

                    newItem.OperationDate = stockOrder.OperationDate;
                    newItem.DetailGuid = stockOrder.DetailGuid;
                    newItem.DocumentGuid = stockOrder.DocumentGuid;
                    newItem.AverageCostPrice = stockOrder.AverageCostPrice;
                    newItem.AttributeCode = stockOrder.AttributeCode;

                    stockOrderDictionary.Add(key, newItem);
                }

            }

            // Example: in 10, out 4 and in 1 give ingoing 7; out 5 and in 2 give outgoing 3; a net
            // of zero is dropped unless ForceSaveZero is set.
            foreach (StockOperation item in stockOrderDictionary.Values)
            {
                if (item.Quantity < 0)
                {
                    item.Quantity = -item.Quantity;

                    item.StockFlow = StockFlow.outgoing;
                    result.Add(item);
                }
                else if (item.Quantity > 0 || item.ForceSaveZero == true)
                {
                    item.StockFlow = StockFlow.ingoing;
                    result.Add(item);
                }
            }

            return result;
        }
        /// <summary>
        /// Lists only alternatives whose stock in the warehouse is at least minimumQuantity.
        /// </summary>
        public List<ItemComplementBE> GetAlternativeItems(string keyId, int warehouseId, decimal minimumQuantity)
        {
            return GetAlternativeItems(keyId, warehouseId, minimumQuantity, false);
        }

        /// <summary>
        /// Lists alternatives without a stock filter.
        /// </summary>
        public List<ItemComplementBE> GetAlternativeItems(string keyId)
        {
            return GetAlternativeItems(keyId, 0, 0, true);
        }

        /// <summary>
        /// The inner join drops alternatives with no ItemStock row. Without the warehouse filter an
        /// alternative yields one row per ItemStock row, that is, per warehouse and attribute code.
        /// </summary>
        private List<ItemComplementBE> GetAlternativeItems(string keyId, int warehouseId, decimal minimumQuantity, bool ignoreStock)
        {
            DbDataReader reader = null;
            List<ItemComplementBE> lstResult = new List<ItemComplementBE>();
            string query = @"SELECT 
                    itemscomplements.ComplementKeyId,
                    ItemStock.AvailableQuantity
                FROM
                    itemscomplements
                INNER JOIN
                    ItemStock ON itemscomplements.ComplementKeyId = ItemStock.ItemKeyId
                WHERE
                    itemscomplements.ItemKeyId = @p_itemKeyId
                AND itemscomplements.ComplementType = @p_complementType";

            List<DbParameter> parameters = new List<DbParameter>()
                {
                    _currentDb.CreateParameter("@p_itemKeyId", keyId),                    
                    _currentDb.CreateParameter("@p_complementType", ComplementType.Alternative)
                };

            // Adds the warehouse and minimum filters; with a minimum of 0, rows with zero stock
            // still qualify.
            if (!ignoreStock)
            {
                query += @"
                                    AND ItemStock.WarehouseId = @p_warehouseId
                                    AND ItemStock.AvailableQuantity >= @p_minimumQuantity";

                parameters.Add(_currentDb.CreateParameter("@p_warehouseId", warehouseId));
                parameters.Add(_currentDb.CreateParameter("@p_minimumQuantity", minimumQuantity));
            }

            query += @";";




            try
            {
                using (reader = _currentDb.GetDataReader(query, parameters.ToArray()))
                {
                    if (reader != null && reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            // Quantity is the AvailableQuantity of the matched ItemStock row.
                            ItemComplementBE item = new ItemComplementBE()
                            {
                                ItemKeyId = keyId,
                                ComplementKeyId = reader.GetString(0),
                                Quantity = reader.GetDecimal(1)
                            };

                            lstResult.Add(item);
                        }

                    }

                }
            }
            catch (Exception e)
            {
                // Closes the reader if it is still open, logs the error and rethrows it.
                if (reader != null && !reader.IsClosed)
                {
                    reader.Close();
                }
                Log.Write(e);
                throw e;
            }
            return lstResult;
        }


        /// <summary>
        /// Builds the operations for every detail in order; a null list gives an empty result. The
        /// one processedItems set is passed to each call, so whatever it records for one detail is
        /// visible while later details are handled.
        /// </summary>
        internal List<StockOperation> GenerateStockOrders(Guid CurrentTransactionGuid, List<SalesDocumentDetail> details, bool delete, XConfigDocumentsTypesBE docType, bool isUndoOperation)
        {
            List<StockOperation> result = new List<StockOperation>();
            HashSet<string> processedItems = new HashSet<string>();

            if (details != null)
            {
                for (int i = 0; i < details.Count; i++)
                {
                    result.AddRange(GenerateStockOrder(CurrentTransactionGuid, details[i], delete, docType, isUndoOperation, processedItems, 0));

                }
            }

            return result;
        }


        /// <summary>
        /// Forwards with DateTime.MinValue as the date argument.
        /// </summary>
        internal List<StockOperation> GenerateStockOrder(Guid CurrentTransactionGuid, DocumentDetail detail, bool delete, XConfigDocumentsTypesBE docType, bool isUndoOperation, HashSet<string> processedItems, int recursiveDepth = 0)
        {
            return GenerateStockOrder(CurrentTransactionGuid, detail, delete, docType, isUndoOperation, processedItems, DateTime.MinValue, recursiveDepth);
        }

        /// <summary>
        /// Applies each stock operation to ItemStock (and the items' stock and average cost) and
        /// records it in ItemStockOrders; operations that undo stored ones are not recorded again.
        /// </summary>
        public void ApplyStockOrders(List<RalnoRa.Entities.StockOperation> stockOrders, bool isSpecialStockCalc, bool validateStock)
        {
            foreach (RalnoRa.Entities.StockOperation order in stockOrders)
            {
                // The discount is always 0 here. A NoStockException from this call stops the loop:
                // earlier operations stay applied and recorded, while this one is not recorded.
                ApplyStockOrder(order, isSpecialStockCalc, 0, validateStock);
                if (!order.IsUndoOperation)
                {
                    // Recorded after being applied, so the stored TaxPointDate carries the date
                    // without milliseconds.
                    InsertItemStockOrder(order);
                }
            }
        }
    }
}
