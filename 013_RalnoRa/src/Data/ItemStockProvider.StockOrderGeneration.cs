/*
 * Turns document lines into lists of StockOperation records, then rebuilds stored stock totals
 * from the itemstockorders table. GenerateStockOrders walks a list of DocumentBodyBE lines and
 * calls the DocumentBodyBE overload of GenerateStockOrder for each one. For a line that is a
 * conversion of an earlier line, it also builds a deleting set of orders for that origin line and
 * may move them onto the converting line. Both GenerateStockOrder overloads recurse into item
 * compositions from the GlobalVars dictionaries and into attached components, passing along a
 * shared processedItems set and a growing recursiveDepth. UpdateItemStockFromStockOrders
 * aggregates the orders with SQL into ItemStock and Items, handing over to a separate statement
 * set on SQLite.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;
using RalnoRa.Framework;
using System.Configuration.Provider;

namespace RalnoRa.Data
{
    public partial class ItemStockProvider
    {
        /// <summary>
        /// Builds the stock operations for one DocumentDetail line. Movement flows (outgoing,
        /// ingoing, transfer) give one operation for the origin warehouse, plus a second one when a
        /// different destination warehouse is set. An inventory line gives at most one adjusting
        /// operation. Compositions are appended next, then components for sales lines. The detail
        /// itself is changed along the way: CurrentStock may be loaded, and a destination leg
        /// overwrites the detail's cost prices.
        /// </summary>
        internal List<StockOperation> GenerateStockOrder(Guid CurrentTransactionGuid, DocumentDetail detail, bool delete, XConfigDocumentsTypesBE docType, bool isUndoOperation, HashSet<string> processedItems, DateTime originTaxPointDate, int recursiveDepth = 0)
        {
            List<StockOperation> orders = new List<StockOperation>();

            // Only lines with an item key and a non-Menu item are processed; anything else returns
            // the empty list. A non-empty ItemKeyId requires detail.Item to be set, because it is
            // read here.
            if (!string.IsNullOrEmpty(detail.ItemKeyId) && detail.Item.ItemType != (int)ItemType.Menu)
            {
                // A line with any other flow, such as none, produces no own operation here but
                // still reaches the composition and component steps below.
                if (detail.StockFlow == StockFlow.outgoing || detail.StockFlow == StockFlow.ingoing || detail.StockFlow == StockFlow.transfer)
                {
                    StockOperation so = new StockOperation();

                    // The origin side of a transfer is recorded as an outgoing movement. The
                    // destination leg further down derives its direction from this same temporary
                    // value.
                    StockFlow temporaryStockFlow = detail.StockFlow;
                    if (temporaryStockFlow == StockFlow.transfer)
                    {
                        temporaryStockFlow = StockFlow.outgoing; // stock saida origem
                    }

                    so.ItemKeyId = detail.ItemKeyId;
                    so.WarehouseId = detail.OriginWarehouse;

                    if (detail.HasAttributes())
                    {
                        //Get Item Key Attribs list
                        List<ItemAttribute> itemAttribs = detail.Item.AttributeInfo.GetStockAttributes();
                        // The stock key is built only from the item's stock-relevant attributes.
                        // It is copied to the destination leg through Attribs further down.
                        so.AttributeCode = detail.AttributesInfo.GetStockKey(itemAttribs);
                    }

                    // EntityType is 1 only for sales documents; every other document type gets 0.
                    if (docType.DocumentType == (int)EDocumentType.Sales)
                    {
                        so.EntityType = 1; // cliente
                    }
                    else
                    {
                        so.EntityType = 0; // fornecedor
                    }

                    so.StockFlow = temporaryStockFlow;

                    // Deleting swaps in and out so that the operation reverses the original
                    // movement. A transfer line, already turned outgoing, therefore becomes
                    // ingoing at the origin. Costs are taken from the values stored on the line.
                    if (delete)
                    {
                        // inverter se delete // 
                        if (temporaryStockFlow == StockFlow.ingoing)
                        {
                            so.StockFlow = StockFlow.outgoing;
                        }
                        else if (temporaryStockFlow == StockFlow.outgoing)
                        {
                            so.StockFlow = StockFlow.ingoing;
                        }

                        so.LastCostPrice = detail.LastCostPrice;
                        so.AverageCostPrice = detail.AverageCostPrice;
                    }
                    else
                    {
                        // Stock documents other than inventory value an entry at the line's last
                        // cost. An exit is valued at the current stock's average cost when
                        // CurrentStock is loaded, and falls back to the line's last cost
                        // otherwise.
                        if (docType.DocumentType == (int)EDocumentType.Stock && (docType.StockFlow != (int)StockFlow.inventory))
                        {
                            if (temporaryStockFlow == StockFlow.ingoing)
                            {
                                so.LastCostPrice = detail.LastCostPrice;
                            }
                            else if (detail.CurrentStock == null)
                            {
                                so.LastCostPrice = detail.LastCostPrice;
                            }
                            else
                            {
                                so.LastCostPrice = detail.CurrentStock.AverageCostPrice;
                            }
                            
                            so.AverageCostPrice = detail.AverageCostPrice;
                        }
                        else if (docType.DocumentType == (int)EDocumentType.Sales)
                        {
                            // For sales, the last cost is the net amount per unit. For example, a
                            // TotalNetAmount of 50 over a Quantity of 4 gives 12.5. A zero
                            // quantity uses NetPrice instead, which avoids a division by zero.
                            if (detail.Quantity != 0)
                            {
                                so.LastCostPrice = detail.TotalNetAmount / detail.Quantity;
                            }
                            else
                            {
                                so.LastCostPrice = detail.Price.NetPrice;
                            }

                            so.AverageCostPrice = detail.AverageCostPrice;
                        }
                        else
                        {
                            so.LastCostPrice = detail.LastCostPrice;
                            so.AverageCostPrice = detail.AverageCostPrice;
                        }
                    }

                    // A negative quantity flips the direction again, and the quantity is then
                    // stored as its absolute value. For example, ingoing with -3 becomes outgoing
                    // with 3. When a delete and a negative quantity are combined, the two flips
                    // cancel out.
                    if (detail.Quantity < 0)
                    {
                        if (so.StockFlow == StockFlow.ingoing)
                        {
                            so.StockFlow = StockFlow.outgoing;
                        }
                        else if (so.StockFlow == StockFlow.outgoing)
                        {
                            so.StockFlow = StockFlow.ingoing;
                        }
                    }

                    // Behaviour comes from the line here, not from the document type as in the
                    // DocumentBodyBE overload.
                    so.StockBehaviour = detail.StockBehavior;
                    so.Quantity = Math.Abs(detail.Quantity);
                    so.OperationDate = detail.TaxPointDate;

                    so.DetailGuid = detail.Guid;
                    // Undo operations keep the line's own document guid; all others are tagged
                    // with the current transaction guid.
                    if (isUndoOperation)
                    {
                        so.DocumentGuid = detail.DocumentGuid;
                    }
                    else
                    {
                        so.DocumentGuid = CurrentTransactionGuid;
                    }


                    so.IsUndoOperation = isUndoOperation;

                    // DateTime.MinValue means no origin date was given, so the line's own tax
                    // point date is used. GenerateStockOrders passes a real date only for
                    // converted origin lines.
                    if (originTaxPointDate == DateTime.MinValue)
                    {
                        so.OriginalOperationDate = detail.TaxPointDate;
                    }
                    else
                    {
                        so.OriginalOperationDate = originTaxPointDate;
                    }

                    orders.Add(so);

                    // The attribute code is kept before so is replaced by the destination
                    // operation.
                    string Attribs = so.AttributeCode;

                    // A destination leg is added only when a destination warehouse is set (above
                    // 0) and differs from the origin.
                    if (detail.DestinationWarehouse > 0 && detail.DestinationWarehouse != detail.OriginWarehouse)
                    {
                        //stock saida origem
                        //stock entrada destino

                        //calular custo da transferencia
                        ItemStock itemStockDestination = Get(detail.ItemKeyId, detail.DestinationWarehouse, detail.TaxPointDate, detail.ItemAttributes, detail.DocumentGuid);
                        // The destination warehouse's stock is read for costing; a zero last cost
                        // there falls back to the line's last cost.
                        decimal lastCost = itemStockDestination.LastCostPrice;
                        if (lastCost == 0)
                            lastCost = detail.LastCostPrice; // usa preço saida origem

                        decimal newAverageCost = default(decimal);

                        // Weighted average at the destination. For example, 10 units at 5.00 plus
                        // 4 incoming with a TotalNetAmount of 28 gives (50 + 28) / 14 ≈ 5.571.
                        // When the resulting quantity is 0 or less, the average stays 0.
                        if (itemStockDestination.AvailableQuantity + detail.Quantity > 0)
                        {
                            newAverageCost = (itemStockDestination.AverageCostPrice * itemStockDestination.AvailableQuantity + detail.TotalNetAmount)
                                / (itemStockDestination.AvailableQuantity + detail.Quantity);
                        }
                        so = new StockOperation();

                        so.ItemKeyId = detail.ItemKeyId;
                        so.WarehouseId = detail.DestinationWarehouse;
                        so.AttributeCode = Attribs;

                        so.DetailGuid = detail.Guid;
                        // The destination leg always uses the line's DocumentGuid, whereas the
                        // origin leg may carry CurrentTransactionGuid.
                        so.DocumentGuid = detail.DocumentGuid;

                        so.IsTransfer = true;

                        // When not deleting, the destination takes the opposite of the origin
                        // flow. When deleting, it takes temporaryStockFlow itself, which is again
                        // the opposite of the inverted origin leg. The negative-quantity flip is
                        // not applied to this leg.
                        if (delete)
                        {
                            so.StockFlow = temporaryStockFlow;
                        }
                        else if (temporaryStockFlow == StockFlow.ingoing)
                        {
                            so.StockFlow = StockFlow.outgoing;
                        }
                        else if (temporaryStockFlow == StockFlow.outgoing)
                        {
                            so.StockFlow = StockFlow.ingoing;
                        }

                        // On sales and purchase documents, a service item with Available behaviour
                        // is booked as Consignment at the destination.
                        if (docType.DocumentType == (int)EDocumentType.Sales || docType.DocumentType == (int)EDocumentType.Purchase)
                        {
                            if (detail.Item.ItemType == (int)ItemType.Service && (detail.StockBehavior == StockBehaviour.Available))
                                so.StockBehaviour = StockBehaviour.Consignment;
                            else
                                so.StockBehaviour = detail.StockBehavior;
                        }
                        else
                            so.StockBehaviour = detail.StockBehavior;

                       so.Quantity = Math.Abs(detail.Quantity);
                        so.OperationDate = detail.TaxPointDate;

                        so.LastCostPrice = lastCost;
                        so.AverageCostPrice = newAverageCost;
                        so.IsUndoOperation = isUndoOperation;

                        // The computed destination costs are written back onto the detail, so
                        // later readers of this detail see destination values.
                        detail.AverageCostPrice = so.AverageCostPrice;
                        detail.LastCostPrice = so.LastCostPrice;

                        orders.Add(so);
                    }
                }

                else if (detail.StockFlow == StockFlow.inventory)
                {
                    // Inventory lines load current stock for the origin warehouse and attributes
                    // only when it is not already attached.
                    if (detail.CurrentStock == null)
                        detail.CurrentStock = Get(detail.ItemKeyId, detail.OriginWarehouse, detail.TaxPointDate, detail.ItemAttributes, detail.DocumentGuid);

                        // An adjustment is emitted only when the counted quantity differs from
                        // stock, the counted price differs from the current average cost, or the
                        // line carries serial numbers or batches.
                        if (detail.CurrentStock.AvailableQuantity != detail.Quantity
                        || (detail.Price.NetPrice != detail.CurrentStock.AverageCostPrice)
                        || ((detail.ListItemSerialNumber != null && detail.ListItemSerialNumber.Count > 0) ||
                        (detail.Batches != null && detail.Batches.Count > 0))
                        )
                    {
                        StockOperation so = new StockOperation();

                        so.StockBehaviour = StockBehaviour.Available;
                        so.ItemKeyId = detail.ItemKeyId;
                        
                        if (detail.HasAttributes())
                        {
                            //Get Item Key Attribs list
                            List<ItemAttribute> itemAttribs = detail.Item.AttributeInfo.GetStockAttributes();
                            so.AttributeCode = detail.AttributesInfo.GetStockKey(itemAttribs);
                        }

                        so.WarehouseId = detail.OriginWarehouse;

                        so.OperationDate = detail.TaxPointDate;

                        so.DetailGuid = detail.Guid;
                        so.DocumentGuid = CurrentTransactionGuid;

                        // The counted net price becomes the new average cost. The last cost is
                        // taken from current stock and falls back to that average when it is zero.
                        so.AverageCostPrice = detail.Price.NetPrice;
                        so.LastCostPrice = detail.CurrentStock.LastCostPrice;
                        if (so.LastCostPrice == 0)
                            so.LastCostPrice = so.AverageCostPrice; 

                        // The difference decides the direction. For example, stock 7 counted 10
                        // gives ingoing 3, stock 12 counted 10 gives outgoing 2, and equal values
                        // give ingoing 0.
                        if (detail.CurrentStock.AvailableQuantity <= detail.Quantity)
                        {
                            so.StockFlow = StockFlow.ingoing;
                            so.Quantity = detail.Quantity - detail.CurrentStock.AvailableQuantity;
                        }
                        else
                        {
                            so.StockFlow = StockFlow.outgoing;
                            so.Quantity = detail.CurrentStock.AvailableQuantity - detail.Quantity;
                        }

                        so.IsUndoOperation = isUndoOperation;

                        // A zero-quantity adjustment is flagged with ForceSaveZero when only the
                        // price changed, so the cost change is still recorded.
                        if (so.Quantity == 0 && detail.Price.NetPrice != detail.CurrentStock.AverageCostPrice)
                        {
                            so.ForceSaveZero = true;
                        }

                        orders.Add(so);
                    }
                }

                //generate order composition stock
                GenerateItemCompositionStockOrder(CurrentTransactionGuid, detail, delete, docType, isUndoOperation, processedItems, recursiveDepth, orders);

                // components
                if (detail.GetType() == typeof(SalesDocumentDetail))
                {
                    // The exact-type check means that only SalesDocumentDetail instances, and not
                    // subclasses, have their components expanded.
                    SalesDocumentDetail sdd = (SalesDocumentDetail)detail;
                    if (sdd.Components != null && sdd.Components.Count > 0)
                    {
                        foreach (var component in sdd.Components)
                        {
                            // Each component takes the parent's tax point date before recursing,
                            // so its operations are dated with the parent line.
                            component.TaxPointDate = sdd.TaxPointDate;

                            orders.AddRange(GenerateStockOrder(CurrentTransactionGuid, component, delete, docType,
                                isUndoOperation, processedItems, recursiveDepth + 1));
                        }
                    }
                    
                }
            }

            return orders;
        }

        /// <summary>
        /// Expands generic item compositions for purchase and sales documents only. Each entry
        /// whose component item is in the item cache yields a clone of the line with that item, a
        /// multiplied quantity, and flow and behaviour from the document type. The clone is then
        /// passed recursively to GenerateStockOrder, and its operations are appended to the
        /// caller's list. Entries whose component key is not cached are skipped.
        /// </summary>
        private void GenerateItemCompositionStockOrder(Guid CurrentTransactionGuid, DocumentDetail detail, bool delete, XConfigDocumentsTypesBE docType, bool isUndoOperation,
            HashSet<string> processedItems, int recursiveDepth, List<StockOperation> orders)
        {
            // Composição generica artigo , sub-artigo
            if (docType.DocumentType == (int)EDocumentType.Purchase || docType.DocumentType == (int)EDocumentType.Sales)
                if (!string.IsNullOrEmpty(detail.ItemKeyId) && GlobalVars.GlobalDictionaryItemCompositions.ContainsKey(detail.ItemKeyId))
                {
                    for (int i = 0; i < GlobalVars.GlobalDictionaryItemCompositions[detail.ItemKeyId].Count; i++)
                    {
                        if (GlobalVars.GlobalDictionaryItems.ContainsKey(GlobalVars.GlobalDictionaryItemCompositions[detail.ItemKeyId][i].CompositionKeyId))
                        {
                            DocumentDetail comp = detail.Clone(false);

                            comp.Item = GlobalVars.GlobalDictionaryItems[GlobalVars.GlobalDictionaryItemCompositions[detail.ItemKeyId][i].CompositionKeyId].Clone();
                            // The quantity is scaled by the composition quantity; for example, 3
                            // parent units with 2 per unit give 6.
                            comp.Quantity = comp.Quantity * GlobalVars.GlobalDictionaryItemCompositions[detail.ItemKeyId][i].Quantity;
                            comp.StockFlow = (StockFlow)docType.StockFlow;
                            comp.StockBehavior = (StockBehaviour)docType.StockBehaviour;

                            
                            orders.AddRange(GenerateStockOrder(CurrentTransactionGuid, comp, delete, docType,
                              isUndoOperation, processedItems, recursiveDepth + 1));
                        }
                    }
                }
        }

        /// <summary>
        /// Public entry point for a set of document lines. A null list yields an empty result. The
        /// processedItems set is shared by all lines of this call, so composition expansion guarded
        /// by it is tracked across the whole document.
        /// </summary>
        public List<StockOperation> GenerateStockOrders(Guid CurrentTransactionGuid, List<DocumentBodyBE> details, 
            bool delete, XConfigDocumentsTypesBE docType, bool isUndoOperation = false)
        {
            List<StockOperation> orders = new List<StockOperation>();
            HashSet<string> processedItems = new HashSet<string>();
            // A single provider is created and used to load origin lines for conversion
            // references.
            var salesDocProvider = new SalesDocumentProvider(_currentDb);

            if (details != null)
            {
                for (int i = 0; i < details.Count; i++)
                {
                    DocumentBodyBE detail = details[i];

                    orders.AddRange(GenerateStockOrder(CurrentTransactionGuid, detail, delete, docType, isUndoOperation, processedItems, DateTime.MinValue, 0));


                    // Gerar ordens de armazem em sentido contrario nas detalhes
                    // que se referem a Conversões guias de remessa -> faturas
                    if (GlobalVars.GlobalDictionaryDocumentReferences != null)
                    {
                        DocumentReferenceBE currentDocumentReference;
                        // Only lines recorded as the conversion target of another line get the
                        // extra reversal orders.
                        if (GlobalVars.GlobalDictionaryDocumentReferences.TryGetValue(detail.Guid, out currentDocumentReference) &&
                            currentDocumentReference.RelationType == DocumentRelationType.Conversion)
                        {
                            var originBody = salesDocProvider.DocumentBodySelect(currentDocumentReference.OriginBodyGuid);
                            if (originBody != null)
                            {
                                var originDocumentType = GlobalVars.GlobalListXConfigDocumentsTypes.FirstOrDefault(x => x.Id == originBody.DocumentTypeId);

                                if (originDocumentType != null)
                                {
                                    // The origin line's own date is saved before it may be
                                    // overwritten. It is then passed on as originTaxPointDate, so
                                    // the reversal keeps the origin's OriginalOperationDate.
                                    DateTime originBodyOriginalTaxPointDate = originBody.TaxPointDate;
                                    // When the origin type has StockBehaviour 1 and both document
                                    // types move stock, with the current type Available, the
                                    // reversal is dated at the converting line's tax point date.
                                    if (originDocumentType.StockBehaviour == 1 && originDocumentType.StockFlow != (int)StockFlow.none
                                        && docType.StockBehaviour == (int)StockBehaviour.Available &&  docType.StockFlow != (int)StockFlow.none)
                                    {
                                        originBody.TaxPointDate = detail.TaxPointDate;
                                    }
                                    
                                    // delete is true, so the origin line's movement is reversed.
                                    // The origin document guid acts as the transaction guid, and
                                    // the call is not marked as undo.
                                    var orderReverse = GenerateStockOrder(originBody.DocumentGuid, originBody, true, originDocumentType, false, processedItems, originBodyOriginalTaxPointDate, 0);
                                    if (orderReverse != null && orderReverse.Count > 0)
                                    {
                                        foreach (var order in orderReverse)
                                        {
                                            // The origin line's own order is moved to the
                                            // converting line's document, line and warehouse when
                                            // the warehouses differ and the origin flow is
                                            // outgoing. Because originBody's guid and warehouse
                                            // are overwritten on the first match, this condition
                                            // can hold only once per origin line.
                                            if (order.DetailGuid == originBody.Guid && detail.OriginWarehouse != originBody.OriginWarehouse && originBody.StockFlow == (int)StockFlow.outgoing)
                                            {
                                                order.DocumentGuid = detail.DocumentGuid;
                                                order.DetailGuid = detail.Guid;
                                                order.WarehouseId = detail.OriginWarehouse;

                                                originBody.DocumentGuid = detail.DocumentGuid;
                                                originBody.Guid = detail.Guid;
                                                originBody.OriginWarehouse = detail.OriginWarehouse;
                                            }
                                        }
                                        // All reversal orders are appended, whether or not one was
                                        // moved.
                                        orders.AddRange(orderReverse);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return orders;
        }




        /// <summary>
        /// Builds the stock operations for one DocumentBodyBE line. Here the flow and behaviour
        /// come from the document type, not the line. An item key missing from the item cache
        /// returns an empty list, with no compositions or components. The destination leg copies
        /// the origin's costs and reads no destination stock.
        /// </summary>
        internal List<StockOperation> GenerateStockOrder(Guid CurrentTransactionGuid, DocumentBodyBE detail,
            bool delete, XConfigDocumentsTypesBE docType, bool isUndoOperation, HashSet<string> processedItems, DateTime originTaxPointDate, int recursiveDepth)
        {
            List<StockOperation> orders = new List<StockOperation>();
            StockFlow temporaryStockFlow = (StockFlow)docType.StockFlow;  // stock saida origem

            ItemBE item;

            if (!string.IsNullOrEmpty(detail.ItemKeyId) && GlobalVars.GlobalDictionaryItems.TryGetValue(detail.ItemKeyId, out item))
            {
                // Items without stock control get no movement of their own, but their compositions
                // and components are still expanded below.
                if (!item.StockControl)
                {
                    temporaryStockFlow = StockFlow.none;
                }

                if (temporaryStockFlow == StockFlow.outgoing || temporaryStockFlow == StockFlow.ingoing)
                {
                    StockOperation so = new StockOperation();

                    so.ItemKeyId = detail.ItemKeyId;
                    so.WarehouseId = detail.OriginWarehouse;

                    if (detail.AttributesInfo != null)
                    {
                        //Get Item Key Attribs list
                        List<ItemAttribute> itemAttribs = item.AttributeInfo.GetStockAttributes();
                        so.AttributeCode = detail.AttributesInfo.GetStockKey(itemAttribs);
                    }

                    // EntityType is 0 here for every document type.
                    so.EntityType = 0; // fornecedor

                    so.StockFlow = temporaryStockFlow;

                    if (delete)
                    {
                        // inverter se delete // 
                        if (temporaryStockFlow == StockFlow.ingoing)
                        {
                            so.StockFlow = StockFlow.outgoing;
                        }
                        else if (temporaryStockFlow == StockFlow.outgoing)
                        {
                            so.StockFlow = StockFlow.ingoing;
                        }

                        so.LastCostPrice = detail.LastCostPrice;
                        so.AverageCostPrice = detail.AverageCostPrice;
                    }
                    else
                    {
                        // On this path the average cost is left unassigned.
                        so.LastCostPrice = detail.LastCostPrice;
                    }

                    // Same double-flip rule as the other overload: a negative quantity inverts the
                    // direction, and the absolute value is stored.
                    if (detail.Quantity < 0)
                    {
                        if (so.StockFlow == StockFlow.ingoing)
                        {
                            so.StockFlow = StockFlow.outgoing;
                        }
                        else if (so.StockFlow == StockFlow.outgoing)
                        {
                            so.StockFlow = StockFlow.ingoing;
                        }
                    }

                    so.StockBehaviour = (StockBehaviour)docType.StockBehaviour;
                    so.Quantity = Math.Abs(detail.Quantity);
                    // The origin leg, like the destination leg below, uses the line's tax point
                    // date.
                    so.OperationDate = detail.TaxPointDate;

                    so.DetailGuid = detail.Guid;
                    // The operation is tagged with the current transaction guid even for undo
                    // operations, unlike the DocumentDetail overload.
                    so.DocumentGuid = CurrentTransactionGuid;
                    
                    // The last cost ends up as the line's last cost whichever branch ran above.
                    so.LastCostPrice = detail.LastCostPrice;

                    so.IsUndoOperation = isUndoOperation;

                    if (originTaxPointDate == DateTime.MinValue)
                    {
                        so.OriginalOperationDate = detail.TaxPointDate;
                    }
                    else
                    {
                        so.OriginalOperationDate = originTaxPointDate;
                    }

                    orders.Add(so);

                    string Attribs = so.AttributeCode;

                    if (detail.DestinationWarehouse > 0 && detail.DestinationWarehouse != detail.OriginWarehouse)
                    {
                        // STOCK SAIDA ORIGEM
                        decimal lastCost = so.LastCostPrice;
                        // The destination leg reuses the origin leg's costs unchanged.
                        decimal itemAverageCost = so.AverageCostPrice;

                        // STOCK ENTRADA DESTINO
                        so = new StockOperation();

                        so.ItemKeyId = detail.ItemKeyId;
                        so.WarehouseId = detail.DestinationWarehouse;
                        so.AttributeCode = Attribs;

                        so.DetailGuid = detail.Guid;
                        so.DocumentGuid = CurrentTransactionGuid;

                        // The direction rule matches the other overload: the opposite of the
                        // origin flow, or the temporary flow itself when deleting.
                        if (delete)
                        {
                            so.StockFlow = temporaryStockFlow;
                        }
                        else if (temporaryStockFlow == StockFlow.ingoing)
                        {
                            so.StockFlow = StockFlow.outgoing;
                        }
                        else if (temporaryStockFlow == StockFlow.outgoing)
                        {
                            so.StockFlow = StockFlow.ingoing;
                        }

                        // Only purchase documents turn an Available service item into Consignment
                        // at the destination.
                        if (docType.DocumentType == (int)EDocumentType.Purchase && item.ItemType == (int)ItemType.Service && (docType.StockBehaviour == (int)StockBehaviour.Available))
                            so.StockBehaviour = StockBehaviour.Consignment;
                        else
                            so.StockBehaviour = (StockBehaviour)docType.StockBehaviour;

                        so.Quantity = Math.Abs(detail.Quantity);
                        so.OperationDate = detail.TaxPointDate;
                        so.LastCostPrice = lastCost;
                        so.AverageCostPrice = itemAverageCost;
                        so.IsUndoOperation = isUndoOperation;
                        orders.Add(so);
                    }
                }


                // Composição generica artigo , sub-artigo (stocks)

                if (!string.IsNullOrEmpty(detail.ItemKeyId) && GlobalVars.GlobalDictionaryItemCompositions.ContainsKey(detail.ItemKeyId))
                {
                    // Guards against composition cycles. A top-level line always expands its
                    // compositions; deeper levels expand only items not yet in processedItems. For
                    // example, if A contains B and B contains A, then A at depth 0 expands B, B at
                    // depth 1 expands A, and A at depth 2 stops.
                    if (!processedItems.Contains(detail.ItemKeyId) || recursiveDepth == 0)
                    {
                        // todas as compositions for a certain item (so do primeiro artigo)
                        for (int i = 0; i < GlobalVars.GlobalDictionaryItemCompositions[detail.ItemKeyId].Count; i++)
                        {
                            if (GlobalVars.GlobalDictionaryItems.ContainsKey(GlobalVars.GlobalDictionaryItemCompositions[detail.ItemKeyId][i].CompositionKeyId))
                            {
                                DocumentBodyBE comp = detail.Clone(false);

                                // The clone gets the scaled quantity (2 × 3 = 6) and the
                                // component's item key; its other fields come from Clone(false).
                                comp.Quantity = comp.Quantity * GlobalVars.GlobalDictionaryItemCompositions[detail.ItemKeyId][i].Quantity;
                                comp.ItemKeyId = GlobalVars.GlobalDictionaryItemCompositions[detail.ItemKeyId][i].CompositionKeyId;

                                // The parent key is recorded before recursing, so the guard above
                                // already sees it in nested calls.
                                processedItems.Add(detail.ItemKeyId);

                                orders.AddRange(GenerateStockOrder(CurrentTransactionGuid, comp, delete, docType, isUndoOperation,
                                    processedItems, DateTime.MinValue, recursiveDepth + 1));
                            }
                        }
                    }
                }

                // components
                if (detail.Components != null && detail.Components.Count > 0)
                {
                    foreach (var component in detail.Components)
                    {
                        // Components take the parent's date. Their MinValue origin date then makes
                        // them use that date as OriginalOperationDate too.
                        component.TaxPointDate = detail.TaxPointDate;

                        orders.AddRange(GenerateStockOrder(CurrentTransactionGuid, component, delete, docType, isUndoOperation, 
                            processedItems, DateTime.MinValue, recursiveDepth + 1));
                    }
                }
            }
            return orders;
        }



        /// <summary>
        /// Updates Itemstock with the operations in ItemStockOrders
        /// </summary>
        public void UpdateItemStockFromStockOrders()
        {
            // SQLite uses its own statements and returns early, without the cache refresh done at
            // the end of this method.
            if (IniFile.DbType == DatabaseType.SQLite)
            {
                UpdateItemStockFromStockOrdersSQLITE();
                return;
            }

            // Atualizar ItemStock
            string sql = @"UPDATE ItemStock
	                                INNER JOIN
	                            (Select 
	                                itemstockorders.ItemKeyId,
			                        itemstockorders.WarehouseId,
                                    ifnull(attribs.StockAttributeCode,'') AS AttributeCode,
			                        sum(case
				                        when StockFlow = 1 THEN Quantity
				                        when stockFlow = 2 then - Quantity
				                        else 0.00
			                        end) as AvailableQuantity,
			                        sum(case
				                        when StockFlow = 1 THEN CustomerOrderQuantity
				                        when stockFlow = 2 then - CustomerOrderQuantity
				                        else 0.00
			                        end) as CustomerOrderQuantity,
			                        sum(case
				                        when StockFlow = 1 THEN CustomerConsignmentQuantity
				                        when stockFlow = 2 then - CustomerConsignmentQuantity
				                        else 0.00
			                        end) as CustomerConsignmentQuantity,
			                        sum(case
				                        when StockFlow = 1 THEN SupplierOrderQuantity
				                        when stockFlow = 2 then - SupplierOrderQuantity
				                        else 0.00
			                        end) as SupplierOrderQuantity,
			                        sum(case
				                        when StockFlow = 1 THEN SupplierConsignmentQuantity
				                        when stockFlow = 2 then - SupplierConsignmentQuantity
				                        else 0.00
			                        end) as SupplierConsignmentQuantity,
			                        max(case
				                        when StockFlow = 1 THEN TaxPointDate
				                        else null
			                        end) as LastEntrance,
			                        max(case
				                        when StockFlow = 2 THEN TaxPointDate
				                        else null
			                        end) as LastExit
	                            from
	                                itemstockorders
                                        left join
                                    ItemAttributeDetails AS attribs ON itemstockorders.documentguid = attribs.documentguid and itemstockorders.detailguid = attribs.detailguid
                                GROUP BY itemstockorders.ItemKeyId, AttributeCode, itemstockorders.WarehouseId
	                            ) AS T1 ON 
                                        ItemStock.ItemKeyId = T1.ItemKeyId AND
	                                    ItemStock.WarehouseId = T1.WarehouseId AND
                                        ItemStock.AttributeCode = T1.AttributeCode
	                            SET 
	                                ItemStock.AvailableQuantity = T1.AvailableQuantity,
	                                ItemStock.CustomerOrderQuantity = T1.CustomerOrderQuantity,
	                                ItemStock.CustomerConsignmentQuantity = T1.CustomerConsignmentQuantity,
	                                ItemStock.SupplierOrderQuantity = T1.SupplierOrderQuantity,
	                                ItemStock.SupplierConsignmentQuantity = T1.SupplierConsignmentQuantity,
	                                ItemStock.LastEntrance = T1.LastEntrance,
	                                ItemStock.LastExit = T1.LastExit,
                                    ItemStock.AttributeCode = ifnull(T1.AttributeCode,'');";

            // Recomputes each matched ItemStock row from the full itemstockorders table. StockFlow
            // 1 adds quantities, 2 subtracts them, and other values count as 0. LastEntrance and
            // LastExit are the latest tax point dates for flows 1 and 2. Orders are grouped by
            // item, warehouse and the attribute code joined from ItemAttributeDetails by document
            // and line guid. The inner join only updates existing rows; none are inserted.
            _currentDb.ExecuteCommand(sql);

            // Atualizar stock actual nos items
            sql = @"UPDATE Items SET CurrentStock=0 WHERE stockControl = 0;
                        UPDATE Items
	                        INNER JOIN
	                        (Select 
	                            ItemKeyId,
			                    sum(case
				                    when StockFlow = 1 THEN Quantity
				                    when stockFlow = 2 then - Quantity
				                    else 0.00
			                    end) as AvailableQuantity
	                        from
	                            itemstockorders
	                        Group By ItemKeyId
	                        ) AS T1 ON Items.KeyId = T1.ItemKeyId
	                    SET 
	                        Items.CurrentStock = T1.AvailableQuantity; 
                        Select KeyId, CurrentStock from items where stockControl=1;";

            // The batch zeroes CurrentStock for items without stock control. It then sets each
            // item that has orders to its summed quantity over all warehouses and attributes, and
            // finally selects key and stock for stock-controlled items. The rows read below are
            // that final SELECT.
            DataTable dt = _currentDb.GetDataTable(sql);

            // The in-memory item cache is synced; a null or empty result, or a missing cache,
            // changes nothing.
            if (dt != null && dt.Rows.Count > 0 && GlobalVars.GlobalDictionaryItems != null)
            {
                string itemKeyId;
                decimal stock;
                ItemBE item;
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    itemKeyId = dt.Rows[i][0].ToString();
                    stock = Convert.ToDecimal(dt.Rows[i][1]);

                    // Keys not in the cache are ignored. Only items whose value actually changed
                    // are updated and reported through DataOperationsManager.OnUpdate.
                    if (GlobalVars.GlobalDictionaryItems.ContainsKey(itemKeyId))
                    {
                        item = GlobalVars.GlobalDictionaryItems[itemKeyId];
                        if (item.CurrentStock != stock)
                        {
                            item.CurrentStock = stock;
                            DataOperationsManager.OnUpdate(item);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// SQLite variant using UPDATE ... FROM. Orders are grouped by item and warehouse only, and
        /// attribute codes are not matched, so every ItemStock row of an item and warehouse
        /// receives that warehouse's totals. Flow 1 adds, flow 2 subtracts, and the dates follow
        /// the same rule as the other variant.
        /// </summary>
        public void UpdateItemStockFromStockOrdersSQLITE()
        {
            // Atualizar ItemStock
            string sql = @"   UPDATE ItemStock
   SET
       AvailableQuantity = T1.AvailableQuantity,
       CustomerOrderQuantity = T1.CustomerOrderQuantity,
       CustomerConsignmentQuantity = T1.CustomerConsignmentQuantity,
       SupplierOrderQuantity = T1.SupplierOrderQuantity,
       SupplierConsignmentQuantity = T1.SupplierConsignmentQuantity,
       LastEntrance = T1.LastEntrance,
       LastExit = T1.LastExit
   FROM
       (SELECT
           itemstockorders.ItemKeyId,
           itemstockorders.WarehouseId,
           SUM(CASE
                   WHEN StockFlow = 1 THEN Quantity
                   WHEN StockFlow = 2 THEN - Quantity
                   ELSE 0.00
               END) AS AvailableQuantity,
           SUM(CASE
                   WHEN StockFlow = 1 THEN CustomerOrderQuantity
                   WHEN StockFlow = 2 THEN - CustomerOrderQuantity
                   ELSE 0.00
               END) AS CustomerOrderQuantity,
           SUM(CASE
                   WHEN StockFlow = 1 THEN CustomerConsignmentQuantity
                   WHEN StockFlow = 2 THEN - CustomerConsignmentQuantity
                   ELSE 0.00
               END) AS CustomerConsignmentQuantity,
           SUM(CASE
                   WHEN StockFlow = 1 THEN SupplierOrderQuantity
                   WHEN StockFlow = 2 THEN - SupplierOrderQuantity
                   ELSE 0.00
               END) AS SupplierOrderQuantity,
           SUM(CASE
                   WHEN StockFlow = 1 THEN SupplierConsignmentQuantity
                   WHEN StockFlow = 2 THEN - SupplierConsignmentQuantity
                   ELSE 0.00
               END) AS SupplierConsignmentQuantity,
           MAX(CASE
                   WHEN StockFlow = 1 THEN TaxPointDate
                   ELSE NULL
               END) AS LastEntrance,
           MAX(CASE
                   WHEN StockFlow = 2 THEN TaxPointDate
                   ELSE NULL
               END) AS LastExit
       FROM
           itemstockorders
       GROUP BY
           itemstockorders.ItemKeyId,
           itemstockorders.WarehouseId
       ) AS T1
   WHERE
       ItemStock.ItemKeyId = T1.ItemKeyId
       AND ItemStock.WarehouseId = T1.WarehouseId;";

            // Only existing ItemStock rows matching an item and warehouse in the orders are
            // updated.
            _currentDb.ExecuteCommand(sql);

            sql = @"
	                    update items
						set
							AverageCostPrice = (select case when sum(availablequantity) > 0 then sum(availablequantity * averagecostprice) / Sum(AvailableQuantity) else 0 end from itemstock where itemstock.itemkeyid = items.keyid),
							CurrentStock = (select sum(availablequantity) from itemstock where itemstock.itemkeyid = items.keyid)";

            // Every item gets its average cost as the quantity-weighted average over its ItemStock
            // rows, or 0 when total stock is 0 or less. For example, 10 at 2.00 and 30 at 4.00
            // give (20 + 120) / 40 = 3.50. CurrentStock becomes the summed stock, which SQL leaves
            // NULL for items without ItemStock rows.
            _currentDb.ExecuteCommand(sql);
        }
    }
}
