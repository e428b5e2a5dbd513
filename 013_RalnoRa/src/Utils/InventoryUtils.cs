/*
 * Builds a SQL query that lists stock-controlled items with their stock movements up to a date,
 * then folds the query's rows into one InventoryGlobalExistenceData per unique key, with summed
 * quantities and cost-based valuations. GetInventoryQuery produces the SQL text, and the caller
 * supplies placeholders for the date and the optional warehouse. FillDataFromDataTable walks the
 * resulting DataTable in row order. The first row for a key goes through AddNewItemToInventory,
 * which fills item, body and stock fields. Later rows fill only body and stock fields and are
 * merged by UpdateExistingValues, which keeps cost prices per warehouse, so the query's ORDER BY
 * decides which row's costs win.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RalnoRa.Entities;

namespace RalnoRa.Utils
{
    public static class InventoryUtils
    {
        /// <summary>
        /// Same query with no warehouse filter: passing null skips the iso.WarehouseId condition
        /// entirely.
        /// </summary>
        public static String GetInventoryQuery(Int32 itemGroupId, String inventoryDateParamHolder, Int32 itemCategoryId)
        {
            return GetInventoryQuery(null, itemGroupId, inventoryDateParamHolder, itemCategoryId);
        }

        /// <summary>
        /// The two placeholder arguments are pasted verbatim into the SQL, so they must be
        /// parameter names (or SQL expressions) that the caller binds when executing. itemGroupId
        /// of 0 or less means all groups, and itemCategoryId of 0 means no category join.
        /// </summary>
        public static String GetInventoryQuery(String warehouseIdParamHolder, Int32 itemGroupId, String inventoryDateParamHolder, Int32 itemCategoryId)
        {
            // Default condition keeps the WHERE clause well formed when no group is chosen:
            // GroupId >= 0 matches every non-negative group id.
            String whereFamily = "Items.GroupId >= 0";

            if (itemGroupId > 0)
            {
                whereFamily = String.Format("Items.GroupId = {0}", itemGroupId);
            }
            // Empty unless a warehouse placeholder is given; it is appended inside the stock
            // subquery's WHERE, after the date condition, so it filters movements and not items.
            String sqlWarehouse = String.Empty;
            if (!String.IsNullOrEmpty(warehouseIdParamHolder))
            {
                sqlWarehouse = $"AND iso.WarehouseId = {warehouseIdParamHolder}";
            }
            // Items LEFT JOIN the movement subquery, so a stock-controlled item with no movements
            // still yields one row whose stock columns are NULL. Rows with StockFlow 2 have every
            // quantity negated, so adding up a key's rows gives a net figure. IgnoreCostPrices is
            // true only for StockFlow 2 rows whose body has a destination warehouse above 0 that
            // differs from its origin warehouse. Sorting by tax point date and then flow puts
            // later movements last, which the merge relies on.
            String sql = @"SELECT 
                                Items.KeyId AS ItemKeyId,
                                IFNULL(stock.AttributeCode, '') AS AttributeCode,
                                Items.shortname1 AS Shortname,
                                Items.Description AS Description,
                                Items.UnitOfSale AS UnitOfSale,
                                Items.GroupId AS Family,
                                Items.barcode AS Barcode,
                                Items.PurchasePrice AS PurchasePrice,
                                Items.PurchaseNetPrice AS PurchaseNetPrice,
                                Items.RetailPrice1 AS RetailPrice1,
                                Items.RetailPrice2 AS RetailPrice2,
                                Items.RetailPrice3 AS RetailPrice3,
                                Items.RetailPrice4 AS RetailPrice4,
                                Items.RetailPrice5 AS RetailPrice5,
                                Items.NetPrice1 AS NetPrice1,
                                Items.NetPrice2 AS NetPrice2,
                                Items.NetPrice3 AS NetPrice3,
                                Items.NetPrice4 AS NetPrice4,
                                Items.NetPrice5 AS NetPrice5,
                                Items.StockType,
                                stock.WarehouseId,
                                stock.IgnoreCostPrices,
                                stock.BodyId,
                                stock.BodyTaxPointDate,
                                stock.AverageCostPrice,
                                stock.LastCostPrice,
                                stock.QuantityPresent,
                                stock.CustomerOrderQuantity,
                                stock.CustomerConsignmentQuantity,
                                stock.SupplierOrderQuantity,
                                stock.SupplierConsignmentQuantity
                            FROM
                                items AS Items
                                <<ITEMCATEGORIES>>
                                    LEFT JOIN
                                (SELECT 
                                    iso.ItemKeyId,
                                    iso.WarehouseId,
                                    IFNULL(Attribs.StockAttributeCode, '') AS AttributeCode,
                                    db.Id AS BodyId,
                                    db.TaxPointDate AS BodyTaxPointDate,
                                    db.AverageCostPrice,
                                    db.LastCostPrice,
                                    CASE
                                        WHEN
                                            db.DestinationWarehouse > 0
                                                AND db.OriginWarehouse <> db.DestinationWarehouse
                                                AND iso.StockFlow = 2
                                        THEN
                                            TRUE
                                        ELSE FALSE
                                    END AS IgnoreCostPrices,
                                    CASE
                                        WHEN iso.StockFlow = 2 THEN - iso.Quantity
                                        ELSE iso.Quantity
                                    END AS QuantityPresent,
                                    CASE
                                        WHEN iso.StockFlow = 2 THEN - iso.CustomerOrderQuantity
                                        ELSE iso.CustomerOrderQuantity
                                    END AS CustomerOrderQuantity,
                                    CASE
                                        WHEN iso.StockFlow = 2 THEN - iso.CustomerConsignmentQuantity
                                        ELSE iso.CustomerConsignmentQuantity
                                    END AS CustomerConsignmentQuantity,
                                    CASE
                                        WHEN iso.StockFlow = 2 THEN - iso.SupplierOrderQuantity
                                        ELSE iso.SupplierOrderQuantity
                                    END AS SupplierOrderQuantity,
                                    CASE
                                        WHEN iso.StockFlow = 2 THEN - iso.SupplierConsignmentQuantity
                                        ELSE iso.SupplierConsignmentQuantity
                                    END AS SupplierConsignmentQuantity,
                                    iso.StockFlow AS ISOStockFlow
                                FROM
                                    itemstockorders AS iso
                                LEFT JOIN documentsbodys AS db ON iso.detailGuid = db.Guid
                                LEFT JOIN itemattributedetails AS Attribs ON iso.documentGuid = attribs.DocumentGuid
                                    AND iso.detailGuid = attribs.detailGuid
                                WHERE
                                    DATE(iso.TaxPointDate) <= DATE(" + inventoryDateParamHolder + ") " + sqlWarehouse + @") AS stock ON items.KeyId = stock.ItemKeyId
                            WHERE
                                items.ItemType IN (0 , 1, 2, 11, 18)
                                AND items.StockControl = 1
                                AND " + whereFamily + @"
                            ORDER BY stock.BodyTaxPointDate, stock.isoStockFlow;";

            // The <<ITEMCATEGORIES>> marker sits between FROM items and the LEFT JOIN, so the
            // INNER JOIN added here narrows the item set before stock rows are attached.
            if (itemCategoryId == 0)
            {
                sql = sql.Replace("<<ITEMCATEGORIES>>", String.Empty);
            }
            else
            {
                sql = sql.Replace("<<ITEMCATEGORIES>>", String.Format("INNER JOIN ItemCategoriesReference ON ItemCategoriesReference.ItemKeyId = Items.KeyId AND ItemCategoriesReference.ItemCategoriesId = {0} ", itemCategoryId));
            }
            return sql;
        }

        /// <summary>
        /// Expects the columns selected by GetInventoryQuery. Any exception stops the loop and is
        /// logged, and the list built so far is returned, so a failure yields a partial result
        /// rather than a throw.
        /// </summary>
        public static List<InventoryGlobalExistenceData> FillDataFromDataTable(DataTable dataTable, Boolean excludeAttributes = false)
        {
            // tmpList keeps first-seen order for the result, and items gives lookup by
            // ItemUniqueKey; both hold the same objects.
            var tmpList = new List<InventoryGlobalExistenceData>();
            var items = new Dictionary<String, InventoryGlobalExistenceData>();
            try
            {
                for (var k = 0; k < dataTable.Rows.Count; k++)
                {
                    var dr = dataTable.Rows[k];
                    var data = new InventoryGlobalExistenceData();

                    if (!dr.IsNull("ItemKeyId"))
                    {
                        data.ItemKeyId = dr.Field<string>("ItemKeyId");
                    }
                    // With excludeAttributes the attribute code is never read, so AttributeCode
                    // keeps its default for every row.
                    if (!excludeAttributes)
                    {
                        if (!dr.IsNull("attributecode"))
                        {
                            data.AttributeCode = dr["attributecode"].ToString();
                        }
                    }

                    // The key is read only after ItemKeyId and AttributeCode are set on the fresh
                    // object, because those are the only fields filled at this point.
                    if (!items.ContainsKey(data.ItemUniqueKey()))
                    {
                        AddNewItemToInventory(excludeAttributes, data, dr, items, tmpList);
                    }
                    else
                    {
                        // Item columns are skipped for repeat rows; only the first row's item data
                        // is kept.
                        FillBodyInfo(dr, data);
                        FillStockInfo(dr, data);
                        var tmpData = items[data.ItemUniqueKey()];
                        UpdateExistingValues(tmpData, data);
                        // Recomputes the aggregate average from the summed valuation. For example,
                        // warehouse A with 10 units at 5 (value 50) and warehouse B with 4 units
                        // at 6 (value 24) give 74 / 14 ≈ 5.2857; a net quantity of 0 or less gives
                        // 0 and avoids dividing by zero.
                        if (tmpData.AvailableQuantity > 0)
                        {
                            tmpData.AverageCostPrice = tmpData.PCMValueExisting / tmpData.AvailableQuantity;
                        }
                        else
                        {
                            tmpData.AverageCostPrice = 0;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
            return tmpList;
        }

        /// <summary>
        /// Merges one repeat row (data) into the stored aggregate (tmpData). It uses data's PCU and
        /// PCM fields as scratch while it rebuilds the totals.
        /// </summary>
        private static void UpdateExistingValues(InventoryGlobalExistenceData tmpData, InventoryGlobalExistenceData data)
        {
            tmpData.AvailableQuantity += data.AvailableQuantity;
            tmpData.CustomerConsignmentQuantity += data.CustomerConsignmentQuantity;
            tmpData.CustomerOrderQuantity += data.CustomerOrderQuantity;
            tmpData.SupplierConsignmentQuantity += data.SupplierConsignmentQuantity;
            tmpData.SupplierOrderQuantity += data.SupplierOrderQuantity;
            // Overwritten on every row, so with the query's ordering the aggregate ends up with
            // the last row's last cost price, even when that row had no cost value.
            tmpData.LastCostPrice = data.LastCostPrice;
            // Per-warehouse entries keep a running quantity plus the cost prices of the newest
            // body seen for that warehouse.
            if (tmpData.InfoAverageAndLastCostPriceByWarehouse.TryGetValue(data.WarehouseId, out InfoAverageAndLastCostPrice infoCostPriceByWarehouse))
            {
                infoCostPriceByWarehouse.CurrentQuantity += data.AvailableQuantity;
                // An older row still adds to the quantity but cannot replace the warehouse's
                // prices.
                if (infoCostPriceByWarehouse.MaxTaxPointDate <= data.TaxPointDate)
                {
                    // Ties on tax point date go to the higher BodyId. For example, with a stored
                    // BodyId of 7 and a row with the same date and BodyId 9, the row's body
                    // becomes current; with BodyId 5 it does not.
                    if (infoCostPriceByWarehouse.MaxTaxPointDate < data.TaxPointDate || (infoCostPriceByWarehouse.MaxTaxPointDate == data.TaxPointDate && infoCostPriceByWarehouse.BodyId < data.BodyId))
                    {
                        infoCostPriceByWarehouse.BodyId = data.BodyId;
                        // Rows flagged IgnoreCostPrices advance BodyId and the date but leave the
                        // warehouse's cost prices unchanged.
                        if (!data.IgnoreCostPrices)
                        {
                            infoCostPriceByWarehouse.LastCostPrice = data.LastCostPrice;
                            infoCostPriceByWarehouse.AverageCostPrice = data.AverageCostPrice;
                        }
                    }
                    // Set even on an equal date with a lower BodyId, which leaves the value
                    // unchanged.
                    infoCostPriceByWarehouse.MaxTaxPointDate = data.TaxPointDate;
                }
                if (data.AvailableQuantity <= 0)
                {
                    data.AverageCostPrice = 0;
                }
            }
            else
            {
                // First row for this warehouse: its values seed the new entry, with the average
                // zeroed when the row's quantity is not positive.
                if (data.AvailableQuantity <= 0)
                {
                    data.AverageCostPrice = 0;
                }
                tmpData.InfoAverageAndLastCostPriceByWarehouse.Add(data.WarehouseId, new InfoAverageAndLastCostPrice(data.BodyId, data.TaxPointDate, data.AvailableQuantity, data.AverageCostPrice, data.LastCostPrice));
            }

            // Totals are rebuilt from scratch over all warehouses instead of being adjusted, so
            // each call leaves them consistent with the per-warehouse entries.
            tmpData.PCMValueExisting = 0;
            tmpData.PCUValueExisting = 0;
            foreach (var item in tmpData.InfoAverageAndLastCostPriceByWarehouse.Values)
            {
                // PCU is counted even for zero or negative quantities, so a warehouse with
                // negative stock lowers the total.
                data.PCUValueExisting = item.CurrentQuantity * item.LastCostPrice;
                // A warehouse with no positive stock adds no average-cost value, and its stored
                // average is reset to 0.
                if (item.CurrentQuantity > 0)
                {
                    data.PCMValueExisting = item.CurrentQuantity * item.AverageCostPrice;
                }
                else
                {
                    data.PCMValueExisting = 0;
                    item.AverageCostPrice = 0;
                }
                tmpData.PCMValueExisting += data.PCMValueExisting;
                tmpData.PCUValueExisting += data.PCUValueExisting;
            }
        }

        /// <summary>
        /// Handles the first row for a key: it fills every field, computes the valuations, opens
        /// the warehouse entry and registers the object in both collections.
        /// </summary>
        private static void AddNewItemToInventory(Boolean excludeAttributes, InventoryGlobalExistenceData data, DataRow dr, Dictionary<String, InventoryGlobalExistenceData> items, List<InventoryGlobalExistenceData> tmpList)
        {
            // Unless attributes are excluded, a row for an item that has attributes but carries no
            // attribute code is dropped before anything is stored. A later row with the same key
            // is then treated as new again.
            if (!excludeAttributes && data.Item != null)
            {
                if (data.Item.AttributeInfo.HasAttributes && String.IsNullOrEmpty(data.AttributeCode))
                {
                    return;
                }
            }

            FillItemInfo(dr, data);
            FillBodyInfo(dr, data);
            FillStockInfo(dr, data);

            // Valuation is quantity times cost: 8 units at last cost 2.5 give PCU 20. PCM is set
            // only for positive quantities; otherwise the average is zeroed and PCM keeps its
            // default.
            data.PCUValueExisting = data.AvailableQuantity * data.LastCostPrice;
            if (data.AvailableQuantity > 0)
            {
                data.PCMValueExisting = data.AvailableQuantity * data.AverageCostPrice;
            }
            else
            {
                data.AverageCostPrice = 0;
            }
            // Keyed by WarehouseId as filled from the row. UpdateExistingValues merges later rows
            // with the same warehouse into this entry.
            data.InfoAverageAndLastCostPriceByWarehouse.Add(data.WarehouseId, new InfoAverageAndLastCostPrice(data.BodyId, data.TaxPointDate, data.AvailableQuantity, data.AverageCostPrice, data.LastCostPrice));
            items.Add(data.ItemUniqueKey(), data);
            tmpList.Add(data);
        }

        /// <summary>
        /// Copies descriptive and price columns; each field is set only when its column is
        /// non-null, and for prices only when StringUtils.TryGetDecimal parses the text, otherwise
        /// it keeps its prior value.
        /// </summary>
        private static void FillItemInfo(DataRow dr, InventoryGlobalExistenceData data)
        {
            if (!dr.IsNull("Shortname"))
            {
                data.ItemShortName = dr.Field<String>("Shortname");
            }

            if (!dr.IsNull("Description"))
            {
                data.ItemDescription = dr.Field<String>("Description");
            }

            if (!dr.IsNull("UnitOfSale"))
            {
                data.UnitOfSale = dr.Field<Int32>("UnitOfSale");
            }
            if (!dr.IsNull("Family"))
            {
                data.FamilyId = dr.Field<Int32>("Family");
                // Resolves the group description from the in-memory list in GlobalVars; an unknown
                // id leaves FamilyDescription unset.
                var family = GlobalVars.GlobalListItemGroups.FirstOrDefault(x => x.Id == data.FamilyId);
                if (family != null)
                {
                    data.FamilyDescription = family.Description;
                }
            }

            if (!dr.IsNull("StockType"))
            {
                data.StockType = dr.Field<Int32>("StockType");
            }

            if (!dr.IsNull("Barcode"))
            {
                data.Barcode = dr.Field<String>("Barcode");
            }

            if (!dr.IsNull("PurchasePrice") && StringUtils.TryGetDecimal(dr["PurchasePrice"].ToString(), out Decimal purchasePrice))
            {
                data.PurchasePrice = purchasePrice;
            }

            if (!dr.IsNull("PurchaseNetPrice") && StringUtils.TryGetDecimal(dr["PurchaseNetPrice"].ToString(), out Decimal purchaseNetPrice))
            {
                data.PurchaseNetPrice = purchaseNetPrice;
            }

            if (!dr.IsNull("RetailPrice1") && StringUtils.TryGetDecimal(dr["RetailPrice1"].ToString(), out Decimal retailPrice1))
            {
                data.RetailPrice1 = retailPrice1;
            }

            if (!dr.IsNull("RetailPrice2") && StringUtils.TryGetDecimal(dr["RetailPrice2"].ToString(), out Decimal retailPrice2))
            {
                data.RetailPrice2 = retailPrice2;
            }

            if (!dr.IsNull("RetailPrice3") && StringUtils.TryGetDecimal(dr["RetailPrice3"].ToString(), out Decimal retailPrice3))
            {
                data.RetailPrice3 = retailPrice3;
            }

            if (!dr.IsNull("RetailPrice4") && StringUtils.TryGetDecimal(dr["RetailPrice4"].ToString(), out Decimal retailPrice4))
            {
                data.RetailPrice4 = retailPrice4;
            }

            if (!dr.IsNull("RetailPrice5") && StringUtils.TryGetDecimal(dr["RetailPrice5"].ToString(), out Decimal retailPrice5))
            {
                data.RetailPrice5 = retailPrice5;
            }
            if (!dr.IsNull("NetPrice1") && StringUtils.TryGetDecimal(dr["NetPrice1"].ToString(), out Decimal netPrice1))
            {
                data.NetPrice1 = netPrice1;
            }

            if (!dr.IsNull("NetPrice2") && StringUtils.TryGetDecimal(dr["NetPrice2"].ToString(), out Decimal netPrice2))
            {
                data.NetPrice2 = netPrice2;
            }

            if (!dr.IsNull("NetPrice3") && StringUtils.TryGetDecimal(dr["NetPrice3"].ToString(), out Decimal netPrice3))
            {
                data.NetPrice3 = netPrice3;
            }

            if (!dr.IsNull("NetPrice4") && StringUtils.TryGetDecimal(dr["NetPrice4"].ToString(), out Decimal netPrice4))
            {
                data.NetPrice4 = netPrice4;
            }

            if (!dr.IsNull("NetPrice5") && StringUtils.TryGetDecimal(dr["NetPrice5"].ToString(), out Decimal netPrice5))
            {
                data.NetPrice5 = netPrice5;
            }

            // The attribute-specific steps below run only when data.Item is non-null.
            if (data.Item != null)
            {
                // BarcodeType 4 items get the stored barcode rewritten by the attribute mask
                // manager from the row's attributes.
                if (data.Item.BarcodeType == 4 && data.Attributes != null)
                {
                    data.Barcode= GlobalVars.ItemAttributeMaskManager.GetBarcode(data.Barcode, data.Attributes);
                }
                // For an attributed row, the prices read from the item columns above are replaced
                // with prices from the attribute price table. Index 0 supplies the purchase
                // prices, and indexes 1 to 5 supply the five net and retail price levels.
                if (data.Item.AttributeInfo.HasAttributes && !String.IsNullOrEmpty(data.AttributeCode))
                {
                    ItemDocAttributeInfo attInfo = new ItemDocAttributeInfo();

                    attInfo.Attributes = data.Attributes;
                    var itemAttInfo = data.Item.AttributeInfo;
                    var priceElements = attInfo.GetElements(itemAttInfo.GetPriceAttributes());
                    var price = data.Item.AttributeInfo.AttributePriceInfo.GetPrice(0, priceElements);
                    data.PurchaseNetPrice = price.NetPrice;
                    data.PurchasePrice = price.TaxIncludedPrice;

                    price = data.Item.AttributeInfo.AttributePriceInfo.GetPrice(1, priceElements);
                    data.NetPrice1 = price.NetPrice;
                    data.RetailPrice1 = price.TaxIncludedPrice;

                    price = data.Item.AttributeInfo.AttributePriceInfo.GetPrice(2, priceElements);
                    data.NetPrice2 = price.NetPrice;
                    data.RetailPrice2 = price.TaxIncludedPrice;

                    price = data.Item.AttributeInfo.AttributePriceInfo.GetPrice(3, priceElements);
                    data.NetPrice3 = price.NetPrice;
                    data.RetailPrice3 = price.TaxIncludedPrice;

                    price = data.Item.AttributeInfo.AttributePriceInfo.GetPrice(4, priceElements);
                    data.NetPrice4 = price.NetPrice;
                    data.RetailPrice4 = price.TaxIncludedPrice;

                    price = data.Item.AttributeInfo.AttributePriceInfo.GetPrice(5, priceElements);
                    data.NetPrice5 = price.NetPrice;
                    data.RetailPrice5 = price.TaxIncludedPrice;
                }
            }
        }

        /// <summary>
        /// Both values feed the newest-body comparison in UpdateExistingValues; a NULL column, such
        /// as for an item with no movements, leaves the previous value.
        /// </summary>
        private static void FillBodyInfo(DataRow dr, InventoryGlobalExistenceData data)
        {
            if (!dr.IsNull("BodyId"))
            {
                data.BodyId = dr.Field<Int32>("BodyId");
            }

            if (!dr.IsNull("BodyTaxPointDate"))
            {
                // Convert.ToDateTime accepts whatever type the provider returns for this column,
                // unlike Field<DateTime>.
                data.TaxPointDate = Convert.ToDateTime(dr["BodyTaxPointDate"]);
            }
        }

        /// <summary>
        /// Fills warehouse, signed quantities and cost prices; quantities are already negated by
        /// the query for StockFlow 2 rows.
        /// </summary>
        private static void FillStockInfo(DataRow dr, InventoryGlobalExistenceData data)
        {
            if (!dr.IsNull("WarehouseId"))
            {
                data.WarehouseId = dr.Field<Int32>("WarehouseId");
            }


            if (!dr.IsNull("QuantityPresent") && StringUtils.TryGetDecimal(dr["QuantityPresent"].ToString(), out Decimal quantityPresent))
            {
                data.AvailableQuantity = quantityPresent;
            }

            if (!dr.IsNull("CustomerOrderQuantity") && StringUtils.TryGetDecimal(dr["CustomerOrderQuantity"].ToString(), out Decimal customerOrderQuantity))
            {
                data.CustomerOrderQuantity = customerOrderQuantity;
            }

            if (!dr.IsNull("CustomerConsignmentQuantity") && StringUtils.TryGetDecimal(dr["CustomerConsignmentQuantity"].ToString(), out Decimal customerConsignmentQuantity))
            {
                data.CustomerConsignmentQuantity = customerConsignmentQuantity;
            }

            if (!dr.IsNull("SupplierOrderQuantity") && StringUtils.TryGetDecimal(dr["SupplierOrderQuantity"].ToString(), out Decimal supplierOrderQuantity))
            {
                data.SupplierOrderQuantity = supplierOrderQuantity;
            }

            if (!dr.IsNull("SupplierConsignmentQuantity") && StringUtils.TryGetDecimal(dr["SupplierConsignmentQuantity"].ToString(), out Decimal supplierConsignmentQuantity))
            {
                data.SupplierConsignmentQuantity = supplierConsignmentQuantity;
            }

            if (!dr.IsNull("AverageCostPrice") && StringUtils.TryGetDecimal(dr["AverageCostPrice"].ToString(), out Decimal averageCostPrice))
            {
                data.AverageCostPrice = averageCostPrice;
            }

            if (!dr.IsNull("LastCostPrice") && StringUtils.TryGetDecimal(dr["LastCostPrice"].ToString(), out Decimal lastCostPrice))
            {
                data.LastCostPrice = lastCostPrice;
            }

            // Convert.ToBoolean is used because the provider may return this CASE result as a
            // number rather than a bool.
            if (!dr.IsNull("IgnoreCostPrices"))
            {
                data.IgnoreCostPrices = Convert.ToBoolean(dr["IgnoreCostPrices"]);
            }
        }
    }
}
