/*
 * Walks stock operations one at a time and keeps a running stock record per warehouse and
 * attribute, holding last cost price, weighted average cost price and available quantity. The
 * dictionary passed in as existsItem and the list of inventory bodies are changed by every call,
 * so each call continues from the state the earlier calls left, and results depend on the order of
 * the calls. An inventory body resets the running quantity and average, and inventory bodies
 * already used are removed from the shared list. The rest of the code builds SQL that stores
 * purchase prices, rebuilds a composed item's costs from its components, and passes background
 * worker progress and completion on to this provider's events.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Text;
using RalnoRa.Utils;
using RalnoRa.Entities;
using RalnoRa.Framework;
using System.Linq;

namespace RalnoRa.Data
{
    public partial class ItemStockProvider
    {
        /// <summary> 
        ///  Calculates the last and average cost price of the item stock for a stock operation. Updates itemStock
        /// </summary>
        private ItemStock CalculateLastAndAverageItemCostPrice(Dictionary<string, ItemStock> existsItem, StockOperation stockOp, RebuildLastAndAverageCostPriceParams lacpParams, List<StockOperation> allInventoryBodys, XConfigDocumentsTypesBE docType, decimal totalNetAmount, decimal discount, int originWarehouse, int destinationWarehouse, out decimal averageCostPriceDBody)
        {
            // This fresh instance is kept only when the key is absent; otherwise it is replaced by
            // the cached entry, so every change below goes into the shared dictionary.
            ItemStock itemStock = new ItemStock();
            averageCostPriceDBody = 0;

            // The key joins warehouse and attribute, so warehouse 3 with attribute "A1" gives
            // "3_A1"; transfers build the origin key the same way.
            string currKey = stockOp.WarehouseId + "_" + stockOp.AttributeCode;
            if (existsItem.TryGetValue(currKey, out ItemStock stock))
            {
                // The cached object is changed in place, so the next call for the same key sees
                // this call's prices and quantity.
                itemStock = stock;

                // Update stock Last/Average cost price
                SetLastAndAverageCostPrice(existsItem, stockOp, lacpParams, originWarehouse, destinationWarehouse, itemStock, false);
            }
            else
            {
                itemStock.ItemKeyId = stockOp.ItemKeyId;
                itemStock.WarehouseId = stockOp.WarehouseId;
                itemStock.AttributeCode = stockOp.AttributeCode;

                // Update stock Last/Average cost price, if there Stock doesn't exists in the previously loaded data
                SetLastAndAverageCostPrice(existsItem, stockOp, lacpParams, originWarehouse, destinationWarehouse, itemStock, true);
                // Only a new entry takes its starting quantity from lacpParams.CurrentQuantity; an
                // existing entry keeps the quantity it has built up.
                itemStock.AvailableQuantity = lacpParams.CurrentQuantity;

                // To use in the next loop calls, just add
                existsItem.Add(currKey, itemStock);
            }

            // Check if exists inventories before this operation and, in that case, start to validate from the last valid inventory
            StockOperation inventoryTest = allInventoryBodys.FirstOrDefault(x => x.DetailGuid == stockOp.DetailGuid);
            // A match means the operation itself is an inventory body. Its counted values replace
            // the running state, and the flow-based quantity change further down is not applied.
            if (inventoryTest != null)
            {
                if (inventoryTest.Quantity > 0)
                {
                    // The inventory row's LastCostPrice is divided by its quantity to get a unit
                    // average, so 500 over 20 units gives 25. The check on Quantity above keeps
                    // the division away from zero.
                    itemStock.AverageCostPrice = inventoryTest.LastCostPrice / inventoryTest.Quantity;
                    averageCostPriceDBody = itemStock.AverageCostPrice;

                    // To solve some inventory off trajectory...
                    if (itemStock.LastCostPrice <= 0 && totalNetAmount >= 0)
                    {
                        // Used only when no last cost is known yet, so an existing positive last
                        // cost is kept.
                        itemStock.LastCostPrice = totalNetAmount;
                        itemStock.LastEntrance = stockOp.OperationDate;
                    }
                }
                else
                {
                    itemStock.AverageCostPrice = 0;
                }

                // The counted quantity replaces the running quantity rather than being added to
                // it.
                itemStock.AvailableQuantity = inventoryTest.Quantity;

                // Remove previous stock operations in the list to reduce the loop
                List<StockOperation> previousInventories = allInventoryBodys.FindAll(x =>
                        x.OperationDate <= inventoryTest.OperationDate &&
                        x.WarehouseId == inventoryTest.WarehouseId &&
                        x.AttributeCode == inventoryTest.AttributeCode);

                // Drops this inventory body and every earlier one for the same warehouse and
                // attribute from the shared list, so later calls cannot find them again.
                RemovePreviousInventories(allInventoryBodys, previousInventories);
            }
            else
            {
                // Get the previous and last inventory valid to finish calculus from inventory
                List<StockOperation> previousInventories = allInventoryBodys.FindAll(x =>
                        x.OperationDate <= stockOp.OperationDate &&
                        x.WarehouseId == stockOp.WarehouseId &&
                        x.AttributeCode == stockOp.AttributeCode);

                // FindAll returns an empty list rather than null, so the Count test is what
                // decides whether an earlier inventory exists.
                if (previousInventories != null && previousInventories.Count > 0)
                {
                    DateTime maxTime = previousInventories.Max(x => x.OperationDate);
                    // Picks the latest inventory on or before the operation date. If several share
                    // that date, the first one in list order wins.
                    inventoryTest = previousInventories.FirstOrDefault(x => x.OperationDate == maxTime);

                    if (inventoryTest != null)
                    {
                        if (inventoryTest.Quantity > 0)
                        {
                            // The output average is not set here; it is taken at the end of this
                            // branch, after the operation's own effect is applied.
                            itemStock.AverageCostPrice = inventoryTest.LastCostPrice / inventoryTest.Quantity;

                            // To solve some inventory off trajectory...
                            if (itemStock.LastCostPrice <= 0 && totalNetAmount >= 0)
                            {
                                itemStock.LastCostPrice = totalNetAmount;
                                itemStock.LastEntrance = stockOp.OperationDate;
                            }
                        }
                        else
                        {
                            itemStock.AverageCostPrice = 0;
                        }

                        // The quantity is reset to the counted value, and the operation's own
                        // quantity is then added or taken away further down.
                        itemStock.AvailableQuantity = inventoryTest.Quantity;

                        // Remove previous stock operations in the list to reduce the loop
                        RemovePreviousInventories(allInventoryBodys, previousInventories);
                    }
                }

                // A negative net amount skips all pricing and clears both prices further down.
                if (totalNetAmount >= 0)
                {
                    if (docType != null)
                    {
                        bool canCalculateAverageCostPrice = true;
                        #region Buys
                        // A purchase document sets the last cost only for an incoming line whose
                        // discount is not 100.
                        if (docType.DocumentType == 1)// Tipo de Documento de Compra?
                        {
                            if (stockOp.StockFlow == StockFlow.ingoing && discount != 100)
                            {
                                itemStock.LastCostPrice = totalNetAmount;
                                itemStock.LastEntrance = stockOp.OperationDate;
                            }
                        }
                        #endregion Buys
                        #region Stock Start
                        else if (docType.DocumentType == 3) // Tipo de Documento stock inicial, para corrigir situações em que só estão lá documentos de saída
                        {
                            // Quando diz respeito a stock inicial, como é respectivo ao primeiro lançamento do producto, não admite devoluções.
                            if ((stockOp.StockFlow == StockFlow.ingoing || stockOp.StockFlow == StockFlow.inventory) && totalNetAmount > 0 && itemStock.LastCostPrice == 0)
                            {
                                // Only the first cost is taken: an initial-stock line sets the
                                // last cost only while it is still zero and the amount is
                                // positive.
                                itemStock.LastCostPrice = totalNetAmount;
                                itemStock.LastEntrance = stockOp.OperationDate;
                            }
                        }
                        #endregion Stock Start
                        #region Stock Transference
                        else if (stockOp.StockFlow == StockFlow.ingoing && destinationWarehouse > 0)
                        {
                            // For an incoming transfer the origin warehouse's entry gives the last
                            // cost. If that entry is missing, the general average calculation
                            // below runs instead.
                            string key = originWarehouse + "_" + stockOp.AttributeCode;
                            if (existsItem.TryGetValue(key, out ItemStock itemStockOrigin))
                            {
                                itemStock.LastCostPrice = itemStockOrigin.LastCostPrice;

                                // To fix some cases wich source warehouse is wrong some times. Not sure about this case. Better use stock origin cost
                                if (itemStock.AvailableQuantity + stockOp.Quantity < 0)
                                {
                                    itemStock.AverageCostPrice = 0;
                                }
                                else if (itemStock.AvailableQuantity < 0 && itemStock.AvailableQuantity + stockOp.Quantity > 0)
                                {
                                    itemStock.AverageCostPrice = itemStock.LastCostPrice;
                                }
                                else if (itemStock.AvailableQuantity + stockOp.Quantity > 0)
                                {
                                    // Document type 0 weights the incoming quantity by
                                    // LastCostPrice; any other type weights it by totalNetAmount.
                                    if (docType.DocumentType == 0)
                                    {
                                        itemStock.AverageCostPrice =
                                            ((itemStock.AvailableQuantity * itemStock.AverageCostPrice) +
                                            (itemStock.LastCostPrice * stockOp.Quantity)) /
                                            (itemStock.AvailableQuantity + stockOp.Quantity);
                                    }
                                    else
                                    {
                                        itemStock.AverageCostPrice =
                                            ((itemStock.AvailableQuantity * itemStock.AverageCostPrice) +
                                            (totalNetAmount * stockOp.Quantity)) /
                                            (itemStock.AvailableQuantity + stockOp.Quantity);
                                    }
                                }
                                // Marks the average as already computed, so the general block
                                // below does not compute it a second time.
                                canCalculateAverageCostPrice = false;
                            }
                        }
                        #endregion Stock Transference

                        if (stockOp.StockFlow == StockFlow.ingoing & canCalculateAverageCostPrice)
                        {
                            #region Calculate Average Cost Price

                            // Same three cases as for transfers. For example, 10 units at average
                            // 5 plus 10 incoming at 8 gives (50 + 80) / 20 = 6.5.
                            if (itemStock.AvailableQuantity + stockOp.Quantity < 0)
                            {
                                itemStock.AverageCostPrice = 0;
                            }
                            else if (itemStock.AvailableQuantity < 0 && itemStock.AvailableQuantity + stockOp.Quantity > 0)
                            {
                                itemStock.AverageCostPrice = itemStock.LastCostPrice;
                            }
                            else if (itemStock.AvailableQuantity + stockOp.Quantity > 0)
                            {
                                if (docType.DocumentType == 0)
                                {
                                    itemStock.AverageCostPrice =
                                        ((itemStock.AvailableQuantity * itemStock.AverageCostPrice) +
                                        (itemStock.LastCostPrice * stockOp.Quantity)) /
                                        (itemStock.AvailableQuantity + stockOp.Quantity);
                                }
                                else
                                {
                                    itemStock.AverageCostPrice =
                                        ((itemStock.AvailableQuantity * itemStock.AverageCostPrice) +
                                        (totalNetAmount * stockOp.Quantity)) /
                                        (itemStock.AvailableQuantity + stockOp.Quantity);
                                }
                            }

                            #endregion Calculate Average Cost Price
                        }
                    }
                }
                else
                {
                    // A negative net amount clears both prices and does not depend on the document
                    // type.
                    itemStock.LastCostPrice = 0;
                    itemStock.AverageCostPrice = 0;
                }
                // The output value is taken before the quantity changes below, so an outgoing line
                // reports the average it left at, unless stock goes negative.
                averageCostPriceDBody = itemStock.AverageCostPrice;

                if (stockOp.StockFlow == StockFlow.ingoing)
                {
                    // Only ingoing and outgoing flows change the quantity; any other flow leaves
                    // it as it is.
                    itemStock.AvailableQuantity += stockOp.Quantity;
                }
                else if (stockOp.StockFlow == StockFlow.outgoing)
                {
                    itemStock.AvailableQuantity -= stockOp.Quantity;

                    // Selling everything clears the average: with 5 units and 5 going out, stock
                    // is 0, the stored average becomes 0, and the output value keeps the earlier
                    // average.
                    if (itemStock.AvailableQuantity <= 0)
                    {
                        itemStock.AverageCostPrice = 0;
                    }

                    if (itemStock.AvailableQuantity < 0)
                    {
                        // Negative stock also clears the output value, so the document body gets a
                        // zero average.
                        averageCostPriceDBody = 0;
                    }
                }
            }

            return itemStock;
        }

        /// <summary>
        /// Update LastCostPrice and AverageCostPrice of ItemStock
        /// </summary>
        private static void SetLastAndAverageCostPrice(Dictionary<string, ItemStock> existsItem, StockOperation stockOp, RebuildLastAndAverageCostPriceParams lacpParams, int originWarehouse, int destinationWarehouse, ItemStock itemStock, bool isNew)
        {
            // A transfer takes both prices from the origin warehouse's entry. If that entry is
            // missing, it takes them from the last entry in the dictionary's enumeration. Any
            // other operation changes prices only for a new entry, which is seeded from
            // lacpParams.
            if (destinationWarehouse > 0 && existsItem != null && existsItem.Count > 0)
            {
                string key = originWarehouse + "_" + stockOp.AttributeCode;
                if (existsItem.TryGetValue(key, out ItemStock stock))
                {
                    itemStock.LastCostPrice = stock.LastCostPrice;
                    itemStock.AverageCostPrice = stock.AverageCostPrice;
                    return;
                }
                else
                {
                    // Last() walks the whole dictionary on each of these two calls.
                    itemStock.LastCostPrice = existsItem.Last().Value.LastCostPrice;
                    itemStock.AverageCostPrice = existsItem.Last().Value.AverageCostPrice;
                    return;
                }
            }
            else
            {
                // An existing entry outside a transfer keeps its running prices, because they
                // already carry the earlier operations.
                if (isNew)
                {
                    itemStock.LastCostPrice = lacpParams.LastCostPrice;
                    itemStock.AverageCostPrice = lacpParams.AverageCostPrice;
                }
                return;
            }
        }

        private void RemovePreviousInventories(List<StockOperation> allInventoryBodys, List<StockOperation> previousInventories)
        {
            // Null lists are ignored. previousInventories comes from FindAll, which is a separate
            // list, so removing from allInventoryBodys while looping over it is allowed.
            if (allInventoryBodys == null || previousInventories == null)
                return;

            if (previousInventories != null && previousInventories.Count > 0)
            {
                foreach (StockOperation stt in previousInventories)
                {
                    // Remove previous stock operations in the list to reduce the loop
                    int index = allInventoryBodys.FindIndex(x => x.DetailGuid == stt.DetailGuid);
                    // Matches by DetailGuid and removes only the first match for each item; an
                    // item already removed gives index -1 and is skipped.
                    if (index > -1)
                    {
                        allInventoryBodys.RemoveAt(index);
                    }
                }
            }
        }

        /// <summary>
        /// Actualiza los precios de compra del articulo en el sistema
        /// </summary>
        /// <returns>string con el comando a ejecutar</returns>
        private string GetCommandUpdateItemPurchasePrice(string itemKeyId, string attributeCode, decimal purchaseNetPrice, int count)
        {
            // A fixed "." decimal separator keeps the numbers valid as SQL literals whatever the
            // current culture, so 12,5 is written as 12.5.
            NumberFormatInfo currentNumberFormatInfo = new NumberFormatInfo();
            currentNumberFormatInfo.NumberDecimalSeparator = ".";

            string stringSql = "";

            bool updateItem = true;
            decimal purchaseNetPriceAux = purchaseNetPrice;
            decimal purchaseTaxIncludePriceAux = 0;

            ItemBE itemObj = null;

            // Items not in the global cache produce an empty string, and nothing in the cache is
            // changed.
            if (GlobalVars.GlobalDictionaryItems.ContainsKey(itemKeyId))
            {
                itemObj = GlobalVars.GlobalDictionaryItems[itemKeyId];
                // The tax-included price comes from the net price and the item's Tax1, and both go
                // into the statement.
                purchaseTaxIncludePriceAux = Calculate.CalculateTaxIncludedPrice(purchaseNetPriceAux, itemObj.Tax1);

                if (!string.IsNullOrEmpty(attributeCode))
                {
                    if (itemObj.AttributeInfo != null && itemObj.AttributeInfo.AttributePriceInfo != null && itemObj.AttributeInfo.AttributePriceInfo.HasPrices)
                    {
                        // An attribute price is updated only when the item has an attribute price
                        // table with prices and an entry for this attribute code; otherwise the
                        // item-level price is used.
                        ItemAttributePrices itemAttirbutePrice = itemObj.AttributeInfo.AttributePriceInfo.GetItemAttributePrice(ItemAttributeElement.FromKey(attributeCode));
                        if (itemAttirbutePrice != null)
                        {
                            // The cached attribute price object is updated along with the SQL, so
                            // the in-memory data matches what the statement will write.
                            itemAttirbutePrice.PurchasePrice = new Entities.CommonStructures.Price { NetPrice =  purchaseNetPriceAux, TaxIncludedPrice = purchaseTaxIncludePriceAux };
                            stringSql += string.Format(@"UPDATE ItemAttributePrices 
                                                                                 SET PurchaseNetPrice = {0}, PurchaseTaxIncludedPrice = {1}
                                                                                 WHERE ItemAttributeCode = '{2}' AND ItemKeyId = @p_itemKeyId{3};",
                                                                                purchaseNetPriceAux.ToString(currentNumberFormatInfo), purchaseTaxIncludePriceAux.ToString(currentNumberFormatInfo), EscapeSqlLiteral(attributeCode), count);
                            // Once the attribute row is written, the item's own purchase prices
                            // are left alone.
                            updateItem = false;
                        }
                    }
                }

                if (updateItem)
                {
                    itemObj.PurchaseNetPrice = purchaseNetPriceAux;
                    itemObj.PurchasePrice = purchaseTaxIncludePriceAux;
                    // The parameter name takes count as a suffix, so count 2 gives @p_itemKeyId2
                    // and several statements in one batch can each point to their own item. The
                    // parameter itself is not created here.
                    stringSql += string.Format(@"UPDATE ITEMS 
                                                                         SET PurchaseNetPrice = {0}, PurchasePrice = {1}
                                                                         WHERE KeyId = @p_itemKeyId{2};",
                                                                        purchaseNetPriceAux.ToString(currentNumberFormatInfo), purchaseTaxIncludePriceAux.ToString(currentNumberFormatInfo), count);
                }
            }

            return stringSql;
        }

        /// <summary>
        /// Escapes a value to be placed inside a quoted SQL literal
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            // Doubles backslashes and single quotes, so a'b becomes a''b. A null value returns
            // null.
            return value?.Replace("\\", "\\\\").Replace("'", "''");
        }

        /// <summary>
        /// Rebuild LastAndAverageCostPrice By Composition, via one item key id
        /// </summary>
        private void RebuildLastAndAverageCostPriceByComposition(RebuildLastAndAverageCostPriceParams param)
        {
            // The indexer throws if the item has no entry in the global composition cache.
            var dict = GlobalVars.GlobalDictionaryItemCompositions[param.ItemKeyId];

            // Holds, for each component key (ignoring case), its latest average and last cost each
            // multiplied by its composition quantity.
            Dictionary<string, Tuple<decimal, decimal>> dicTotalCompositions = new Dictionary<string, Tuple<decimal, decimal>>(StringComparer.InvariantCultureIgnoreCase);

            StringBuilder sb = new StringBuilder();
            string cmdUpdate = "Update documentsbodys set AverageCostPrice={0}, LastCostPrice={1} where guid='{2}';";

            // Returns body rows of both the composed item and its components, ordered by
            // TaxPointDate, so each row of the composed item is priced from the component rows
            // that come before it.
            string cmd = @"SELECT 
                            db.ItemKeyId, db.guid, db.AverageCostPrice, db.LastCostPrice, ic.quantity
                        FROM
                            documentsbodys AS db
                                INNER JOIN
                            xconfigdocumentstypes AS xcdt ON db.documentTypeId = xcdt.Id
                                INNER JOIN
                            itemscomposition AS ic ON (db.ItemKeyId = ic.ItemKeyId
                                OR db.ItemKeyId = ic.CompositionKeyId)
                        WHERE
                            ic.ItemKeyId = @itemKeyId
                                AND xcdt.stockFlow IN (1, 2, 5)
                                AND xcdt.CashierFlow <> 0
                        ORDER BY db.TaxPointDate ASC;";

            var dataTable = _currentDb.GetDataTable(cmd, _currentDb.CreateParameter("@itemKeyId", param.ItemKeyId));

            NumberFormatInfo nfi = new NumberFormatInfo();
            nfi.NumberDecimalSeparator = ".";

            for (int i = 0; i < dataTable.Rows.Count; i++)
            {
                var dr = dataTable.Rows[i];
                string itemKeyId = dr.Field<string>("ItemKeyId");
                decimal quantity = dr.Field<decimal>("quantity");
                decimal averageCostPrice = dr.Field<decimal>("AverageCostPrice");
                decimal lastCostPrice = dr.Field<decimal>("LastCostPrice");

                // A row of the composed item sums the current component totals. For example,
                // component A at average 2 with quantity 3 gives 6 and B at 4 with quantity 1
                // gives 4, so the composed average is 10. With no component row seen yet, both
                // sums are 0.
                if(string.Equals(itemKeyId, param.ItemKeyId, StringComparison.InvariantCultureIgnoreCase))
                {
                    // update the original item
                    averageCostPrice = dicTotalCompositions.Values.Sum(x => x.Item1);
                    lastCostPrice = dicTotalCompositions.Values.Sum(x => x.Item2);

                    // Numbers are written with the "." separator and the guid is escaped before it
                    // goes inside quotes.
                    sb.AppendFormat(cmdUpdate, averageCostPrice.ToString(nfi), lastCostPrice.ToString(nfi), EscapeSqlLiteral(dr.Field<string>("guid")));
                }
                else
                {
                    if(!dicTotalCompositions.ContainsKey(itemKeyId))
                    {
                        dicTotalCompositions.Add(itemKeyId, new Tuple<decimal, decimal>(0m, 0m));
                    }
                    // Each new component row replaces that component's earlier total instead of
                    // adding to it, so only its latest row counts.
                    dicTotalCompositions[itemKeyId] = new Tuple<decimal, decimal>(averageCostPrice * quantity, lastCostPrice * quantity);
                }
            }

            // All updates run as one batch, and only if at least one row of the composed item was
            // found.
            if(sb.Length > 0)
            {
                _currentDb.ExecuteCommand(sb.ToString());
            }
        }

        #region BackGround Worker Events

        private void MultiBackgrounds_BackgroundActionCompleted(object sender, BackgroundActionCompletedArgs e)
        {
            if (ItemStockProgress != null)
            {
                // Passes each finished background action on as progress, using its index against
                // the total number of actions.
                ItemStockProgress.Invoke(this, new ProgressInfoEvent{ CurrentValue = e.CurrentActionIndex, MaxValue = e.ActionCount });
            }
        }

        private void MultiBackgrounds_AllActionsCompleted(object sender, MultiBackgroundActionsErrorsEventArgs e)
        {
            if (RebuildLastAndAverageCostPriceCompleted != null)
            {
                // The completion arguments, including any errors collected, are passed on
                // unchanged.
                RebuildLastAndAverageCostPriceCompleted.Invoke(this, e);
            }
        }

        #endregion BackGround Worker Events
    }



}
