/*
 * Replays stock movements from a given tax point date to rebuild the ItemStockOrders ledger, the
 * per-warehouse ItemStock rows and the per-item Items totals derived from it. Outside SQLite, it
 * deletes ledger rows from that date on and re-aggregates ItemStock from the rows that remain. It
 * then walks the source document lines returned by GetRebuildStockQuery in query order, works out
 * last and average cost for each line, and records it through ApplyStockOrder and
 * InsertItemStockOrder. Costs and flows found are written back to DocumentsBodys, and Items totals
 * are aggregated again at the end. Within one call, a dictionary keyed by detail guid links child
 * lines to lines already replayed, and a set of detail-plus-item keys stops a line being replayed
 * twice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.Common;
using Dapper;
using Npgsql;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    public partial class ItemStockProvider
    {
        #region RebuildItemStockOrders
        /// <summary>
        /// An empty or null itemKeyId means every item. seriesIds limits which document series lose
        /// their ledger rows; rows of other series are summed by the re-aggregation whatever their
        /// date. afterInventory makes the delete and re-aggregation respect each item's last
        /// inventory per warehouse. useDetailDefinition is only handed to the query builder.
        /// Database errors inside the replay are logged and rethrown.
        /// </summary>
        public void RebuildItemStockOrders(DateTime taxPointDate, string itemKeyId, bool useDetailDefinition = false, List<int> seriesIds = null, bool afterInventory = false)
        {


            //use precision of seconds only
            taxPointDate = new DateTime(taxPointDate.Year, taxPointDate.Month, taxPointDate.Day, taxPointDate.Hour, taxPointDate.Minute, taxPointDate.Second);

            //Database type SQLITE -> use provider specific method
            if (IniFile.DbType == DbTypes.SQLITE)
            {
                // The SQLite path gets the date already cut to whole seconds, so 10:15:30.750
                // becomes 10:15:30, but it receives none of the other arguments. It also returns
                // before the in-memory stock reset below.
                RebuildItemStockOrdersSQLITE(taxPointDate);
                return;
            }


            // Cached CurrentStock is zeroed in memory, either for the one item when its key is in
            // the global dictionary or for every cached item when no key is given. A key that is
            // not in the dictionary leaves the cache untouched.
            if (!string.IsNullOrEmpty(itemKeyId) && GlobalVars.GlobalDictionaryItems.ContainsKey(itemKeyId))
            {
                GlobalVars.GlobalDictionaryItems[itemKeyId].CurrentStock = decimal.Zero;
            }
            else if (string.IsNullOrEmpty(itemKeyId) && GlobalVars.GlobalDictionaryItems != null && GlobalVars.GlobalDictionaryItems.Count > 0)
            {
                foreach (var itemBE in GlobalVars.GlobalDictionaryItems.Values)
                {
                    itemBE.CurrentStock = decimal.Zero;
                }
            }

            // One parameter pair is shared by the query, all bulk statements and the final Items
            // update. A null item key is sent as an empty string, and the SQL only references
            // @p_itemKeyId when a key was given.
            var parms = new[]
                {
                     _currentDb.CreateParameter("@p_taxpointdate", taxPointDate), // datetime,
                    _currentDb.CreateParameter("@p_itemKeyId", itemKeyId ?? string.Empty)
                };


            // Maps a detail guid to the operations replayed for that line: the line's first
            // operation plus any destination-warehouse clones. Later lines whose parent column
            // holds that guid mirror these operations.
            Dictionary<Guid, List<StockOperation>> dictTransferOut = new Dictionary<Guid, List<StockOperation>>();
            // Keys are the detail guid text followed by the item key, compared case-insensitively.
            // A repeated key skips the replay of ingoing, outgoing, none and inventory lines;
            // transfer lines never check it.
            HashSet<string> hashItemStockOperations = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);

            // Rows are read below by index and name. Columns 0 to 5 are item, warehouse, quantity,
            // flow, behaviour and date; 7 and 8 are document and detail guid; 9 is the parent
            // guid; 11 is the document type id; 12 is the destination warehouse; 13 is the net
            // value; 15 is the quantity used for child and transfer lines. AttributeCode, Discount
            // and NetPrice are read by name.
            string query = GetRebuildStockQuery(itemKeyId, useDetailDefinition, seriesIds, afterInventory);
            string deleteQuery;
            string stockFilter = string.Empty;
            string inventoryFilter = string.Empty;
            string stockCondition = string.Empty;
            

            // After an inventory, ledger rows dated before the item's last inventory in that
            // warehouse are kept unless their document line has a non-zero destination warehouse.
            // Items with no inventory row get NULL from the LEFT JOIN and lose every row from the
            // date on.
            if (afterInventory)
            {
                stockFilter = $" INNER JOIN DocumentsBodys AS db ON iso.DetailGuid = db.Guid LEFT JOIN LastInventory ON iso.ItemKeyId = LastInventory.ItemKeyID AND iso.WarehouseId = LastInventory.WarehouseId ";
                // The series delete already joins DocumentsBodys as db, so this filter adds only
                // the inventory join; stockFilter carries its own db join for the plain delete.
                inventoryFilter = $" LEFT JOIN LastInventory ON iso.ItemKeyId = LastInventory.ItemKeyID AND iso.WarehouseId = LastInventory.WarehouseId ";
                stockCondition = " AND (iso.TaxPointDate >= LastInventory.TaxPointDate OR LastInventory.TaxPointDate IS NULL OR db.DestinationWarehouse <> 0) ";
            }

            if (seriesIds == null)
            {
                // Without series, every ledger row from the date on is deleted, limited to the
                // given item when there is one.
                deleteQuery = $"DELETE iso.* FROM ItemStockOrders AS iso " + stockFilter + $" Where iso.TaxPointDate >= @p_taxpointdate {stockCondition}{(string.IsNullOrEmpty(itemKeyId) ? string.Empty : " AND iso.ItemKeyId=@p_itemKeyId")};";
            }
            else
            {
                // With series, only ledger rows whose document line belongs to a listed series are
                // deleted. Rows of other series stay in place and are summed by the re-aggregation
                // at any date.
                deleteQuery = $"DELETE iso.* FROM ItemStockOrders AS iso INNER JOIN DocumentsBodys AS db ON iso.DetailGuid = db.Guid " + inventoryFilter + $" WHERE db.SerieId IN ({string.Join(",", seriesIds)}) AND iso.TaxPointDate >= @p_taxpointdate {stockCondition}{(string.IsNullOrEmpty(itemKeyId) ? string.Empty : " AND iso.ItemKeyId=@p_itemKeyId")};";
            }

            // Items without stock control get CurrentStock 0 and lose their ItemStock rows. Every
            // ItemStock row, or only the item's rows, is then zeroed. Rows matched by item,
            // warehouse and attribute code then get signed sums of the surviving ledger, with flow
            // 1 adding and flow 2 subtracting: in 10 and out 4 gives 6. LastEntrance and LastExit
            // are the latest dates in each direction. Placeholder {4} is either the date cut or 1
            // = 1 after an inventory, and {2} adds other-series rows.
            string updateItemStock = string.Format(@"
                        UPDATE items SET CurrentStock=0 WHERE StockControl = 0{0};
                        DELETE itemStock.* FROM ItemStock INNER JOIN Items ON ItemStock.ItemKeyId = Items.KeyId WHERE Items.StockControl = 0{0};
						UPDATE ItemStock Set AvailableQuantity=0, CustomerOrderQuantity=0, CustomerConsignmentQuantity=0, SupplierOrderQuantity=0, SupplierConsignmentQuantity=0, AverageCostPrice=0, LastCostPrice=0, LastEntrance=null, LastExit=null{1};
						UPDATE ItemStock
							INNER JOIN
						(Select 
							ISO.ItemKeyId,
							ISO.WarehouseId,
                            ifnull(attribs.StockAttributeCode,'') AS AttributeCode,
							sum(case
								when ISO.StockFlow = 1 THEN ISO.Quantity
								when ISO.stockFlow = 2 then - ISO.Quantity
								else 0.00
							end) as AvailableQuantity,
							sum(case
								when ISO.StockFlow = 1 THEN ISO.CustomerOrderQuantity
								when ISO.stockFlow = 2 then - ISO.CustomerOrderQuantity
								else 0.00
							end) as CustomerOrderQuantity,
							sum(case
								when ISO.StockFlow = 1 THEN ISO.CustomerConsignmentQuantity
								when ISO.stockFlow = 2 then - ISO.CustomerConsignmentQuantity
								else 0.00
							end) as CustomerConsignmentQuantity,
							sum(case
								when ISO.StockFlow = 1 THEN ISO.SupplierOrderQuantity
								when ISO.stockFlow = 2 then - ISO.SupplierOrderQuantity
								else 0.00
							end) as SupplierOrderQuantity,
							sum(case
								when ISO.StockFlow = 1 THEN ISO.SupplierConsignmentQuantity
								when ISO.stockFlow = 2 then - ISO.SupplierConsignmentQuantity
								else 0.00
							end) as SupplierConsignmentQuantity,
							max(case
								when ISO.StockFlow = 1 THEN ISO.TaxPointDate
								else null
							end) as LastEntrance,
							max(case
								when ISO.StockFlow = 2 THEN ISO.TaxPointDate
								else null
							end) as LastExit,
							DB.LastCostPrice,
							DB.AverageCostPrice
						from
							itemstockorders as ISO 
                                INNER JOIN documentsbodys AS DB On ISO.DetailGuid = DB.Guid
                            LEFT JOIN
                                ItemAttributeDetails AS attribs ON ISO.documentguid = attribs.documentguid and ISO.detailguid = attribs.detailguid
						WHERE ({4} {2}){3}
						Group By ItemKeyId, WarehouseId, attribs.StockAttributeCode) AS T1 ON ItemStock.ItemKeyId = T1.ItemKeyId
							AND ItemStock.WarehouseId = T1.WarehouseId 
                            AND ItemStock.AttributeCode = T1.AttributeCode
					SET 
						ItemStock.AvailableQuantity = T1.AvailableQuantity,
						ItemStock.CustomerOrderQuantity = T1.CustomerOrderQuantity,
						ItemStock.CustomerConsignmentQuantity = T1.CustomerConsignmentQuantity,
						ItemStock.SupplierOrderQuantity = T1.SupplierOrderQuantity,
						ItemStock.SupplierConsignmentQuantity = T1.SupplierConsignmentQuantity,
						ItemStock.LastEntrance = T1.LastEntrance,
						ItemStock.LastExit = T1.LastExit,
						ItemStock.LastCostPrice = T1.LastCostPrice,
						ItemStock.AverageCostPrice = T1.AverageCostPrice,
                        ItemStock.AttributeCode = ifnull(T1.AttributeCode,'');",
                string.IsNullOrEmpty(itemKeyId) ? string.Empty : " AND Items.KeyId=@p_itemKeyId",
                string.IsNullOrEmpty(itemKeyId) ? string.Empty : " WHERE ItemKeyId = @p_itemKeyId" ,
                seriesIds == null ? string.Empty : " OR DB.SerieId NOT IN (" + String.Join(",", seriesIds) + ")",
                string.IsNullOrEmpty(itemKeyId) ? string.Empty : " AND iso.ItemKeyId = @p_itemKeyId",
                afterInventory ? " 1 = 1 " : " ISO.TaxPointDate < @p_taxpointdate ");

            // Rolls ItemStock up into Items. CurrentStock is the sum over warehouses and attribute
            // codes, and AverageCostPrice is weighted by quantity: 10 at 2 and 30 at 4 give (20 +
            // 120) / 40 = 3.5. A total of zero or less gives an average of 0.
            string updateItems = $@"
						Update Items
								inner join
							(Select 
								ItemKeyId,
									case
                                        
										when Sum(AvailableQuantity) > 0 then Sum(AvailableQuantity * AverageCostPrice) / Sum(AvailableQuantity)
										else 0
									end as AverageCostPrice,
									Sum(AvailableQuantity) as CurrentStock
							from
								itemstock
							group by ItemKeyId) as T1 ON Items.KeyId = T1.ItemKeyId 
						set 
							Items.AverageCostPrice = T1.AverageCostPrice,
							Items.CurrentStock = T1.CurrentStock{(string.IsNullOrEmpty(itemKeyId) ? string.Empty : " WHERE Items.KeyId=@p_itemKeyId")};";

            // Creates the missing ItemStock row for every stock-controlled item except item type
            // 12, in every configured warehouse. INSERT IGNORE skips pairs that already exist, and
            // new rows keep the table defaults.
            string executeIsert = string.Format("insert ignore into ItemStock(ItemKeyId, WarehouseId) Select items.KeyId, xconfigWarehouses.Id from Items, xconfigWarehouses Where Items.StockControl=1 and items.ItemType<>12{0};",
                string.IsNullOrEmpty(itemKeyId) ? string.Empty : " AND Items.KeyId=@p_itemKeyId");

            // Writes the replayed costs, flow and behaviour back to the source document line.
            string commandUpdateDocumentsBodys = @"update DocumentsBodys set lastcostprice=@p_lastcostprice, averagecostPrice=@p_averagecostPrice, StockFlow=@p_stockFlow, StockBehavior=@p_stockBehavior where guid=@guid;";

            try
            {

                // These values are placeholders; each branch below replaces the whole array with
                // the line's own values before executing.
                var commandUpdateDocumentsBodysParams = new[]
                {
                     _currentDb.CreateParameter("@p_lastcostprice", decimal.Zero),
                    _currentDb.CreateParameter("@p_averagecostPrice", decimal.Zero),
                    _currentDb.CreateParameter("@guid", Guid.Empty),
                    _currentDb.CreateParameter("@p_stockFlow", 0),
                    _currentDb.CreateParameter("@p_stockBehavior", 0)
                };

                var commandUpdateDocumentsBodysParamsClean = new[]
                {
                    _currentDb.CreateParameter("@guid", Guid.Empty),
                    _currentDb.CreateParameter("@p_stockFlow", 0),
                    _currentDb.CreateParameter("@p_stockBehavior", 0)
                };

                int counter = 0;

                // totalRows becomes the maximum reported by the progress event.
                var dtq = _currentDb.GetDataTable(query, parms);
                int totalRows = dtq.Rows.Count;

                // After an inventory the re-aggregation uses 1 = 1 instead of the date cut, so the
                // delete must run first or the rows about to be replayed would also be summed. In
                // the other branch the date cut already leaves those rows out, so the delete can
                // follow.
                if(afterInventory) {
                    _currentDb.ExecuteCommand(deleteQuery, parms);
                    
                    _currentDb.ExecuteCommand(updateItemStock, parms);
                    _currentDb.ExecuteCommand(executeIsert, parms);
                    // These Items totals come from the pre-replay state; they are recomputed after
                    // the loop.
                    _currentDb.ExecuteCommand(updateItems, parms);

                }
                else {
                    _currentDb.ExecuteCommand(updateItemStock, parms);
                    _currentDb.ExecuteCommand(executeIsert, parms);
                    _currentDb.ExecuteCommand(deleteQuery, parms);
                    _currentDb.ExecuteCommand(updateItems, parms);
                }

                // With no rows and no item key, nothing is replayed and the method returns before
                // the final Items update. With an item key it continues, so that item's totals and
                // cache entry are still refreshed.
                if (dtq.Rows.Count == 0 && string.IsNullOrEmpty(itemKeyId))
                {
                    return;
                }
                
                foreach (DataRow dr in dtq.Rows)
                {

                    // A fresh operation is built for each row. The destination warehouse and
                    // discount start at 0 on every row, and a NULL Discount stays 0.
                    StockOperation so = new StockOperation();
                    int destinationWarehouseId = 0;
                    decimal discount = 0;
                    so.ItemKeyId = dr[0].ToString();
                    so.WarehouseId = Convert.ToInt32(dr[1].ToString());
                    so.Quantity = Convert.ToDecimal(dr[2].ToString());
                    so.StockFlow = (StockFlow)Convert.ToInt32(dr[3].ToString());
                    so.StockBehaviour = (StockBehaviour)Convert.ToInt32(dr[4].ToString());
                    so.OperationDate = Convert.ToDateTime(dr[5].ToString());
                    so.DocumentGuid = Guid.Parse(dr[7].ToString());
                    so.DetailGuid = Guid.Parse(dr[8].ToString());
                    
                    so.AttributeCode = dr.IsNull("AttributeCode") ? string.Empty : (string)dr["AttributeCode"];
                    // A value of 0 means no destination warehouse, as the checks below treat it.
                    destinationWarehouseId = Convert.ToInt32(dr[12].ToString());

                    int typeId = Convert.ToInt32(dr[11]);
                    decimal netValue = Convert.ToDecimal(dr[13]);
                    if (!dr.IsNull("Discount"))
                    {
                        discount = Convert.ToDecimal(dr["Discount"]);
                    }

                    decimal lastCostPrice = 0;

                    // This key feeds the duplicate check on hashItemStockOperations.
                    string key = so.DetailGuid.ToString() + so.ItemKeyId;
                    bool isManufactoring = false;
                    // The document type decides how LastCostPrice is derived. If no configured
                    // type matches, the operation keeps its default cost, lastCostPrice stays 0
                    // and no destination warehouse is set on the operation.
                    XConfigDocumentsTypesBE docType = GlobalVars.GlobalListXConfigDocumentsTypes.FirstOrDefault(x => x.Id == typeId);
                    ItemStock itemStock;
                    if (docType != null)
                    {
                        itemStock = Get(so.ItemKeyId, so.WarehouseId, so.AttributeCode);
                        // For type 1, a discount of 100 keeps the stock's previous last cost. An
                        // ingoing type takes the unit cost from net value, so net 50 for 10 units
                        // gives 5. A quantity of zero or less, or any other flow, falls back to
                        // the previous last cost or 0.
                        if (docType.DocumentType == 1)
                        {
                            so.EntityType = 1;

                            if (discount == 100)
                            {
                                so.LastCostPrice = itemStock.LastCostPrice; //only affects total documents not valued -> retain previous cost value
                            }
                            else if (docType.StockFlow == (int)StockFlow.ingoing)
                            {
                                if (so.Quantity > 0)
                                {
                                    so.LastCostPrice = netValue / so.Quantity;
                                }
                                else
                                {
                                    so.LastCostPrice = itemStock?.LastCostPrice ?? 0;
                                }
                            }
                            else
                            {
                                so.LastCostPrice = itemStock?.LastCostPrice ?? 0;

                            }
                        }

                        else if (docType.DocumentType == 3)
                        {
                            // Type 3 lines are treated as manufacturing. They start from the
                            // previous last cost and switch to net value per unit only for ingoing
                            // lines with behaviour 0 and a positive quantity and net value.
                            isManufactoring = true;
                            so.LastCostPrice = itemStock?.LastCostPrice ?? 0; 
                            if (so.StockFlow == StockFlow.ingoing && (int)so.StockBehaviour == 0 && so.Quantity > 0 && netValue > 0)
                            {
                                so.LastCostPrice = netValue / so.Quantity;
                            }
                        }

                        else
                        {
                            so.LastCostPrice = itemStock?.LastCostPrice ?? 0;
                        }
                        // lastCostPrice holds this value for the write-back and for the
                        // negative-to-positive average below; the manufacturing branch may replace
                        // it.
                        lastCostPrice = so.LastCostPrice;


                        // Just below, only the first row for a detail guid is registered in
                        // dictTransferOut; later rows with the same detail guid are not added
                        // there.
                        so.DestinationWarehouseId = destinationWarehouseId;
                    }

                    //collects info for transfers -> needed for inserting one operation per warehouse
                    if (!dictTransferOut.ContainsKey(so.DetailGuid))
                        dictTransferOut.Add(so.DetailGuid, new List<StockOperation>(1) { so });

                    // Progress is raised once per row before the row is replayed, for example 1 of
                    // 40 on the first row.
                    ItemStockProgress?.Invoke(this, new ProgressInfoEvent { CurrentValue = ++counter, MaxValue = totalRows });

                    // Ingoing, outgoing and none share one branch, while transfer and inventory
                    // have their own. Any other flow only gets the registration and progress
                    // above.
                    switch (so.StockFlow)
                    {
                        //NONE && INGOING && OUTGOING
                        case StockFlow.none:
                        case StockFlow.ingoing:
                        case StockFlow.outgoing:
                            if (so.StockFlow == StockFlow.none)
                            {
                                Console.Write("no stock");
                            }

                            Guid parentDocumentGuid = Guid.Empty;

                            // Column 9 is looked up among the detail guids already replayed. Each
                            // matching operation is mirrored with the opposite flow, the column 15
                            // quantity and this line's date, so the derived line reverses the
                            // earlier movement. A parent that comes later in query order is not
                            // found.
                            if (dr[9] != DBNull.Value)
                            {
                                parentDocumentGuid = Guid.Parse(dr[9].ToString());

                                //Document has parent (Delivery-Guide unit cost calculation)
                                if (dictTransferOut.TryGetValue(parentDocumentGuid, out var parentStockOperations))
                                {
                                    foreach (StockOperation no in parentStockOperations)
                                    {
                                        StockOperation newStockOperation = no.Clone();
                                        newStockOperation.Quantity = Convert.ToDecimal(dr[15].ToString());
                                        // A none flow stays none, and such a mirror is neither
                                        // applied nor inserted.
                                        newStockOperation.StockFlow = (newStockOperation.StockFlow == StockFlow.ingoing) ? StockFlow.outgoing : (newStockOperation.StockFlow == StockFlow.outgoing) ? StockFlow.ingoing : StockFlow.none;
                                        DateTime previousOperationDate = newStockOperation.OperationDate;
                                        newStockOperation.OperationDate = so.OperationDate; // so that it is inserted in the correct order

                                        if (newStockOperation.StockFlow != StockFlow.none)
                                        {
                                            //transfers need different warehouse and code 
                                            //if warehouse is the same, can have same code as had one pair with IN-OUT operations
                                            if (so.WarehouseId != newStockOperation.WarehouseId && newStockOperation.DestinationWarehouseId == 0 && so.StockFlow == StockFlow.outgoing)
                                            {
                                                // The mirror moves to this line's document, detail
                                                // and warehouse only when this line is outgoing from
                                                // another warehouse and the mirrored operation had
                                                // no destination warehouse.
                                                newStockOperation.DocumentGuid = so.DocumentGuid;
                                                newStockOperation.DetailGuid = so.DetailGuid;
                                                newStockOperation.WarehouseId = so.WarehouseId;
                                            }
                                            ApplyStockOrder(newStockOperation, false, 0, false);    //stock state needs to be consistent for next call
                                            InsertItemStockOrder(newStockOperation);
                                        }
                                        newStockOperation.OperationDate = previousOperationDate;

                                    }
                                }
                            }

                            // A repeated key only writes the key to the console and skips cost,
                            // ledger insert and write-back. Parent mirrors above have already run
                            // even for a repeat.
                            if (hashItemStockOperations.Contains(key))
                            {
                                Console.WriteLine(key);
                            }
                            else
                            {
                                hashItemStockOperations.Add(key);

                                if (so.StockFlow == StockFlow.ingoing || so.StockFlow == StockFlow.outgoing)
                                {
                                    bool changePurchasePrice = false;
                                    ItemStock current = Get(so.ItemKeyId, so.WarehouseId, ItemAttributeElement.FromKey(so.AttributeCode));
                                    decimal newCACP = current.AverageCostPrice;
                                    // The average used below comes from this reference-based call,
                                    // which replaces the value read from current just above and
                                    // may set changePurchasePrice.
                                    newCACP = FixAverageCostPriceFromReference(parentDocumentGuid, dictTransferOut, current, ref changePurchasePrice);
                                    //Quando regressar a zero o documento de ENTRADA, o stock ia para negativo e custo médio não era actualizado.
                                    if (so.StockFlow == StockFlow.ingoing)
                                    {
                                        // For an ingoing line, stock that would end below zero
                                        // gets an average of 0, and stock moving from negative to
                                        // positive takes this line's last cost. Otherwise the
                                        // average is weighted: 10 at 4 plus 5 at 7 gives (40 + 35)
                                        // / 15 = 5. Ending exactly at zero leaves the starting
                                        // average.
                                        if (current.AvailableQuantity + so.Quantity < 0)
                                        {
                                            newCACP = 0;
                                        }
                                        else if (current.AvailableQuantity < 0 && current.AvailableQuantity + so.Quantity > 0)
                                        {
                                            newCACP = lastCostPrice;
                                        }

                                        else if (current.AvailableQuantity + so.Quantity > 0)
                                        {
                                            // A discount of 100 adds units with no value, so 10 at
                                            // 4 plus 5 free gives 40 / 15, about 2.67.
                                            if (discount == 100) {
                                                newCACP = ((current.AvailableQuantity * newCACP) + (so.LastCostPrice * 0)) /
                                                          (current.AvailableQuantity + so.Quantity);
                                            }
                                            else {
                                                newCACP = ((current.AvailableQuantity * newCACP) + (so.LastCostPrice * so.Quantity)) /
                                                          (current.AvailableQuantity + so.Quantity);
                                            }
                                        }
                                    }
                                    else if (so.StockFlow == StockFlow.outgoing && (current.AvailableQuantity - so.Quantity) < 0)
                                    {
                                        // An exit that would drop stock below zero sets the
                                        // average to 0; any other exit leaves the starting average
                                        // as it is.
                                        newCACP = 0;
                                    }

                                    so.AverageCostPrice = newCACP;

                                    // Manufacturing receipts always pass changePurchasePrice as
                                    // true. When the stock already has a positive last cost, that
                                    // cost replaces the net-derived one on both the operation and
                                    // the written-back value.
                                    if (isManufactoring && so.StockFlow == StockFlow.ingoing)
                                    {
                                        changePurchasePrice = true;
                                        so.AverageCostPrice = newCACP;
                                        if (current.LastCostPrice > 0)
                                        {
                                            so.LastCostPrice = current.LastCostPrice;
                                            lastCostPrice = current.LastCostPrice;
                                        }
                                    }

                                    ApplyStockOrder(so, changePurchasePrice, discount, false);
                                    InsertItemStockOrder(so);



                                    // This array is built before the destination block, so the
                                    // line's write-back carries the source warehouse's costs and
                                    // flow, not the mirrored ones.
                                    commandUpdateDocumentsBodysParams = new[]
                                    {
                                         _currentDb.CreateParameter("@p_lastcostprice", lastCostPrice),
                                        _currentDb.CreateParameter("@p_averagecostPrice", newCACP),
                                        _currentDb.CreateParameter("@guid", so.DetailGuid),
                                        _currentDb.CreateParameter("@p_stockFlow", (int)so.StockFlow),
                                        _currentDb.CreateParameter("@p_stockBehavior", (int)so.StockBehaviour)
                                    };

                                    //if diferent warehouse, add a movement in DEstinationWarehouse
                                    //ex. PURCHASE (in) with Arrumo (FT) and DestinationWarehouse (GA)
                                    if (destinationWarehouseId != 0 && destinationWarehouseId != so.WarehouseId)
                                    {

                                        // The clone turns ingoing into outgoing and outgoing into
                                        // ingoing and keeps the same costs. It is appended to the
                                        // line's dictTransferOut entry, so later child lines
                                        // mirror both warehouses.
                                        StockOperation soDestinationWarehouse = so.Clone();
                                        soDestinationWarehouse.WarehouseId = destinationWarehouseId;
                                        soDestinationWarehouse.StockFlow = (soDestinationWarehouse.StockFlow == StockFlow.ingoing) ? StockFlow.outgoing : StockFlow.ingoing;
                                        InsertItemStockOrder(soDestinationWarehouse);
                                        ApplyStockOrder(soDestinationWarehouse, false, 0, false);


                                        //collects info for transfers -> needed for inserting one operation per warehouse
                                        if (!dictTransferOut.ContainsKey(soDestinationWarehouse.DetailGuid))
                                            dictTransferOut.Add(soDestinationWarehouse.DetailGuid, new List<StockOperation>(1) { soDestinationWarehouse });
                                        else
                                            dictTransferOut[soDestinationWarehouse.DetailGuid].Add(soDestinationWarehouse);
                                    }

                                    _currentDb.ExecuteCommand(commandUpdateDocumentsBodys, commandUpdateDocumentsBodysParams);
                                }

                                else if (so.StockFlow == StockFlow.none)
                                {
                                    // Lines with no stock flow get only their flow and behaviour
                                    // updated; their costs are left alone and no ledger row is
                                    // written.
                                    commandUpdateDocumentsBodysParamsClean = new[]
                                    {
                                        _currentDb.CreateParameter("@guid", so.DetailGuid),
                                        _currentDb.CreateParameter("@p_stockFlow", (int)so.StockFlow),
                                        _currentDb.CreateParameter("@p_stockBehavior", (int)so.StockBehaviour)
                                    };

                                    _currentDb.ExecuteCommand(
                                  @"update DocumentsBodys set StockFlow = @p_stockFlow, StockBehavior=@p_stockBehavior where guid=@guid;",
                                  commandUpdateDocumentsBodysParamsClean);
                                }

                                
                            }
                            break;
                        //TRANSFERENCIA
                        case StockFlow.transfer:
                            // The transfer quantity comes from column 15 only when both the parent
                            // guid and that column are set.
                            if (dr[9] != DBNull.Value && dr[15] != DBNull.Value)
                            {
                                so.Quantity = Convert.ToDecimal(dr[15].ToString());

                            }

                            // One clone carries both legs. It is first recorded as an outgoing
                            // from the source warehouse at the line's costs, then the same object
                            // is turned into the ingoing leg for the destination.
                            StockOperation soo = so.Clone();
                            soo.StockFlow = StockFlow.outgoing;
                            InsertItemStockOrder(soo);
                            ApplyStockOrder(soo, false, 0, false);

                            soo.StockFlow = StockFlow.ingoing;
                            soo.WarehouseId = destinationWarehouseId;
                            soo.IsTransfer = true;
                            // The destination state is read with the date and document guid,
                            // unlike the warehouse-only Get used for ordinary lines.
                            ItemStock currentTransfer = Get(soo.ItemKeyId, soo.WarehouseId, soo.OperationDate, ItemAttributeElement.FromKey(so.AttributeCode), soo.DocumentGuid);
                            // The destination's last cost is used when it is non-zero; otherwise
                            // the cost carried from the source line stays.
                            if (currentTransfer.LastCostPrice != 0)
                            {
                                soo.LastCostPrice = currentTransfer.LastCostPrice;
                            }

                            // The destination average treats the line's net value as the incoming
                            // total, so 10 at 3 plus 5 units worth 25 gives (30 + 25) / 15, about
                            // 3.67. Ending below zero gives 0, moving up from negative uses the
                            // last cost, and ending exactly at zero keeps the average already on
                            // the clone.
                            if ((currentTransfer.AvailableQuantity + soo.Quantity) < 0)
                            {
                                soo.AverageCostPrice = 0;
                            }

                            else if (currentTransfer.AvailableQuantity < 0 && (currentTransfer.AvailableQuantity + soo.Quantity) > 0)
                            {
                                soo.AverageCostPrice = soo.LastCostPrice;
                            }

                            else if ((currentTransfer.AvailableQuantity + soo.Quantity) > 0)
                            {
                                soo.AverageCostPrice = ((currentTransfer.AvailableQuantity * currentTransfer.AverageCostPrice) + (netValue)) /
                                                       (currentTransfer.AvailableQuantity + soo.Quantity);
                            }
                            // so is the object registered in dictTransferOut, so later child lines
                            // that clone it carry this average.
                            so.AverageCostPrice = soo.AverageCostPrice;

                            // The document line is written back with flow 3, whatever the flows of
                            // the two ledger legs.
                            commandUpdateDocumentsBodysParams = new[]
                     {
                                 _currentDb.CreateParameter("@p_lastcostprice", soo.LastCostPrice),
                            _currentDb.CreateParameter("@p_averagecostPrice", soo.AverageCostPrice),
                            _currentDb.CreateParameter("@guid", soo.DetailGuid),
                            _currentDb.CreateParameter("@p_stockFlow", 3),
                            _currentDb.CreateParameter("@p_stockBehavior", (int)soo.StockBehaviour)
                        };

                            InsertItemStockOrder(soo);
                            ApplyStockOrder(soo, false, 0, false);

                            _currentDb.ExecuteCommand(commandUpdateDocumentsBodys, commandUpdateDocumentsBodysParams);


                            break;
                        case StockFlow.inventory:
                            if (hashItemStockOperations.Contains(key))
                            {
                                Console.WriteLine(key);
                            }
                            else
                            {
                                hashItemStockOperations.Add(key);
                                // sox becomes the adjustment; soInv keeps the counted line
                                // unchanged for the after-inventory case.
                                StockOperation sox = so.Clone();
                                StockOperation soInv = so.Clone();
                                ItemStock x = Get(so.ItemKeyId, so.WarehouseId, so.OperationDate, ItemAttributeElement.FromKey(so.AttributeCode), so.DocumentGuid);
                                // The adjustment is the gap between the count and available stock.
                                // Available 12 and counted 8 gives outgoing 4, counted 15 gives
                                // ingoing 3, and an equal count gives ingoing 0, so the adjustment
                                // quantity is never negative.
                                if (sox.Quantity < x.AvailableQuantity)
                                {
                                    sox.StockFlow = StockFlow.outgoing;
                                    sox.Quantity = x.AvailableQuantity - sox.Quantity;
                                }
                                else
                                {
                                    sox.StockFlow = StockFlow.ingoing;
                                    sox.Quantity = sox.Quantity - x.AvailableQuantity;
                                }

                                // The counted average is net value divided by counted quantity, so
                                // 80 for 8 units gives 10; a counted quantity of zero gives 0.
                                decimal newCACP = 0;
                                if (so.Quantity > 0)
                                {
                                    newCACP = netValue / so.Quantity;
                                }

                                // The adjustment's last cost takes the counted average only for a
                                // positive ingoing adjustment with positive net value on a row
                                // whose last cost is still zero.
                                if (sox.StockFlow == StockFlow.ingoing && so.LastCostPrice == 0 && sox.Quantity > 0 && netValue > 0)
                                {
                                    sox.LastCostPrice = newCACP;
                                }

                                // A quantity change or a differing average writes an adjustment
                                // ledger row at the counted average, applied with
                                // changePurchasePrice true. The line is then written back with
                                // flow 5 and behaviour 0.
                                if (sox.Quantity > 0 || x.AverageCostPrice != newCACP)
                                {
                                    sox.AverageCostPrice = newCACP;
                                    InsertItemStockOrder(sox);
                                    ApplyStockOrder(sox, true, 0, false);
                                    commandUpdateDocumentsBodysParams = new[]
                                    {
                                        _currentDb.CreateParameter("@p_lastcostprice", sox.LastCostPrice),
                                        _currentDb.CreateParameter("@p_averagecostPrice", sox.AverageCostPrice),
                                        _currentDb.CreateParameter("@guid", sox.DetailGuid),
                                        _currentDb.CreateParameter("@p_stockFlow", 5),
                                        _currentDb.CreateParameter("@p_stockBehavior", 0)
                                    };

                                    _currentDb.ExecuteCommand(commandUpdateDocumentsBodys, commandUpdateDocumentsBodysParams);
                                }
                                else if (sox.Quantity == 0 && x.AvailableQuantity > 0)
                                {
                                    // This branch is reached only when the count matches and the
                                    // average already equals the counted one, and only with
                                    // positive stock. With zero or negative stock nothing is
                                    // written.
                                    if (!afterInventory)
                                    {
                                        sox.AverageCostPrice = Convert.ToDecimal(dr["NetPrice"]);
                                    }
                                    else
                                    {
                                        //Custo Médio a zero estava a causar erros quando se fazem ajustes para zero, e vamos ficar com custo a 0
                                        sox.AverageCostPrice = 0;
                                    }
                                    sox.LastCostPrice = sox.AverageCostPrice;
                                    // After an inventory, the counted line with its own flow and
                                    // quantity is applied instead of the zero adjustment.
                                    if (afterInventory) {
                                        soInv.AverageCostPrice = sox.AverageCostPrice;
                                        soInv.LastCostPrice = sox.LastCostPrice;
                                        ApplyStockOrder(soInv, true, 0, false);
                                    }
                                    else {
                                        ApplyStockOrder(sox, true, 0, false);
                                    }

                                    // No ledger row is written here unless the cached item has a
                                    // batch type or a serial number type with a non-zero id;
                                    // either one leads to the same single insert.
                                    if (GlobalVars.GlobalDictionaryItems.ContainsKey(sox.ItemKeyId))
                                    {
                                        var item = GlobalVars.GlobalDictionaryItems[sox.ItemKeyId];
                                        if (item.BatchType != null && item.BatchType.Id != 0)
                                        {
                                            InsertItemStockOrder(sox);
                                        }
                                        else if (item.SerialNumberType != null && item.SerialNumberType.Id != 0)
                                        {
                                            InsertItemStockOrder(sox);
                                        }

                                    }
                                    commandUpdateDocumentsBodysParams = new[]
                                    {
                                        _currentDb.CreateParameter("@p_lastcostprice", sox.LastCostPrice),
                                        _currentDb.CreateParameter("@p_averagecostPrice", sox.AverageCostPrice),
                                        _currentDb.CreateParameter("@guid", sox.DetailGuid),
                                        _currentDb.CreateParameter("@p_stockFlow", 5),
                                        _currentDb.CreateParameter("@p_stockBehavior", 0)
                                    };

                                    _currentDb.ExecuteCommand(commandUpdateDocumentsBodys, commandUpdateDocumentsBodysParams);
                                }

                                // This average also reaches later child lines that mirror this
                                // line through dictTransferOut.
                                so.AverageCostPrice = sox.AverageCostPrice;
                            }
                            break;

                    }

                }

                // Items totals are recomputed from ItemStock as it stands after the replay.
                _currentDb.ExecuteCommand(updateItems, parms);

            }
            catch (Exception ex)
            {
                // The error is logged and rethrown, so the cache refresh below does not run.
                Log.Write(ex);
                throw ex;
            }

            //update Item.CurrentStock (avoid having to recalculate always again)
            if (!string.IsNullOrEmpty(itemKeyId) && GlobalVars.GlobalDictionaryItems.ContainsKey(itemKeyId))
            {
                // The refresh happens only for a single cached item. When all items were rebuilt,
                // the CurrentStock values zeroed in memory at the start are not reloaded here.
                ItemProvider itemProvider = new ItemProvider(_currentDb);
                try
                {
                    // If the item is not found, its cache entry keeps the CurrentStock zeroed at
                    // the start.
                    ItemBE itemBE = itemProvider.Get(itemKeyId);
                    if (itemBE != null)
                    {
                        GlobalVars.GlobalDictionaryItems[itemKeyId] = itemBE;
                        // The list entry is matched by Id and replaced only when it exists, then
                        // the update is announced through DataOperationsManager.
                        int idxBE = GlobalVars.GlobalListItemBE.FindIndex(x => x.Id == itemBE.Id);
                        if (idxBE >= 0)
                        {
                            GlobalVars.GlobalListItemBE[idxBE] = itemBE;
                        }
                        RalnoRa.Framework.DataOperationsManager.OnUpdate(itemBE);
                    }
                }
                catch (Exception ex)
                {
                    // A failure while reloading is logged and rethrown after the database rebuild
                    // has already finished.
                    Log.Write(ex);
                    throw ex;
                }
            }
        }
        #endregion
    }
}
