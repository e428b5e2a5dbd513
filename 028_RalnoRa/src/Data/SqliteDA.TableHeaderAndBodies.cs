/*
 * Loads the lines of one sales document and turns them into a header with totals plus a list of
 * body lines. The lines come either from a stored document picked by type, serie and number, or
 * from the open lines of one table in the temporary documents table. A SQL template is filled in
 * by text replacement for grouping, source table, filter and sort order, then run on the current
 * database, and each result row is mapped field by field onto a DocumentBodyBE. Cash-in and
 * cash-out rows go to the caller's cash movements list instead; other rows are enriched from the
 * global item, batch and serial-number dictionaries when the matching license modules are active.
 * Rows that pass the sign filter are added to the body list and, except for item key "9017", into
 * the header totals; on any exception the outputs become null and the error is logged.
 */
using System;
using System.Collections.Generic;
using System.Data;
using RalnoRa.Utils;
using RalnoRa.Entities;
using RalnoRa.License;

namespace RalnoRa.Data
{
    /// <summary>
    /// Classe responsável pelo acesso a dados SQLite
    /// </summary>
    public partial class SqliteDA
    {
        // Função que retorna os dados de um documento para ser mostrado no posto de trabalho
        public void GetHeaderAndBodysFromTable(int table, int documentTypeId, int serieId, ref DocumentHeaderBE docHeader, out List<DocumentBodyBE> docBodys, 
                                               string documentsTable, bool groupOnAccount, List<DocumentBodyBE> listCashMovements)
        {
            // Everything runs inside one try block, so a failure in building the query, reading
            // rows or enriching a line ends in the catch below. The caller then gets null for
            // docHeader and docBodys rather than a partly built document.
            try
            {
                // The template holds placeholders in double angle brackets, and every one must be
                // replaced before the query runs. The money and quantity columns are summed per
                // group. Adding 0.000000 makes SQLite add a real to each value, so the sums come
                // back as floating values even when the stored columns hold integers. Columns that
                // are not summed are bare columns of the aggregate, so SQLite takes them from one
                // row of the group. PrintItemOrder puts groups with no positive
                // DocumentsPrintingOrder at 999999999, after any real order.
                string valueSQL = @"SELECT tmpDocTable.Id,
                                           tmpDocTable.Session,
                                           tmpDocTable.Shift,
                                           tmpDocTable.SaleZoneAreaObjectId, 
										   <<DOCUMENTTYPEID>> as DocumentTypeId,
                                           <<SERIEID>> as SerieId,
                                           tmpDocTable.Terminal,
                                           tmpDocTable.NumDocCX,
                                           tmpDocTable.Number,
                                           tmpDocTable.OrderNumber,
                                           tmpDocTable.SessionDate,
                                           tmpDocTable.CreationUserId,
                                           tmpDocTable.CreationDate,
                                           tmpDocTable.CloseUserId,
                                           tmpDocTable.CloseDate,
                                           tmpDocTable.SortNumber,
                                           tmpDocTable.SortLevel,
                                           tmpDocTable.EntityKeyId,
                                           tmpDocTable.ItemKeyId,
                                           tmpDocTable.ItemGroupId,
                                           tmpDocTable.ItemDescription,
                                           tmpDocTable.ItemType,
                                           sum(tmpDocTable.Quantity + 0.000000) as Quantity,
                                           tmpDocTable.RetailPrice,
                                           tmpDocTable.TaxId,
                                           tmpDocTable.TaxValue,
                                           tmpDocTable.Discount,
                                           tmpDocTable.DiscountValue,
                                           sum(tmpDocTable.TotalIncome + 0.000000) as TotalIncome,
                                           sum(tmpDocTable.TotalTaxes + 0.000000) as TotalTaxes,
                                           sum(tmpDocTable.TotalDiscounts + 0.000000) as TotalDiscounts,
                                           sum(tmpDocTable.Total + 0.000000) as Total,
                                           tmpDocTable.PaymentType,
                                           tmpDocTable.Deleted,
                                           tmpDocTable.DeletedDate,
                                           tmpDocTable.Bar, 
										   tmpDocTable.IdShop, 
										   tmpDocTable.ReasonsCancellation, 
										   tmpDocTable.Observation,
                                           tmpDocTable.IsOffer, 
										   case when IGroups.DocumentsPrintingOrder > 0 
												then  IGroups.DocumentsPrintingOrder 
											else 999999999 end AS PrintItemOrder,
                                           ifnull(XConfigTaxes.DocumentDescription,'') as TaxDocDescription,
                                           ifnull(tmpDocTable.SortKey,0) as SortKey,
                                           ifnull(tmpDocTable.HoldingTaxValue,0) as HoldingTaxValue,
                                           ifnull(tmpDocTable.TotalHoldingTaxes,0) as TotalHoldingTaxes,
                                           ifnull(tmpDocTable.CurrencyId, 1) as CurrencyId,
                                           tmpDocTable.CurrencyRate,
                                           ifnull(XConfigItemsUnits.Description,'') as ItemUnitDescription,
                                           ifnull(XConfigItemsUnits.ShortName,'') as ItemUnit,
                                          tmpDocTable.PaymentDivisionDiscount as PaymentDivisionDiscount,
                                           tmpDocTable.ServiceTaxValue as ServiceTaxValue,
                                           tmpDocTable.ServiceTaxUserId as ServiceTaxUserId,
                                           tmpDocTable.DocumentGuid as DocumentGuid,
                                           tmpDocTable.Guid as Guid,
                                           tmpDocTable.ParentGuid as ParentGuid,
                                           tmpDocTable.NetPrice as NetPrice,
                                           tmpDocTable.OriginWarehouse as OriginWarehouse,
                                           tmpDocTable.DestinationWarehouse as DestinationWarehouse,
                                           tmpDocTable.DiscountPercent1 as DiscountPercent1,
                                           tmpDocTable.DiscountPercent2 as DiscountPercent2,
                                           tmpDocTable.DiscountPercent3 as DiscountPercent3,
                                           sum(tmpDocTable.TotalNetAmount + 0.000000) as TotalNetAmount,
                                           sum(tmpDocTable.TotalTaxAmount + 0.000000) as TotalTaxAmount,
                                           sum(tmpDocTable.TotalAmount + 0.000000) as TotalAmount,
                                           tmpDocTable.TaxPointDate as TaxPointDate,
                                           sum(tmpDocTable.HeaderDiscountAmount + 0.000000) as HeaderDiscountamount,
                                           sum(tmpDocTable.Commission) as Commission,
                                           tmpDocTable.StockFlow as StockFlow,
                                           tmpDocTable.StockBehavior as StockBehavior,
                                           tmpDocTable.LastCostPrice as LastCostPrice,
                                           tmpDocTable.AverageCostPrice as AverageCostPrice,
                                           tmpDocTable.TaxAmount,
                                           tmpDocTable.SecondTaxAmount,
                                           tmpDocTable.SecondTaxId,
                                           tmpDocTable.SecondTaxValue,
                                           tmpDocTable.Measure1,
                                           tmpDocTable.Measure2,
                                           tmpDocTable.Measure3
                                   FROM <<DOCUMENTSTABLE>> AS tmpDocTable
                                        LEFT JOIN ItemsGroups AS IGroups
                                               ON tmpDocTable.ItemGroupId = IGroups.Id
                                        LEFT JOIN XConfigTaxes
                                               ON XConfigTaxes.Id = tmpDocTable.TaxId
                                        LEFT JOIN Items on
                                               Items.KeyId = tmpDocTable.ItemKeyId
                                        LEFT JOIN XConfigItemsUnits on
                                               Items.UnitOfSale = XConfigItemsUnits.Id
  WHERE <<WHERE>> <<DOCUMENT>>
  group by  <<GROUPONACCOUNT>>
	 ItemKeyId, tmpDocTable.ItemDescription, tmpDocTable.RetailPrice, tmpDocTable.Discount, tmpDocTable.DiscountValue, tmpDocTable.SortLevel, ifnull(tmpDocTable.Bar,0), 
     tmpDocTable.TaxId, tmpDocTable.TaxValue
  ORDER BY <<SORTMODE>>; ";

                // The first grouping key decides whether equal lines are merged into one row with
                // summed quantity and totals.
                if (groupOnAccount)
                {
                    // Items with GroupOnAccount = 0, a batch type or a serial number type keep
                    // their own Id as the key, so they never merge. Every other item gets key 0
                    // and merges with equal lines. For example, two lines of the same item, price,
                    // discount, tax, SortLevel and Bar, with quantities 1 and 2, come back as one
                    // row with Quantity 3. When the item is missing from Items, each test in the
                    // case compares with NULL and is not true, so the key is also 0 and such lines
                    // merge too.
                    valueSQL = valueSQL.Replace("<<GROUPONACCOUNT>>", " (case when Items.GroupOnAccount = 0 " +
                                                                              " or Items.BatchTypeId > 0 or Items.SerialNumberTypeId > 0 " +
                                                                              "then tmpDocTable.Id else 0 end), ");
                }
                else
                {
                    // With tmpDocTable.Id leading the GROUP BY, rows with different Ids are never
                    // merged, so each stored line comes back on its own.
                    valueSQL = valueSQL.Replace("<<GROUPONACCOUNT>>", " tmpDocTable.Id, ");
                }

                // The source table name is put into the SQL text as given.
                valueSQL = valueSQL.Replace("<<DOCUMENTSTABLE>>", documentsTable);
                // Verificar se os documentos se encontram na base de dados ou somente na tabela temp
                if (documentsTable.ToUpper().Trim() != "TMPDOCUMENTSTABLES")
                {
                    // For a stored document the first filter is always true, so only the document
                    // filter that follows narrows the rows.
                    valueSQL = valueSQL.Replace("<<WHERE>>", "1 = 1 ");
                    // This reads docHeader.Number before docHeader is replaced with a new object
                    // further down. The incoming header must therefore carry the number of the
                    // document to load.
                    valueSQL = valueSQL.Replace("<<DOCUMENT>>", "AND tmpDocTable.DocumentTypeId=" + documentTypeId + " " +
                                                             "AND tmpDocTable.SerieId=" + serieId + " " +
                                                             "AND tmpDocTable.Number=" + docHeader.Number + " ");
                }
                else  // Tabela Temporária
                {
                    // The temporary table is filtered by the table parameter, matched against
                    // SaleZoneAreaObjectId, and rows of item type 8 are left out.
                    valueSQL = valueSQL.Replace("<<WHERE>>", "SaleZoneAreaObjectId = " + table +
                                                             " AND TmpDocTable.ItemType <> 8");
                    // The document filter is emptied, so the WHERE clause ends after the table
                    // condition.
                    valueSQL = valueSQL.Replace("<<DOCUMENT>>", "");
                }
                // The requested type and serie are placed in the SQL as constant columns. Every
                // row therefore carries them, even rows from the temporary table.
                valueSQL = valueSQL.Replace("<<DOCUMENTTYPEID>>", documentTypeId.ToString());
                // serieId is placed into the SQL in the same way as the type above.
                valueSQL = valueSQL.Replace("<<SERIEID>>", serieId.ToString());
                // The terminal's configured DocumentSortMode selects one of two ORDER BY clauses.
                // Only the value 0 selects the first.
                if (IniFile.TerminalConfiguration.DocumentSortMode == 0)
                {
                    // Rows of item types 11 and 6 sort by their Id, while all other rows share the
                    // key 0. Then rows sort by SortLevel. A SortLevel above 1 or below 0 gets
                    // 999999; otherwise the group's OrdersPrintingOrder is used, or 999998 when
                    // there is no group. Rows of ItemType 0 go after the others at the same level,
                    // and description breaks the remaining ties. For example, a level-1 line in a
                    // group with order 3 comes before a level-1 line with no group, which gets
                    // 999998.
                    valueSQL = valueSQL.Replace("<<SORTMODE>>", "case when tmpDocTable.itemtype in (11, 6) then tmpDocTable.Id else 0 end,"
                        +"tmpDocTable.SortLevel, case when tmpDocTable.SortLevel > 1 or tmpDocTable.SortLevel < 0 then 999999 " +
                        @"else case when IGroups.OrdersPrintingOrder is null then 999998 " +
                        @"else IGroups.OrdersPrintingOrder end end,
                        case when tmpDocTable.ItemType = 0 then 999999 else 0 end,
                        tmpDocTable.ItemDescription
                    ");
                }
                else
                {
                    // This mode uses the same first two keys, but only separates lines with no
                    // group (999998) from grouped ones (0). Within each part the lines keep Id
                    // order rather than group print order or description.
                    valueSQL = valueSQL.Replace("<<SORTMODE>>", "case when tmpDocTable.itemtype in (11, 6) then tmpDocTable.Id else 0 end,"
                        + @"tmpDocTable.SortLevel, case when tmpDocTable.SortLevel > 1 or tmpDocTable.SortLevel < 0 then 999999 "
                        + "else case when IGroups.OrdersPrintingOrder is null then 999998 else 0 end end, tmpDocTable.Id ");
                }

                // The whole result is loaded into memory before any mapping starts.
                DataTable dtData = RalnoRa.Data.Db.CurrentDatabase.GetDataTable(valueSQL);

                // A fresh body list is built on every successful call, and the lines are appended
                // in the query's sort order.
                docBodys = new List<DocumentBodyBE>();
                // The header is replaced, so its totals start at zero. Number and every other
                // field of the incoming header are dropped; only the totals and discounts set
                // below are filled in.
                docHeader = new DocumentHeaderBE();
                // A null list is swapped for a local one so the Add calls below cannot fail. Cash
                // lines reach the caller only through a list that the caller passed in.
                if (listCashMovements == null)
                {
                    listCashMovements = new List<DocumentBodyBE>();
                }

                // Each result row becomes one DocumentBodyBE. Columns that are NULL leave the
                // property at its default value.
                for (int i = 0; i < dtData.Rows.Count; ++i)
                {
                    // The new line is filled column by column in the statements below.
                    DocumentBodyBE line = new DocumentBodyBE();
                    // Each value is read as text and then converted, so the conversions depend on
                    // the text form the provider gives for each column.
                    DataRow dr = dtData.Rows[i];

                    // Under merged grouping this Id comes from one of the merged rows.
                    if (!dr.IsNull("Id"))
                        line.Id = Convert.ToInt32(dr["Id"].ToString());

                    if (!dr.IsNull("Session"))
                        line.Session = Convert.ToInt32(dr["Session"].ToString());

                    if (!dr.IsNull("Shift"))
                        line.Shift = Convert.ToInt32(dr["Shift"].ToString());

                    if (!dr.IsNull("SaleZoneAreaObjectId"))
                        line.SaleZoneAreaObjectId = Convert.ToInt32(dr["SaleZoneAreaObjectId"].ToString());

                    if (!dr.IsNull("DocumentTypeId"))
                        line.DocumentTypeId = Convert.ToInt32(dr["DocumentTypeId"].ToString());

                    if (!dr.IsNull("SerieId"))
                        line.SerieId = Convert.ToInt32(dr["SerieId"].ToString());

                    if (!dr.IsNull("Number"))
                        line.Number = Convert.ToInt32(dr["Number"].ToString());

                    if (!dr.IsNull("SessionDate"))
                        line.SessionDate = Convert.ToDateTime(dr["SessionDate"].ToString());

                    if (!dr.IsNull("CreationUserId"))
                        line.CreationUserId = Convert.ToInt32(dr["CreationUserId"].ToString());

                    if (!dr.IsNull("CloseUserId"))
                        line.CloseUserId = Convert.ToInt32(dr["CloseUserId"].ToString());

                    if (!dr.IsNull("SortNumber"))
                        line.SortNumber = Convert.ToInt32(dr["SortNumber"].ToString());

                    if (!dr.IsNull("SortLevel"))
                        line.SortLevel = Convert.ToInt32(dr["SortLevel"].ToString());
                    
                    if (!dr.IsNull("EntityKeyId"))
                        line.EntityKeyId = dr["EntityKeyId"].ToString();

                    if (!dr.IsNull("ItemKeyId"))
                        line.ItemKeyId = dr["ItemKeyId"].ToString();

                    if (!dr.IsNull("ItemGroupId"))
                        line.ItemGroupId = Convert.ToInt32(dr["ItemGroupId"].ToString());

                    if (!dr.IsNull("ItemDescription"))
                        line.ItemDescription = dr["ItemDescription"].ToString();

                    if (!dr.IsNull("ItemType"))
                        line.ItemType = Convert.ToInt32(dr["ItemType"].ToString());

                    // Quantity is the per-group sum, so merged lines show the combined quantity.
                    if (!dr.IsNull("Quantity"))
                        line.Quantity = StringUtils.StringToDecimal(dr["Quantity"].ToString());

                    if (!dr.IsNull("RetailPrice"))
                        line.RetailPrice = StringUtils.StringToDecimal(dr["RetailPrice"].ToString());

                    if (!dr.IsNull("TaxId"))
                        line.TaxId = Convert.ToInt32(dr["TaxId"].ToString());

                    if (!dr.IsNull("TaxValue"))
                        line.TaxValue = StringUtils.StringToDecimal(dr["TaxValue"].ToString());

                    // Discount is kept as text, and the numeric discount amount is read from
                    // DiscountValue.
                    if (!dr.IsNull("Discount"))
                        line.Discount = dr["Discount"].ToString();

                    if (!dr.IsNull("DiscountValue"))
                        line.DiscountValue = StringUtils.StringToDecimal(dr["DiscountValue"].ToString());

                    if (!dr.IsNull("TotalIncome"))
                        line.TotalIncome = StringUtils.StringToDecimal(dr["TotalIncome"].ToString());

                    if (!dr.IsNull("TotalTaxes"))
                        line.TotalTaxes = StringUtils.StringToDecimal(dr["TotalTaxes"].ToString());

                    if (!dr.IsNull("TotalDiscounts"))
                        line.TotalDiscounts = StringUtils.StringToDecimal(dr["TotalDiscounts"].ToString());

                    if (!dr.IsNull("Total"))
                        line.Total = StringUtils.StringToDecimal(dr["Total"].ToString());

                    if (!dr.IsNull("PaymentType"))
                        line.PaymentType = Convert.ToInt32(dr["PaymentType"].ToString());
                    
                    if (!dr.IsNull("Deleted"))
                        line.Deleted = Convert.ToBoolean(dr["Deleted"].ToString());

                    if (!dr.IsNull("OrderNumber"))
                        line.OrderNumber = Convert.ToInt32(dr["OrderNumber"].ToString());

                    if (!dr.IsNull("CreationDate"))
                        line.CreationDate = Convert.ToDateTime(dr["CreationDate"].ToString());

                    if (!dr.IsNull("CloseDate"))
                        line.ClosedDate = Convert.ToDateTime(dr["CloseDate"].ToString());

                    if (!dr.IsNull("DeletedDate"))
                        line.DeletedDate = Convert.ToDateTime(dr["DeletedDate"].ToString());

                    if (!dr.IsNull("Terminal"))
                        line.Terminal = Convert.ToInt32(dr["Terminal"].ToString());

                    if (!dr.IsNull("NumDocCX"))
                        line.NumDocCX = Convert.ToInt32(dr["NumDocCX"].ToString());

                    if (!dr.IsNull("Bar"))
                        line.Bar = Convert.ToInt32(dr["Bar"].ToString());

                    if (!dr.IsNull("IdShop"))
                        line.IdShop = Convert.ToInt32(dr["IdShop"].ToString());

                    if (!dr.IsNull("ReasonsCancellation"))
                        line.ReasonsCancellation = Convert.ToInt32(dr["ReasonsCancellation"].ToString());

                    if (!dr.IsNull("Observation"))
                        line.Observation = dr["Observation"].ToString();

                    // When IsOffer is NULL the line keeps its default offer value, which is not
                    // set here.
                    if (!dr.IsNull("IsOffer"))
                    {
                        // The column is compared as text, so only the exact strings "2" and "1"
                        // are told apart.
                        string isOffer = dr["IsOffer"].ToString();

                        // The text "2" maps to the automatic offer method.
                        if (isOffer == "2")
                        {
                            // This line is marked as an automatic offer.
                            line.IsOffer = OfferMethod.Automatic;
                        }
                        else if (isOffer == "1")
                        {
                            // The text "1" maps to the manual offer method; any other value falls
                            // through to None.
                            line.IsOffer = OfferMethod.Manual;
                        }
                        else
                            line.IsOffer = OfferMethod.None;
                    }

                    // The query wraps this column in ifnull, so it is an empty string rather than
                    // NULL when the tax has no description.
                    if (!dr.IsNull("TaxDocDescription"))
                        line.TaxDocDescriptionHolder = dr["TaxDocDescription"].ToString();

                    if (!dr.IsNull("SortKey"))
                        line.SortKey = Convert.ToInt32(dr["SortKey"].ToString());

                    if (!dr.IsNull("HoldingTaxValue"))
                        line.HoldingTaxValue = StringUtils.StringToDecimal(dr["HoldingTaxValue"].ToString());

                    if (!dr.IsNull("TotalHoldingTaxes"))
                        line.TotalHoldingTaxes = StringUtils.StringToDecimal(dr["TotalHoldingTaxes"].ToString());
                   
                    // The query turns a missing currency into 1, so CurrencyId is always set from
                    // the row.
                    if (!dr.IsNull("CurrencyId"))
                        line.CurrencyId = Convert.ToInt32(dr["CurrencyId"].ToString());

                    if (!dr.IsNull("CurrencyRate"))
                        line.CurrencyRate = StringUtils.StringToDecimal(dr["CurrencyRate"].ToString());

                    if (!dr.IsNull("ItemUnitDescription"))
                        line.ItemUnitDescriptionHolder = dr["ItemUnitDescription"].ToString();

                    if (!dr.IsNull("ItemUnit"))
                        line.ItemUnitHolder = dr["ItemUnit"].ToString();

                    if (!dr.IsNull("PaymentDivisionDiscount"))
                        line.PaymentDivisionDiscount = StringUtils.StringToDecimal(dr["PaymentDivisionDiscount"].ToString());

                    if (!dr.IsNull("ServiceTaxValue"))
                        line.ServiceTaxValue = StringUtils.StringToDecimal(dr["ServiceTaxValue"].ToString());

                    if (!dr.IsNull("ServiceTaxUserId"))
                        line.ServiceTaxUserId = Convert.ToInt32(dr["ServiceTaxUserId"].ToString());

                    // An empty string is skipped as well as NULL, because new Guid would throw on
                    // it.
                    if (!dr.IsNull("DocumentGuid") && !string.IsNullOrEmpty(dr["DocumentGuid"].ToString()))
                        line.DocumentGuid = new Guid(dr["DocumentGuid"].ToString());

                    // The line Guid is the key for the attribute, batch and serial-number lookups
                    // below. A line without one keeps the default Guid.
                    if (!dr.IsNull("Guid") && !string.IsNullOrEmpty(dr["Guid"].ToString()))
                        line.Guid = new Guid(dr["Guid"].ToString());

                    // ParentGuid follows the same NULL and empty-string guard as the other Guid
                    // columns.
                    if (!dr.IsNull("ParentGuid") && !string.IsNullOrEmpty(dr["ParentGuid"].ToString()))
                        line.ParentGuid = new Guid(dr["ParentGuid"].ToString());

                    if (!dr.IsNull("NetPrice"))
                        line.NetPrice = StringUtils.StringToDecimal(dr["NetPrice"].ToString());

                    if (!dr.IsNull("OriginWarehouse"))
                        line.OriginWarehouse = Convert.ToInt32(dr["OriginWarehouse"].ToString());

                    if (!dr.IsNull("DestinationWarehouse"))
                        line.DestinationWarehouse = Convert.ToInt32(dr["DestinationWarehouse"].ToString());

                    if (!dr.IsNull("DiscountPercent1"))
                        line.DiscountPercent1 = StringUtils.StringToDecimal(dr["DiscountPercent1"].ToString());

                    if (!dr.IsNull("DiscountPercent2"))
                        line.DiscountPercent2 = StringUtils.StringToDecimal(dr["DiscountPercent2"].ToString());

                    if (!dr.IsNull("DiscountPercent3"))
                        line.DiscountPercent3 = StringUtils.StringToDecimal(dr["DiscountPercent3"].ToString());

                    if (!dr.IsNull("TotalNetAmount"))
                        line.TotalNetAmount = StringUtils.StringToDecimal(dr["TotalNetAmount"].ToString());

                    if (!dr.IsNull("TotalTaxAmount"))
                        line.TotalTaxAmount = StringUtils.StringToDecimal(dr["TotalTaxAmount"].ToString());

                    if (!dr.IsNull("TotalAmount"))
                        line.TotalAmount = StringUtils.StringToDecimal(dr["TotalAmount"].ToString());

                    // TaxPointDate is never left at the DateTime default.
                    if (!dr.IsNull("TaxPointDate"))
                        line.TaxPointDate = Convert.ToDateTime(dr["TaxPointDate"].ToString());
                    else
                        line.TaxPointDate = new DateTime(1900, 1, 1);

                    // The query's alias differs from this name only in letter case. DataTable
                    // column lookup falls back to a case-insensitive match, so the column still
                    // resolves.
                    if (!dr.IsNull("HeaderDiscountAmount"))
                        line.HeaderDiscountAmount = StringUtils.StringToDecimal(dr["HeaderDiscountAmount"].ToString());

                    // Commission is summed in the query without the 0.000000 term, so its type
                    // follows the stored values.
                    if (!dr.IsNull("Commission"))
                        line.Commission = StringUtils.StringToDecimal(dr["Commission"].ToString());

                    if (!dr.IsNull("StockFlow"))
                        line.StockFlow = Convert.ToInt32(dr["StockFlow"].ToString());

                    if (!dr.IsNull("StockBehavior"))
                        line.StockBehavior = Convert.ToInt32(dr["StockBehavior"].ToString());

                    if (!dr.IsNull("LastCostPrice"))
                        line.LastCostPrice = StringUtils.StringToDecimal(dr["LastCostPrice"].ToString());

                    if (!dr.IsNull("AverageCostPrice"))
                        line.AverageCostPrice = StringUtils.StringToDecimal(dr["AverageCostPrice"].ToString());

                    if (!dr.IsNull("TaxAmount"))
                        line.TaxAmount = StringUtils.StringToDecimal(dr["TaxAmount"].ToString());

                    if (!dr.IsNull("SecondTaxAmount"))
                        line.SecondTaxAmount = StringUtils.StringToDecimal(dr["SecondTaxAmount"].ToString());

                    if (!dr.IsNull("SecondTaxId"))
                        line.SecondTaxId = Convert.ToInt32(dr["SecondTaxId"].ToString());

                    if (!dr.IsNull("SecondTaxValue"))
                        line.SecondTaxValue = StringUtils.StringToDecimal(dr["SecondTaxValue"].ToString());

                    if (!dr.IsNull("Measure1"))
                        line.Measure1 = StringUtils.StringToDecimal(dr["Measure1"].ToString());

                    if (!dr.IsNull("Measure2"))
                        line.Measure2 = StringUtils.StringToDecimal(dr["Measure2"].ToString());

                    if (!dr.IsNull("Measure3"))
                        line.Measure3 = StringUtils.StringToDecimal(dr["Measure3"].ToString());

                    // The text discount is parsed into a local decimal.
                    decimal dcmDiscount;
                    // The parse result is not checked.
                    StringUtils.TryGetDecimal(line.Discount, out dcmDiscount);

                    // O tipo cash é adicionado à lista e é retirado da lista das linhas do documento, 
                    // porque o tipo Cash é apenas informativo
                    if (line.ItemType == (int)ItemType.CashIn || line.ItemType == (int)ItemType.CashOut)
                    {
                        // Cash rows stop here. They are not added to docBodys, get no enrichment
                        // and add nothing to the header totals.
                        listCashMovements.Add(line);
                    }
                    else
                    {
                        // Atributos
                        if (SolroMex.IsModuleActive(LicenseModules.ItemsDocumentAttributes))
                        {
                            // The attribute lookup runs only when the item is in the global item
                            // dictionary and reports that it has attributes.
                            ItemBE item = null;
                            // The && ensures item is non-null before AttributeInfo is read.
                            if (GlobalVars.GlobalDictionaryItems.TryGetValue(line.ItemKeyId, out item) && item.AttributeInfo.HasAttributes)
                            {
                                // Attributes are loaded by the line's Guid, so a line without a
                                // Guid value looks up the default Guid.
                                List<ItemAttributeElement> list = new SalesDocumentProvider().GetDetailAttributes(line.Guid);

                                // AttributesInfo stays unset when the lookup returns null or an
                                // empty list.
                                if (list != null && list.Count > 0)
                                {
                                    // A new info object is created before its Attributes list is
                                    // assigned.
                                    line.AttributesInfo = new ItemDocAttributeInfo();
                                    // The list assigned comes from a second GetDetailAttributes
                                    // call for the same Guid.
                                    line.AttributesInfo.Attributes = new SalesDocumentProvider().GetDetailAttributes(line.Guid);
                                }
                            }
                        }

                        // Items de lotes
                        if (SolroMex.IsModuleActive(LicenseModules.Batches) &&
                            GlobalVars.GlobalDictionaryItemBatchs != null &&
                            GlobalVars.GlobalDictionaryItemBatchs.Count > 0)
                        {
                            // The batch is found by the line Guid in a dictionary shared by the
                            // whole program.
                            ItemBatch itemBatch = null;
                            // The checks above skip the lookup when the batch module is inactive
                            // or the dictionary is null or empty.
                            if (GlobalVars.GlobalDictionaryItemBatchs.TryGetValue(line.Guid, out itemBatch))
                            {
                                // The line refers to the batch object held in the global
                                // dictionary.
                                line.ItemBatch = itemBatch;
                            }
                        }

                        // Items com números de série
                        if (SolroMex.IsModuleActive(LicenseModules.SerialNumber) &&
                            GlobalVars.GlobalDictionaryItemSerialNumbers != null &&
                            GlobalVars.GlobalDictionaryItemSerialNumbers.Count > 0)
                        {
                            // Serial numbers are looked up by line Guid, in the same way as
                            // batches.
                            List<ItemSerialNumber> lst = null;
                            // A line with no entry keeps its ListItemSerialNumber unchanged.
                            if (GlobalVars.GlobalDictionaryItemSerialNumbers.TryGetValue(line.Guid, out lst))
                            {
                                // The list held in the global dictionary is assigned to the line
                                // itself.
                                line.ListItemSerialNumber = lst;
                            }
                        }

                        // Apenas soma se o valor da quantidade, valor de retalho, valor de total de impostos, desconto total e o valor total forem maiores
                        // ou iguais a zero; o item "9016" entra sempre na lista
                        if (line.ItemType == (int)ItemType.EcoTax ||
                            ((line.Quantity >= 0 && line.RetailPrice >= 0 && line.TotalIncome >= 0 && line.TotalTaxes >= 0 && line.TotalDiscounts >= 0 && line.Total >= 0)
                            || line.ItemKeyId == "9016"))
                        {
                            // Calcular total do documento
                            if (line.ItemKeyId != "9017")
                            {
                                // A row gets here as an EcoTax line, as a line whose quantity,
                                // retail price, income, taxes, discounts and total are all zero or
                                // more, or as item key "9016". Any other row is dropped from both
                                // the body list and the totals. For example, a line with Quantity
                                // -1 and Total -2.50 is skipped. Key "9017" lines are listed but
                                // add nothing to the totals. Totals accumulate here: lines with
                                // Total 10 and 5.5 give a header Total of 15.5.
                                docHeader.Total += line.Total;
                                // TotalTaxes accumulates across the included lines.
                                docHeader.TotalTaxes += line.TotalTaxes;
                                // TotalIncome accumulates across the included lines.
                                docHeader.TotalIncome += line.TotalIncome;
                                // TotalDiscounts accumulates across the included lines.
                                docHeader.TotalDiscounts += line.TotalDiscounts;
                                // This value is overwritten, not summed, so the header keeps the
                                // DiscountValue of the last included line in sort order.
                                docHeader.DiscountValue = line.DiscountValue;
                                // This is also overwritten, so the last included line's value
                                // wins.
                                docHeader.PaymentDivisionDiscount = line.PaymentDivisionDiscount;
                                // This copies the header DiscountValue just set, not the line's
                                // DiscountPercent1.
                                docHeader.DiscountPercent1 = docHeader.DiscountValue;
                                // TotalNetAmount accumulates across the included lines.
                                docHeader.TotalNetAmount += line.TotalNetAmount;
                                // TotalTaxAmount accumulates across the included lines.
                                docHeader.TotalTaxAmount += line.TotalTaxAmount;
                            }

                            // Lines are added in the query's sort order.
                            docBodys.Add(line);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // On failure the header is null rather than partly summed, so callers must check
                // for null before use.
                docHeader = null;
                // docBodys must be assigned on every path because it is an out parameter. Setting
                // it here also covers a failure before the list was created.
                docBodys = null;
                // This reassigns only the local parameter, and any cash lines already added stay
                // in the caller's list.
                listCashMovements = null;
                // The exception is logged and not rethrown, so the null outputs are the only sign
                // of failure.
                Log.Write(ex);
            }
        }

    }
}
