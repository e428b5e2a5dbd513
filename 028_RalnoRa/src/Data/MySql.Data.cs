/*
 * Loads the lines of one stored sales document, or the open lines of one table, from MySQL. It
 * turns each row into a document body object and builds a new header whose totals are summed from
 * those lines. A SQL template with placeholders is filled in step by step to choose how lines
 * merge, which rows are picked and how they are sorted, and the result is then read row by row.
 * Cash in and cash out rows are kept apart from the other lines; the others get attribute, batch
 * and serial data from global caches and, when they pass a sign check, add into the header totals.
 * On any error the outputs are set to null and the exception is logged.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using MySql.Data.MySqlClient;

namespace RalnoRa.Data
{
    public partial class MySqlDA
    {
    
        #region GetHeaderAndBodysFromTable
        /// <summary>
        /// Reads rows from documentsTable and fills docBodys in query order. When documentsTable is
        /// not the temporary table, docHeader must carry the Number to look up, because that value
        /// goes into the SQL before docHeader is replaced by a new header. table is only used with
        /// the temporary table, where it selects rows by SaleZoneAreaObjectId. groupOnAccount
        /// decides whether lines of the same item may merge into one row. On failure, docHeader and
        /// docBodys come back null instead of an exception being thrown.
        /// </summary>
        public void GetHeaderAndBodysFromTable(int table, int documentTypeId, int serieId, ref RalnoRa.Entities.DocumentHeaderBE docHeader, out List<RalnoRa.Entities.DocumentBodyBE> docBodys, string documentsTable, bool groupOnAccount, List<RalnoRa.Entities.DocumentBodyBE> listCashMovements)
        {

            // Declared outside the try so the finally block can still reach the reader and close
            // it when building the query, running it or reading it throws.
            MySqlDataReader dr = null;

            try
            {
                // The placeholders in double angle brackets are each replaced below before the
                // query runs. DocumentTypeId and SerieId are literal values from the parameters,
                // not columns, so every row reports the ids passed in. Quantity and the money
                // totals are summed over the GROUP BY, so rows that fall into one group come back
                // as one line. Columns that are neither grouped nor summed take their value from
                // one of the merged rows. The LEFT JOINs keep lines with no matching group, item,
                // tax or unit, and ifnull turns the missing texts into empty strings.
                string strSQL = "SELECT tmpDocTable.Id, " +
                                "       tmpDocTable.Session, " +
                                "       tmpDocTable.Shift, " +
                                "       tmpDocTable.SaleZoneAreaObjectId, \t\t" +
		                        "<<DOCUMENTTYPEID>> as DocumentTypeId, " +
                                "       <<SERIEID>> as SerieId, " +
                                "       tmpDocTable.Terminal, " +
                                "       tmpDocTable.NumDocCX, " +
                                "       tmpDocTable.Number, " +
                                "       tmpDocTable.OrderNumber, " +
                                "       tmpDocTable.SessionDate, " +
                                "       tmpDocTable.CreationUserId, " +
                                "       tmpDocTable.CreationDate, " +
                                "       tmpDocTable.CloseUserId, " +
                                "       tmpDocTable.CloseDate, " +
                                "       tmpDocTable.SortNumber, " +
                                "       tmpDocTable.SortLevel, " +
                                "       tmpDocTable.EntityKeyId, " +
                                "       tmpDocTable.ItemKeyId, " +
                                "       tmpDocTable.ItemGroupId, " +
                                "       tmpDocTable.ItemDescription, " +
                                "       tmpDocTable.ItemType, " +
                                "       sum(tmpDocTable.Quantity) as Quantity, " +
                                "       tmpDocTable.RetailPrice, " +
                                "       tmpDocTable.TaxId, " +
                                "       tmpDocTable.TaxValue, " +
                                "       tmpDocTable.Discount, " +
                                "       tmpDocTable.DiscountValue, " +
                                "       sum(tmpDocTable.TotalIncome) as TotalIncome, " +
                                "       sum(tmpDocTable.TotalTaxes) as TotalTaxes, " +
                                "       sum(tmpDocTable.TotalDiscounts) as TotalDiscounts, " +
                                "       sum(tmpDocTable.Total) as Total, " +
                                "       tmpDocTable.PaymentType, " +
                                "       tmpDocTable.Deleted, " +
                                "       tmpDocTable.DeletedDate, " +
                                "       tmpDocTable.Bar, " +
		                        "tmpDocTable.IdShop, " +
		                        "tmpDocTable.ReasonsCancellation, " +
		                        "tmpDocTable.Observation, " +
                                "tmpDocTable.IsOffer, " +
		                        "case when IGroups.DocumentsPrintingOrder > 0 " +
		                        "then IGroups.DocumentsPrintingOrder " +
		                        "else 999999999 end AS PrintItemOrder, " +
                                "ifnull(XConfigTaxes.DocumentDescription,'') as TaxDocDescription," +
                                "ifnull(tmpDocTable.SortKey,0) as SortKey," +
                                "ifnull(tmpDocTable.HoldingTaxValue,0) as HoldingTaxValue," +
                                "ifnull(tmpDocTable.TotalHoldingTaxes,0) as TotalHoldingTaxes," +
                                "ifnull(tmpDocTable.CurrencyId, 1) as CurrencyId, " +
                                "tmpDocTable.CurrencyRate," +
                                "ifnull(XConfigItemsUnits.Description,'') as ItemUnitDescription," +
                                "ifnull(XConfigItemsUnits.ShortName,'') as ItemUnit," +
                                "tmpDocTable.PaymentDivisionDiscount as PaymentDivisionDiscount, " +
                                "sum(tmpDocTable.ServiceTaxValue) as ServiceTaxValue, " +
                                "tmpDocTable.ServiceTaxUserId as ServiceTaxUserId, " +
                                "tmpDocTable.DocumentGuid as DocumentGuid, " +
                                "tmpDocTable.Guid as Guid, " +
                                "tmpDocTable.ParentGuid as ParentGuid, " +
                                "tmpDocTable.NetPrice as NetPrice," +
                                "tmpDocTable.OriginWarehouse as OriginWarehouse," +
                                "tmpDocTable.DestinationWarehouse as DestinationWarehouse," +
                                "tmpDocTable.DiscountPercent1 as DiscountPercent1," +
                                "tmpDocTable.DiscountPercent2 as DiscountPercent2," +
                                "tmpDocTable.DiscountPercent3 as DiscountPercent3," +
                                "sum(tmpDocTable.TotalNetAmount) as TotalNetAmount," +
                                "sum(tmpDocTable.TotalTaxAmount) as TotalTaxAmount," +
                                "sum(tmpDocTable.TotalAmount) as TotalAmount," +
                                "tmpDocTable.TaxPointDate as TaxPointDate," +
                                "sum(tmpDocTable.HeaderDiscountAmount) as HeaderDiscountamount," +
                                "sum(tmpDocTable.Commission) as Commission," +
                                "tmpDocTable.StockFlow as StockFlow," +
                                "tmpDocTable.StockBehavior as StockBehavior," +
                                "tmpDocTable.LastCostPrice as LastCostPrice," +
                                "tmpDocTable.AverageCostPrice as AverageCostPrice," +
		                        "tmpDocTable.TaxAmount, " +
		                        "tmpDocTable.SecondTaxAmount, " +
		                        "tmpDocTable.SecondTaxId, " +
		                        "tmpDocTable.SecondTaxValue, " +
                                "tmpDocTable.Measure1," +
                                "tmpDocTable.Measure2," +
                                "tmpDocTable.Measure3" +
                                "   FROM <<DOCUMENTSTABLE>> AS tmpDocTable " +
                                "        LEFT JOIN ItemsGroups AS IGroups " +
                                "               ON tmpDocTable.ItemGroupId = IGroups.Id " +
                                "        LEFT JOIN Items on " +
                                "               Items.KeyId = tmpDocTable.ItemKeyId " +
                                "        LEFT JOIN XConfigTaxes " +
                                "               ON XConfigTaxes.Id = tmpDocTable.TaxId " +
                                "        LEFT JOIN XConfigItemsUnits on " +
                                "               Items.UnitOfSale = XConfigItemsUnits.Id " +
                                "<<ATTRIBUTES>> WHERE <<WHERE>> <<DOCUMENT>> " +
                                " group by  <<GROUPONACCOUNT>> " +
                                " 	 ItemKeyId, tmpDocTable.ItemDescription, tmpDocTable.RetailPrice, tmpDocTable.Discount, tmpDocTable.DiscountValue, tmpDocTable.SortLevel, ifnull(tmpDocTable.Bar,0), " +
                                "    tmpDocTable.TaxId, tmpDocTable.TaxValue " +
                                " ORDER BY <<SORTMODE>>;";

                //Verificar se group by on item
                if (groupOnAccount == true)
                {
                    // With groupOnAccount on, the first group key is either the line Id, which
                    // keeps a line on its own, or 0, which lets lines with the same item,
                    // description, price, discount, sort level, bar and tax merge. For example,
                    // two lines of the same groupable item, each with Quantity 1 and Total 2.50,
                    // come back as one line with Quantity 2 and Total 5.00. When the global
                    // attribute dictionary has entries, a join on attribute codes is added so that
                    // lines carrying attributes stay apart.
                    if (Utils.GlobalVars.GlobalDicItemAttribute != null && Utils.GlobalVars.GlobalDicItemAttribute.Count > 0)
                    {

                        // Derived table with one row per detail line, holding its attribute pairs
                        // joined in Attributeid order. For example, attribute 3 with value 7 and
                        // attribute 5 with value 2 give "{3,7};{5,2}". It is matched to a line by
                        // the line Guid; a line without attributes gets NULL, which ifnull in the
                        // group key turns into an empty code.
                        strSQL = strSQL.Replace("<<ATTRIBUTES>>", @"LEFT JOIN
                                                                        (select 
                                                                            DetailGuid,
                                                                                group_concat('{', Attributeid, ',', attributevalueid, '}'
                                                                                    order by Attributeid
                                                                                    separator ';') as attributecode
                                                                        FROM
                                                                            detailitemattributesmapping
                                                                        GROUP BY DocumentGuid , DetailGuid) as diam ON diam.DetailGuid = tmpDocTable.Guid");
                        // A line stays separate (key = its Id) when its item is not flagged
                        // GroupOnAccount, has a batch type or serial number type above 0, or has a
                        // non-empty attribute code; otherwise it gets key 0 and may merge. A line
                        // with no matching Items row fails every test, because comparisons with
                        // NULL are not true, so it gets key 0. The trailing comma is needed
                        // because the fixed group columns follow in the template.
                        strSQL = strSQL.Replace("<<GROUPONACCOUNT>>", " (case when Items.GroupOnAccount = 0 or Items.BatchTypeId > 0 or Items.SerialNumberTypeId > 0 or ifnull(diam.AttributeCode,'') <> '' then tmpDocTable.Id else 0 end), tmpDocTable.SortLevel, ");


                    }
                    else
                    {
                        // Same rule without the attribute test. ATTRIBUTES becomes empty, so diam
                        // is not joined and must not be referenced here.
                        strSQL = strSQL.Replace("<<ATTRIBUTES>>", "");
                        strSQL = strSQL.Replace("<<GROUPONACCOUNT>>", " (case when Items.GroupOnAccount = 0 or Items.BatchTypeId > 0 or Items.SerialNumberTypeId > 0 then tmpDocTable.Id else 0 end), tmpDocTable.SortLevel, ");
                    }

                }
                else
                {
                    // Grouping by Id first puts every line in its own group, so each sum is just
                    // that line's own value and nothing merges.
                    strSQL = strSQL.Replace("<<ATTRIBUTES>>", "");
                    strSQL = strSQL.Replace("<<GROUPONACCOUNT>>", " tmpDocTable.Id, tmpDocTable.SortLevel,");
                }

                // The name is pasted into the SQL as it is. The check below compares it without
                // regard to case or surrounding spaces.
                strSQL = strSQL.Replace("<<DOCUMENTSTABLE>>", documentsTable);

                // Any table other than the temporary one is treated as holding stored documents,
                // and rows are picked by document type, series and number. The temporary table is
                // filtered by the table parameter instead.
                if (documentsTable.ToUpper().Trim() != "TMPDOCUMENTSTABLES")
                {
                    // "1 = 1" lets the DOCUMENT part start with AND whichever branch is taken.
                    strSQL = strSQL.Replace("<<WHERE>>", "1 = 1 ");
                    // Uses the Number of the header passed in by the caller, read here before that
                    // header is replaced after the query runs.
                    strSQL = strSQL.Replace("<<DOCUMENT>>", "AND tmpDocTable.DocumentTypeId=" + documentTypeId + " AND tmpDocTable.SerieId=" + serieId + " AND tmpDocTable.Number=" + docHeader.Number + " ");
                }
                else
                {
                    // Picks the lines of one sale zone area object and leaves out lines of
                    // ItemType 8; DOCUMENT is emptied because no document number applies here.
                    strSQL = strSQL.Replace("<<WHERE>>", "SaleZoneAreaObjectId = " + table + " AND TmpDocTable.ItemType <> 8");
                    strSQL = strSQL.Replace("<<DOCUMENT>>", "");
                }

                // Fills the literal DocumentTypeId and SerieId columns of the SELECT, so rows from
                // the temporary table carry these ids as well.
                strSQL = strSQL.Replace("<<DOCUMENTTYPEID>>", documentTypeId.ToString());
                strSQL = strSQL.Replace("<<SERIEID>>", serieId.ToString());

                // DocumentSortMode 0 from the terminal configuration chooses the first order. Any
                // other value orders lines whose SortLevel is below 0 or above 1 by that level,
                // puts all other lines after them (key 999999999), and then sorts by SortKey, by
                // ItemType descending and by Id.
                if (RalnoRa.Utils.IniFile.TerminalConfiguration.DocumentSortMode == 0)
                {
                    // Each line of ItemType 11 or 6 gets its own Id as the first sort key, while
                    // all other lines share 0 and are ordered by the keys that follow. Next comes
                    // SortLevel. Lines with SortLevel 0 or 1 then follow their group's
                    // OrdersPrintingOrder, using 999998 when they have no group, while other
                    // levels get 999999 and come after them. ItemType 0 lines are moved after the
                    // rest, and ItemDescription breaks ties.
                    strSQL = strSQL.Replace("<<SORTMODE>>", "case when tmpDocTable.itemtype in (11, 6) then tmpDocTable.Id else 0 end," +
		                                                    "tmpDocTable.SortLevel, " + 
                                                            "case when tmpDocTable.SortLevel > 1 or tmpDocTable.SortLevel < 0 then 999999 \n" + 
                                                            "else case when IGroups.OrdersPrintingOrder is null then 999998 \n" + 
                                                            "else IGroups.OrdersPrintingOrder end end,\n" + 
                                                            "case when tmpDocTable.ItemType = 0 then 999999 else 0 end,\n" +
                                                            "tmpDocTable.ItemDescription\n");

                }
                else
                {
                    //This not group any thing, order by the user choice
                    strSQL = strSQL.Replace("<<SORTMODE>>", @"
		                case when tmpdoctable.sortlevel < 0 or tmpdoctable.sortlevel > 1 then tmpdoctable.sortlevel else 999999999 end,
		                tmpdoctable.sortkey,
		                tmpdoctable.itemtype desc,
		                tmpdoctable.id
                    ");
                }

                // Runs the finished query. The using block disposes the reader when it ends,
                // including when a row fails to map.
                using (dr = (MySqlDataReader)Db.CurrentDatabase.GetDataReader(strSQL))
                {
                    // The outputs are created only after the query has run, so a failure while
                    // building or running it leaves them to be set to null by the catch.
                    docBodys = new List<RalnoRa.Entities.DocumentBodyBE>();

                    // Replaces the caller's header only after its Number has been used in the SQL,
                    // so the header totals built below come only from the rows of this read.
                    docHeader = new RalnoRa.Entities.DocumentHeaderBE();
                    // A null list is replaced with a new one so cash rows can be added below
                    // without a null check.
                    if (listCashMovements == null)
                    {
                        listCashMovements = new List<Entities.DocumentBodyBE>();

                    }
                    // One DocumentBodyBE is built per result row, in ORDER BY order. Each column
                    // is checked for NULL before it is read, so a NULL leaves the property at the
                    // value the new object starts with.
                    while (dr.Read())
                    {
                        RalnoRa.Entities.DocumentBodyBE docBody = new RalnoRa.Entities.DocumentBodyBE();

                        // For a merged line, Id comes from one of the merged rows, not from all of
                        // them.
                        if (!dr.IsDBNull(dr.GetOrdinal("Id")))
                        {
                            docBody.Id = dr.GetInt32("Id");
                        }

                        if (!dr.IsDBNull(dr.GetOrdinal("Session")))
                        {
                            docBody.Session = dr.GetInt32("Session");
                        }

		                if (!dr.IsDBNull(dr.GetOrdinal("Shift")))
                        {
                            docBody.Shift = dr.GetInt32("Shift");
                        }

                        if (!dr.IsDBNull(dr.GetOrdinal("SaleZoneAreaObjectId")))
                        {
                            docBody.SaleZoneAreaObjectId = dr.GetInt32("SaleZoneAreaObjectId");
                        }

                        if (!dr.IsDBNull(dr.GetOrdinal("DocumentTypeId")))
                        {
                            // This is the literal parameter value placed in the SELECT, not a
                            // value stored on the row.
                            docBody.DocumentTypeId = dr.GetInt32("DocumentTypeId");
                        }
                        if (!dr.IsDBNull(dr.GetOrdinal("SerieId")))
                        {
                            docBody.SerieId = dr.GetInt32("SerieId");
                        }
                        if (!dr.IsDBNull(dr.GetOrdinal("Number")))
                        {
                            docBody.Number = dr.GetInt32("Number");
                        }
		                if (!dr.IsDBNull(dr.GetOrdinal("SessionDate")))
                        {
                            docBody.SessionDate = dr.GetDateTime("SessionDate");
                        }
                        if (!dr.IsDBNull(dr.GetOrdinal("CreationUserId")))
                        {
                            docBody.CreationUserId = dr.GetInt32("CreationUserId");
                        }
                        if (!dr.IsDBNull(dr.GetOrdinal("CloseUserId")))
                        {
                            docBody.CloseUserId = dr.GetInt32("CloseUserId");
                        }

		                if (!dr.IsDBNull(dr.GetOrdinal("SortNumber")))
                        {
                            docBody.SortNumber= dr.GetInt32("SortNumber");
                        }

                        if (!dr.IsDBNull(dr.GetOrdinal("SortLevel")))
                        {
                            // SortLevel is part of the group key, so lines that differ only in
                            // SortLevel never merge.
                            docBody.SortLevel = dr.GetInt32("SortLevel");
                        }
                        if (!dr.IsDBNull(dr.GetOrdinal("EntityKeyId")))
                        {
                            docBody.EntityKeyId = dr.GetString("EntityKeyId");
                        }
                        if (!dr.IsDBNull(dr.GetOrdinal("ItemKeyId")))
                        {
                            docBody.ItemKeyId = dr.GetString("ItemKeyId");
                        }

                        if (!dr.IsDBNull(dr.GetOrdinal("ItemGroupId")))
                        {
                            docBody.ItemGroupId = dr.GetInt32("ItemGroupId");
                        }

                        if (!dr.IsDBNull(dr.GetOrdinal("ItemDescription")))
                        {
                            docBody.ItemDescription = dr.GetString("ItemDescription");
                        }
                        if (!dr.IsDBNull(dr.GetOrdinal("ItemType")))
                        {
                            docBody.ItemType = dr.GetInt32("ItemType");
                        }
                        if (!dr.IsDBNull(dr.GetOrdinal("Quantity")))
                        {
                            // Quantity is a SUM, so a merged line carries the total quantity of
                            // every row in its group.
                            docBody.Quantity = dr.GetDecimal("Quantity");
                        }
                        if (!dr.IsDBNull(dr.GetOrdinal("RetailPrice")))
                        {
                            docBody.RetailPrice = dr.GetDecimal("RetailPrice");
                        }
                        if (!dr.IsDBNull(dr.GetOrdinal("TaxId")))
                        {
                            docBody.TaxId = dr.GetInt32("TaxId");
                        }
                        if (!dr.IsDBNull(dr.GetOrdinal("TaxValue")))
                        {
                            docBody.TaxValue = dr.GetDecimal("TaxValue");
                        }
                        if (!dr.IsDBNull(dr.GetOrdinal("Discount")))
                        {
                            // Discount is read as text; only DiscountValue is numeric.
                            docBody.Discount = dr.GetString("Discount");
                        }
                        if (!dr.IsDBNull(dr.GetOrdinal("DiscountValue")))
                        {
                            docBody.DiscountValue = dr.GetDecimal("DiscountValue");
                        }
                        if (!dr.IsDBNull(dr.GetOrdinal("TotalIncome")))
                        {
                            // TotalIncome, TotalTaxes, TotalDiscounts and Total are sums over the
                            // group, and these are the values later added into the header.
                            docBody.TotalIncome = dr.GetDecimal("TotalIncome");
                        }
                        if (!dr.IsDBNull(dr.GetOrdinal("TotalTaxes")))
                        {
                            docBody.TotalTaxes = dr.GetDecimal("TotalTaxes");
                        }
                        if (!dr.IsDBNull(dr.GetOrdinal("TotalDiscounts")))
                        {
                            docBody.TotalDiscounts = dr.GetDecimal("TotalDiscounts");
                        }
                        if (!dr.IsDBNull(dr.GetOrdinal("Total")))
                        {
                            docBody.Total = dr.GetDecimal("Total");
                        }
                        if (!dr.IsDBNull(dr.GetOrdinal("PaymentType")))
                        {
                            docBody.PaymentType = dr.GetInt32("PaymentType");
                        }
                        if (!dr.IsDBNull(dr.GetOrdinal("Deleted")))
                        {
                            docBody.Deleted = dr.GetBoolean("Deleted");
                        }
                        if (!dr.IsDBNull(dr.GetOrdinal("OrderNumber")))
                        {
                            docBody.OrderNumber = dr.GetInt32("OrderNumber");
                        }
                        if (!dr.IsDBNull(dr.GetOrdinal("CreationDate")))
                        {
                            docBody.CreationDate = dr.GetDateTime("CreationDate");
                        }
                        if (!dr.IsDBNull(dr.GetOrdinal("CloseDate")))
                        {
                            // The CloseDate column is stored in the ClosedDate property.
                            docBody.ClosedDate = dr.GetDateTime("CloseDate");
                        }

                        if (!dr.IsDBNull(dr.GetOrdinal("DeletedDate")))
                        {
                            docBody.DeletedDate = dr.GetDateTime("DeletedDate");
                        }

                        if (!dr.IsDBNull(dr.GetOrdinal("Terminal")))
                        {
                            docBody.Terminal = dr.GetInt32("Terminal");
                        }

                        if (!dr.IsDBNull(dr.GetOrdinal("NumDocCX")))
                        {
                            docBody.NumDocCX = dr.GetInt32("NumDocCX");
                        }

                        if (!dr.IsDBNull(dr.GetOrdinal("Bar")))
                        {
                            // The group key uses ifnull(Bar,0), so lines with a NULL Bar and lines
                            // with Bar 0 can merge, and the merged line then reports the Bar of
                            // one of them.
                            docBody.Bar = dr.GetInt32("Bar");
                        }

		                if (!dr.IsDBNull(dr.GetOrdinal("IdShop")))
                        {
                            docBody.IdShop = dr.GetInt32("IdShop");
                        }
		                 if (!dr.IsDBNull(dr.GetOrdinal("ReasonsCancellation")))
                        {
                            docBody.ReasonsCancellation = dr.GetInt32("ReasonsCancellation");
                        }

		                if (!dr.IsDBNull(dr.GetOrdinal("Observation")))
                        {
                            docBody.Observation = dr.GetString("Observation");
                        }

                        if (!dr.IsDBNull(dr.GetOrdinal("IsOffer")))
                        {
                            int offer = dr.GetInt32("IsOffer");
                            // Maps the stored number to OfferMethod: 2 gives Automatic, 1 gives
                            // Manual, and any other value, including 0, gives None. A NULL skips
                            // this block entirely.
                            switch (offer.ToString())
                            {
                                case "2":
                                    docBody.IsOffer = RalnoRa.Utils.OfferMethod.Automatic;
                                    break;
                                case "1":
                                    docBody.IsOffer = RalnoRa.Utils.OfferMethod.Manual;
                                    break;
                                default:
                                    docBody.IsOffer = RalnoRa.Utils.OfferMethod.None;
                                    break;
                            }
                            
                        }

                        if (!dr.IsDBNull(dr.GetOrdinal("TaxDocDescription")))
                        {
                            // ifnull in the SQL makes this an empty string when the line has no
                            // matching tax configuration, so the NULL branch is not taken here.
                            docBody.TaxDocDescriptionHolder = dr.GetString("TaxDocDescription");
                        }
                        if (!dr.IsDBNull(dr.GetOrdinal("SortKey")))
                        {
                            // SortKey, HoldingTaxValue and TotalHoldingTaxes arrive as 0 rather
                            // than NULL because of ifnull in the SQL.
                            docBody.SortKey = dr.GetInt32("SortKey");
                        }
                        if (!dr.IsDBNull(dr.GetOrdinal("HoldingTaxValue")))
                        {
                            docBody.HoldingTaxValue = dr.GetDecimal("HoldingTaxValue");
                        }

                        if (!dr.IsDBNull(dr.GetOrdinal("TotalHoldingTaxes")))
                        {
                            docBody.TotalHoldingTaxes = dr.GetDecimal("TotalHoldingTaxes");
                        }

                        // ifnull in the SQL gives CurrencyId 1 when the row has none.
                        if (!dr.IsDBNull(dr.GetOrdinal("CurrencyId")))
                        {
                            docBody.CurrencyId = dr.GetInt32("CurrencyId");
                        }

                        if (!dr.IsDBNull(dr.GetOrdinal("CurrencyRate")))
                        {
                            docBody.CurrencyRate = dr.GetDecimal("CurrencyRate");
                        }

                        if (!dr.IsDBNull(dr.GetOrdinal("ItemUnitDescription")))
                        {
                            docBody.ItemUnitDescriptionHolder = dr.GetString("ItemUnitDescription");
                        }

                        if (!dr.IsDBNull(dr.GetOrdinal("ItemUnit")))
                        {
                            docBody.ItemUnitHolder = dr.GetString("ItemUnit");
                        }
                        // PaymentDivisionDiscount is not summed, so a merged line reports the
                        // value of one of its rows.
                        if (!dr.IsDBNull(dr.GetOrdinal("PaymentDivisionDiscount")))
                        {
                            docBody.PaymentDivisionDiscount = dr.GetDecimal("PaymentDivisionDiscount");
                        }
                        // ServiceTaxValue is summed over the group, unlike ServiceTaxUserId.
                        if (!dr.IsDBNull(dr.GetOrdinal("ServiceTaxValue")))
                        {
                            docBody.ServiceTaxValue = dr.GetDecimal("ServiceTaxValue");
                        }
                        if (!dr.IsDBNull(dr.GetOrdinal("ServiceTaxUserId")))
                        {
                            docBody.ServiceTaxUserId = dr.GetInt32("ServiceTaxUserId");
                        }

                        if (!dr.IsDBNull(dr.GetOrdinal("DocumentGuid")))
                        {
                        // The three GUID columns are stored as text and parsed here. Text that is
                        // not a valid GUID makes the constructor throw, which ends in the catch
                        // and nulls the outputs.
                        docBody.DocumentGuid = new Guid(dr.GetString("DocumentGuid"));
                        }

                        if (!dr.IsDBNull(dr.GetOrdinal("Guid")))
                        {
                        docBody.Guid = new Guid(dr.GetString("Guid"));
                        }

                        if (!dr.IsDBNull(dr.GetOrdinal("ParentGuid")))
                        {
                        docBody.ParentGuid = new Guid(dr.GetString("ParentGuid"));
                        }

                        if (!dr.IsDBNull(dr.GetOrdinal("NetPrice")))
                        {
                        docBody.NetPrice = dr.GetDecimal("NetPrice");
                        }

                        if (!dr.IsDBNull(dr.GetOrdinal("OriginWarehouse")))
                        {
                        docBody.OriginWarehouse = dr.GetInt32("OriginWarehouse");
                        }

                        if (!dr.IsDBNull(dr.GetOrdinal("DestinationWarehouse")))
                        {
                        docBody.DestinationWarehouse = dr.GetInt32("DestinationWarehouse");
                        }

                        if (!dr.IsDBNull(dr.GetOrdinal("DiscountPercent1")))
                        {
                        docBody.DiscountPercent1 = dr.GetDecimal("DiscountPercent1");
                        }

                        if (!dr.IsDBNull(dr.GetOrdinal("DiscountPercent2")))
                        {
                        docBody.DiscountPercent2 = dr.GetDecimal("DiscountPercent2");
                        }

                        if (!dr.IsDBNull(dr.GetOrdinal("DiscountPercent3")))
                        {
                        docBody.DiscountPercent3 = dr.GetDecimal("DiscountPercent3");
                        }

                        if (!dr.IsDBNull(dr.GetOrdinal("TotalNetAmount")))
                        {
                        // TotalNetAmount and TotalTaxAmount are summed over the group and added
                        // into the header totals below.
                        docBody.TotalNetAmount = dr.GetDecimal("TotalNetAmount");
                        }

                        if (!dr.IsDBNull(dr.GetOrdinal("TotalTaxAmount")))
                        {
                        docBody.TotalTaxAmount = dr.GetDecimal("TotalTaxAmount");
                        }

                        if (!dr.IsDBNull(dr.GetOrdinal("TotalAmount")))
                        {
                        docBody.TotalAmount = dr.GetDecimal("TotalAmount");
                        }

                        if (!dr.IsDBNull(dr.GetOrdinal("TaxPointDate")))
                        {
                        docBody.TaxPointDate = dr.GetDateTime("TaxPointDate");
                        }

                        if (!dr.IsDBNull(dr.GetOrdinal("HeaderDiscountAmount")))
                        {
                        docBody.HeaderDiscountAmount = dr.GetDecimal("HeaderDiscountAmount");
                        }
                        if (!dr.IsDBNull(dr.GetOrdinal("Commission")))
                        {
                        docBody.Commission = dr.GetDecimal("Commission");
                        }
                        if (!dr.IsDBNull(dr.GetOrdinal("StockFlow")))
                        {
                        docBody.StockFlow = dr.GetInt32("StockFlow");
                        }
                        if (!dr.IsDBNull(dr.GetOrdinal("StockBehavior")))
                        {
                        docBody.StockBehavior = dr.GetInt32("StockBehavior");
                        }

                         if (!dr.IsDBNull(dr.GetOrdinal("LastCostPrice")))
                        {
                        docBody.LastCostPrice = dr.GetDecimal("LastCostPrice");
                        }

                         if (!dr.IsDBNull(dr.GetOrdinal("AverageCostPrice")))
                        {
                        docBody.AverageCostPrice = dr.GetDecimal("AverageCostPrice");
                        }

                        // These four columns are read without a NULL check, so each must be
                        // non-NULL on every row; a NULL makes the read throw and ends in the
                        // catch.
                        docBody.TaxAmount = dr.GetDecimal("TaxAmount");
                        docBody.SecondTaxAmount = dr.GetDecimal("SecondTaxAmount");
                        docBody.SecondTaxId = dr.GetInt32("SecondTaxId");
                        docBody.SecondTaxValue = dr.GetDecimal("SecondTaxValue");

                        if (!dr.IsDBNull(dr.GetOrdinal("Measure1")))
                        {
                            docBody.Measure1 = dr.GetDecimal("Measure1");
                        }

                        if (!dr.IsDBNull(dr.GetOrdinal("Measure2")))
                        {
                            docBody.Measure2 = dr.GetDecimal("Measure2");
                        }

                        if (!dr.IsDBNull(dr.GetOrdinal("Measure3")))
                        {
                            docBody.Measure3 = dr.GetDecimal("Measure3");
                        }

                        decimal discount = 0;
                        RalnoRa.Utils.StringUtils.TryGetDecimal(docBody.Discount, out discount);

                        // Cash in and cash out rows go only to listCashMovements. They are not
                        // added to docBodys, get no attribute, batch or serial data, and do not
                        // count in the header totals.
                        if (docBody.ItemType == (int)RalnoRa.Utils.ItemType.CashIn
                            || docBody.ItemType == (int)RalnoRa.Utils.ItemType.CashOut)
                        {
                            listCashMovements.Add(docBody);
                        }
                        else
                        {
                            #region New Attributes System

                            // Attributes are loaded only when the ItemAttributes module is active
                            // and the line's item is in the global item cache with HasAttributes
                            // set; a line whose item is missing from the cache gets none.
                            if (Utils.SolroMex.IsModuleActive(License.LicenseModules.ItemAttributes))
                            {
                                Entities.ItemBE item = null;
                                if (Utils.GlobalVars.GlobalDictionaryItems.TryGetValue(docBody.ItemKeyId, out item) && item.AttributeInfo.HasAttributes)
                                {
                                    // Fetches the line's attributes by its Guid. AttributesInfo is
                                    // created only when at least one attribute comes back;
                                    // otherwise it is left untouched.
                                    List<RalnoRa.Entities.ItemAttributeElement> detaillAttr = new SalesDocumentProvider().GetDetailAttributes(docBody.Guid);
                                    if (detaillAttr != null && detaillAttr.Count > 0)
                                    {
                                        //DetailAttribute
                                        docBody.AttributesInfo = new Entities.ItemDocAttributeInfo();
                                        docBody.AttributesInfo.Attributes = new SalesDocumentProvider().GetDetailAttributes(docBody.Guid);

                                    }
                                }
                            }
                            #endregion

                            #region Batch
                            // Batch and serial data come from global caches keyed by the line
                            // Guid, and each is set only when its module is active and an entry
                            // for that Guid exists. A merged line gets the data stored under the
                            // Guid it reports.
                            if (Utils.SolroMex.IsModuleActive(License.LicenseModules.HACCP))
                            {
                                if (Utils.GlobalVars.GlobalDictionaryItemBatchs != null && Utils.GlobalVars.GlobalDictionaryItemBatchs.Count > 0)
                                {
                                    Entities.ItemBatch batch;

                                    if (Utils.GlobalVars.GlobalDictionaryItemBatchs.TryGetValue(docBody.Guid, out batch))
                                    {
                                        docBody.ItemBatch = batch;
                                    }
                                }

                            }

                            #endregion

                            #region IMEI
                            if (Utils.SolroMex.IsModuleActive(License.LicenseModules.SerialNumber))
                            {
                                if (Utils.GlobalVars.GlobalDictionaryItemSerialNumbers != null && Utils.GlobalVars.GlobalDictionaryItemSerialNumbers.Count > 0)
                                {
                                    List<Entities.ItemSerialNumber> serial;

                                    // The whole serial number list stored for the Guid is attached
                                    // to the line.
                                    if (Utils.GlobalVars.GlobalDictionaryItemSerialNumbers.TryGetValue(docBody.Guid, out serial))
                                    {
                                        docBody.ListItemSerialNumber = serial;
                                    }
                                }

                            }
                            #endregion

                            //Se nao for um movimento de caixa preenche o total do header
                            if ((docBody.ItemType == (int)RalnoRa.Utils.ItemType.EcoTax
                                || docBody.Quantity >= 0 && docBody.RetailPrice >= 0 && docBody.TotalIncome >= 0
                                && docBody.TotalTaxes >= 0 && docBody.TotalDiscounts >= 0 && docBody.Total >= 0))
                            {
                                // Reached only for EcoTax lines, or for lines whose Quantity,
                                // RetailPrice, TotalIncome, TotalTaxes, TotalDiscounts and Total
                                // are all 0 or more, since && binds tighter than ||. A non-EcoTax
                                // line with, for example, Quantity -1 is left out of both docBodys
                                // and the header. Lines with ItemKeyId "9017" pass into docBodys
                                // but add nothing to the header totals.
                                if (docBody.ItemKeyId != "9017")
                                {
                                    // The money totals add up over all included lines; for
                                    // example, lines with Total 5.00 and 3.20 give a header Total
                                    // of 8.20. DiscountValue and PaymentDivisionDiscount are
                                    // overwritten by each included line, so the header keeps those
                                    // of the last one, and DiscountPercent1 copies DiscountValue.
                                    docHeader.Total += docBody.Total;
                                    docHeader.TotalTaxes += docBody.TotalTaxes;
                                    docHeader.TotalIncome += docBody.TotalIncome;
                                    docHeader.TotalDiscounts += docBody.TotalDiscounts;
                                    docHeader.DiscountValue = docBody.DiscountValue;
                                    docHeader.PaymentDivisionDiscount = docBody.PaymentDivisionDiscount;
                                    docHeader.DiscountPercent1 = docHeader.DiscountValue;
                                    docHeader.TotalNetAmount += docBody.TotalNetAmount;
                                    docHeader.TotalTaxAmount += docBody.TotalTaxAmount;
                                }
                                //Adiciona uma linha do documento List<DocumentBEBody>
                                docBodys.Add(docBody);

                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Callers detect failure by these null outputs rather than by an exception,
                // because the exception is only logged and not rethrown. Lines already read before
                // the failure are discarded along with the lists.
                docHeader = null;
                docBodys = null;
                listCashMovements = null;
                Utils.Log.Write(ex);
            }
            finally
            {
                // Closes the reader if it is still open. Any error from closing is swallowed, so
                // the finally block cannot raise a new exception of its own.
                try
                {
                    if (dr != null)
                    {
                        if (dr.IsClosed == false)
                        {
                            dr.Close();
                        }
                    }
                }
                catch
                {
                }
            }
        }
        #endregion

      
    }
}
