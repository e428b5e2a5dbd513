/*
 * Rebuilds stock positions and cost prices from document lines in a SQLite database, and answers
 * queries about inventory documents and later stock movements. The rebuild resets each
 * item/warehouse stock row to the totals recorded before a tax point date. It then deletes the
 * stock orders from that date on and replays every later document line in date order through
 * ApplyStockOrder and InsertItemStockOrder, writing the resulting costs back onto the lines. The
 * public methods read and write ItemStockOrders through the same _currentDb connection, and
 * document types are resolved from GlobalVars. One method inserts stock orders for a single
 * document and, for MySQL with a config flag set, recomputes composite item average costs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    public partial class ItemStockProvider
    {
        #region Private Methods

		/// <summary>
		/// Picks an average cost from an earlier processed order group, falling back to the stock
		/// row's own average. With keys A, B, C in processedOrders and docReference B, the
		/// second-to-last entry is B, so it steps back to A and returns the last operation's
		/// AverageCostPrice in A's list. With two entries and the first matching, no group is found
		/// and the fallback stays. specialStockCalc is set to true only when a group's cost is
		/// used.
		/// </summary>
		private static decimal FixAverageCostPriceFromReference(Guid docReference, Dictionary<Guid, List<StockOperation>> processedOrders, ItemStock stk, ref bool specialStockCalc)
		{
			decimal result = stk.AverageCostPrice;
			// An empty reference means no linked document, so the stock row's average is returned
			// unchanged.
			if (docReference != Guid.Empty)
			{
				// A default pair has a null Value, which the check below treats as no group found.
				KeyValuePair<Guid, List<StockOperation>> keyValue = new KeyValuePair<Guid, List<StockOperation>>();
				if (processedOrders.Count >= 2)
				{
					// The last entry is skipped, and so is the one before it when it is the
					// referenced document itself.
					keyValue = processedOrders.ElementAt(processedOrders.Count - 2);
					if (keyValue.Key == docReference)
					{
						if (processedOrders.Count >= 3)
							keyValue = processedOrders.ElementAt(processedOrders.Count - 3);
						else
							keyValue = new KeyValuePair<Guid, List<StockOperation>>();
					}
				}
				if (keyValue.Value != null)
				{
					List<StockOperation> operations = keyValue.Value;
					// Assumes the group's list is non-empty; an empty list would make the index -1
					// and throw.
					result = operations[operations.Count - 1].AverageCostPrice;
					specialStockCalc = true;
				}				
			}
			return result;
		}

		/// <summary>
		/// Every stock order dated on or after the day of TaxPointDate is deleted and recreated, so
		/// the stock rows and document line costs end up as if those documents were entered again
		/// in chronological order.
		/// </summary>
		private void RebuildItemStockOrdersSQLITE(DateTime TaxPointDate)
		{
			// Only the date part is bound, so the rebuild starts at midnight of that day whatever
			// time was passed in.
			var parameters = new DbParameter[]
			{
				_currentDb.CreateParameter("@p_taxpointdate", TaxPointDate.Date)
			};
			DataTable dt = null;
			
			// Maps a document line Guid to the first operation built for it, so a later line that
			// references it can find its item, warehouse and flow.
			var processedOrders = new Dictionary<Guid, StockOperation>();
			
			#region Queries
			
			//Pesquisa para obter documentos a dar entrada/saída em stock
			var query1 = @"
                    select
                        ItemKeyId,
                        OriginWarehouse,
                        Quantity,
                        StockFlow, 
                        StockBehaviour,
                        TaxPointDate,
                        CloseDate,
                        DocumentGuid,
                        Guid,
                        OriginBodyGuid,
                        RelationType,
                        DocumentTypeId,
                        DestinationWarehouse,
                        TotalNetAmount,
                        Id
                    from
                    (
                    SELECT 
                        DocumentsBodys.ItemKeyId as ItemKeyId,
                        DocumentsBodys.OriginWarehouse as OriginWareHouse,
                        DocumentsBodys.Quantity as Quantity,
                        xconfigdocumentstypes.StockFlow as StockFlow,
                        xconfigdocumentstypes.StockBehaviour as StockBehaviour,
                        DocumentsBodys.TaxPointDate as TaxPointDate,
                        DocumentsBodys.closeDate as CloseDate,
                        DocumentsBodys.DocumentGuid as DocumentGuid,
                        DocumentsBodys.Guid as Guid,
                        documentsreferences.OriginBodyGuid as OriginBodyGuid,
                        documentsreferences.RelationType as RelationType,
                        DocumentsBodys.DocumentTypeId as DocumentTypeId,
                        DocumentsBodys.destinationWarehouse as DestinationWareHouse,
                        DocumentsBodys.TotalNetAmount as TotalNetAmount,
                        DocumentsBodys.Id as Id
                    FROM
                        DocumentsBodys 
                            INNER JOIN Items ON DocumentsBodys.ItemKeyId=Items.KeyId
		    				INNER JOIN xconfigdocumentstypes ON DocumentsBodys.DocumentTypeId = xconfigdocumentstypes.Id
                            LEFT JOIN documentsreferences ON documentsbodys.Guid = documentsreferences.DestinationBodyGuid
                    WHERE
                        Items.StockControl=1 and items.ItemType<>12 and DocumentsBodys.TaxPointDate>=@p_taxpointdate and (DocumentsBodys.ParentGuid is null or DocumentsBodys.ParentGuid = '' or DocumentsBodys.ParentGuid='00000000-0000-0000-0000-000000000000')
                    UNION ALL
                    SELECT
                        ic.CompositionKeyId as ItemKeyId,
                        db.OriginWarehouse as OriginWarehouse,
                        ic.Quantity * db.Quantity as Quantity,
                        xconfigdocumentstypes.StockFlow as StockFlow,
                        xconfigdocumentstypes.stockbehaviour as StockBehaviour,
                        db.TaxPointDate as TaxPointDate,
                        db.CloseDate as CloseDate,
                        db.DocumentGuid as DocumentGuid,
                        db.Guid as Guid,
                        documentsreferences.OriginBodyGuid as OriginBodyGuid,
                        documentsreferences.RelationType as RelationType,
                        db.documenttypeid as DocumentTypeId,
                        db.destinationWarehouse as DestinationWarehouse,
                        db.TotalNetAmount as TotalNetAmount,
                        db.Id as Id
                    from ItemsComposition ic
                    inner join DocumentsBodys db on
                        ic.ItemKeyId = db.ItemKeyId
                    inner join XConfigDocumentsTypes on
                        db.DocumentTypeId = XConfigDocumentsTypes.Id
                    left join DocumentsReferences on    
                        db.Guid = documentsreferences.DestinationBodyGuid
                    where
                        XconfigDocumentsTypes.StockFlow <> 0 and
                        XconfigDocumentsTypes.DocumentType =  0 and
                        db.TaxPointDate >= @p_taxpointdate
                    ) tabx
                    ORDER BY TaxPointDate, closeDate, Id;";
			
			//Pesquisa para apagar informação antiga do mapa de stocks para futura recontrução
			var query1b = @"DELETE FROM ItemStockOrders Where TaxPointDate>=@p_taxpointdate;";
			
			//Query para reiniciar o stock à posição a partir da data escolhida
			var query2 = @"
                    update itemstock	
							SET 
							    AvailableQuantity = ifnull((select 
							    	sum(case when ISO.StockFlow = 1 THEN ISO.Quantity else
							    	case when ISO.stockFlow = 2 THEN -1 * ISO.Quantity else 0.00 END END) 
							    	from itemstockorders as ISO Inner Join documentsbodys AS DB On ISO.DetailGuid=DB.Guid where ISO.TaxPointDate < @p_taxpointdate and ISO.ItemKeyId = itemstock.ItemKeyId and ISO.WarehouseId = itemstock.WarehouseId),0),
							    CustomerOrderQuantity = ifnull((select 
							    	sum(case when ISO.StockFlow = 1 THEN ISO.CustomerOrderQuantity else
							    	case when ISO.stockFlow = 2 THEN -1 * ISO.CustomerOrderQuantity else 0.00 END END) 
							    	from itemstockorders as ISO Inner Join documentsbodys AS DB On ISO.DetailGuid=DB.Guid where ISO.TaxPointDate < @p_taxpointdate and ISO.ItemKeyId = itemstock.ItemKeyId and ISO.WarehouseId = itemstock.WarehouseId),0),
							    CustomerConsignmentQuantity = ifnull((select 
							    	sum(case when ISO.StockFlow = 1 THEN ISO.CustomerConsignmentQuantity else
							    	case when ISO.stockFlow = 2 THEN -1 * ISO.CustomerConsignmentQuantity else 0.00 END END) 
							    	from itemstockorders as ISO Inner Join documentsbodys AS DB On ISO.DetailGuid=DB.Guid where ISO.TaxPointDate < @p_taxpointdate and ISO.ItemKeyId = itemstock.ItemKeyId and ISO.WarehouseId = itemstock.WarehouseId),0), 
							    SupplierOrderQuantity = ifnull((select 
							    	sum(case when ISO.StockFlow = 1 THEN ISO.SupplierOrderQuantity else
							    	case when ISO.stockFlow = 2 THEN -1 * ISO.SupplierOrderQuantity else 0.00 END END) 
							    	from itemstockorders as ISO Inner Join documentsbodys AS DB On ISO.DetailGuid=DB.Guid where ISO.TaxPointDate < @p_taxpointdate and ISO.ItemKeyId = itemstock.ItemKeyId and ISO.WarehouseId = itemstock.WarehouseId),0), 
							    SupplierConsignmentQuantity = ifnull((select 
							    	sum(case when ISO.StockFlow = 1 THEN ISO.SupplierConsignmentQuantity else
							    	case when ISO.stockFlow = 2 THEN -1 * ISO.SupplierConsignmentQuantity else 0.00 END END) 
							    	from itemstockorders as ISO Inner Join documentsbodys AS DB On ISO.DetailGuid=DB.Guid where ISO.TaxPointDate < @p_taxpointdate and ISO.ItemKeyId = itemstock.ItemKeyId and ISO.WarehouseId = itemstock.WarehouseId),0),
							    LastEntrance = (select max(TaxPointDate) from itemstockorders where StockFlow = 1 and TaxPointDate < @p_taxpointdate and itemstockorders.ItemKeyId = itemstock.ItemKeyId and itemstockorders.WarehouseId = itemstock.WarehouseId),
							    LastExit = (select max(TaxPointDate) from itemstockorders where StockFlow =2 and TaxPointDate < @p_taxpointdate and itemstockorders.ItemKeyId = itemstock.ItemKeyId and itemstockorders.WarehouseId = itemstock.WarehouseId),
							    LastCostPrice = ifnull((select lastcostprice from documentsbodys inner join itemstockorders on documentsbodys.guid = itemstockorders.detailguid where itemstockorders.detailguid = documentsbodys.guid and itemstockorders.TaxPointDate < @p_taxpointdate and itemstockorders.ItemKeyId = itemstock.ItemKeyId and itemstockorders.WarehouseId = itemstock.WarehouseId order by itemstockorders.TaxPointDate desc, documentsbodys.CloseDate desc, documentsbodys.Id desc limit 1),0),
							    AverageCostPrice = ifnull((select averagecostprice from documentsbodys inner join itemstockorders on documentsbodys.guid = itemstockorders.detailguid where itemstockorders.detailguid = documentsbodys.guid and itemstockorders.TaxPointDate < @p_taxpointdate and itemstockorders.ItemKeyId = itemstock.ItemKeyId and itemstockorders.WarehouseId = itemstock.WarehouseId order by itemstockorders.TaxPointDate desc, documentsbodys.CloseDate desc, documentsbodys.Id desc limit 1),0)";
			
			//Query para restruturar o stock a partir da data escolhida e que passa posteriormente para cada um dos artigos
			var query3 = @"
                    update items
						set
							AverageCostPrice = (select case when sum(availablequantity) > 0 then sum(availablequantity * averagecostprice) / Sum(AvailableQuantity) else 0 end from itemstock where itemstock.itemkeyid = items.keyid),
							CurrentStock = (select sum(availablequantity) from itemstock where itemstock.itemkeyid = items.keyid)";
			
			
			//Query para preencher a tabela ItemStock caso não existam registos nela..
			var query4 = "insert or ignore into ItemStock(ItemKeyId, WarehouseId) Select items.KeyId, xconfigWarehouses.Id from Items, xconfigWarehouses;";
			
			// Writes the replayed last cost and the resulting stock average cost back onto the
			// document line identified by its Guid.
			var query5 = "update DocumentsBodys set lastcostprice=@p_lastcostprice, averagecostPrice=@p_averagecostPrice where guid=@guid;";
			#endregion
			#region Procedimento
            try
            {
                // Placeholder values; each replayed ingoing or outgoing row replaces all three
                // entries before running query5.
                var parametersDetails = new DbParameter[]
                {
                    _currentDb.CreateParameter("@p_lastcostprice", 0m),
                    _currentDb.CreateParameter("@p_averagecostPrice", 0m),
                    _currentDb.CreateParameter("@guid", Guid.Empty)
                };
				int RowCount = 0;
				// Counts the rows the replay query will return by wrapping it as a subquery, with
				// its trailing semicolon removed because a semicolon inside a subquery is invalid
				// SQL. The count also becomes the progress maximum.
				DataRow dr = _currentDb.GetDataRow("SELECT COUNT(ItemKeyId)  as RowCount FROM (" + query1.Remove(query1.LastIndexOf(';')) + ") as ABC;", parameters);
				
				if (dr != null)
				{
					if (!dr.IsNull("RowCount"))
					{
						RowCount = Convert.ToInt32(dr["RowCount"]);
					}
				}
				
                // With nothing to replay the method returns before any reset or delete, so
                // existing stock rows and stock orders are left as they are.
                if (RowCount == 0)
                {
                    return;
                }
				
				// Sets each ItemStock row to its position before the date. Quantities are signed
				// sums of the earlier stock orders, with StockFlow 1 added, 2 subtracted and
				// others ignored. The dates are the latest entry and exit, and the costs come from
				// the latest earlier document line by TaxPointDate, CloseDate and Id. The reset
				// reads only orders before the date, and query1b removes only those on or after
				// it.
				_currentDb.ExecuteCommand(query2, parameters);
				// Inserts a stock row for every item and warehouse pair that lacks one, keeping
				// existing rows. Rows created here come after the reset, so they keep the table's
				// column defaults.
				_currentDb.ExecuteCommand(query4);
				_currentDb.ExecuteCommand(query1b, parameters);
				// Copies totals onto Items. CurrentStock is the sum over warehouses, and
				// AverageCostPrice is quantity-weighted, for example 10 units at 2 and 30 at 4
				// give (20 + 120) / 40 = 3.5, and 0 when the total is not positive.
				_currentDb.ExecuteCommand(query3);
				
				// Rows come ordered by TaxPointDate, CloseDate and Id so later movements see the
				// stock left by earlier ones. Composite lines also yield one row per component,
				// with quantity component quantity times line quantity and the parent line's Guid.
				dt = _currentDb.GetDataTable(query1, parameters);
				
				int counter = 0;
                for (var i = 0; i < dt.Rows.Count; i++)
                {
					// Columns are read by position in query1's select list: 0 item, 1 origin
					// warehouse, 2 quantity, 3 flow, 4 behaviour, 5 tax point date, 7 document, 8
					// line Guid, 9 origin line, 11 document type, 12 destination warehouse, 13 net
					// amount.
					StockOperation operation = new StockOperation();
					
					int DocumentTypeId;
					int DestinationWarehouse = 0; 
					
					operation.ItemKeyId = dt.Rows[i][0].ToString();
					operation.WarehouseId = Convert.ToInt32(dt.Rows[i][1].ToString());
					operation.Quantity = Convert.ToDecimal(dt.Rows[i][2].ToString());
					operation.StockFlow = (StockFlow) Convert.ToInt32(dt.Rows[i][3].ToString());
					operation.StockBehaviour = (StockBehaviour) Convert.ToInt32(dt.Rows[i][4].ToString());
					operation.OperationDate = Convert.ToDateTime(dt.Rows[i][5].ToString());
					operation.DocumentGuid = Guid.Parse(dt.Rows[i][7].ToString());
					operation.DetailGuid = Guid.Parse(dt.Rows[i][8].ToString());
					// A NULL destination warehouse becomes an empty string, on which
					// Convert.ToInt32 throws, ending the rebuild through the catch below.
					DestinationWarehouse = Convert.ToInt32(dt.Rows[i][12].ToString());
					DocumentTypeId = Convert.ToInt32(dt.Rows[i][11]);
					var TotalNetAmount = Convert.ToDecimal(dt.Rows[i][13]);
					decimal LastCostPrice = 0;
					
					// When the document type is not in the global list, no cost is derived and
					// LastCostPrice stays 0.
					var xcfgDocument = GlobalVars.GlobalListXConfigDocumentsTypes.FirstOrDefault(x => x.Id == DocumentTypeId);
					
					if(xcfgDocument != null)
					{
						// This is the stock row as it stands before the current row is applied.
						ItemStock stk = Get(operation.ItemKeyId, operation.WarehouseId);
						
						if(xcfgDocument.DocumentType == 1) // Connect with Invoices
						{
							operation.EntityType = 1;
							
							// For these invoice types the unit cost comes from the line itself,
							// for example a net amount of 150 over 10 units gives 15. A zero or
							// negative quantity or amount falls back to the stock row's last cost,
							// or 0 without a row.
							if(xcfgDocument.InvoiceType == "FTF" || xcfgDocument.InvoiceType == "FSF" || xcfgDocument.InvoiceType == "FRF" || xcfgDocument.InvoiceType == "VDF")
							{
								if(operation.Quantity > 0 && TotalNetAmount > 0)
								{
									operation.LastCostPrice = TotalNetAmount / operation.Quantity;
									
								}else{
									operation.LastCostPrice = (stk == null ? 0 : stk.LastCostPrice);
								}
									
							}else{
								operation.LastCostPrice = (stk == null ? 0 : stk.LastCostPrice);
							}
						}else{
							operation.LastCostPrice = (stk == null ? 0 : stk.LastCostPrice);
						}
						
						LastCostPrice = operation.LastCostPrice;
					}
					
					// Only the first row for a line Guid is kept. Component rows share their
					// parent line's Guid, so whichever of those rows comes first becomes the
					// origin for later references.
					if(!processedOrders.ContainsKey(operation.DetailGuid))
					{
						processedOrders.Add(operation.DetailGuid, operation);
					}
					
					// Progress is raised for every row, including rows whose flow has no stock
					// effect.
					if (ItemStockProgress != null)
					{
						ItemStockProgress(this, new ProgressInfoEvent()
						{
							MaxValue = RowCount,
							CurrentValue = ++counter
						});
					}
					
					if(operation.StockFlow == StockFlow.ingoing || operation.StockFlow == StockFlow.outgoing)
					{						
						// A non-null origin line means this line was created from another document
						// line, found through documentsreferences.
						if(dt.Rows[i][9] != DBNull.Value)
						{
							/*Caso exista documentos ligados, dar saída do artigo no armazém em vez de dar entrada*/
							Guid OriginBodyId = Guid.Parse(dt.Rows[i][9].ToString());
							
							// Only origins replayed earlier in this run are found, so an origin
							// dated before the rebuild date is not reversed here. For an ingoing
							// origin of 10 referenced by a line of 4, an outgoing 4 is applied to
							// the origin's item and warehouse before the current line itself.
							if(processedOrders.ContainsKey(OriginBodyId))
							{
								StockOperation tmpStockOperation = processedOrders[OriginBodyId].Clone();
								tmpStockOperation.Quantity = operation.Quantity;
								tmpStockOperation.DocumentGuid = operation.DocumentGuid;
								
								if(tmpStockOperation.StockFlow == StockFlow.ingoing)
								{
									tmpStockOperation.StockFlow = StockFlow.outgoing;
								}
								else if(tmpStockOperation.StockFlow == StockFlow.outgoing)
								{
									tmpStockOperation.StockFlow = StockFlow.ingoing;
								}
								
								// An origin flow other than ingoing or outgoing keeps its flow
								// unchanged; only none is skipped.
								if(tmpStockOperation.StockFlow != StockFlow.none)
								{
									ApplyStockOrder(tmpStockOperation, false);
									InsertItemStockOrder(tmpStockOperation);
								}
							}
						}
						
						ApplyStockOrder(operation, false);
						InsertItemStockOrder(operation);
						// Reads the stock again after applying, so the average written to the line
						// includes this movement. It relies on the row that query4 ensures exists.
						ItemStock stk = Get(operation.ItemKeyId, operation.WarehouseId);
        				
						parametersDetails[0] = _currentDb.CreateParameter("@p_lastcostprice", LastCostPrice);
						parametersDetails[1] = _currentDb.CreateParameter("@p_averagecostPrice", stk.AverageCostPrice);
						parametersDetails[2] = _currentDb.CreateParameter("@guid", operation.DetailGuid);
						_currentDb.ExecuteCommand(query5, parametersDetails);
						
					}
					else if(operation.StockFlow == StockFlow.transfer)
					{
						/* Existe Saída */
						StockOperation tmpStockOperation = operation.Clone();
						// One clone is used for both halves: first an exit from the origin
						// warehouse, then the same object is switched to an entry at the
						// destination warehouse. No cost is written back to the line for
						// transfers.
						tmpStockOperation.StockFlow = StockFlow.outgoing;
						InsertItemStockOrder(tmpStockOperation);
						ApplyStockOrder(tmpStockOperation, false);
						
						/* Existe entrada */
						tmpStockOperation.StockFlow = StockFlow.ingoing;
						tmpStockOperation.WarehouseId = DestinationWarehouse;
						InsertItemStockOrder(tmpStockOperation);
						ApplyStockOrder(tmpStockOperation, false);
					}
					else if(operation.StockFlow == StockFlow.inventory)
					{
						StockOperation tmpStockOperation = operation.Clone();
						
						// The line's quantity is the counted stock, and the movement is the
						// difference from the available quantity returned for the line's date.
						ItemStock stk = Get(operation.ItemKeyId, operation.WarehouseId, operation.OperationDate);
						
						// Counted 8 against 10 available gives an outgoing 2, and counted 12 gives
						// an ingoing 2. Equal quantities give an ingoing 0, which the check below
						// skips.
						if(tmpStockOperation.Quantity < stk.AvailableQuantity)  // Realizar saída de artigo
						{
							tmpStockOperation.StockFlow = StockFlow.outgoing;
							tmpStockOperation.Quantity = stk.AvailableQuantity - tmpStockOperation.Quantity;
						}
						else  // Realizar entrada de artigo no Stock
						{
							tmpStockOperation.StockFlow = StockFlow.ingoing;
							tmpStockOperation.Quantity = tmpStockOperation.Quantity - stk.AvailableQuantity;
							
						}
						
						if (tmpStockOperation.Quantity > 0)
        				{
        					// The line's net amount is spread over the difference, for example 30
        					// over 2 units gives 15. That value becomes both the last and the
        					// average cost of the adjustment, and it is applied with the second
        					// argument true, unlike the other flows.
        					tmpStockOperation.LastCostPrice = TotalNetAmount / tmpStockOperation.Quantity;
							tmpStockOperation.AverageCostPrice = tmpStockOperation.LastCostPrice;
							InsertItemStockOrder(tmpStockOperation);
							ApplyStockOrder(tmpStockOperation, true);
        				}
					}
				}
			}
			catch(Exception ex)
			{
				// Exceptions are logged and then rethrown, so callers still see the failure.
				Log.Write(ex);
				throw ex;
			}
            #endregion
		}
		
        #endregion
        #region Public Methods
        /// <summary>
        /// Checks if specified date already has a inventory
        /// </summary>
        /// <param name="TaxPointDate">Inventory Date</param>
        /// <returns>Whether inventories exist on or after the date</returns>
        public bool HasPosteriorInventories(DateTime TaxPointDate)
        {
            // Counts stock orders whose document type has DocumentType 3 and StockFlow 5, dated at
            // or after the full date-time passed in. Unlike the rebuild, the time part is not
            // dropped.
            string query = @"SELECT 
                            COUNT(*)
                        FROM
                            ItemStockOrders AS ISO
                                INNER JOIN
                            DocumentsHeaders AS DH ON ISO.DocumentGuid = DH.Guid
                                INNER JOIN
                            xconfigdocumentstypes AS DOCS ON DH.DocumentTypeId = DOCS.Id
                        WHERE DOCS.DocumentType=3 AND DOCS.StockFlow=5 and ISO.TaxPointDate>=@p_taxpointdate;";

            var parameters = new DbParameter[]
            {
                _currentDb.CreateParameter("@p_taxpointdate", TaxPointDate)
            };
            
			object result = _currentDb.ExecuteScalarCommand(query, parameters);
			
			int count = 0;
			
			// Both a null and a DBNull result count as zero rows.
			if (result is DBNull)
				count = 0;
			else if (result == null)
				count = 0;
			else
				count = Convert.ToInt32(result);
			
            return count > 0;
        }
		
		/// <summary>
        /// Checks the last inventory date
        /// </summary>
        /// <returns>Last inventory date</returns>
        public DateTime GetLastInventoryDate()
        {
			// MAX over no matching rows yields NULL, which is returned as DateTime.MinValue. Any
			// other result is cast directly to DateTime.
			string query = @"SELECT 
                            Max(ISO.TaxPointDate)
                        FROM
                            ItemStockOrders AS ISO
                                INNER JOIN
                            DocumentsHeaders AS DH ON ISO.DocumentGuid = DH.Guid
                                INNER JOIN
                            xconfigdocumentstypes AS DOCS ON DH.DocumentTypeId = DOCS.Id
                        WHERE DOCS.DocumentType=3 AND DOCS.StockFlow=5;";
            object result = _currentDb.ExecuteScalarCommand(query);
			
            if (result is DBNull)
				return  DateTime.MinValue;
			else if (result == null)
				return  DateTime.MinValue;
			else
				return (DateTime)result;
        }
		
		/// <summary>
		/// Gets a List of StockOperations with stock transactions after a document's transactions
		/// </summary>
		public List<StockOperation> GetItemsWithPosteriorTransactions(Guid documentGuid)
		{
			List<StockOperation> items = new List<StockOperation>();
			// The inner query groups the document's lines by item, origin warehouse and attribute
			// code, with '' when no attribute detail exists, and keeps the earliest tax point date
			// of each group. The outer query returns stock orders from other documents for the
			// same item and warehouse that are strictly later. Against a line at 10:00 on day D,
			// an order at 09:00 on D is excluded, one at 11:00 on D is included, and any order on
			// D+1 is included. DISTINCT collapses repeats.
			var query = @"SELECT DISTINCT
                            iso.ItemKeyId, iso.WarehouseId, iso.taxPointDate, items.attributeCode
                        FROM
                            itemStockOrders AS iso
                                INNER JOIN
                            (SELECT 
                                db.itemKeyId,
                                    MIN(taxpointDate) AS taxPointDate,
                                    db.Originwarehouse,
                                    ifnull(iad.StockAttributeCode, '') as attributeCode
                            FROM
                                documentsBodys AS db
	                        LEFT JOIN
		                        itemattributedetails as iad ON db.guid = iad.detailguid
                            WHERE
                                db.documentGuid = @p_documentGuid
                            GROUP BY db.ItemKeyId, db.Originwarehouse, iad.StockAttributeCode) AS items ON iso.ItemKeyId = items.ItemKeyId
                                AND iso.warehouseId = items.OriginWarehouse
                        WHERE
                            (DATE(iso.TaxPointDate) > DATE(items.TaxPointDate)
                             OR (DATE(iso.TaxPointDate) = DATE(items.TaxPointDate) AND TIME(iso.TaxPointDate) > TIME(items.TaxPointDate)))
                             AND iso.documentGuid <> @p_documentGuid;";
            var parameters = new DbParameter[]
            {
                _currentDb.CreateParameter("@p_documentGuid", documentGuid.ToString()),
            };
            

            
            using(var dt = _currentDb.GetDataTable(query, parameters))
            {
                for(int i = 0; i < dt.Rows.Count; i++)
                {
                    // Field<int> and Field<DateTime> throw when the column is NULL or of another
                    // type. OperationDate holds the later movement's date, not the document's.
                    StockOperation item = new StockOperation
                    {
                        ItemKeyId = dt.Rows[i][0].ToString(),
                        WarehouseId = dt.Rows[i].Field<int>(1),
                        OperationDate = dt.Rows[i].Field<DateTime>(2),
                        AttributeCode = dt.Rows[i][3].ToString()
                    };
                    items.Add(item);
                }
            }
            
            return items;
        }
		
		
		/// <summary>
		/// Inserts stock orders for every stock-moving line of one document and for the components
		/// of its composite lines. The line's StockBehavior picks the target column: 0 fills
		/// Quantity, 1 CustomerOrderQuantity, 2 CustomerConsignmentQuantity, and supplier columns
		/// are always 0. Component rows multiply quantities, for example 3 per kit times 2 kits
		/// gives 6. They are kept only when the component has StockControl 1, because the WHERE
		/// filter drops unmatched left-joined items. Direct lines are filtered on the line's own
		/// StockFlow column, and component rows on the document type's StockFlow.
		/// </summary>
		public void InsertStockOrdersForDocument(Guid documentGuid)
		{
			var parameters = new DbParameter[]
			{
				_currentDb.CreateParameter("@p_guid", documentGuid.ToString())
			};
			
			var query = @"insert into itemstockorders
	                            (ItemKeyId,
	                            WarehouseId,
	                            DocumentGuid,
	                            DetailGuid,
	                            Quantity,
	                            CustomerOrderQuantity,
	                            CustomerConsignmentQuantity,
	                            SupplierOrderQuantity,
	                            SupplierConsignmentQuantity,
	                            StockFlow,
	                            TaxPointDate)
                            Select 
                                ItemKeyId,
                                originWarehouse,
                                DocumentGuid,
                                Guid,
	                            Case When StockBehavior=0 then Quantity else 0 end as quantity,
                                Case When StockBehavior=1 then Quantity else 0 end as CustomerOrderQuantity,
                                Case When StockBehavior=2 then Quantity else 0 end as CustomerConsignmentQuantity,
                                0 as SupplierOrderQuantity,
                                0 as SupplierConsignmentQuantity,
                                Stockflow,
                                TaxPointDate
                            from DocumentsBodys 
							where 
								StockFlow <> 0 and 
								DocumentGuid=@p_guid
							union all
							select
								ic.CompositionKeyId as ItemKeyId,
								db.originWarehouse as originWarehouse,
								db.DocumentGuid as DocumentGuid,
								db.Guid as Guid,
							    Case When db.StockBehavior=0 then ic.Quantity * db.Quantity else 0 end as quantity,
							    Case When db.StockBehavior=1 then ic.Quantity * db.Quantity else 0 end as CustomerOrderQuantity,
							    Case When db.StockBehavior=2 then ic.Quantity * db.Quantity else 0 end as CustomerConsignmentQuantity,
							    0 as SupplierOrderQuantity,
							    0 as SupplierConsignmentQuantity,
							    dt.Stockflow as StockFlow,
							    db.TaxPointDate	as TaxPointDate
								from ItemsComposition ic
								inner join DocumentsBodys db on
									ic.ItemKeyId = db.ItemKeyId
								left join Items on
									items.KeyId = ic.CompositionKeyId
								left join XConfigDocumentsTypes dt on
									db.DocumentTypeId = dt.Id
								where
									items.StockControl = 1 and
									dt.StockFlow <> 0 and
									db.DocumentGuid = @p_guid;";
			
			// The insert runs whatever the database type; only the cost update below depends on
			// it.
			_currentDb.ExecuteCommand(query, parameters);
			
			// Uses MySQL's multi-table UPDATE with JOIN and runs only when that database type and
			// the composition flag are both set. Each composite item's AverageCostPrice becomes
			// the sum of component quantity times component average per line, for example 2 at 5
			// plus 1 at 3 gives 13. The line quantity is grouped on but not multiplied in, so the
			// result is a per-unit cost.
			if(GlobalVars.GlobalXConfigBE.OtherConfigurations.CalculateItemAveragePriceByComposition && IniFile.DbType == DbTypes.MYSQL)
			{
			query = @"
						update items iu
						inner join (
						select
							guid,
							itemKeyId,
							Quantity,
							sum(Cost) as Cost
							from 
							(
							select
								db.Guid as Guid,
								db.Quantity as Quantity,
								ic.CompositionKeyId as CItemKeyId,
								ic.Quantity as CQuantity,
								i2.AverageCostPrice as CAverage,
								db.originWarehouse as originWarehouse,
								db.ItemKeyId as ItemKeyId,
								ic.Quantity * i2.AverageCostPrice as Cost
								from ItemsComposition ic
								left join DocumentsBodys db on
									ic.ItemKeyId = db.ItemKeyId
								left join Items on
									items.KeyId = ic.CompositionKeyId
								left join XConfigDocumentsTypes dt on
									db.DocumentTypeId = dt.Id
								left join itemscomplements ic2 on
									ic2.ItemKeyid = db.ItemKeyId
								left join items i2 on
									ic.CompositionKeyId = i2.KeyId
								where
									dt.StockFlow <> 0 and
									db.DocumentGuid = @p_guid
								) tabx
									group by guid, itemkeyid, Quantity
							) tabY
							on
								taby.ItemKeyId = iu.KeyId
							set
								iu.AverageCostPrice = Cost;";
				// Binds the same document Guid again for the second command.
				parameters[0] = _currentDb.CreateParameter("@p_guid", documentGuid.ToString());
				_currentDb.ExecuteCommand(query, parameters);
			}
		}
		#endregion
	}
}
