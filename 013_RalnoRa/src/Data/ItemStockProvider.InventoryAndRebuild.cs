/*
 * Builds inventory snapshots, the SQL for recomputing stock, and the job queue for recomputing
 * cost prices. GetInventory and GetInventoryCheckList run the shared inventory query from
 * InventoryUtils. They turn the existence rows it returns into Stock objects or a count-sheet
 * DataTable, taking unit names from GlobalVars.GlobalListItemUnit. The RebuildItemStockOrders
 * overloads all end in a five-argument overload. GetRebuildStockQuery writes the SQL that lists
 * stock-moving document lines; it can split composed items into their components and drop lines
 * dated before each item's last inventory. RebuildLastAndAverageCostPrice queues one background
 * action per item, and composition items wait on their components.
 */
#region Usings
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Data.Common;
using RalnoRa.Entities;
using RalnoRa.Utils;
using RalnoRa.Framework;
using System.Windows.Forms;
using RalnoRa.Entities.SAFT;

#endregion

namespace RalnoRa.Data
{
    public partial class ItemStockProvider
    {
        public List<Stock> GetInventory(DateTime date, bool valuedByLastCostPrice)
        {
            string query = InventoryUtils.GetInventoryQuery(0, "@p_inventoryDate", 0);

            DbParameter[] parameters =
                {
                    _currentDb.CreateParameter("@p_inventoryDate", date)
                };

            List<InventoryGlobalExistenceData> globalExistenceList = InventoryUtils.FillDataFromDataTable(_currentDb.GetDataTable(query, parameters), true);
            // Orders rows by ItemKeyId through StringAsIntegerComparer.StringNumberCompare, not
            // plain string order. List.Sort is not stable, so rows that compare equal may come out
            // in any order.
            globalExistenceList.Sort((X, Y) =>
            {
                StringAsIntegerComparer c = new StringAsIntegerComparer(X.ItemKeyId, Y.ItemKeyId);
                return c.StringNumberCompare();
            });

            List<Stock> stockList = new List<Stock>();
            foreach (InventoryGlobalExistenceData iged in globalExistenceList)
            {
                Stock stock = new Stock();
                // StockType is cast to ProductCategory. Each of the six listed values maps to
                // itself, and any other value, including one outside the enum, falls back to M. So
                // ProductCategory on every Stock is one of those six.
                switch ((ProductCategory)iged.StockType)
                {
                    case ProductCategory.M:
                        stock.ProductCategory = ProductCategory.M;
                        break;
                    case ProductCategory.P:
                        stock.ProductCategory = ProductCategory.P;
                        break;
                    case ProductCategory.A:
                        stock.ProductCategory = ProductCategory.A;
                        break;
                    case ProductCategory.S:
                        stock.ProductCategory = ProductCategory.S;
                        break;
                    case ProductCategory.T:
                        stock.ProductCategory = ProductCategory.T;
                        break;
                    case ProductCategory.B:
                        stock.ProductCategory = ProductCategory.B;
                        break;
                    default:
                        stock.ProductCategory = ProductCategory.M;
                        break;
                };
                stock.ProductCode = iged.ItemKeyId;
                stock.ProductDescription = iged.ItemDescription;
                // When there is no barcode, ProductNumberCode falls back to the item key. It is
                // therefore only empty when ItemKeyId is empty too.
                if (!String.IsNullOrEmpty(iged.Barcode))
                {
                    stock.ProductNumberCode = iged.Barcode;
                }
                else
                {
                    stock.ProductNumberCode = stock.ProductCode;
                }
                stock.ClosingStockQuantity = iged.AvailableQuantity;
                // Looks up the unit by id in the global unit list, and an id missing from that
                // list gives the short name UND. This line expects GlobalListItemUnit to be
                // non-null. GetInventoryCheckList uses ?. on the list and falls back to UND in
                // that case as well.
                ItemUnitBE iube = GlobalVars.GlobalListItemUnit.FirstOrDefault(x => x.Id == iged.UnitOfSale);
                if (iube == null)
                {
                    stock.UnitOfMeasure = "UND";
                }
                else 
                {
                    stock.UnitOfMeasure = iube.ShortName;
                }
                // The same existence row carries both valuations, so switching the flag changes
                // only ClosingStockValue, never the quantity or the row set.
                if (valuedByLastCostPrice)
                {
                    stock.ClosingStockValue = iged.PCUValueExisting;
                }
                else
                {
                    stock.ClosingStockValue = iged.PCMValueExisting;
                }
                stockList.Add(stock);
            }

            return stockList;
        }

        /// <summary>
        /// The count sheet of a warehouse at a date: one row per stock-controlled item (of the inventory query) with its family,
        /// category, key, description, barcode, unit, purchase price, the quantity in stock, the count
        /// (0, to be filled in), whether it is discontinued and the date, in the column order the
        /// inventory import reads back.
        /// </summary>
        public DataTable GetInventoryCheckList(DateTime date, int warehouseId)
        {
            // Besides the date, the warehouse parameter name is passed to the query builder. Both
            // names bound below must match the placeholders the builder writes into the query
            // text.
            string query = InventoryUtils.GetInventoryQuery("@p_warehouseId", 0, "@p_inventoryDate", 0);
            DbParameter[] parameters =
                {
                    _currentDb.CreateParameter("@p_warehouseId", warehouseId),
                    _currentDb.CreateParameter("@p_inventoryDate", date)
                };
            List<InventoryGlobalExistenceData> existences = InventoryUtils.FillDataFromDataTable(_currentDb.GetDataTable(query, parameters), true);

            // Rows.Add fills columns by position. This column order and the order of the values
            // passed below must always be changed together.
            DataTable table = new DataTable("Inventory");
            table.Columns.Add("GroupId", typeof(int));
            table.Columns.Add("ProductCategory", typeof(int));
            table.Columns.Add("Itemkeyid", typeof(string));
            table.Columns.Add("Description", typeof(string));
            table.Columns.Add("Barcode", typeof(string));
            table.Columns.Add("UnitOfMeasure", typeof(string));
            table.Columns.Add("PurchaseNetPrice", typeof(decimal));
            table.Columns.Add("Quantity", typeof(decimal));
            table.Columns.Add("Count", typeof(decimal));
            table.Columns.Add("Discontinued", typeof(bool));
            table.Columns.Add("CheckDate", typeof(DateTime));
            foreach (InventoryGlobalExistenceData existence in existences)
            {
                // With a null unit list or an unknown UnitOfSale id, the unit column gets UND.
                // Discontinued is false when the existence row has no Item.
                ItemUnitBE unit = GlobalVars.GlobalListItemUnit?.FirstOrDefault(x => x.Id == existence.UnitOfSale);
                table.Rows.Add(existence.FamilyId, existence.StockType, existence.ItemKeyId, existence.ItemDescription, existence.Barcode,
                    unit == null ? "UND" : unit.ShortName, existence.PurchaseNetPrice, existence.AvailableQuantity, 0m, existence.Item?.Discontinued ?? false, date);
            }
            return table;
        }

        public event EventHandler<ProgressInfoEvent> ItemStockProgress;

        /// <summary>
        /// Rebuilds every item from taxPointDate on. Casting null to List&lt;int&gt; binds the call
        /// to the series overload instead of leaving the null argument's type open.
        /// </summary>
        public void RebuildItemStockOrders(DateTime taxPointDate)
        {
            RebuildItemStockOrders(taxPointDate, (List<int>)null);
        }

        /// <summary>
        /// Forwards with no item key and both flags false. A null seriesIds means no series
        /// restriction in GetRebuildStockQuery, which adds the SerieId IN clause only for a
        /// non-null list.
        /// </summary>
        public void RebuildItemStockOrders(DateTime taxPointDate, List<int> seriesIds)
        {
            RebuildItemStockOrders(taxPointDate, null, false, seriesIds, false);
        }

        /// <summary>
        /// Rebuilds a single item from DateTime.MinValue, the earliest representable date, with no
        /// series restriction.
        /// </summary>
        public void RebuildItemStockOrders(string ItemKeyId)
        {
            RebuildItemStockOrders(DateTime.MinValue, ItemKeyId, false, null, false);
        }

        /// <summary>
        /// Finds each item in the document that has a StockFlow 5 line in another document dated
        /// after the document's earliest line. Each such item is rebuilt from the earliest tax
        /// point date among the document's own lines of that item.
        /// </summary>
        internal void RebuildItemStockOrdersForPosteriorInventories(ItemTransactionDocument document)
        {
            // The SQL first stores the document's earliest line date in the session variable
            // @taxPointDate and then returns distinct item keys. StockFlow here is the line's own
            // column, not the document type's. Only @guid is bound from code.
            string query =
                @"set @taxPointDate = (select  min(taxpointdate) from documentsBodys where documentguid=@guid);
                            SELECT 
                                distinct itemKeyId
                            FROM
                                documentsBodys AS db
                            WHERE
                                db.TaxPointDate > @taxPointDate
		                            AND db.ItemKeyId in (select  distinct itemkeyid from documentsBodys where documentguid=@guid)
                                    AND db.StockFlow = 5
                                    AND db.DocumentGuid <> @guid;";

            // The query returns just the itemKeyId column, so each row is read through index 0
            // below.
            DataTable dt = _currentDb.GetDataTable(query, new IDbDataParameter[] { _currentDb.CreateParameter("@guid", document.Guid) });
            if (dt != null && dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    // Matches document details to the returned key ignoring case, so keys that
                    // differ only in case count as one item. A key with no matching detail is
                    // skipped and gets no rebuild.
                    List<SalesDocumentDetail> detailsOfItem = document.Details.Where(x => x.ItemKeyId.Equals(dt.Rows[i][0].ToString(), StringComparison.InvariantCultureIgnoreCase)).ToList();
                    if ( detailsOfItem.Count > 0)
                    {
                        // Example: if the document has lines of item K dated on day 3 and day 7, K
                        // is rebuilt from day 3 on, so its later inventory lines are replayed
                        // after this document's movements.
                        DateTime minTaxPointDate = detailsOfItem.Min(x => x.TaxPointDate);
                        RebuildItemStockOrders(minTaxPointDate, dt.Rows[i][0].ToString(), false, null, false);
                    }
                }
            }
           
        }

        private string GetRebuildStockQuery(string ItemKeyId, bool useDetailDefinition, List<int> seriesIds, bool afterInventory)
        {
            string query = string.Empty;

            // Fills LastInventory with the latest StockFlow 5 date per item, attribute code and
            // origin warehouse. It then overwrites each row with the smallest of those dates for
            // the item. Example: if item K's last inventory is day 10 in warehouse 1 and day 4 in
            // warehouse 2, both rows end up at day 4. The table is emptied first, so a single-item
            // run leaves only that item's rows.
            if (afterInventory)
            {
                query += @"
                    CREATE TABLE IF NOT EXISTS LastInventory
                    (
                        ItemKeyId VARCHAR(25),
                        AttributeCode VARCHAR(100),
                        WarehouseId INT,
                        TaxPointDate DATETIME,
                        INDEX(ItemKeyId, AttributeCode),
                        INDEX(TaxPointDate),
                        INDEX(WarehouseId)
                    );

                    DELETE FROM LastInventory;

                    INSERT INTO LastInventory(ItemKeyId, AttributeCode,WarehouseId,TaxPointDate)
                    SELECT 
                        db.ItemKeyId,
                        iad.StockAttributeCode,
                        db.originWarehouse,
                        MAX(db.TaxPointDate) AS TaxPointDate
                    FROM
                        documentsBodys db
                            LEFT JOIN
                        itemattributedetails iad ON db.guid = iad.detailGuid
                            INNER JOIN
                        xconfigdocumentstypes AS xcdt ON db.DocumentTypeId = xcdt.id
                    WHERE
                        xcdt.StockFlow = 5 " + (!string.IsNullOrWhiteSpace(ItemKeyId) ? " AND db.ItemKeyId=@p_itemKeyId" : string.Empty) + @"
                    GROUP BY db.ItemKeyId , iad.StockAttributeCode, db.originWarehouse;

                    UPDATE LastInventory AS li
                            LEFT JOIN
                        (SELECT 
                            ItemKeyId, MIN(TaxPointDate) AS MinDate
                        FROM
                            LastInventory
                        GROUP BY ItemKeyId) AS li2 ON li.ItemKeyId = li2.ItemKeyId 
                    SET 
                        li.TaxPointDate = li2.MinDate
                    " + (!string.IsNullOrWhiteSpace(ItemKeyId) ? " WHERE li.ItemKeyId = @p_itemKeyId" : string.Empty) + @";
                    ";
            }

            // When any composition exists, the direct document lines are combined by UNION ALL
            // with component rows derived from lines of composed items. Example: a line for 3
            // units of composed item K, where ItemsComposition gives 2 of component C, yields a
            // row for C with quantity 6 and an empty AttributeCode. The outer select fixes the
            // column order and sorts the combined set.
            if (GlobalVars.GlobalDictionaryItemCompositions.Count > 0)
            {
                // With useDetailDefinition true, StockFlow and the behaviour come from the line's
                // own columns instead of its document type. Two pairs of names are needed because
                // the direct part names the table and the component part uses the alias db. The
                // line table's column is StockBehavior and the type table's is StockBehaviour.
                string flowSource = useDetailDefinition ? "DocumentsBodys" : "xconfigdocumentstypes";
                string behaviorSource = useDetailDefinition ? "DocumentsBodys.StockBehavior" : "xconfigdocumentstypes.StockBehaviour";
                // In both parts, a line is kept when its flow is non-zero, or its flow is zero but
                // it has a RelationType 2 reference, or its own StockFlow differs from its type's.
                // The direct part also requires Items.StockControl = 1 and ItemType other than 12.
                // Child lines are kept only for items with TaxOverProfit = 0. Component rows skip
                // lines whose own StockFlow is 5.
                string compositionFlowSource = useDetailDefinition ? "db" : "xconfigdocumentstypes";
                // After an inventory, component rows are cut off against a LastInventory subquery
                // grouped by item and warehouse that ignores attribute codes. Direct rows instead
                // match the attribute code, treating null and empty as equal.
                string compositionBehaviorSource = useDetailDefinition ? "db.StockBehavior" : "xconfigdocumentstypes.StockBehaviour";
                //add a block for compositions
                query +=
                        @"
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
							Id,
							ReferenceQuantity,
                            NetPrice,
                            AttributeCode,
                            Discount
						from
						(
						SELECT 
							DocumentsBodys.ItemKeyId as ItemKeyId,
							DocumentsBodys.OriginWarehouse as OriginWareHouse,
							DocumentsBodys.Quantity as Quantity,
							" + flowSource + @".StockFlow as StockFlow,
							" + behaviorSource + @" as StockBehaviour,
							DocumentsBodys.TaxPointDate as TaxPointDate,
							DocumentsBodys.closeDate as CloseDate,
							DocumentsBodys.DocumentGuid as DocumentGuid,
							DocumentsBodys.Guid as Guid,
							documentsreferences.OriginBodyGuid as OriginBodyGuid,
							documentsreferences.RelationType as RelationType,
							DocumentsBodys.DocumentTypeId as DocumentTypeId,
							DocumentsBodys.destinationWarehouse as DestinationWareHouse,
							DocumentsBodys.TotalNetAmount as TotalNetAmount,
							DocumentsBodys.Id as Id,
							documentsreferences.Quantity as ReferenceQuantity,
                            DocumentsBodys.NetPrice,
                            ifnull(attribs.StockAttributeCode, '') as AttributeCode,
                            cast(DocumentsBodys.Discount as decimal(18,6)) as discount
						FROM
							DocumentsBodys 
								INNER JOIN 
                                    Items ON DocumentsBodys.ItemKeyId=Items.KeyId
								INNER JOIN 
                                    xconfigdocumentstypes ON DocumentsBodys.DocumentTypeId = xconfigdocumentstypes.Id
                                LEFT JOIN
                                    ItemAttributeDetails AS attribs ON DocumentsBodys.documentguid = attribs.DocumentGuid and DocumentsBodys.Guid = attribs.DetailGuid
								" + (afterInventory ? "LEFT JOIN LastInventory ON DocumentsBodys.ItemKeyId = LastInventory.ItemKeyID AND ifnull(attribs.StockAttributeCode,'') = ifnull(LastInventory.AttributeCode,'') AND DocumentsBodys.originWarehouse = LastInventory.WarehouseId" : string.Empty) + @"
								LEFT JOIN 
                                    documentsreferences ON documentsbodys.Guid = documentsreferences.DestinationBodyGuid AND documentsreferences.RelationType = 2
						WHERE
                            (" + flowSource + @".StockFlow <> 0 OR (" + flowSource + @".StockFlow = 0  AND documentsreferences.OriginBodyGuid is not null) OR (DocumentsBodys.StockFlow <> xconfigdocumentstypes.StockFlow)) AND
							Items.StockControl=1 AND items.ItemType <> 12 AND
                            " + (afterInventory ? "(DocumentsBodys.TaxPointDate >= LastInventory.TaxPointDate OR LastInventory.TaxPointDate IS NULL) AND" : string.Empty) + @"
                            DocumentsBodys.TaxPointDate>=@p_taxpointdate AND 
                            ((DocumentsBodys.ParentGuid<>'' AND Items.TaxOverProfit=0) OR (DocumentsBodys.ParentGuid is null or DocumentsBodys.ParentGuid = '' or DocumentsBodys.ParentGuid='00000000-0000-0000-0000-000000000000'))" +
                            (String.IsNullOrEmpty(ItemKeyId) ? string.Empty : " AND DocumentsBodys.ItemKeyId = @p_itemKeyId") +
                            (seriesIds == null ? string.Empty : " AND DocumentsBodys.SerieId IN (" + String.Join(",", seriesIds) + ")") + @"
                        GROUP BY
		                    DocumentsBodys.Guid,
		                    documentsreferences.OriginBodyGuid
						UNION ALL
						SELECT
							ic.CompositionKeyId as ItemKeyId,
							db.OriginWarehouse as OriginWarehouse,
							ic.Quantity * db.Quantity as Quantity,
							" + compositionFlowSource + @".StockFlow as StockFlow,
							" + compositionBehaviorSource + @" as StockBehaviour,
							db.TaxPointDate as TaxPointDate,
							db.CloseDate as CloseDate,
							db.DocumentGuid as DocumentGuid,
							db.Guid as Guid,
							documentsreferences.OriginBodyGuid as OriginBodyGuid,
							documentsreferences.RelationType as RelationType,
							db.documenttypeid as DocumentTypeId,
							db.destinationWarehouse as DestinationWarehouse,
							db.TotalNetAmount as TotalNetAmount,
							db.Id as Id,
							documentsreferences.Quantity as ReferenceQuantity,
                            db.NetPrice,
                            '' as AttributeCode,
                            cast(db.Discount as decimal(18,6)) AS Discount
						from 
                            ItemsComposition ic
						        inner join 
                                    DocumentsBodys db on ic.ItemKeyId = db.ItemKeyId
						        inner join 
                                    XConfigDocumentsTypes on db.DocumentTypeId = XConfigDocumentsTypes.Id
                                " + (afterInventory ? "LEFT JOIN (SELECT ItemKeyId, WarehouseId, MIN(TaxPointDate) AS TaxPointDate FROM LastInventory GROUP BY ItemKeyId, WarehouseId) AS LastInventory ON ic.CompositionKeyId = LastInventory.ItemKeyID AND db.originWarehouse = LastInventory.WarehouseId" : string.Empty) + @"
						        left join 
                                    DocumentsReferences on db.Guid = documentsreferences.DestinationBodyGuid AND documentsreferences.RelationType = 2
						where
                            (" + compositionFlowSource + @".StockFlow <> 0 OR (" + compositionFlowSource + @".StockFlow = 0  AND documentsreferences.OriginBodyGuid is not null) OR (db.StockFlow <> xconfigdocumentstypes.StockFlow)) AND
							db.TaxPointDate >= @p_taxpointdate AND
                            " + (afterInventory ? "(db.TaxPointDate >= LastInventory.TaxPointDate OR LastInventory.TaxPointDate IS NULL) AND" : string.Empty) + @"
                            db.StockFlow<>5" +
                            (String.IsNullOrEmpty(ItemKeyId) ? string.Empty : " AND ic.CompositionKeyId = @p_itemKeyId") +
                            (seriesIds == null ? string.Empty : " AND db.SerieId IN (" + String.Join(",", seriesIds) + ")") + @"
						) tabx
						ORDER BY ItemKeyId, TaxPointDate, Id;";
            }
            else
            {
                // Without compositions only direct lines are selected, with the same
                // useDetailDefinition choice of flow and behaviour source. The same filters apply
                // as in the direct part above.
                string stockFlow = useDetailDefinition ? "DocumentsBodys.StockFlow" : "xconfigdocumentstypes.StockFlow";
                string behavior = useDetailDefinition ? "DocumentsBodys.StockBehavior" : "xconfigdocumentstypes.StockBehaviour";
                // After an inventory, this branch also keeps lines with a non-zero
                // DestinationWarehouse even when they are dated before the last inventory. The
                // direct part of the composition branch does not do this.
                query +=
                    @"
						SELECT 
							DocumentsBodys.ItemKeyId as ItemKeyId,
							DocumentsBodys.OriginWarehouse as OriginWareHouse,
							DocumentsBodys.Quantity as Quantity, 
                            " + stockFlow + @" as StockFlow, 
							" + behavior + @" as StockBehaviour,
							DocumentsBodys.TaxPointDate as TaxPointDate,
							DocumentsBodys.closeDate as CloseDate,
							DocumentsBodys.DocumentGuid as DocumentGuid,
							DocumentsBodys.Guid as Guid,
							documentsreferences.OriginBodyGuid as OriginBodyGuid,
							documentsreferences.RelationType as RelationType,
							DocumentsBodys.DocumentTypeId as DocumentTypeId,
							DocumentsBodys.destinationWarehouse as DestinationWareHouse,
							DocumentsBodys.TotalNetAmount as TotalNetAmount,
							DocumentsBodys.Id as Id,
							documentsreferences.Quantity as ReferenceQuantity,
                            DocumentsBodys.NetPrice,
                            ifnull(attribs.StockAttributeCode, '') as AttributeCode,
                            cast(DocumentsBodys.Discount as decimal(18,6)) AS Discount
						FROM
							DocumentsBodys 
								INNER JOIN 
                                    Items ON DocumentsBodys.ItemKeyId=Items.KeyId
								INNER JOIN 
                                    xconfigdocumentstypes ON DocumentsBodys.DocumentTypeId = xconfigdocumentstypes.Id
                                LEFT JOIN
                                    ItemAttributeDetails AS attribs ON DocumentsBodys.documentguid = attribs.DocumentGuid and DocumentsBodys.Guid = attribs.DetailGuid
                                " + (afterInventory ? "LEFT JOIN LastInventory ON DocumentsBodys.ItemKeyId = LastInventory.ItemKeyID AND ifnull(attribs.StockAttributeCode,'') = ifnull(LastInventory.AttributeCode,'') AND DocumentsBodys.originWarehouse = LastInventory.WarehouseId" : string.Empty) + @"
								LEFT JOIN 
                                    documentsreferences ON documentsbodys.Guid = documentsreferences.DestinationBodyGuid AND documentsreferences.RelationType = 2
						WHERE 
                            (" + stockFlow + @" <> 0 OR (" + stockFlow + @" = 0 AND documentsreferences.OriginBodyGuid is not null) OR (DocumentsBodys.StockFlow <> xconfigdocumentstypes.StockFlow)) AND
							Items.StockControl = 1 AND
                            items.ItemType <> 12 AND
                            DocumentsBodys.TaxPointDate >= @p_taxpointdate AND
                            " + (afterInventory ? "(DocumentsBodys.TaxPointDate >= LastInventory.TaxPointDate OR LastInventory.TaxPointDate IS NULL OR DocumentsBodys.DestinationWarehouse <> 0) AND" : string.Empty) + @"
                            ((DocumentsBodys.ParentGuid<>'' AND Items.TaxOverProfit=0) OR (DocumentsBodys.ParentGuid is null or DocumentsBodys.ParentGuid = '' or DocumentsBodys.ParentGuid='00000000-0000-0000-0000-000000000000'))" +
                            (String.IsNullOrEmpty(ItemKeyId) ? string.Empty : " AND DocumentsBodys.ItemKeyId = @p_itemKeyId") +
                            (seriesIds == null ? string.Empty : " AND DocumentsBodys.SerieId IN (" + String.Join(",", seriesIds) + ")") + @"
                        GROUP BY
		                    DocumentsBodys.Guid,
		                    documentsreferences.OriginBodyGuid
						ORDER BY DocumentsBodys.ItemKeyId, DocumentsBodys.TaxPointDate, DocumentsBodys.Id;";
            }
            // GROUP BY Guid and OriginBodyGuid leaves one row per line and reference origin, so
            // repeated attribute rows from the left join do not repeat the line's quantity.
            return query;
        }

        public event EventHandler<MultiBackgroundActionsErrorsEventArgs> RebuildLastAndAverageCostPriceCompleted;


        /// <summary>
        /// Returns true when at least one DocumentsBodysExtraInfo row has a non-zero ExtraCost.
        /// When GetDataRow returns no row, the result is false.
        /// </summary>
        public bool ExistsExtraCosts()
        {
            string query = "SELECT COUNT(ExtraCost) AS NumExtraCost FROM DocumentsBodysExtraInfo WHERE ExtraCost <> 0";
            DataRow dr = _currentDb.GetDataRow(query);
            if (dr != null  && Convert.ToInt32(dr[0].ToString()) > 0)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Queues one cost-price action per item, with the item key as action Id and
        /// updateItemPrice copied into each parameter object. The completion handlers are attached
        /// before any action is added.
        /// </summary>
        public void RebuildLastAndAverageCostPrice(bool updateItemPrice = false)
        {

            MultiBackgroundActions mBackAllActions = new MultiBackgroundActions(500);
            mBackAllActions.BackgroundActionCompleted += new EventHandler<BackgroundActionCompletedArgs>(MultiBackgrounds_BackgroundActionCompleted);
            mBackAllActions.AllActionsCompleted += new EventHandler<MultiBackgroundActionsErrorsEventArgs>(MultiBackgrounds_AllActionsCompleted);
            // CountAllActions is set to the size of the full item list, whichever loop below
            // queues each item.
            mBackAllActions.CountAllActions = GlobalVars.GlobalListItemBE.Count;

            
            foreach (ItemBE item in GlobalVars.GlobalListItemBE)
            {
                // When the by-composition option is off, every item is queued for
                // RebuildLastAndAverageItemCostPrice. When it is on, only items that are not keys
                // of the composition dictionary are queued here.
                if (!GlobalVars.GlobalXConfigBE.OtherConfigurations.CalculateItemAveragePriceByComposition ||
                    !GlobalVars.GlobalDictionaryItemCompositions.ContainsKey(item.KeyId))
                {
                    RebuildLastAndAverageCostPriceParams rbp = new RebuildLastAndAverageCostPriceParams();
                    rbp.ItemKeyId = item.KeyId;
                    rbp.UpdateItemPrice = updateItemPrice;

                    MyAction<RebuildLastAndAverageCostPriceParams> mAction = new MyAction<RebuildLastAndAverageCostPriceParams>
                    {
                        Action = RebuildLastAndAverageItemCostPrice,
                        Parameter = rbp,
                        Id = item.KeyId
                    };

                    mBackAllActions.AddAction(mAction);
                }
            }

            // With the option on, each composed item gets a
            // RebuildLastAndAverageCostPriceByComposition action whose DependsOn lists its
            // component keys. For example, K made of C and D waits on the actions with Ids C and
            // D. Every dictionary key is queued, including keys absent from GlobalListItemBE.
            if (GlobalVars.GlobalXConfigBE.OtherConfigurations.CalculateItemAveragePriceByComposition)
            {
                foreach (string key in GlobalVars.GlobalDictionaryItemCompositions.Keys)
                {
                    RebuildLastAndAverageCostPriceParams rbp = new RebuildLastAndAverageCostPriceParams();
                    rbp.ItemKeyId = key;
                    rbp.UpdateItemPrice = updateItemPrice;
                    List<string> dependsOn = GlobalVars.GlobalDictionaryItemCompositions[key].Select(x => x.CompositionKeyId).ToList();
                    MyAction<RebuildLastAndAverageCostPriceParams> mAction = new MyAction<RebuildLastAndAverageCostPriceParams>
                    {
                        Action = RebuildLastAndAverageCostPriceByComposition,
                        Parameter = rbp,
                        Id = key,
                        DependsOn = dependsOn
                    };

                    mBackAllActions.AddAction(mAction);
                }
            }

        }
    }
}
