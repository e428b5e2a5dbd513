/*
 * Recomputes the last and average cost prices of items from their stock movements, and writes them
 * back to document lines, ItemStock rows, ItemCostChanges and, when asked, the item's purchase
 * price. The public overloads queue one background action per item or per stock operation in a
 * MultiBackgroundActions batch. When composition averaging is on, an item with compositions first
 * gets its component items queued, then a composition action that lists those components in
 * DependsOn. RebuildLastAndAverageItemCostPrice reads the item's movements in date order and keeps
 * a running stock state per warehouse and attribute in two dictionaries, existsItem and movements.
 * FixAverageCostPriceFromReference is called before the per-movement cost calculation and
 * FillMovementsStock after it, and the generated SQL is sent in as few ExecuteCommand calls as the
 * branch allows.
 */
using RalnoRa.Entities;
using RalnoRa.Exceptions;
using RalnoRa.Framework;
using RalnoRa.Utils;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;

namespace RalnoRa.Data
{
    public partial class ItemStockProvider
    {
        //Rebuild lastcostprice 
        public void RebuildLastAndAverageCostPrice(List<string> items, bool updateItemPrice = false)
        {
            // Each call builds its own batch, and both completion handlers are attached before any
            // action is added.
            MultiBackgroundActions multiBackground = new MultiBackgroundActions(500);

            multiBackground.BackgroundActionCompleted += MultiBackgrounds_BackgroundActionCompleted;
            multiBackground.AllActionsCompleted += MultiBackgrounds_AllActionsCompleted;

            // CountAllActions starts at the number of requested items and grows only for extra
            // component actions. Composition actions are not counted, because their item is
            // already counted here. Example: items [A, B], where A has components C and D, gives
            // actions C, D, A by composition and B, with a count of 2 + 2 = 4.
            multiBackground.CountAllActions = items.Count;
            RebuildLastAndAverageCostPriceParams percentParams;
            MyAction<RebuildLastAndAverageCostPriceParams> myAction;

            // Item keys already queued with the plain rebuild, so a component shared by several
            // composite items, or already requested, is not queued a second time from the
            // component loop.
            HashSet<string> itemsHash = new HashSet<string>();

            foreach (string itemKeyId in items)
            {
                // This condition and the one at the composition branch are exact complements, so
                // each requested item takes exactly one of the two paths.
                if (
                        !GlobalVars.GlobalXConfigBE.OtherConfigurations.CalculateItemAveragePriceByComposition ||
                        !GlobalVars.GlobalDictionaryItemCompositions.ContainsKey(itemKeyId)
                    )
                {
                    percentParams = new RebuildLastAndAverageCostPriceParams();
                    percentParams.ItemKeyId = itemKeyId;
                    percentParams.UpdateItemPrice = updateItemPrice;
                    myAction = new MyAction<RebuildLastAndAverageCostPriceParams>
                    {
                        Action = RebuildLastAndAverageItemCostPrice,
                        Parameter = percentParams,
                        Id = itemKeyId
                    };
                    itemsHash.Add(itemKeyId);
                    multiBackground.AddAction(myAction);
                }

                if (GlobalVars.GlobalXConfigBE.OtherConfigurations.CalculateItemAveragePriceByComposition &&
                        GlobalVars.GlobalDictionaryItemCompositions.ContainsKey(itemKeyId))
                {
                    // Gathers the CompositionKeyId of every composition entry of the item; the
                    // same key may appear more than once, and the hash check below absorbs that.
                    List<string> itemCompositions = (from x in GlobalVars.GlobalDictionaryItemCompositions[itemKeyId]
                                                     select x.CompositionKeyId).ToList();
                    // With an empty composition list no component actions are queued, but the
                    // composition action below is still added, with an empty DependsOn list.
                    if (itemCompositions != null && itemCompositions.Count > 0)
                    {
                        foreach (string itemKey in itemCompositions)
                        {
                            // A component queued earlier is skipped here but still stays in
                            // itemCompositions, so it is still listed in the composite's
                            // DependsOn.
                            if (!itemsHash.Contains(itemKey))
                            {
                                percentParams = new RebuildLastAndAverageCostPriceParams();
                                percentParams.ItemKeyId = itemKey;
                                percentParams.UpdateItemPrice = updateItemPrice;
                                myAction = new MyAction<RebuildLastAndAverageCostPriceParams>
                                {
                                    Action = RebuildLastAndAverageItemCostPrice,
                                    Parameter = percentParams,
                                    Id = itemKey
                                };
                                itemsHash.Add(itemKey);
                                // Keeps CountAllActions equal to the number of counted actions,
                                // since this component was not part of items.Count.
                                multiBackground.CountAllActions++;
                                multiBackground.AddAction(myAction);
                            }
                        }
                    }


                    percentParams = new RebuildLastAndAverageCostPriceParams();
                    percentParams.ItemKeyId = itemKeyId;
                    percentParams.UpdateItemPrice = updateItemPrice;
                    // The composition action runs RebuildLastAndAverageCostPriceByComposition
                    // instead of the plain rebuild. Its DependsOn holds the same keys used as Id
                    // for the component actions queued above.
                    myAction = new MyAction<RebuildLastAndAverageCostPriceParams>
                    {
                        Action = RebuildLastAndAverageCostPriceByComposition,
                        Parameter = percentParams,
                        Id = itemKeyId,
                        DependsOn = itemCompositions
                    };
                    // This action is the counted one for the requested item, so the counter is not
                    // increased.
                    multiBackground.AddAction(myAction);
                }

            }
        }

        /// <summary>
        /// Item1 is the item key list and Item2 the updateItemPrice flag; obj itself is
        /// dereferenced, so it must not be null.
        /// </summary>
        public void RebuildLastAndAverageCostPrice(Tuple<List<string>, bool> obj)
        {
            RebuildLastAndAverageCostPrice(obj.Item1, obj.Item2);
        }

        // lastcostprice by StockOperation
        public void RebuildLastAndAverageCostPrice(List<StockOperation> items)
        {

            MultiBackgroundActions multiBackground = new MultiBackgroundActions(500);

            multiBackground.BackgroundActionCompleted += MultiBackgrounds_BackgroundActionCompleted;
            multiBackground.AllActionsCompleted += MultiBackgrounds_AllActionsCompleted;

            // One action per stock operation, so the count is simply the list size.
            multiBackground.CountAllActions = items.Count;
            RebuildLastAndAverageCostPriceParams percentParams;
            foreach (StockOperation item in items)
            {
                // Unlike the key-list overload, these parameters carry warehouse, date and
                // attribute, which narrow the worker's SQL filters to that warehouse and
                // attribute, from the operation date on. They also pass the operation's quantity
                // and prices on to the cost calculation.
                percentParams = new RebuildLastAndAverageCostPriceParams
                {

                    ItemKeyId = item.ItemKeyId,
                    TaxPointDate = item.OperationDate,
                    WarehouseId = item.WarehouseId,
                    CurrentQuantity = item.Quantity,
                    AverageCostPrice = item.AverageCostPrice,
                    LastCostPrice = item.LastCostPrice,
                    AttributeCode = item.AttributeCode
                };

                // Uses the AddAction overload that takes a delegate, its parameter and an id;
                // every action here gets an empty id.
                multiBackground.AddAction(new Action<RebuildLastAndAverageCostPriceParams>(RebuildLastAndAverageItemCostPrice), percentParams, "");
            }
        }

        public void RebuildLastAndAverageItemCostPrice(RebuildLastAndAverageCostPriceParams lacpParams)
        {
            // Collects the per-movement UPDATE and INSERT statements, which run once at the end
            // together with the ItemStock updates.
            string commandString = string.Empty;
            try
            {
                int documentTypeId;
                //Sets the numberformatInfo
                NumberFormatInfo numberFormat = new NumberFormatInfo();
                // A fixed "." separator keeps decimals written into the SQL text independent of
                // the thread culture; for example 12.5 is written as 12.5 and never as 12,5.
                numberFormat.NumberDecimalSeparator = ".";
                numberFormat.NumberDecimalDigits = 6;

                List<StockOperation> openItems = new List<StockOperation>();
                StockOperation stockOp = new StockOperation();
                // Running stock state per warehouse and attribute, keyed
                // "warehouseId_attributeCode", shared by the cost calculation and both helper
                // methods.
                Dictionary<string, ItemStock> existsItem = new Dictionary<string, ItemStock>();

                //Anexa atributes if exist
                DbParameter[] cmdParameters = new DbParameter[4];
                // One parameter array serves the main batch, the purchase-price fallback query and
                // the composition cost update, each of which uses only the parameters its SQL
                // names.
                cmdParameters[0] = _currentDb.CreateParameter("@p_itemKeyId", lacpParams.ItemKeyId);
                cmdParameters[1] = _currentDb.CreateParameter("@p_attributeCode", lacpParams.AttributeCode);
                cmdParameters[2] = _currentDb.CreateParameter("@p_warehouseId", lacpParams.WarehouseId);
                cmdParameters[3] = _currentDb.CreateParameter("@p_taxPointDate", lacpParams.TaxPointDate);
                //Get line items
                string command = @"UPDATE DocumentsBodys AS DB
                                                 LEFT JOIN
                                             ItemAttributeDetails AS Attribs ON 
                                                 DB.DocumentGuid = Attribs.DocumentGuid AND
                                                 DB.Guid = Attribs.DetailGuid 
                                      SET 
                                          DB.AverageCostPrice = DB.NetPrice
                                      WHERE
                                          DB.StockFlow = 5 AND
                                          DB.ItemKeyId = @P_itemKeyid
                                          <<WHEREINVENTORY>> ;";

                // The second statement returns the same StockFlow 5 lines in date order as table
                // 0, which become openItems for the cost calculation.
                command += @"SELECT 
                                          DB.Guid,
                                          DB.ItemKeyId,
                                          Attribs.StockAttributeCode,
                                          DB.TotalNetAmount,
                                          DB.Quantity,
                                          DB.OriginWarehouse,
                                          DB.TaxPointDate
                                      FROM
                                          DocumentsBodys AS DB
                                              LEFT JOIN
                                          ItemAttributeDetails AS Attribs ON DB.DocumentGuid = Attribs.DocumentGuid
                                              AND DB.Guid = Attribs.DetailGuid
                                      WHERE
                                          ItemKeyId = @p_itemKeyId AND 
                                          StockFlow = 5 <<WHEREINVENTORY>>
                                      ORDER BY TaxPointDate;";
                //Get all Warehouse operations for item
                command += @"SELECT 
                                    ISOrders.DocumentGuid AS DocumentGuid,
                                    ISOrders.DetailGuid AS DetailGuid,
                                    DocRef.OriginBodyGuid AS Reference,
                                    ISOrders.ItemKeyId AS ItemKeyId,
                                    ISOrders.WarehouseId AS WarehouseId,
                                    ISOrders.Quantity AS Quantity,
                                    ISOrders.StockFlow AS StockFlow,
                                    ISOrders.TaxPointDate AS TaxPointDate,
                                    CASE
		                                WHEN DBodysEI.ExtraCost IS NOT NULL THEN ((DBodys.TotalNetAmount + DBodysEI.ExtraCost) / DBodys.Quantity)
                                        ELSE (DBodys.TotalNetAmount / DBodys.Quantity)
                                    END AS Total,
                                    DBodys.DocumentTypeId AS DocumentTypeId,
                                    Attribs.StockAttributeCode AS AttributeCode,
                                    DBodys.OriginWarehouse AS OriginWarehouse,
                                    DBodys.DestinationWarehouse AS DestinationWarehouse,
                                    cast(DBodys.Discount as decimal(18,6)) AS Discount
                                FROM
                                	ItemStockOrders AS ISOrders
                                		LEFT JOIN
                                    DocumentsBodys AS DBodys ON DBodys.DocumentGuid = ISOrders.DocumentGuid AND DBodys.Guid = ISOrders.DetailGuid
                                        LEFT JOIN
                                    DocumentsBodysExtraInfo AS DBodysEI ON DBodysEI.DocumentGuid = DBodys.DocumentGuid AND DBodysEI.Guid = DBodys.Guid
                                        LEFT JOIN
                                	DocumentsReferences AS DocRef ON DBodys.Guid = DocRef.DestinationBodyGuid
                                        LEFT JOIN
                                    ItemAttributeDetails AS Attribs ON ISOrders.DocumentGuid = Attribs.DocumentGuid AND ISOrders.DetailGuid = Attribs.DetailGuid
                                WHERE
                                    ISOrders.ItemKeyId = @p_itemKeyId AND DBodys.ItemKeyId = @p_itemKeyId
                                    <<WHERESTOCK>>
                                ORDER BY ISOrders.TaxPointDate, DBodys.Id, ISOrders.StockFlow;";
                // Each filter is optional. An empty attribute drops the attribute condition, a
                // WarehouseId of zero or less keeps all warehouses, and DateTime.MinValue keeps
                // all dates.
                string whereInventory = "";
                string whereStock = "";

                if (!string.IsNullOrEmpty(lacpParams.AttributeCode))
                {
                    whereInventory += " AND Attribs.StockAttributeCode = @p_attributeCode ";
                    whereStock += " AND Attribs.StockAttributeCode = @p_attributeCode ";
                }

                if (lacpParams.WarehouseId > 0)
                {
                    whereInventory += " AND DB.OriginWarehouse = @p_warehouseId ";
                    whereStock += " AND ISOrders.WarehouseId = @p_warehouseId ";
                }
                if (lacpParams.TaxPointDate > DateTime.MinValue)
                {
                    whereInventory += " AND DB.TaxPointDate >= @p_taxPointDate ";
                    whereStock += " AND ISOrders.TaxPointDate >= @p_taxPointDate ";
                }
                // Replace substitutes every occurrence, so the inventory filter reaches both the
                // UPDATE and the first SELECT.
                command = command.Replace("<<WHEREINVENTORY>>", whereInventory);
                command = command.Replace("<<WHERESTOCK>>", whereStock);

                DataSet ds = _currentDb.GetDataSet(command, cmdParameters);
                // Recalculation happens only when exactly the two SELECT result tables come back;
                // otherwise the code goes straight to the composite cost step further down.
                if (ds != null && ds.Tables != null && ds.Tables.Count == 2)
                {
                    DataRow row = null;
                    if (ds.Tables[0].Rows.Count > 0)
                    {
                        for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                        {
                            // Each inventory row becomes a StockOperation with null columns left
                            // at their defaults. These rows are only handed to the cost
                            // calculation as openItems.
                            row = ds.Tables[0].Rows[i];
                            stockOp = new StockOperation();
                            if (!row.IsNull("Guid"))
                            {
                                stockOp.DetailGuid = Guid.Parse(row["Guid"].ToString());
                            }
                            if (!row.IsNull("ItemKeyId"))
                            {
                                stockOp.ItemKeyId = row["ItemKeyId"].ToString();
                            }
                            stockOp.AttributeCode = row.IsNull("StockAttributeCode") ? string.Empty : (string)row["StockAttributeCode"];
                            if (!row.IsNull("TotalNetAmount"))
                            {
                                stockOp.LastCostPrice = Convert.ToDecimal(row["TotalNetAmount"]); //SET lastcostprice, quantity and date to item
                            }
                            if (!row.IsNull("Quantity"))
                            {
                                stockOp.Quantity = Convert.ToDecimal(row["Quantity"].ToString());
                            }
                            if (!row.IsNull("OriginWarehouse"))
                            {
                                stockOp.WarehouseId = Convert.ToInt32(row["OriginWarehouse"].ToString());
                            }
                            if (!row.IsNull("TaxPointDate"))
                            {
                                stockOp.OperationDate = Convert.ToDateTime(row["TaxPointDate"].ToString());
                            }
                            openItems.Add(stockOp);
                        }
                    }

                    // Movements are processed only when stock orders exist; with none, the
                    // purchase-price fallback branch may run instead.
                    int rowsCount = ds.Tables[1].Rows.Count;
                    if (rowsCount > 0)
                    {
                        existsItem = new Dictionary<string, ItemStock>();
                        // History of movement snapshots per warehouse and attribute key, filled by
                        // FillMovementsStock and read by FixAverageCostPriceFromReference.
                        Dictionary<string, List<StockOperation>> movements = new Dictionary<string, List<StockOperation>>();
                        for (int i = 0; i < rowsCount; i++)
                        {
                            row = ds.Tables[1].Rows[i];

                            // Per-row values are reset on each pass, so a null column yields zero,
                            // Guid.Empty or an empty attribute instead of a value from the
                            // previous row.
                            StockOperation stock = new StockOperation();
                            ItemStock item = new ItemStock();
                            decimal total = 0;
                            documentTypeId = 0;
                            int originWarehouse = 0;
                            int destinationWarehouse = 0;
                            decimal discount = 0;
                            Guid reference = Guid.Empty;

                            if (!row.IsNull("DocumentGuid"))
                            {
                                stock.DocumentGuid = Guid.Parse(row["DocumentGuid"].ToString());
                            }
                            if (!row.IsNull("DetailGuid"))
                            {
                                stock.DetailGuid = Guid.Parse(row["DetailGuid"].ToString());
                            }
                            // Reference stays Guid.Empty when the line has no origin, and then
                            // FixAverageCostPriceFromReference changes nothing.
                            if (!row.IsNull("Reference"))
                            {
                                reference = Guid.Parse(row["Reference"].ToString());
                            }

                            if (!row.IsNull("ItemKeyId"))
                            {
                                stock.ItemKeyId = row["ItemKeyId"].ToString();
                            }

                            if (!row.IsNull("WarehouseId"))
                            {
                                stock.WarehouseId = Convert.ToInt32(row["WarehouseId"].ToString());
                            }

                            if (!row.IsNull("OriginWarehouse"))
                            {
                                originWarehouse = Convert.ToInt32(row["OriginWarehouse"].ToString());
                            }

                            if (!row.IsNull("DestinationWarehouse"))
                            {
                                destinationWarehouse = Convert.ToInt32(row["DestinationWarehouse"].ToString());
                            }

                            if (!row.IsNull("Quantity"))
                            {
                                stock.Quantity = Convert.ToDecimal(row["Quantity"].ToString());
                            }

                            if (!row.IsNull("StockFlow"))
                            {
                                stock.StockFlow = (StockFlow)Convert.ToInt32(row["StockFlow"].ToString());
                            }
                            if (!row.IsNull("TaxPointDate"))
                            {
                                stock.OperationDate = Convert.ToDateTime(row["TaxPointDate"].ToString());
                            }
                            stock.AttributeCode = row.IsNull("AttributeCode") ? string.Empty : (string)row["AttributeCode"];
                            if (!row.IsNull("Total"))
                            {
                                total = Convert.ToDecimal(row["Total"]);
                            }

                            if (!row.IsNull("DocumentTypeId"))
                            {
                                documentTypeId = Convert.ToInt32(row["DocumentTypeId"]);
                            }
                            if (!row.IsNull("Discount"))
                            {
                                discount = Convert.ToDecimal(row["Discount"]);
                            }
                            // Yields null when the line has no document type or an unknown one,
                            // and each later use of documentTypeInfo handles null.
                            XConfigDocumentsTypesBE documentTypeInfo = GlobalVars.GlobalListXConfigDocumentsTypes.FirstOrDefault(x => x.Id == documentTypeId);


                            decimal price1Average = 0;
                            // Must run before the calculation. It may replace the running average
                            // for this key with the average recorded before the referenced origin
                            // line, and the calculation then starts from that.
                            FixAverageCostPriceFromReference(reference, movements, stock, existsItem);

                           
                            // Returns the stock entry whose LastCostPrice is written to the line,
                            // and outputs through price1Average the average that is written as the
                            // line's AverageCostPrice.
                            item = CalculateLastAndAverageItemCostPrice(existsItem, stock, lacpParams, openItems,
                                documentTypeInfo,
                                total, discount,
                                originWarehouse, destinationWarehouse, out price1Average);

                            // Runs after the calculation, so the stored snapshot holds the prices
                            // as they stand after this movement.
                            FillMovementsStock(stock, existsItem, movements);
                            // By default every line gets its prices written; only the inventory
                            // case below can turn this off.
                            bool updateAveragePrice = true;
                            bool updateCostChanges = false;
                            if (documentTypeInfo != null)
                            {
                                if (documentTypeInfo.DocumentType == 1) //VFRC e VFO
                                {
                                    updateCostChanges = true;
                                }

                                //Se o documento for Inventário não atualizar o preço médio caso o valor seja 0 e já existam movimentos para este item
                                if (documentTypeInfo.DocumentType == 0 && destinationWarehouse > 0 && price1Average == 0)
                                {
                                    // A single warehouse or attribute entry with a positive
                                    // AvailableQuantity is enough to keep the zero average off
                                    // this line. For example, entries with quantities 0 and 3
                                    // leave the line unchanged.
                                    foreach (KeyValuePair<string, ItemStock> exists in existsItem)
                                    {
                                        if (exists.Value.AvailableQuantity > 0)
                                        {
                                            updateAveragePrice = false;
                                            break;
                                        }
                                    }
                                }
                            }

                            // For document types with StockFlow 3, only the ingoing movement
                            // writes the line's prices; other movements of such lines are left
                            // out. Lines with no known document type are written.
                            if (!(documentTypeInfo != null && documentTypeInfo.StockFlow == (int)StockFlow.transfer && stock.StockFlow != StockFlow.ingoing))
                            {
                                // When the flag is false, neither LastCostPrice nor
                                // AverageCostPrice of this line is written.
                                if (updateAveragePrice)
                                {

                                    // Both prices are rounded to 6 decimals with midpoint away
                                    // from zero, so 1.2345675 becomes 1.234568, and the line is
                                    // matched by its Guid.
                                    commandString += string.Format(@"UPDATE DocumentsBodys SET LastCostPrice = {0}, AverageCostPrice = {1} WHERE Guid = '{2}';",
                                        Math.Round(item.LastCostPrice, 6, MidpointRounding.AwayFromZero).ToString(numberFormat),
                                        Math.Round(price1Average,6, MidpointRounding.AwayFromZero).ToString(numberFormat), stock.DetailGuid);
                                }
                            }

                            // The upsert writes the same rounded last cost price as the insert
                            // value and as the duplicate-key update value, so an existing row for
                            // the same key is overwritten.
                            if (updateCostChanges)
                            {
                                //Update CostChanges
                                commandString += string.Format(@"INSERT INTO ItemCostChanges
                                                (DocumentGuid, DetailGuid, CurrentCostPrice)
                                            VALUES('{0}', '{1}', {2}) ON DUPLICATE KEY UPDATE CurrentCostPrice = {3};"
                                            , stock.DocumentGuid, stock.DetailGuid, Math.Round(item.LastCostPrice, 6, MidpointRounding.AwayFromZero).ToString(numberFormat),
                                            Math.Round(item.LastCostPrice, 6, MidpointRounding.AwayFromZero).ToString(numberFormat));

                            }
                        }

                        // Writes one ItemStock UPDATE per warehouse and attribute key. Parameter
                        // names get the running index as a suffix, so the statements in the shared
                        // batch do not clash: keys "1_" and "2_RED" use @p_itemKeyId0, and
                        // @p_itemKeyId1 with @p_attributeCode1.
                        if (existsItem != null && existsItem.Count > 0)
                        {
                            string commandItemStock = string.Empty;
                            List<DbParameter> commandParams = new List<DbParameter>();
                            int exist = 0;
                            ItemStock itemToUpdate = null;
                            foreach (KeyValuePair<string, ItemStock> exists in existsItem)
                            {
                                // The statement ends after the warehouse condition when the entry
                                // has no attribute, and otherwise adds the suffixed attribute
                                // condition whose parameter is created below.
                                commandItemStock += string.Format(@"UPDATE ItemStock 
                                                                             SET 
                                                                                 LastCostPrice = {0}, 
                                                                                 AverageCostPrice = {1}
                                                                             WHERE ItemKeyId = @p_itemKeyId{4} AND WarehouseId = {2} " + (string.IsNullOrEmpty(exists.Value.AttributeCode) ? ";" : " AND AttributeCode = @p_attributeCode{4};"), exists.Value.LastCostPrice.ToString(numberFormat), exists.Value.AverageCostPrice.ToString(numberFormat), exists.Value.WarehouseId, exists.Value.AttributeCode, exist);
                                
                                //Caso seja para atualizar o preço de compra, guarda item com última entrada de stock
                                if (lacpParams.UpdateItemPrice)
                                {
                                    // Keeps the entry with the latest LastEntrance; on equal dates
                                    // the one met first stays.
                                    if (itemToUpdate == null)
                                        itemToUpdate = exists.Value;
                                    else
                                    {
                                        if (exists.Value.LastEntrance > itemToUpdate.LastEntrance)
                                            itemToUpdate = exists.Value;
                                    }
                                }

                                // These parameters must be added in the same pass and with the
                                // same index as the statement text above, or the names in the SQL
                                // would not match.
                                commandParams.Add(_currentDb.CreateParameter("@p_itemKeyId" + exist, exists.Value.ItemKeyId));
                                if (!string.IsNullOrEmpty(exists.Value.AttributeCode))
                                    commandParams.Add(_currentDb.CreateParameter("@p_attributeCode" + exist, exists.Value.AttributeCode));
                                exist++;
                            }

                            // itemToUpdate is set only when UpdateItemPrice is on. The
                            // purchase-price SQL uses the index one past the last ItemStock
                            // statement, and its matching parameter is added even when the item
                            // has a fixed cost price and no SQL is appended.
                            if (itemToUpdate != null)
                            {
                                if(GlobalVars.GlobalDictionaryItems != null && GlobalVars.GlobalDictionaryItems.ContainsKey(lacpParams.ItemKeyId) && !GlobalVars.GlobalDictionaryItems[lacpParams.ItemKeyId].FixedCostPrice)
                                    commandItemStock += GetCommandUpdateItemPurchasePrice(itemToUpdate.ItemKeyId, itemToUpdate.AttributeCode, itemToUpdate.LastCostPrice, exist);
                                
                                commandParams.Add(_currentDb.CreateParameter("@p_itemKeyId" + exist, itemToUpdate.ItemKeyId));
                            }
                            // Line updates, cost changes, ItemStock updates and any purchase-price
                            // update go to the database in one call.
                            _currentDb.ExecuteCommand(commandString + commandItemStock, commandParams.ToArray());
                        }
                        else
                        {
                            // Without stock entries only the per-line statements are run.
                            _currentDb.ExecuteCommand(commandString);
                        }
                    }
                    else if (lacpParams.UpdateItemPrice && GlobalVars.GlobalDictionaryItems != null && GlobalVars.GlobalDictionaryItems.ContainsKey(lacpParams.ItemKeyId) && !GlobalVars.GlobalDictionaryItems[lacpParams.ItemKeyId].FixedCostPrice)
                    {
                        // Fallback when the item has no stock orders: reads the most recent line
                        // of the item in the listed invoice types, with its unit cost including
                        // extra cost. Of the shared parameters only @p_itemKeyId is referenced.
                        string commandUpdatePurchasePrice = @"SELECT
                                                       Attribs.StockAttributeCode AS AttributeCode,
                                                       DBodysEI.ExtraCost as ExtraCost,
                                                       CASE
                                                           WHEN DBodysEI.ExtraCost IS NOT NULL THEN ((DBodys.TotalNetAmount + DBodysEI.ExtraCost) / DBodys.Quantity)
                                                           ELSE (DBodys.TotalNetAmount / DBodys.Quantity)
                                                       END AS Total
                                                   FROM
                                                       documentsbodys AS DBodys
                                                           LEFT JOIN
                                                       DocumentsBodysExtraInfo AS DBodysEI ON DBodysEI.DocumentGuid = DBodys.DocumentGuid
                                                           AND DBodysEI.Guid = DBodys.Guid
                                                           LEFT JOIN
                                                       XConfigDocumentsTypes AS DocT ON DBodys.DocumentTypeId = DocT.Id
                                                           LEFT JOIN
                                                       ItemAttributeDetails AS Attribs ON DBodys.DocumentGuid = Attribs.DocumentGuid
                                                           AND DBodys.Guid = Attribs.DetailGuid
                                                   WHERE
                                                       DBodys.ItemKeyId = @p_itemKeyId AND
                                                       (DocT.InvoiceType = 'FTF' OR DocT.InvoiceType = 'FSF' OR DocT.InvoiceType = 'FRF')
                                                   ORDER BY DBodys.TaxPointDate DESC
                                                   LIMIT 1";

                        DataTable dt = _currentDb.GetDataTable(commandUpdatePurchasePrice, cmdParameters);
                        if (dt != null && dt.Rows.Count > 0)
                        {
                            DataRow dr = dt.Rows[0];
                            // The defaults stay in place unless the line has a positive extra
                            // cost, so a line without one passes an empty attribute and a zero
                            // price on.
                            string attributeCode = "";
                            decimal extra = Convert.ToDecimal(0.0);
                            decimal valueToUpdate = Convert.ToDecimal(0.0);
                            if (!dr.IsNull("ExtraCost"))
                            {
                                extra = Convert.ToDecimal( dr["ExtraCost"].ToString());
                            }
                            //só se aplica se houver extra
                            if (extra > 0) {
                                if (!dr.IsNull("AttributeCode"))
                                {
                                    attributeCode = dr["AttributeCode"].ToString();
                                }
                                if (!dr.IsNull("Total"))
                                {
                                    valueToUpdate = Convert.ToDecimal(dr["Total"].ToString());
                                }
                            }

                            // Index 0 makes the SQL refer to @p_itemKeyId0, which is the parameter
                            // built below. The command runs only if
                            // GetCommandUpdateItemPurchasePrice returns text.
                            string command_update_purchase = GetCommandUpdateItemPurchasePrice(lacpParams.ItemKeyId, attributeCode, valueToUpdate, 0);
                            if (!string.IsNullOrEmpty(command_update_purchase))
                            {
                                DbParameter[] queryCopyParams = new DbParameter[1];
                                queryCopyParams[0] = _currentDb.CreateParameter("@p_itemKeyId" + 0, lacpParams.ItemKeyId);
                                _currentDb.ExecuteCommand(command_update_purchase, queryCopyParams);

                            }

                        }

                    }
                }

                //Verifica se é um artigo e se é composto. 
                if (GlobalVars.GlobalDictionaryItems.ContainsKey(lacpParams.ItemKeyId))
                {
                    // This step runs for every item found in GlobalDictionaryItems, whether or not
                    // the movement recalculation above took place.
                    ItemBE itemBE = GlobalVars.GlobalDictionaryItems[lacpParams.ItemKeyId];

                    //Faz update ao custo original dos artigos em composição composto SÓ PARA : DocumentsBodys
                    if (itemBE.ItemType == (int)ItemType.Normal && itemBE.CompositeType == CompositeType.ProductionComposite)
                    {
                        // For each line of this item with ItemType 18, sums the costs of its child
                        // lines, each scaled by child quantity over parent quantity. Example: a
                        // parent with quantity 2 and children with quantity 4 at average 3 and
                        // quantity 2 at average 5 gets (4 / 2) × 3 + (2 / 2) × 5 = 11.
                        string commandUpdateCompositionCost = @"UPDATE Documentsbodys AS docBodys
                                                         LEFT JOIN
                                                     (SELECT 
                                                         CompBodies.Guid AS CompGuid,
                                                         CompBodies.ItemKeyId,
                                                         CompBodies.ItemType,
                                                         SubBodies.ParentGuid,
                                                         SUM((SubBodies.Quantity / CompBodies.Quantity) * SubBodies.AverageCostPrice) AS CompAverageCostPrice,
                                                         SUM((SubBodies.Quantity / CompBodies.Quantity) * SubBodies.LastCostprice) AS CompLastCostprice
                                                     FROM
                                                         Documentsbodys AS CompBodies
                                                                LEFT JOIN 
                                                         Documentsbodys AS SubBodies ON CompBodies.Guid = SubBodies.ParentGuid
                                                     WHERE
                                                         CompBodies.ItemKeyId = @p_itemKeyId AND
                                                         CompBodies.ItemType = 18 AND
                                                         SubBodies.ParentGuid <> '00000000-0000-0000-0000-000000000000'
                                                     GROUP BY CompBodies.Guid) AS compositionQuery ON docBodys.Guid = compositionQuery.CompGuid 
                                                 SET 
                                                     docBodys.AverageCostPrice = compositionQuery.CompAverageCostPrice,
                                                     docBodys.LastCostprice = compositionQuery.CompLastCostprice
                                                 WHERE
                                                     compositionQuery.ItemKeyId = @p_itemKeyId AND
                                                     compositionQuery.ItemType = 18 AND
                                                     compositionQuery.ParentGuid <> '00000000-0000-0000-0000-000000000000';";

                        // Runs after the child lines have received their recalculated prices
                        // earlier in this method.
                        _currentDb.ExecuteCommand(commandUpdateCompositionCost, cmdParameters);
                    }
                }

            }
            catch (Exception e)
            {
                // The new exception carries only the message with the item key in front, for
                // example "A001 -> message". The original exception is not attached as the inner
                // exception.
                throw new Exception($"{lacpParams.ItemKeyId } -> {e.Message}");
            }
        }

        /// <summary>
        /// Changes the running average of the current warehouse and attribute when the movement
        /// comes from an origin line that matches the second-to-last recorded snapshot.
        /// </summary>
        private void FixAverageCostPriceFromReference(Guid docReference, Dictionary<string, List<StockOperation>> movements, StockOperation stockOp,
            Dictionary<string, ItemStock> existsItem)
        {
            // Nothing happens for lines without an origin, or before any snapshot has been
            // recorded.
            if (docReference != Guid.Empty && movements.Count > 0)
            {
                // The key must be built exactly as in FillMovementsStock; warehouse 3 with no
                // attribute gives "3_".
                string whKey = stockOp.WarehouseId.ToString() + "_" + stockOp.AttributeCode;
                if (existsItem.TryGetValue(whKey, out ItemStock itemStock) && movements.TryGetValue(whKey, out List<StockOperation> movs))
                {
                    StockOperation prevOperation = null;
                    //o anterior pode estar uma posicao abaixo nao necessáriamente a "ultima posição"
                    if (movs.Count >= 2)
                    {
                        // At this point the current movement has not yet been recorded, since
                        // FillMovementsStock runs after the calculation, so the list ends with
                        // earlier movements only.
                        prevOperation = movs[movs.Count - 2];//not count -1 because ToAddMovements during this iteration already added an OperationMovement
                        if (prevOperation.DetailGuid == docReference)
                        {
                            // Example: snapshots [M1, M2, M3] with a reference equal to M2's
                            // DetailGuid choose M1. With only two snapshots and a match,
                            // prevOperation becomes null and nothing changes.
                            prevOperation = movs.Count >= 3 ? movs[movs.Count - 3] : null; // not count -2 because ToAddMovements during this iteration already added an OperationMovement
                        }
                        else
                        {
                            prevOperation = null;
                        }
                    }
                    // uma posicao abaixo da actual , em caso de relacãoo corresponder ao detalhe do documento

                    if (prevOperation != null)
                    {
                        // This writes into the shared existsItem entry, so the new average is what
                        // the cost calculation for this movement and for later movements on the
                        // same key starts from.
                        itemStock.AverageCostPrice = prevOperation.AverageCostPrice;
                    }
                }
            }
        }
        /// <summary>
        /// Appends a snapshot of the movement with the running prices of its warehouse and
        /// attribute key after the cost calculation.
        /// </summary>
        private static void FillMovementsStock(StockOperation stockOp, Dictionary<string, ItemStock> existsItem,
            Dictionary<string, List<StockOperation>> movements)
        {
            // A clone is stored so that the snapshot keeps its own copy of the movement's data
            // when the running prices are set on it.
            StockOperation operation = stockOp.Clone();
           
            string whKey = operation.WarehouseId + "_" + operation.AttributeCode;
            // The dictionary indexer needs an entry under this key, so this method may run only
            // after the cost calculation has dealt with the same movement.
            operation.LastCostPrice = existsItem[whKey].LastCostPrice;
            operation.AverageCostPrice = existsItem[whKey].AverageCostPrice;
            // The first snapshot of a key starts a new list; later ones are appended in processing
            // order, which FixAverageCostPriceFromReference relies on when it counts back from the
            // end.
            if (movements.ContainsKey(whKey))
            {
                movements[whKey].Add(operation);
            }
            else
            {
                movements.Add(whKey, new List<StockOperation>(1) { operation });
            }
        }
    }
}
