/*
 * Splits document body lines at a running quantity threshold and refreshes the cost prices on line
 * records. The two Split overloads walk their lists the same way: one takes tuples that pair a
 * string key with each line, the other takes bare lines. The line that crosses the threshold is
 * recalculated at a reduced quantity through CalculateFullBodyWithQuantity. A clone from
 * CalculateSplitCloneFor, holding the rest of the quantity, follows it. Each split builds one
 * DocumentBodyBO on Db.CurrentDatabase and passes it to both helpers. UpdateLastAverageCostPrice
 * chooses a component, composition or plain stock lookup for each record and can write the results
 * to the body rows.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Business
{
    public static class DocumentBodyManager
    {
        #region Public Methods

        /// <summary>
        /// SplitOnTotal and any unlisted option return the input list as it is; only
        /// SplitOnQuantity reshapes it.
        /// </summary>
        public static List<Tuple<string, DocumentBodyBE>> Split(List<Tuple<string, DocumentBodyBE>> originalList, decimal splitValue, DocumentBodySplitOptions splitOptions = DocumentBodySplitOptions.SplitOnQuantity)
        {
            switch (splitOptions)
            {
                case DocumentBodySplitOptions.SplitOnQuantity:
                    return SplitOnQuantity(originalList, splitValue);
                case DocumentBodySplitOptions.SplitOnTotal:
                    return originalList;
                default:
                    return originalList;
            }
        }

        /// <summary>
        /// Same dispatch as the tuple overload, for lines without a key.
        /// </summary>
        public static List<DocumentBodyBE> Split(List<DocumentBodyBE> originalList, decimal splitValue, DocumentBodySplitOptions splitOptions = DocumentBodySplitOptions.SplitOnQuantity)
        {
            switch (splitOptions)
            {
                case DocumentBodySplitOptions.SplitOnQuantity:
                    return SplitOnQuantity(originalList, splitValue);
                case DocumentBodySplitOptions.SplitOnTotal:
                    return originalList;
                default:
                    return originalList;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Walks the lines summing quantities. The line that crosses splitValue is cut in two: it
        /// keeps the quantity up to splitValue and a clone takes the excess. Example: quantities 2, 5, 3 with
        /// splitValue 4 give 2, 2 (cut line), 3 (clone), 3.
        /// </summary>
        private static List<Tuple<string, DocumentBodyBE>> SplitOnQuantity(List<Tuple<string, DocumentBodyBE>> originalList, decimal splitValue)
        {
            decimal currentValue = 0;
            List<Tuple<string, DocumentBodyBE>> newList = new List<Tuple<string, DocumentBodyBE>>();
            bool blockAdd = false;
            DocumentBodyBO documentBodyBO = new DocumentBodyBO(Db.CurrentDatabase);

            foreach (Tuple<string, DocumentBodyBE> body in originalList)
            {
                // Once the threshold has been crossed, blockAdd passes every later line through
                // untouched, so at most one line is ever cut.
                if (blockAdd)
                {
                    newList.Add(body);
                    continue;
                }

                currentValue += body.Item2.Quantity;

                if (currentValue < splitValue)
                {
                    newList.Add(body);
                    continue;
                }

                // A running total that lands exactly on splitValue needs no cut, so the method
                // returns the original list object rather than the partial copy built so far.
                if (currentValue == splitValue)
                {
                    return originalList;
                }

                if (currentValue > splitValue)
                {
                    decimal result = currentValue - splitValue;

                    CalculateFullBodyWithQuantity(body.Item2, body.Item2.Quantity - result, documentBodyBO);

                    newList.Add(body);

                    DocumentBodyBE clone = CalculateSplitCloneFor(body.Item2, result, documentBodyBO);

                    // The clone keeps the cut line's string key, so both halves stay under the
                    // same key.
                    newList.Add(new Tuple<string, DocumentBodyBE>(body.Item1, clone));

                    blockAdd = true;

                    continue;
                }
            }
            // Reached after a cut, or when the total never reaches splitValue; in the second case
            // the result holds the same lines in a new list.
            return newList;
        }

        /// <summary>
        /// Works like the tuple version on bare lines. Example: quantities 3, 1 with splitValue 4
        /// reach the total exactly on the second line, so the input list comes back unchanged.
        /// Quantities 2, 5 with splitValue 4 overshoot by 3, so the second line is recalculated at
        /// 2 and a clone at 3 is inserted after it.
        /// </summary>
        private static List<DocumentBodyBE> SplitOnQuantity(List<DocumentBodyBE> originalList, decimal splitValue)
        {
            decimal currentValue = 0;
            List<DocumentBodyBE> newList = new List<DocumentBodyBE>();
            bool blockAdd = false;
            DocumentBodyBO documentBodyBO = new DocumentBodyBO(Db.CurrentDatabase);

            foreach (DocumentBodyBE body in originalList)
            {
                if (blockAdd)
                {
                    newList.Add(body);
                    continue;
                }

                currentValue += body.Quantity;

                if (currentValue < splitValue)
                {
                    newList.Add(body);
                    continue;
                }

                if (currentValue == splitValue)
                {
                    return originalList;
                }

                if (currentValue > splitValue)
                {
                    // result is the overshoot: the part of this line beyond splitValue, which
                    // moves to the clone.
                    decimal result = currentValue - splitValue;

                    CalculateFullBodyWithQuantity(body, body.Quantity - result, documentBodyBO);

                    newList.Add(body);

                    DocumentBodyBE clone = CalculateSplitCloneFor(body, result, documentBodyBO);

                    newList.Add(clone);

                    blockAdd = true;

                    continue;
                }
            }
            return newList;
        }

        /// <summary>
        /// Sets a line to newQuantity and recalculates it. For composite and pizza lines, each
        /// child with a positive quantity is set to the same newQuantity, without scaling, and
        /// recalculated before the parent. Children at zero or below keep their quantity and are
        /// not recalculated.
        /// </summary>
        public static void CalculateFullBodyWithQuantity(DocumentBodyBE body, decimal newQuantity, DocumentBodyBO documentBodyBO)
        {
            // Calculate new quantity
            body.Quantity = newQuantity;

            // Calculate prices if document body type is composite (itemType = 4 or 6)
            if (body.ItemType == (short)ItemType.Composite || body.ItemType == (short)ItemType.Pizza)
            {
                if (body.ChildrenMenu != null)
                {
                    foreach (DocumentBodyBE child in body.ChildrenMenu)
                    {
                        if (child.Quantity <= 0)
                            continue;

                        child.Quantity = newQuantity;
                        documentBodyBO.CalculateBody(child, true);
                    }
                }
            }

            // Recalc values
            documentBodyBO.CalculateBody(body, true);
        }

        /// <summary>
        /// Builds the second half of a split line from body.Clone(true) and recalculates it with
        /// the DocumentBodyBO the caller shares across the split.
        /// </summary>
        public static DocumentBodyBE CalculateSplitCloneFor(DocumentBodyBE body, decimal quantityOfClone, DocumentBodyBO documentBodyBO)
        {
            // Clone
            DocumentBodyBE clone = body.Clone(true);

            // Set new quantity
            clone.Quantity = quantityOfClone;

            // Reset necessary properties
            clone.Id = 0;
            clone.SortKey = StringUtils.GetUniqueId(false);

            // Apply modifications according to type
            if (clone.ItemType == (short)ItemType.Composite || clone.ItemType == (short)ItemType.Pizza)
            {
                // Alter unique sortlevel
                clone.SortLevel = new SaleZoneAreaObjectProvider(documentBodyBO.CurrentDb).EnsureUniqueSortLevelInTempTables(false);

                // Manage children of composite
                clone.ChildrenMenu = body.CloneChildrenMenu();

                //
                // Modify the children items of a composite (itemType == 4 or 6)
                //
                if (clone.ChildrenMenu != null)
                {
                    // Every child gets Id 0 and the clone's new sort level, including children
                    // with zero or negative quantity; only the quantity change and the
                    // recalculation are skipped for those.
                    foreach (DocumentBodyBE child in clone.ChildrenMenu)
                    {
                        child.Id = 0;
                        child.SortLevel = clone.SortLevel;

                        if (child.Quantity <= 0)
                            continue;

                        // Children take the clone's quantity directly; for example, a clone of 3
                        // sets each active child to 3.
                        child.Quantity = quantityOfClone;

                        // Normal calculation sequence
                        documentBodyBO.CalculateBody(child, true);
                    }
                }
            }

            // Normal calculation sequence
            documentBodyBO.CalculateBody(clone, true);

            return clone;
        }

        /// <summary>
        /// True only when the line list is null or empty and the cash movement list has at least
        /// one entry. For example, no lines and two cash movements give true, while one line and
        /// any number of movements give false.
        /// </summary>
        public static bool IsCashierOnlyDocument(List<DocumentBodyBE> listDocumentTable, List<DocumentBodyBE> listCashMovements)
        {
            return (((listDocumentTable == null || listDocumentTable.Count == 0) && (listCashMovements != null)) && (listCashMovements.Count > 0));
        }

        public static void UpdateLastAverageCostPrice(DbUniversal context, List<CostPriceUpdate> costPriceUpdates, bool updateOnDatabase)
        {
            ItemStockProvider stockProvider = new ItemStockProvider(context);
            DocumentBodyProvider bodyProvider = new DocumentBodyProvider(context);

            //
            // A foreach loop won't do this time... 
            // We need to force in-place modification, favouring a direct 
            // memory access using the [] overload instead of any 
            // kind of iterator or LINQ access.
            //
            for (int i = 0; i < costPriceUpdates.Count; i++)
            {
                //
                // The reference makes it easier to read and it's
                // inplace modification anyway
                //
                CostPriceUpdate costPriceUpdate = costPriceUpdates[i];

                List<SalesDocumentDetailComponent> components;
                List<ItemCompositionBE> composition;

                // Branch order matters: a composite with a non-empty component list always uses
                // its components, even when composition-based costing is on. A composite with no
                // components falls through every branch and keeps its prices when composition
                // costing is off or has no entry for the item.
                if (costPriceUpdate.ItemType == ItemType.Composite
                    && (components = costPriceUpdate.Components) != null
                    && components.Count > 0)
                {
                    //
                    // The record shows a composite and has a
                    // non-empty list of components included in
                    // the body and model
                    //
                    SetLastAverageCostPriceForComponents(stockProvider, bodyProvider, ref costPriceUpdate, updateOnDatabase);
                }
                else if (GlobalVars.GlobalXConfigBE.OtherConfigurations.CalculateItemAveragePriceByComposition
                    && GlobalVars.GlobalDictionaryItemCompositions.TryGetValue(costPriceUpdate.ItemKeyId, out composition))
                {
                    //
                    // A preference is set to calculate the cost price of 
                    // any item involved based on it's composition, so the
                    // dictionary will be checked out for a list of it's 
                    // composition and the calculation will follow
                    //
                    SetLastAverageCostPriceForCompositions(stockProvider, bodyProvider, ref costPriceUpdate, composition, updateOnDatabase);
                }
                else if (costPriceUpdate.ItemType != ItemType.Composite)
                {
                    //
                    // We're sure it's an unmodified record the inplace
                    // modification needs to be performed on the 
                    // still non-null position [i] using reference costPriceUpdate
                    // through the Get method against the ItemStockProvider
                    //
                    SetLastAverageCostPrice(stockProvider, bodyProvider, ref costPriceUpdate, updateOnDatabase);
                }
                // Stores the local back at position i so the list holds the values the ref calls
                // set.
                costPriceUpdates[i] = costPriceUpdate;
            }
        }

        /// <summary>
        /// Plain case: the line's prices become the stock row's last and average cost for its item
        /// and warehouse. With updateOnDatabase, the body row identified by BodyGuid is updated
        /// too.
        /// </summary>
        private static void SetLastAverageCostPrice(ItemStockProvider stockProvider,
            DocumentBodyProvider bodyProvider, ref CostPriceUpdate costPriceUpdate, bool updateOnDatabase)
        {
            ItemStock itemStock = stockProvider.Get(costPriceUpdate.ItemKeyId, costPriceUpdate.WarehouseId);

            costPriceUpdate.LastCostPrice = itemStock.LastCostPrice;
            costPriceUpdate.AverageCostPrice = itemStock.AverageCostPrice;

            if (updateOnDatabase)
            {
                bodyProvider.UpdateLastAverageCostPrice(costPriceUpdate.LastCostPrice, costPriceUpdate.AverageCostPrice, costPriceUpdate.BodyGuid);
            }
        }

        /// <summary>
        /// Cost is the quantity-weighted sum of each composition item's stock price and is not
        /// divided afterwards. Example: items at quantity 2 costing 3.00 and quantity 1 costing
        /// 5.00 give 2 * 3 + 1 * 5 = 11.00.
        /// </summary>
        private static void SetLastAverageCostPriceForCompositions(ItemStockProvider stockProvider,
            DocumentBodyProvider bodyProvider, ref CostPriceUpdate costPriceUpdate,
            List<ItemCompositionBE> composition, bool updateOnDatabase)
        {
            costPriceUpdate.LastCostPrice = 0;
            costPriceUpdate.AverageCostPrice = 0;

            foreach (ItemCompositionBE compositionItem in composition)
            {
                ItemStock itemStock = stockProvider.Get(compositionItem.ItemKeyId, costPriceUpdate.WarehouseId);

                costPriceUpdate.LastCostPrice += itemStock.LastCostPrice * compositionItem.Quantity;
                costPriceUpdate.AverageCostPrice += itemStock.AverageCostPrice * compositionItem.Quantity;
            }

            if (updateOnDatabase)
            {
                bodyProvider.UpdateLastAverageCostPrice(costPriceUpdate.LastCostPrice, costPriceUpdate.AverageCostPrice, costPriceUpdate.BodyGuid);
            }
        }

        /// <summary>
        /// Each component's quantity becomes the line quantity times its ComponentUnits, and its
        /// ParentGuid becomes the line's BodyGuid, so the component objects on the record are
        /// changed. Their stock costs are summed, weighted by that quantity.
        /// </summary>
        private static void SetLastAverageCostPriceForComponents(ItemStockProvider stockProvider,
            DocumentBodyProvider bodyProvider, ref CostPriceUpdate costPriceUpdate, bool updateOnDatabase)
        {
            costPriceUpdate.LastCostPrice = 0;
            costPriceUpdate.AverageCostPrice = 0;

            foreach (SalesDocumentDetailComponent component in costPriceUpdate.Components)
            {
                component.ParentGuid = costPriceUpdate.BodyGuid;

                component.Quantity = costPriceUpdate.Quantity * component.ComponentUnits;

                ItemStock itemStock = stockProvider.Get(component.ItemKeyId, costPriceUpdate.WarehouseId);

                costPriceUpdate.LastCostPrice += itemStock.LastCostPrice * component.Quantity;
                costPriceUpdate.AverageCostPrice += itemStock.AverageCostPrice * component.Quantity;
            }

            // Dividing by the line quantity turns the total into a per-unit price, and gives 0
            // when the quantity is 0. Example: quantity 2, component A with 3 units at 1.50 and
            // component B with 1 unit at 4.00 give 6 * 1.50 + 2 * 4.00 = 17.00, so 8.50 per unit.
            costPriceUpdate.LastCostPrice = costPriceUpdate.Quantity != 0m ? costPriceUpdate.LastCostPrice / costPriceUpdate.Quantity : 0m;
            costPriceUpdate.AverageCostPrice = costPriceUpdate.Quantity != 0m ? costPriceUpdate.AverageCostPrice / costPriceUpdate.Quantity : 0m;

            if (updateOnDatabase)
            {
                bodyProvider.UpdateLastAverageCostPrice(costPriceUpdate.LastCostPrice, costPriceUpdate.AverageCostPrice, costPriceUpdate.BodyGuid);
            }
        }
        #endregion
    }
}
