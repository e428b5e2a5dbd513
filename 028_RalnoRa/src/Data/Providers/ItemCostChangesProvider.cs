/*
 * Records and reads cost price changes for document lines in the ItemCostChanges table, where each
 * row links a document GUID and a line GUID to a previous and a current cost price. Save and the
 * two delete methods write that table directly, while GetCostPrices and GetCostPricesFromDocument
 * read it back for one item or one document. The two list builders turn an ItemCostChangeCriteria
 * into a parameterised SQL query that joins document lines to item prices. Each resulting row
 * becomes five ItemCostChange records, one per net price line, and GetCostPrices is called once
 * per row to supply the previous, document and average costs. Every statement runs through the
 * DbUniversal held in _currentDb.
 */
using RalnoRa.Utils;

using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Web;

using RalnoRa.Entities;

namespace RalnoRa.Data.Providers
{
    /// <summary>
    /// Holds no state besides the database handle, and each call builds its own parameters and SQL,
    /// so one instance can serve many calls in sequence.
    /// </summary>
    public class ItemCostChangesProvider
    {
        /// <summary>
        /// The database handle used to run every command and query. It is assigned only in the
        /// constructors and never replaced afterwards.
        /// </summary>
        private DbUniversal _currentDb;

        /// <summary>
        /// Captures the instance that Db.CurrentDatabase returns at construction time. A later
        /// change to that property does not reach an existing provider.
        /// </summary>
        public ItemCostChangesProvider()
        {
            _currentDb = Db.CurrentDatabase;
        }

        /// <summary>
        /// Runs every statement on the given DbUniversal instead of the current database, so
        /// callers can supply an instance they already hold.
        /// </summary>
        public ItemCostChangesProvider(DbUniversal context)
        {
            _currentDb = context;
        }


        /// <summary>
        /// Guarda en la tabla los datos de la variación de precio
        /// </summary>
        /// <param name="documentGuid">Guid del documento que realiza la variación</param>
        /// <param name="detailGuid">Guid de la línea del documento que realiza la variación</param>
        /// <param name="previousPrice">Coste anterior del artículo</param>
        /// <param name="currentPrice">Nuevo coste</param>
        public void Save(string documentGuid, string detailGuid, decimal previousPrice, decimal currentPrice)
        {
            // Each call inserts a new row, and this method does not check for an existing row with
            // the same detail GUID. GetCostPricesFromDocument keeps only the first row it reads
            // for each detail GUID.
            var args = new[]{
                _currentDb.CreateParameter("@p_documentGuid", documentGuid), 
                _currentDb.CreateParameter("@p_detailGuid", detailGuid),
                _currentDb.CreateParameter("@p_previousPrice", previousPrice),
                _currentDb.CreateParameter("@p_currentPrice", currentPrice)};

            String strCommand = "INSERT INTO ItemCostChanges(DocumentGuid, DetailGuid, PreviousCostPrice, CurrentCostPrice) VALUES (@p_documentGuid, @p_detailGuid, @p_previousPrice, @p_currentPrice)";

            // The four parameter names must match the placeholders in the INSERT text exactly,
            // because values are bound by name and not by position.
            _currentDb.ExecuteCommand(strCommand, args);
        }


        /// <summary>
        /// Elimina los registros de itemCostChanges relacionados con un documento
        /// </summary>
        /// <param name="DocumentGuid">Guid del documento a eliminar.</param>
        public void DeleteFromDocument(string DocumentGuid)
        {
            var args = new DbParameter[1];
            // One statement removes the rows of every line recorded under this document GUID. A
            // GUID that matches no row deletes nothing.
            String sqlCommand = "DELETE FROM ItemCostChanges WHERE DocumentGuid =@p_documentGuid";

            args[0] = Db.CurrentDatabase.CreateParameter("@p_documentGuid", DocumentGuid);

            _currentDb.ExecuteCommand(sqlCommand, args);
        }


        /// <summary>
        /// Elimina los registros de itemCostChanges relacionados con el guid de una línea de un documento.
        /// </summary>
        /// <param name="DetailGuid">Guid de la línea a eliminar.</param>
        public void DeleteFromDetail(String DetailGuid)
        {
            var args = new DbParameter[1];
            // Removes only the rows for a single document line and leaves the document's other
            // lines untouched.
            String sqlCommand = "DELETE FROM ItemCostChanges WHERE DetailGuid = @p_detailGuid";

            args[0] = Db.CurrentDatabase.CreateParameter("@p_detailGuid", DetailGuid);

            _currentDb.ExecuteCommand(sqlCommand, args);
        }


        /// <summary>
        /// Obtiene un conjunto de datos artículo/precios
        /// </summary>
        /// <param name="criteria">Criterios de filtrado del listado</param>
        /// <returns>Devuelve una lista de ItemCostChanges</returns>
        public List<ItemCostChange> GetItemCostData(ItemCostChangeCriteria criteria)
        {
            List<ItemCostChange> items = new List<ItemCostChange>();
            // Parameters are collected in a list because the number of series, document type, item
            // and entity parameters depends on the criteria.
            List<DbParameter> param = new List<DbParameter>();

            // Family and number bounds are inclusive on both ends. For example, numbers 10 to 20
            // keep 10, 15 and 20, and a minimum above the maximum keeps nothing.
            param.Add(_currentDb.CreateParameter("@p_familyId0", criteria.InitialFamilyKey));
            param.Add(_currentDb.CreateParameter("@p_familyId1", criteria.FinalFamilyKey));
            param.Add(_currentDb.CreateParameter("@p_number0", criteria.DocNumberFilterMin));
            param.Add(_currentDb.CreateParameter("@p_number1", criteria.DocNumberFilterMax));
            // Dates are sent as text, and the WHERE clause wraps both sides in DATE(), so only the
            // day is compared. A line created late on the final day still passes even if its time
            // is after the time part of DocDateFilterMax.
            param.Add(_currentDb.CreateParameter("@p_initialDate", criteria.DocDateFilterMin.ToString("yyyy-MM-dd H:mm:ss")));
            param.Add(_currentDb.CreateParameter("@p_finalDate", criteria.DocDateFilterMax.ToString("yyyy-MM-dd H:mm:ss")));

            // The series and document type filters are appended to the WHERE clause after the
            // family, number, date, item and entity conditions, so they apply to every document
            // line before GROUP BY.
            String orderFilter = " AND (";

            // Each selected series gets its own numbered parameter, so the ids reach the database
            // as values and not as SQL text. With ids 3 and 7 the fragment becomes " AND (
            // DB.SerieId = @p_serieId0 OR DB.SerieId = @p_serieId1 )".
            for (int i = 0; i < criteria.SelectedSeriesIds.Count; i++)
            {
                int serieId = criteria.SelectedSeriesIds[i];

                // The closing parenthesis is written when the value equals the list's last value,
                // not when the index is last, so a repeated id that matches the last one closes
                // the group early. An empty list leaves " AND (" open and the SQL cannot run, so
                // at least one series and one document type must be selected.
                if (serieId.Equals(criteria.SelectedSeriesIds.Last()))
                    orderFilter += string.Format(" DB.SerieId = @p_serieId{0} )", i);
                else
                    orderFilter += string.Format(" DB.SerieId = @p_serieId{0} OR", i);

                param.Add(_currentDb.CreateParameter(string.Format("@p_serieId{0}", i), serieId));
            }

            // A second parenthesised group follows directly after the first, so a line must match
            // one selected series and also one selected document type.
            orderFilter += " AND (";

            // Document types are numbered the same way under @p_docType{j}. These names differ
            // from the series names, so both groups can share one parameter list.
            for (int j = 0; j < criteria.SelectedDocTypesIds.Count; j++)
            {
                int docTypeId = criteria.SelectedDocTypesIds[j];

                if (docTypeId.Equals(criteria.SelectedDocTypesIds.Last()))
                    orderFilter += string.Format(" DB.DocumentTypeId = @p_docType{0} )", j);
                else
                    orderFilter += string.Format(" DB.DocumentTypeId = @p_docType{0} OR", j);

                param.Add(_currentDb.CreateParameter(string.Format("@p_docType{0}", j), docTypeId));
            }

            // <<WHERE>> is a placeholder that is replaced later with the assembled filter. The
            // INNER JOIN with itemcostchanges keeps only lines that have a recorded cost change,
            // and GROUP BY DB.ItemKeyId reduces the result to one row per item. As a result, each
            // item yields one set of five records however many of its lines matched.
            String sql = @" 
                        SELECT 
                            DB.SerieId,
                            DB.Number,
                            DB.CreationDate,
                            DB.EntityKeyId,
                            DB.ItemKeyId,
                            DB.ItemDescription,
                            itemcostchanges.DocumentGuid,
                            itemcostchanges.DetailGuid,
                            itemcostchanges.PreviousCostPrice,
                            itemcostchanges.CurrentCostPrice,
                            DB.DocumentTypeId,
                            DB.AverageCostPrice,
                            items.NetPrice1,
                            items.NetPrice2,
                            items.NetPrice3,
                            items.NetPrice4,
                            items.NetPrice5,
                            items.MarginRef1,
                            items.MarginRef2,
                            items.MarginRef3,
                            items.MarginRef4,
                            items.MarginRef5,
                            items.PurchaseNetPrice,
                            items.Description,
                            items.Tax1
                        FROM
                            documentsbodys AS DB
                                INNER JOIN
                            itemcostchanges ON itemcostchanges.DetailGuid = DB.Guid
                                INNER JOIN
                            (SELECT 
                                items.KeyId,
                                items.NetPrice1,
                                items.NetPrice2,
                                items.NetPrice3,
                                items.NetPrice4,
                                items.NetPrice5,
                                items.MarginRef1,
                                items.MarginRef2,
                                items.MarginRef3,
                                items.MarginRef4,
                                items.MarginRef5,
                                items.PurchaseNetPrice,
                                items.Description,
                                items.Tax1
                            FROM
                                items) AS items ON items.KeyId = DB.ItemKeyId <<WHERE>> 
                        GROUP BY DB.ItemKeyId ";

            // These family, number and date conditions are part of every query. The item and
            // entity conditions below are appended only when the matching criteria keys are set.
            String whereClause = @"WHERE
                    DB.ItemGroupId >= @p_familyId0 AND DB.ItemGroupId <= @p_familyId1 
                    AND DB.Number >= @p_number0 AND DB.Number <= @p_number1 
                    AND DATE(DB.CreationDate) >= DATE(@p_initialDate) AND DATE(DB.CreationDate) <= DATE(@p_finalDate) ";

            // The item key filter has four cases. Both keys empty adds nothing, only the initial
            // key gives a lower bound, only the final key gives an upper bound, and both keys give
            // a range.
            if (!string.IsNullOrEmpty(criteria.InitialItemKey))
            {
                if (string.IsNullOrEmpty(criteria.FinalItemKey))
                {
                    whereClause += " AND (DB.ItemKeyId >= @p_itemKeyId0) ";
                    param.Add(_currentDb.CreateParameter("@p_itemKeyId0", criteria.InitialItemKey));
                }
                else
                {
                    // Testing both BETWEEN orders makes the range work whichever key is smaller.
                    // For example, keys "B" and "A" still match "A", "AB" and "B" through the
                    // second BETWEEN.
                    whereClause += " AND (DB.ItemKeyId BETWEEN @p_itemKeyId0 AND @p_itemKeyId1 OR DB.ItemKeyId BETWEEN @p_itemKeyId1 AND @p_itemKeyId0) ";
                    param.Add(_currentDb.CreateParameter("@p_itemKeyId0", criteria.InitialItemKey));
                    param.Add(_currentDb.CreateParameter("@p_itemKeyId1", criteria.FinalItemKey));
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(criteria.FinalItemKey))
                {
                    // With only a final key, the upper bound is bound to the name @p_itemKeyId0,
                    // because this branch never adds @p_itemKeyId1.
                    whereClause += " AND (DB.ItemKeyId <= @p_itemKeyId0) ";
                    param.Add(_currentDb.CreateParameter("@p_itemKeyId0", criteria.FinalItemKey));
                }
            }

            // Entity keys follow the same four cases and the same two-way BETWEEN as item keys,
            // under their own parameter names.
            if (!string.IsNullOrEmpty(criteria.InitialEntityKey))
            {
                if (string.IsNullOrEmpty(criteria.FinalEntityKey))
                {
                    whereClause += " AND (DB.EntityKeyId >= @p_entityKeyId0) ";
                    param.Add(_currentDb.CreateParameter("@p_entityKeyId0", criteria.InitialEntityKey));
                }
                else
                {
                    whereClause += " AND (DB.EntityKeyId BETWEEN @p_entityKeyId0 AND @p_entityKeyId1 OR DB.EntityKeyId BETWEEN @p_entityKeyId1 AND @p_entityKeyId0) ";
                    param.Add(_currentDb.CreateParameter("@p_entityKeyId0", criteria.InitialEntityKey));
                    param.Add(_currentDb.CreateParameter("@p_entityKeyId1", criteria.FinalEntityKey));
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(criteria.FinalEntityKey))
                {
                    whereClause += " AND (DB.EntityKeyId <= @p_entityKeyId0) ";
                    param.Add(_currentDb.CreateParameter("@p_entityKeyId0", criteria.FinalEntityKey));
                }
            }

            // The replacement happens only after all optional conditions are appended. Each
            // parameter added above is created in the same branch that writes its placeholder, so
            // the list and the SQL stay in step.
            sql = sql.Replace("<<WHERE>>", whereClause + orderFilter);

            var dt = _currentDb.GetDataTable(sql, param.ToArray());

            // A null table produces an empty list instead of an exception.
            if (dt != null)
            {
                foreach (System.Data.DataRow dr in dt.Rows)
                {
                    String itemKeyId = string.Empty;

                    // A null item key becomes an empty string, and GetCostPrices then looks that
                    // up as an item key of "".
                    if (!dr.IsNull("ItemKeyId"))
                        itemKeyId = dr["ItemKeyId"].ToString();

                    // This adds one extra query per grouped row. The item's newest recorded cost
                    // change supplies the previous, document and average costs, whichever document
                    // matched the filters here, and any missing value comes back as zero.
                    decimal[] itemCostPrice = GetCostPrices(itemKeyId);

                    // Zero counts as missing, and the fallbacks run in this order. For example,
                    // [0, 0, 0] with a purchase price of 12.50 and a line average of 11 becomes
                    // [12.50, 12.50, 11]. The document cost copies the already replaced previous
                    // cost, so swapping the first two steps would copy a zero instead.
                    if (itemCostPrice[0] == 0.00M)
                        itemCostPrice[0] = dr.IsNull("PurchaseNetPrice") ? 0.00M : StringUtils.StringToDecimal(dr["PurchaseNetPrice"].ToString());

                    if (itemCostPrice[1] == 0.00M)
                        itemCostPrice[1] = itemCostPrice[0];

                    if (itemCostPrice[2] == 0.00M)
                        itemCostPrice[2] = dr.IsNull("AverageCostPrice") ? 0.00M : StringUtils.StringToDecimal(dr["AverageCostPrice"].ToString());

                    // Each row expands into five records, one for each item net price line from 1
                    // to 5. The records share the same costs and differ only in their current
                    // price and margin reference.
                    for (int i = 1; i <= 5; i++)
                    {
                        ItemCostChange item = new ItemCostChange();

                        item.PriceLine = i;
                        item.ItemKeyId = itemKeyId;

                        if (!dr.IsNull("ItemDescription"))
                            item.ItemDescription = dr["ItemDescription"].ToString();

                        if (!dr.IsNull("DocumentGuid"))
                            item.DocumentGuid = dr["DocumentGuid"].ToString();

                        if (!dr.IsNull("DetailGuid"))
                            item.DetailGuid = dr["DetailGuid"].ToString();

                        // Tax1 is parsed from its text form, so Convert.ToInt32 needs whole-number
                        // text. A value such as "21.5" throws FormatException, and the exception
                        // leaves the method without returning a list.
                        if (!dr.IsNull("Tax1"))
                            item.Tax1 = Convert.ToInt32(dr["Tax1"].ToString());
                        else
                            item.Tax1 = 0;

                        // The three costs come from the array computed once per row, so all five
                        // records show identical previous, document and average values.
                        item.PreviousValue = itemCostPrice[0];
                        item.DocumentValue = itemCostPrice[1];
                        item.AverageCostPrice = itemCostPrice[2];

                        // Variation compares the document cost with the previous cost through
                        // Calculate.CalculateMargin. It depends only on the row, so it is the same
                        // on all five records.
                        item.Variation = Calculate.CalculateMargin(item.DocumentValue, item.PreviousValue, true);

                        // Picks the net price column that matches the loop counter, so record 3
                        // carries NetPrice3 as its CurrentValue.
                        switch (i)
                        {
                            case 1:
                                item.CurrentValue = StringUtils.StringToDecimal(dr["NetPrice1"].ToString());
                                break;

                            case 2:
                                item.CurrentValue = StringUtils.StringToDecimal(dr["NetPrice2"].ToString());
                                break;

                            case 3:
                                item.CurrentValue = StringUtils.StringToDecimal(dr["NetPrice3"].ToString());
                                break;

                            case 4:
                                item.CurrentValue = StringUtils.StringToDecimal(dr["NetPrice4"].ToString());
                                break;

                            case 5:
                                item.CurrentValue = StringUtils.StringToDecimal(dr["NetPrice5"].ToString());
                                break;
                        }

                        // Relates this line's current net price to the document cost through the
                        // same margin calculation used for Variation.
                        item.CurrentValuePercentage = Calculate.CalculateMargin(item.CurrentValue, item.DocumentValue, true);

                        // NewValue applies the line's MarginRefN to the document cost through
                        // CalculatePriceByPercentage, and NewValuePercentage measures the result
                        // back against that cost. When MarginRefN is null, neither property is
                        // assigned on the record.
                        switch (item.PriceLine)
                        {
                            case 1:

                                if (!dr.IsNull("MarginRef1"))
                                {
                                    decimal MarginRef1 = StringUtils.StringToDecimal(dr["MarginRef1"].ToString());

                                    item.NewValue = Calculate.CalculatePriceByPercentage(MarginRef1, item.DocumentValue, true);

                                    item.NewValuePercentage = Calculate.CalculateMargin(item.NewValue, item.DocumentValue, true);
                                }
                                break;

                            case 2:

                                if (!dr.IsNull("MarginRef2"))
                                {
                                    decimal MarginRef2 = StringUtils.StringToDecimal(dr["MarginRef2"].ToString());

                                    item.NewValue = Calculate.CalculatePriceByPercentage(MarginRef2, item.DocumentValue, true);

                                    item.NewValuePercentage = Calculate.CalculateMargin(item.NewValue, item.DocumentValue, true);
                                }
                                break;

                            case 3:

                                if (!dr.IsNull("MarginRef3"))
                                {
                                    decimal MarginRef3 = StringUtils.StringToDecimal(dr["MarginRef3"].ToString());

                                    item.NewValue = Calculate.CalculatePriceByPercentage(MarginRef3, item.DocumentValue, true);

                                    item.NewValuePercentage = Calculate.CalculateMargin(item.NewValue, item.DocumentValue, true);
                                }
                                break;

                            case 4:

                                if (!dr.IsNull("MarginRef4"))
                                {
                                    decimal MarginRef4 = StringUtils.StringToDecimal(dr["MarginRef4"].ToString());

                                    item.NewValue = Calculate.CalculatePriceByPercentage(MarginRef4, item.DocumentValue, true);

                                    item.NewValuePercentage = Calculate.CalculateMargin(item.NewValue, item.DocumentValue, true);
                                }
                                break;

                            case 5:

                                if (!dr.IsNull("MarginRef5"))
                                {
                                    decimal MarginRef5 = StringUtils.StringToDecimal(dr["MarginRef5"].ToString());

                                    item.NewValue = Calculate.CalculatePriceByPercentage(MarginRef5, item.DocumentValue, true);

                                    item.NewValuePercentage = Calculate.CalculateMargin(item.NewValue, item.DocumentValue, true);
                                }
                                break;
                        }

                        // The record is added whether or not a margin reference was present for
                        // its line.
                        items.Add(item);
                    }
                }
            }

            // An empty list means either that no rows matched or that the query returned a null
            // table.
            return items;
        }



        /// <summary>
        /// Obtiene un conjunto de datos artículo/precios en fujnción de los criterios de pedidos de compra
        /// </summary>
        /// <param name="criteria">Criterios de filtrado del listado</param>
        /// <returns>Devuelve una lista de ItemCostChanges</returns>
        public List<ItemCostChange> GetItemCostFromPurchase(ItemCostChangeCriteria criteria)
        {
            
            // Builds the same five-per-item records as GetItemCostData, but starts from document
            // lines alone. There is no join with itemcostchanges and no family, item or entity
            // filter, so any line within the number, date, series and document type limits counts.
            List<ItemCostChange> items = new List<ItemCostChange>();
            List<DbParameter> param = new List<DbParameter>();

            // Number and date bounds are inclusive, and dates compare by day only, as in
            // GetItemCostData.
            param.Add(_currentDb.CreateParameter("@p_number0", criteria.DocNumberFilterMin));
            param.Add(_currentDb.CreateParameter("@p_number1", criteria.DocNumberFilterMax));
            param.Add(_currentDb.CreateParameter("@p_initialDate", criteria.DocDateFilterMin.ToString("yyyy-MM-dd H:mm:ss")));
            param.Add(_currentDb.CreateParameter("@p_finalDate", criteria.DocDateFilterMax.ToString("yyyy-MM-dd H:mm:ss")));

            // The series and document type groups are built the same way as in GetItemCostData and
            // use the same parameter names.
            String orderFilter = " AND (";

            for (int i = 0; i < criteria.SelectedSeriesIds.Count; i++)
            {
                int serieId = criteria.SelectedSeriesIds[i];

                if (serieId.Equals(criteria.SelectedSeriesIds.Last()))
                    orderFilter += string.Format(" DB.SerieId = @p_serieId{0} )", i);
                else
                    orderFilter += string.Format(" DB.SerieId = @p_serieId{0} OR", i);

                param.Add(_currentDb.CreateParameter(string.Format("@p_serieId{0}", i), serieId));
            }

            orderFilter += " AND (";

            for (int j = 0; j < criteria.SelectedDocTypesIds.Count; j++)
            {
                int docTypeId = criteria.SelectedDocTypesIds[j];

                if (docTypeId.Equals(criteria.SelectedDocTypesIds.Last()))
                    orderFilter += string.Format(" DB.DocumentTypeId = @p_docType{0} )", j);
                else
                    orderFilter += string.Format(" DB.DocumentTypeId = @p_docType{0} OR", j);

                param.Add(_currentDb.CreateParameter(string.Format("@p_docType{0}", j), docTypeId));
            }

            // Without the itemcostchanges join, the document and line GUIDs come from
            // documentsbodys itself through DocumentGuid and Guid. GROUP BY DB.ItemKeyId again
            // leaves one row per item.
            String sql = @"
                        SELECT 
                            DB.SerieId,
                            DB.Number,
                            DB.CreationDate,
                            DB.EntityKeyId,
                            DB.ItemKeyId,
                            DB.ItemDescription,
                            DB.DocumentTypeId,
                            DB.AverageCostPrice,
                            DB.DocumentGuid,
                            DB.Guid,
                            items.NetPrice1,
                            items.NetPrice2,
                            items.NetPrice3,
                            items.NetPrice4,
                            items.NetPrice5,
                            items.MarginRef1,
                            items.MarginRef2,
                            items.MarginRef3,
                            items.MarginRef4,
                            items.MarginRef5,
                            items.PurchaseNetPrice,
                            items.Description,
                            items.Tax1
                        FROM
                            documentsbodys AS DB
                                INNER JOIN
                            (SELECT 
                                items.KeyId,
                                items.NetPrice1,
                                items.NetPrice2,
                                items.NetPrice3,
                                items.NetPrice4,
                                items.NetPrice5,
                                items.MarginRef1,
                                items.MarginRef2,
                                items.MarginRef3,
                                items.MarginRef4,
                                items.MarginRef5,
                                items.PurchaseNetPrice,
                                items.Description,
                                items.Tax1
                            FROM
                                items) AS items ON items.KeyId = DB.ItemKeyId <<WHERE>> GROUP BY DB.ItemKeyId
                        ";

            // Here the series and document type groups are joined to the WHERE text before the
            // replacement, which gives the final SQL the same shape as in GetItemCostData.
            String whereClause = @"WHERE
                    DB.Number >= @p_number0 AND DB.Number <= @p_number1 
                    AND DATE(DB.CreationDate) >= DATE(@p_initialDate) AND DATE(DB.CreationDate) <= DATE(@p_finalDate) " + orderFilter;

            sql = sql.Replace("<<WHERE>>", whereClause);

            var dt = _currentDb.GetDataTable(sql, param.ToArray());

            if (dt != null)
            {
                foreach (System.Data.DataRow dr in dt.Rows)
                {
                    String itemKeyId = string.Empty;

                    if (!dr.IsNull("ItemKeyId"))
                        itemKeyId = dr["ItemKeyId"].ToString();

                    // Costs still come from GetCostPrices. An item with no recorded cost change
                    // therefore starts at zeros and relies on the PurchaseNetPrice and
                    // AverageCostPrice fallbacks that follow.
                    decimal[] itemCostPrice = GetCostPrices(itemKeyId);

                    if (itemCostPrice[0] == 0.00M)
                        itemCostPrice[0] = dr.IsNull("PurchaseNetPrice") ? 0.00M : StringUtils.StringToDecimal(dr["PurchaseNetPrice"].ToString());

                    // As above, the document cost copies the previous cost only after that one has
                    // received its own fallback.
                    if (itemCostPrice[1] == 0.00M)
                        itemCostPrice[1] = itemCostPrice[0];

                    if (itemCostPrice[2] == 0.00M)
                        itemCostPrice[2] = dr.IsNull("AverageCostPrice") ? 0.00M : StringUtils.StringToDecimal(dr["AverageCostPrice"].ToString());

                    for (int i = 1; i <= 5; i++)
                    {
                        ItemCostChange item = new ItemCostChange();

                        item.PriceLine = i;
                        item.ItemKeyId = itemKeyId;

                        if (!dr.IsNull("ItemDescription"))
                            item.ItemDescription = dr["ItemDescription"].ToString();

                        if (!dr.IsNull("DocumentGuid"))
                            item.DocumentGuid = dr["DocumentGuid"].ToString();

                        // DetailGuid is filled from the line's own Guid column, because this query
                        // selects no itemcostchanges columns.
                        if (!dr.IsNull("Guid"))
                            item.DetailGuid = dr["Guid"].ToString();  

                        // The same rule as in GetItemCostData applies: Tax1 must hold whole-number
                        // text, or Convert.ToInt32 throws.
                        if (!dr.IsNull("Tax1"))
                            item.Tax1 = Convert.ToInt32(dr["Tax1"].ToString());
                        else
                            item.Tax1 = 0;

                        item.PreviousValue = itemCostPrice[0];
                        item.DocumentValue = itemCostPrice[1];
                        item.AverageCostPrice = itemCostPrice[2];

                        // Variation depends only on the row, so all five records of an item share
                        // it.
                        item.Variation = Calculate.CalculateMargin(item.DocumentValue, item.PreviousValue, true);

                        switch (i)
                        {
                            case 1:
                                item.CurrentValue = StringUtils.StringToDecimal(dr["NetPrice1"].ToString());
                                break;

                            case 2:
                                item.CurrentValue = StringUtils.StringToDecimal(dr["NetPrice2"].ToString());
                                break;

                            case 3:
                                item.CurrentValue = StringUtils.StringToDecimal(dr["NetPrice3"].ToString());
                                break;

                            case 4:
                                item.CurrentValue = StringUtils.StringToDecimal(dr["NetPrice4"].ToString());
                                break;

                            case 5:
                                item.CurrentValue = StringUtils.StringToDecimal(dr["NetPrice5"].ToString());
                                break;
                        }

                        // Compares line N's current net price with the document cost, as in
                        // GetItemCostData.
                        item.CurrentValuePercentage = Calculate.CalculateMargin(item.CurrentValue, item.DocumentValue, true);

                        // NewValue and NewValuePercentage are set only when the matching
                        // MarginRefN is not null, and stay unassigned otherwise.
                        switch (item.PriceLine)
                        {
                            case 1:

                                if (!dr.IsNull("MarginRef1"))
                                {
                                    decimal MarginRef1 = StringUtils.StringToDecimal(dr["MarginRef1"].ToString());

                                    item.NewValue = Calculate.CalculatePriceByPercentage(MarginRef1, item.DocumentValue, true);

                                    item.NewValuePercentage = Calculate.CalculateMargin(item.NewValue, item.DocumentValue, true);
                                }
                                break;

                            case 2:

                                if (!dr.IsNull("MarginRef2"))
                                {
                                    decimal MarginRef2 = StringUtils.StringToDecimal(dr["MarginRef2"].ToString());

                                    item.NewValue = Calculate.CalculatePriceByPercentage(MarginRef2, item.DocumentValue, true);

                                    item.NewValuePercentage = Calculate.CalculateMargin(item.NewValue, item.DocumentValue, true);
                                }
                                break;

                            case 3:

                                if (!dr.IsNull("MarginRef3"))
                                {
                                    decimal MarginRef3 = StringUtils.StringToDecimal(dr["MarginRef3"].ToString());

                                    item.NewValue = Calculate.CalculatePriceByPercentage(MarginRef3, item.DocumentValue, true);

                                    item.NewValuePercentage = Calculate.CalculateMargin(item.NewValue, item.DocumentValue, true);
                                }
                                break;

                            case 4:

                                if (!dr.IsNull("MarginRef4"))
                                {
                                    decimal MarginRef4 = StringUtils.StringToDecimal(dr["MarginRef4"].ToString());

                                    item.NewValue = Calculate.CalculatePriceByPercentage(MarginRef4, item.DocumentValue, true);

                                    item.NewValuePercentage = Calculate.CalculateMargin(item.NewValue, item.DocumentValue, true);
                                }
                                break;

                            case 5:

                                if (!dr.IsNull("MarginRef5"))
                                {
                                    decimal MarginRef5 = StringUtils.StringToDecimal(dr["MarginRef5"].ToString());

                                    item.NewValue = Calculate.CalculatePriceByPercentage(MarginRef5, item.DocumentValue, true);

                                    item.NewValuePercentage = Calculate.CalculateMargin(item.NewValue, item.DocumentValue, true);
                                }
                                break;
                        }

                        // Five records are added per grouped row, so a result of k items holds 5k
                        // records.
                        items.Add(item);
                    }
                }
            }
            

            return items;
        }

        /// <summary>
        /// Obtiene el coste del artículo en función de la tabla ItemCostChanges
        /// </summary>
        /// <param name="itemKeyId">Artículo a buscar.</param>
        /// <param name="attributeCode">Attribute combination of the lines to read (empty: any line of the item).</param>
        /// <returns>Previous Cost Price, Document Cost Price, Average Cost Price</returns>
        public decimal[] GetCostPrices(string itemKeyId, string attributeCode = "")
        {
            // Index 0 holds the previous cost, 1 the document cost and 2 the line's average cost.
            // All three start at zero, and callers treat zero as "not found" and substitute their
            // own fallbacks.
            decimal[] itemCosts = new decimal[3] { 0.00M, 0.00M, 0.00M };

            // A null attributeCode is sent as an empty string, which the WHERE clause treats as
            // any attribute combination.
            var args = new[] { _currentDb.CreateParameter("@p_itemKeyId", itemKeyId), _currentDb.CreateParameter("@p_attributeCode", attributeCode ?? "") };

            // The LEFT JOIN keeps lines that have no attribute details, and IFNULL maps their
            // missing code to "". A non-empty attributeCode therefore excludes those lines, while
            // an empty one matches every line of the item. ORDER BY TaxPointDate DESC LIMIT 1
            // keeps only the newest line, so the result reflects the latest recorded change for
            // the item.
            String sql = @"
                            SELECT  
                                itemcostchanges.PreviousCostPrice, 
                                itemcostchanges.CurrentCostPrice, 
                                DB.AverageCostPrice 
                            FROM 
                                itemcostchanges 
                            INNER JOIN 
                                documentsbodys AS DB ON itemcostchanges.DetailGuid = DB.Guid 
                            LEFT JOIN 
                                itemattributedetails AS Attribs ON Attribs.DocumentGuid = itemcostchanges.DocumentGuid AND Attribs.DetailGuid = itemcostchanges.DetailGuid 
                            WHERE 
                                DB.ItemKeyId = @p_itemKeyId 
                                AND (@p_attributeCode = '' OR IFNULL(Attribs.StockAttributeCode, '') = @p_attributeCode) 
                            ORDER BY DB.TaxPointDate DESC LIMIT 1";

            // If GetDataRow returns null, all three costs stay zero.
            var row = _currentDb.GetDataRow(sql, args);

            if (row != null)
            {
                // Each column is checked on its own, so a null average cost still lets the two
                // recorded cost prices through.
                if (!row.IsNull("PreviousCostPrice"))
                    itemCosts[0] = StringUtils.StringToDecimal(row["PreviousCostPrice"].ToString());

                if (!row.IsNull("CurrentCostPrice"))
                    itemCosts[1] = StringUtils.StringToDecimal(row["CurrentCostPrice"].ToString());

                if (!row.IsNull("AverageCostPrice"))
                    itemCosts[2] = StringUtils.StringToDecimal(row["AverageCostPrice"].ToString());
            }

            return itemCosts;
        }

        /// <summary>
        /// Devuelve una lista de precios (precio anterior, precio actual) de los artículos de un documento.
        /// </summary>
        /// <param name="documentGuid">Guid del documento origen de variación de precios.</param>
        /// <returns>Diccionario clave, línea del documento - precio anterior, precio actual </returns>
        public Dictionary<string, Tuple<decimal, decimal>> GetCostPricesFromDocument(string documentGuid)
        {
            // The dictionary is keyed by detail GUID, and each tuple holds the previous cost as
            // Item1 and the current cost as Item2.
            Dictionary<string, Tuple<decimal, decimal>> result = new Dictionary<string, Tuple<decimal, decimal>>();
            // Any failure in the query or in reading a row is logged and not rethrown. The
            // dictionary is returned with whatever entries were added before the error, possibly
            // none.
            try
            {
                var args = new[] { _currentDb.CreateParameter("@p_documentGuid", documentGuid) };

                String sql = @"
                            SELECT
	                            DetailGuid,
                                PreviousCostPrice,
                                CurrentCostPrice
                            FROM
                                itemcostchanges
                            WHERE
	                            DocumentGuid = @p_documentGuid";

                var dt = _currentDb.GetDataTable(sql, args);

                if (dt != null)
                {
                    foreach (System.Data.DataRow dr in dt.Rows)
                    {
                        String detailGuild = dr["DetailGuid"].ToString();
                        decimal previousPrice = StringUtils.StringToDecimal(dr["PreviousCostPrice"].ToString());
                        decimal currentPrice = StringUtils.StringToDecimal(dr["CurrentCostPrice"].ToString());

                        // When a document has several rows for one line, only the first row read
                        // is kept. Later duplicates are skipped instead of triggering the
                        // ArgumentException that Dictionary.Add throws for an existing key.
                        if (!result.ContainsKey(detailGuild))
                            result.Add(detailGuild, new Tuple<decimal, decimal>(previousPrice, currentPrice));
                    }
                }
            }
            catch(Exception error)
            {
                Log.Write(error);
            }
            return result;
        }
    }
}
