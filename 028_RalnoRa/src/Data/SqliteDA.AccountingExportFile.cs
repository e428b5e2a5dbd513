/*
 * Reads and writes document data in the SQLite store for one part of a partial data-access class.
 * One reader maps the rows of a caller-named table at a given sort level into DocumentBodyBE
 * objects. Another builds a single accounting query that merges regular, manual and canceled
 * documents over a date range. Three writers insert, update and delete InvoicePaymentDetails rows.
 * The readers log failures and return null, while the writers log and rethrow, so callers must
 * handle both styles.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Data.Common;
using System.Text;
using Mono.Data.Sqlite;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    public partial class SqliteDA
    {
        /// <summary>
        /// Returns the rows of the given table whose SortLevel equals menuId, skipping rows with
        /// ItemType 4, each mapped into a new DocumentBodyBE. If the query yields no table, the
        /// result is an empty list. If any conversion throws, the whole call returns null, so one
        /// unparsable cell loses every row, not just its own.
        /// </summary>
        public List<DocumentBodyBE> GetMenuComposition(string dataTable, int menuId)
        {
            // Everything from building the SQL to the last field mapping sits in this one try, so
            // a failure at any row ends the loop and discards the rows already built.
            try
            {
                var documentsList = new List<DocumentBodyBE>();
                StringBuilder statement = new StringBuilder();

                // The table name and menuId are pasted straight into the SQL text. menuId is a
                // plain int, so it always renders as digits. For example, menuId 7 gives "...
                // WHERE SortLevel = 7 and ItemType <> 4;".
                statement.Append("SELECT * FROM " + dataTable + " WHERE SortLevel = " + menuId.ToString() + " and ItemType <> 4;");

                // This goes through Db.CurrentDatabase.GetDataTable, whereas
                // GetAllAccountingDocuments calls the class's own GetDataTable.
                DataTable dt = Db.CurrentDatabase.GetDataTable(statement.ToString());

                // A null table is treated as "no rows", not as an error, so the caller gets an
                // empty list rather than null in this case.
                if (dt != null)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        DocumentBodyBE document = new DocumentBodyBE();
                        DataRow drow = dt.Rows[i];

                        // Id is the only column read without an IsNull check. A null Id reaches
                        // Convert.ToInt32 as DBNull, which throws, and the method then returns
                        // null.
                        document.Id = Convert.ToInt32(drow["Id"]);
                        // Each optional column is copied only when not null, so a null cell leaves
                        // the property at whatever DocumentBodyBE starts with. Integer columns go
                        // through their string form, so text such as "2.5" makes Convert.ToInt32
                        // throw.
                        if (!drow.IsNull("Session")) { document.Session = Convert.ToInt32(drow["Session"].ToString()); }
                        if (!drow.IsNull("Shift")) { document.Shift = Convert.ToInt32(drow["Shift"].ToString()); }
                        if (!drow.IsNull("SaleZoneAreaObjectId")) { document.SaleZoneAreaObjectId = Convert.ToInt32(drow["SaleZoneAreaObjectId"].ToString()); }
                        if (!drow.IsNull("DocumentTypeId")) { document.DocumentTypeId = Convert.ToInt32(drow["DocumentTypeId"].ToString()); }
                        if (!drow.IsNull("SerieId")) { document.SerieId = Convert.ToInt32(drow["SerieId"].ToString()); }
                        if (!drow.IsNull("Number")) { document.Number = Convert.ToInt32(drow["Number"].ToString()); }
                        // Dates are parsed from the cell's text form with Convert.ToDateTime,
                        // which uses the current culture's date rules.
                        if (!drow.IsNull("SessionDate")) { document.SessionDate = Convert.ToDateTime(drow["SessionDate"].ToString()); }
                        if (!drow.IsNull("CreationUserId")) { document.CreationUserId = Convert.ToInt32(drow["CreationUserId"].ToString()); }
                        if (!drow.IsNull("CloseUserId")) { document.CloseUserId = Convert.ToInt32(drow["CloseUserId"].ToString()); }
                        if (!drow.IsNull("SortNumber")) { document.SortNumber = Convert.ToInt32(drow["SortNumber"].ToString()); }
                        if (!drow.IsNull("SortLevel")) { document.SortLevel = Convert.ToInt32(drow["SortLevel"].ToString()); }
                        // Key columns are kept as text, not converted to numbers, so leading zeros
                        // or letters in a key survive.
                        if (!drow.IsNull("EntityKeyId")) { document.EntityKeyId = drow["EntityKeyId"].ToString(); }
                        if (!drow.IsNull("ItemKeyId")) { document.ItemKeyId = drow["ItemKeyId"].ToString(); }
                        if (!drow.IsNull("ItemGroupId")) { document.ItemGroupId = Convert.ToInt32(drow["ItemGroupId"].ToString()); }
                        if (!drow.IsNull("ItemDescription")) { document.ItemDescription = drow["ItemDescription"].ToString(); }
                        if (!drow.IsNull("ItemType")) { document.ItemType = Convert.ToInt32(drow["ItemType"].ToString()); }
                        // Decimal columns are converted from their text through
                        // StringUtils.StringToDecimal rather than Convert, so their parsing
                        // follows that helper.
                        if (!drow.IsNull("Quantity")) { document.Quantity = StringUtils.StringToDecimal(drow["Quantity"].ToString()); }
                        if (!drow.IsNull("RetailPrice")) { document.RetailPrice = StringUtils.StringToDecimal(drow["RetailPrice"].ToString()); }
                        if (!drow.IsNull("TaxId")) { document.TaxId = Convert.ToInt32(drow["TaxId"].ToString()); }
                        if (!drow.IsNull("TaxValue")) { document.TaxValue = StringUtils.StringToDecimal(drow["TaxValue"].ToString()); }
                        // Discount is copied as raw text, unlike DiscountValue and the
                        // DiscountPercent columns, which are converted to decimals.
                        if (!drow.IsNull("Discount")) { document.Discount = (drow["Discount"].ToString()); }
                        if (!drow.IsNull("DiscountValue")) { document.DiscountValue = StringUtils.StringToDecimal(drow["DiscountValue"].ToString()); }
                        if (!drow.IsNull("TotalIncome")) { document.TotalIncome = StringUtils.StringToDecimal(drow["TotalIncome"].ToString()); }
                        if (!drow.IsNull("TotalTaxes")) { document.TotalTaxes = StringUtils.StringToDecimal(drow["TotalTaxes"].ToString()); }
                        if (!drow.IsNull("TotalDiscounts")) { document.TotalDiscounts = StringUtils.StringToDecimal(drow["TotalDiscounts"].ToString()); }
                        if (!drow.IsNull("Total")) { document.Total = StringUtils.StringToDecimal(drow["Total"].ToString()); }
                        if (!drow.IsNull("PaymentType")) { document.PaymentType = Convert.ToInt32(drow["PaymentType"].ToString()); }
                        // Convert.ToBoolean on a string accepts only "True" or "False" text, in
                        // any case. Any other stored text throws here and sends the method to its
                        // catch.
                        if (!drow.IsNull("Deleted")) { document.Deleted = Convert.ToBoolean(drow["Deleted"].ToString()); }
                        if (!drow.IsNull("OrderNumber")) { document.OrderNumber = Convert.ToInt32(drow["OrderNumber"].ToString()); }
                        if (!drow.IsNull("CreationDate")) { document.CreationDate = Convert.ToDateTime(drow["CreationDate"].ToString()); }
                        // The CloseDate column feeds the ClosedDate property; the names differ
                        // between table and entity.
                        if (!drow.IsNull("CloseDate")) { document.ClosedDate = Convert.ToDateTime(drow["CloseDate"].ToString()); }
                        if (!drow.IsNull("DeletedDate")) { document.DeletedDate = Convert.ToDateTime(drow["DeletedDate"].ToString()); }
                        if (!drow.IsNull("Terminal")) { document.Terminal = Convert.ToInt32(drow["Terminal"].ToString()); }
                        if (!drow.IsNull("NumDocCX")) { document.NumDocCX = Convert.ToInt32(drow["NumDocCX"].ToString()); }
                        if (!drow.IsNull("Bar")) { document.Bar = Convert.ToInt32(drow["Bar"].ToString()); }
                        if (!drow.IsNull("IdShop")) { document.IdShop = Convert.ToInt32(drow["IdShop"].ToString()); }
                        if (!drow.IsNull("ReasonsCancellation")) { document.ReasonsCancellation = Convert.ToInt32(drow["ReasonsCancellation"].ToString()); }
                        if (!drow.IsNull("Observation")) { document.Observation = drow["Observation"].ToString(); }
                        // IsOffer is mapped from its text form. "2" gives Automatic, "1" gives
                        // Manual, and any other non-null value, such as "0" or "3", gives None. A
                        // null cell skips the block, so IsOffer keeps its initial value.
                        if (!drow.IsNull("IsOffer"))
                        {
                            string isOfferResult = drow["IsOffer"].ToString();

                            if (isOfferResult == "2")
                            {
                                document.IsOffer = OfferMethod.Automatic;
                            }
                            else if (isOfferResult == "1")
                            {
                                document.IsOffer = OfferMethod.Manual;
                            }
                            else
                            {
                                document.IsOffer = OfferMethod.None;
                            }
                        }

                        if (!drow.IsNull("SortKey")) { document.SortKey = Convert.ToInt32(drow["SortKey"].ToString()); }
                        if (!drow.IsNull("HoldingTaxValue")) { document.HoldingTaxValue = StringUtils.StringToDecimal(drow["HoldingTaxValue"].ToString()); }
                        if (!drow.IsNull("TotalHoldingTaxes")) { document.TotalHoldingTaxes = StringUtils.StringToDecimal(drow["TotalHoldingTaxes"].ToString()); }
                        if (!drow.IsNull("CurrencyId")) { document.CurrencyId = Convert.ToInt32(drow["CurrencyId"].ToString()); }
                        if (!drow.IsNull("CurrencyRate")) { document.CurrencyRate = StringUtils.StringToDecimal(drow["CurrencyRate"].ToString()); }
                        if (!drow.IsNull("PaymentDivisionDiscount")) { document.PaymentDivisionDiscount = StringUtils.StringToDecimal(drow["PaymentDivisionDiscount"].ToString()); }
                        if (!drow.IsNull("ServiceTaxValue")) { document.ServiceTaxValue = StringUtils.StringToDecimal(drow["ServiceTaxValue"].ToString()); }
                        if (!drow.IsNull("ServiceTaxUserId")) { document.ServiceTaxUserId = Convert.ToInt32(drow["ServiceTaxUserId"].ToString()); }
                        // A GUID is set only when the cell is non-null and non-empty, so an empty
                        // string leaves the property unset. Non-empty text that is not a GUID
                        // makes the Guid constructor throw, and the method returns null.
                        if (!drow.IsNull("DocumentGuid") && !string.IsNullOrEmpty(drow["DocumentGuid"].ToString())) { document.DocumentGuid = new Guid(drow["DocumentGuid"].ToString()); }
                        if (!drow.IsNull("Guid") && !string.IsNullOrEmpty(drow["Guid"].ToString())) { document.Guid = new Guid(drow["Guid"].ToString()); }
                        if (!drow.IsNull("ParentGuid") && !string.IsNullOrEmpty(drow["ParentGuid"].ToString())) { document.ParentGuid = new Guid(drow["ParentGuid"].ToString()); }
                        if (!drow.IsNull("NetPrice")) { document.NetPrice = StringUtils.StringToDecimal(drow["NetPrice"].ToString()); }
                        if (!drow.IsNull("OriginWarehouse")) { document.OriginWarehouse = Convert.ToInt32(drow["OriginWarehouse"].ToString()); }
                        if (!drow.IsNull("DestinationWarehouse")) { document.DestinationWarehouse = Convert.ToInt32(drow["DestinationWarehouse"].ToString()); }
                        if (!drow.IsNull("DiscountPercent1")) { document.DiscountPercent1 = StringUtils.StringToDecimal(drow["DiscountPercent1"].ToString()); }
                        if (!drow.IsNull("DiscountPercent2")) { document.DiscountPercent2 = StringUtils.StringToDecimal(drow["DiscountPercent2"].ToString()); }
                        if (!drow.IsNull("DiscountPercent3")) { document.DiscountPercent3 = StringUtils.StringToDecimal(drow["DiscountPercent3"].ToString()); }
                        if (!drow.IsNull("TotalNetAmount")) { document.TotalNetAmount = StringUtils.StringToDecimal(drow["TotalNetAmount"].ToString()); }
                        if (!drow.IsNull("TotalTaxAmount")) { document.TotalTaxAmount = StringUtils.StringToDecimal(drow["TotalTaxAmount"].ToString()); }
                        if (!drow.IsNull("TotalAmount")) { document.TotalAmount = StringUtils.StringToDecimal(drow["TotalAmount"].ToString()); }
                        // TaxPointDate is the only field with an else branch. A null cell becomes
                        // 1900-01-01, so this property is set on every row, unlike the others.
                        if (!drow.IsNull("TaxPointDate")) { document.TaxPointDate = Convert.ToDateTime(drow["TaxPointDate"].ToString()); } else { document.TaxPointDate = new DateTime(1900, 1, 1); }
                        if (!drow.IsNull("HeaderDiscountAmount")) { document.HeaderDiscountAmount = StringUtils.StringToDecimal(drow["HeaderDiscountAmount"].ToString()); }
                        if (!drow.IsNull("StockFlow")) { document.StockFlow = Convert.ToInt32(drow["StockFlow"].ToString()); }
                        if (!drow.IsNull("StockBehavior")) { document.StockBehavior = Convert.ToInt32(drow["StockBehavior"].ToString()); }
                        if (!drow.IsNull("LastCostPrice")) { document.LastCostPrice = StringUtils.StringToDecimal(drow["LastCostPrice"].ToString()); }
                        if (!drow.IsNull("AverageCostPrice")) { document.AverageCostPrice = StringUtils.StringToDecimal(drow["AverageCostPrice"].ToString()); }
                        if (!drow.IsNull("SecondTaxId")) { document.SecondTaxId = Convert.ToInt32(drow["SecondTaxId"].ToString()); }
                        if (!drow.IsNull("SecondTaxValue")) { document.SecondTaxValue = StringUtils.StringToDecimal(drow["SecondTaxValue"].ToString()); }
                        if (!drow.IsNull("Measure1")) { document.Measure1 = StringUtils.StringToDecimal(drow["Measure1"].ToString()); }
                        if (!drow.IsNull("Measure2")) { document.Measure2 = StringUtils.StringToDecimal(drow["Measure2"].ToString()); }
                        if (!drow.IsNull("Measure3")) { document.Measure3 = StringUtils.StringToDecimal(drow["Measure3"].ToString()); }

                        // Rows are added in the order the DataTable returns them; the query has no
                        // ORDER BY.
                        documentsList.Add(document);
                    }
                }

                // Reached both for a filled list and, when the table was null, for an empty one.
                return documentsList;
            }
            catch (Exception ex)
            {
                // Any exception is logged and turned into a null result, so callers must check for
                // null as well as for an empty list.
                Log.Write(ex);
                return null;
            }
        }

        #region Accounting Documents

        /// <summary>
        /// Builds one result set of accounting lines whose close date falls between StartDate and
        /// EndDate, both inclusive. It draws from regular, manual and canceled document bodies,
        /// each joined to its header and then to document type, series, item group and tax data.
        /// Returns null if the query fails.
        /// </summary>
        public DataTable GetAllAccountingDocuments(DateTime StartDate, DateTime EndDate)
        {
            // The inner UNION ALL stacks three body tables, each left-joined to its header on
            // DocumentTypeId, SerieId and Number. A body with no header gets null header columns.
            // Canceled rows carry Deleted 1 and the others carry 0. Adding 0.000000 makes SQLite
            // return the totals as reals. The outer CASE keeps totals when CashierFlow is 1,
            // negates them when it is 2, and yields 0 otherwise; for example, a TotalBody of 10.5
            // under CashierFlow 2 becomes -10.5. The WHERE tests on DocType and DocSerie drop rows
            // with no matching type or series, because null fails both comparisons. The optional
            // certification filter doubles single quotes to keep the ini value a valid SQL
            // literal.
            string sqlstring =
                string.Concat("SELECT Documents.DocumentTypeId AS DocumentTypeId,",
                " Documents.SerieId AS SerieId,",
                " Documents.Number AS Number,",
                " Documents.CloseDate AS CloseDate,",
                " DATE(Documents.CloseDate) AS OrderDate,",
                " Documents.TaxId AS TaxId,",
                " Documents.TaxValue AS TaxValue,",
                " CASE",
                " WHEN Doctype.CashierFlow = 1 THEN ( Documents.TotalIncomeBody )",
                " WHEN Doctype.CashierFlow = 2 THEN ( -1 * Documents.TotalIncomeBody )",
                " ELSE 0.000000",
                " END AS TotalIncomeBody,",
                " CASE",
                " WHEN Doctype.CashierFlow = 1 THEN ( Documents.TotalIncomeHeader )",
                " WHEN Doctype.CashierFlow = 2 THEN ( -1 * Documents.TotalIncomeHeader )",
                " ELSE 0.000000",
                " END AS TotalIncomeHeader,",
                " CASE",
                " WHEN Doctype.CashierFlow = 1 THEN ( Documents.TotalBody )",
                " WHEN Doctype.CashierFlow = 2 THEN ( -1 * Documents.TotalBody )",
                " ELSE 0.000000",
                " END AS TotalBody,",
                " CASE",
                " WHEN Doctype.CashierFlow = 1 THEN ( Documents.TotalHeader )",
                " WHEN Doctype.CashierFlow = 2 THEN ( -1 * Documents.TotalHeader )",
                " ELSE 0.000000",
                " END AS TotalHeader,",
                " IFNULL(Documents.Deleted,0) AS Deleted,",
                " Documents.EntityKeyId AS EntityKeyId,",
                " Documents.EntityDescription As EntityDescription,",
                " Documents.EntityVat AS EntityVat,",
                " Documents.ItemType AS ItemType,",
                " Documents.SortLevel as ItemSortLevel,",
                " Documents.IsOffer as IsOffer,",
                " ifnull(Groups.Id,0) AS GroupId,",
                " ifnull(Groups.Description,'') AS GroupDescription,",
                " DocSerie.Description AS SerieDescription,",
                " DocType.KeyId AS DocumentKeyId,",
                " Taxes.TaxCode AS TaxCode,",
                " Taxes.Description AS TaxDescription,",
                " Taxes.DocumentDescription AS TaxDocumentDescription,",
                " Documents.Shift as Shift,",
                " Documents.ItemKeyId as ItemKeyId,",
                " Documents.ItemDescription as ItemDescription,",
                " Documents.Quantity as Quantity,",
                " Documents.DiscountValue AS DiscountValue,",
                " Documents.CreationUserId as CreationUserId,",
                " Documents.CloseUserId as CloseUserId,",
                " Documents.ServiceTaxValue as ServiceTaxValue,",
                " Documents.ServiceTaxUserId as ServiceTaxUserId,",
                " Documents.SaleZoneAreaObjectId as SaleZoneAreaObjectId,",
                " Doctype.CashierFlow as CashierFlow,",
                " Documents.Terminal as Terminal,",
                " Documents.Bar as Bar",
                " FROM",
                "   (",
                "     SELECT db.DocumentTypeId AS DocumentTypeId,",
                "            db.SerieId AS SerieId,",
                "            db.Number AS Number,",
                "            db.CloseDate AS CloseDate,",
                "            db.TaxId AS TaxId,",
                "            db.TaxValue AS TaxValue,",
                "            db.TotalNetamount + 0.000000 as TotalIncomeBody,",
                "            db.TotalAmount + 0.000000 as TotalBody,",
                "            db.ItemKeyId AS ItemKeyId,",
                "            db.ItemDescription AS ItemDescription,",
                "            db.Quantity AS Quantity,",
                "            db.ItemType AS ItemType,",
                "            db.SortLevel as SortLevel,",
                "            db.IsOffer AS IsOffer,",
                "            dh.Total + 0.000000 AS TotalHeader,",
                "            dh.TotalNetAmount + 0.000000 as TotalIncomeHeader,",
                "            CAST(0 AS UNSIGNED ) AS Deleted,",
                "            dh.EntityKeyId AS EntityKeyId,",
                "            dh.EntityDescription As EntityDescription,",
                "            dh.EntityVat AS EntityVat,",
                "            dh.Shift AS Shift,",
                "            dh.DiscountValue AS DiscountValue,",
                "            db.CreationUserId as CreationUserId,",
                "            db.CloseUserId as CloseUserId,",
                "            db.ServiceTaxValue as ServiceTaxValue,",
                "            db.ServiceTaxUserId as ServiceTaxUserId,",
                "            db.SaleZoneAreaObjectId as SaleZoneAreaObjectId,",
                "            db.Terminal as Terminal,",
                "            db.Bar as Bar",
                "       FROM DocumentsBodys AS db",
                "       LEFT JOIN DocumentsHeaders AS dh",
                "              ON dh.DocumentTypeId = db.DocumenttypeId AND dh.SerieId = db.SerieId AND dh.Number = db.Number",
                "      WHERE DATE(db.CloseDate) >= DATE('"
                    , StartDate.ToString("yyyy-MM-dd"), "')",
                "            AND",
                "            DATE(db.CloseDate) <= DATE('"
                    , EndDate.ToString("yyyy-MM-dd"), "')",
                "     UNION ALL",
                "     SELECT dbm.DocumentTypeId AS DocumentTypeId,",
                "            dbm.SerieId AS SerieId,",
                "            dbm.Number AS Number,",
                "            dbm.CloseDate AS CloseDate,",
                "            dbm.TaxId AS TaxId,",
                "            dbm.TaxValue AS TaxValue,",
                "            dbm.TotalNetamount + 0.000000 as TotalIncomeBody,",
                "            dbm.TotalAmount + 0.000000 as TotalBody,",
                "            dbm.ItemKeyId AS ItemKeyId,",
                "            dbm.ItemDescription AS ItemDescription,",
                "            dbm.Quantity AS Quantity,",
                "            dbm.ItemType AS ItemType,",
                "            dbm.SortLevel as SortLevel,",
                "            dbm.IsOffer AS IsOffer,",
                "            dhm.Total + 0.000000 AS TotalHeader,",
                "            dhm.TotalNetAmount + 0.000000 as TotalIncomeHeader,",
                "            CAST(0 AS UNSIGNED ) AS Deleted,",
                "            dhm.EntityKeyId AS EntityKeyId,",
                "            dhm.EntityDescription As EntityDescription,",
                "            dhm.EntityVat AS EntityVat,",
                "            dhm.Shift AS Shift,",
                "            dhm.DiscountValue AS DiscountValue,",
                "            dbm.CreationUserId as CreationUserId,",
                "            dbm.CloseUserId as CloseUserId,",
                "            dbm.ServiceTaxValue as ServiceTaxValue,",
                "            dbm.ServiceTaxUserId as ServiceTaxUserId,",
                "            dbm.SaleZoneAreaObjectId as SaleZoneAreaObjectId,",
                "            dbm.Terminal as Terminal,",
                "            dbm.Bar as Bar",
                "       FROM DocBodysManual AS dbm",
                "       LEFT JOIN DocHeadersManual AS dhm",
                "              ON dhm.DocumentTypeId = dbm.DocumenttypeId AND dhm.SerieId = dbm.SerieId AND dhm.Number = dbm.Number",
                "      WHERE DATE(dbm.CloseDate) >= DATE('",
                    StartDate.ToString("yyyy-MM-dd"), "')",
                "            AND",
                "            DATE(dbm.CloseDate) <= DATE('",
                    EndDate.ToString("yyyy-MM-dd"), "')",
                "     UNION ALL",
                "     SELECT dbc.DocumentTypeId AS DocumentTypeId,",
                "            dbc.SerieId AS SerieId,",
                "            dbc.Number AS Number,",
                "            dbc.CloseDate AS CloseDate,",
                "            dbc.TaxId AS TaxId,",
                "            dbc.TaxValue AS TaxValue,",
                "            dbc.TotalNetamount + 0.000000 as TotalIncomeBody,",
                "            dbc.TotalAmount + 0.000000 as TotalBody,",
                "            dbc.ItemKeyId AS ItemKeyId,",
                "            dbc.ItemDescription AS ItemDescription,",
                "            dbc.Quantity AS Quantity,",
                "            dbc.ItemType AS ItemType,",
                "            dbc.SortLevel as SortLevel,",
                "            dbc.IsOffer AS IsOffer,",
                "            dhc.Total + 0.000000 AS TotalHeader,",
                "            dhc.TotalNetAmount + 0.000000 as TotalIncomeHeader,",
                "            CAST(1 AS UNSIGNED ) AS Deleted,",
                "            dhc.EntityKeyId AS EntityKeyId,",
                "            dhc.EntityDescription As EntityDescription,",
                "            dhc.EntityVat AS EntityVat,",
                "            dhc.Shift AS Shift,",
                "            dhc.DiscountValue AS DiscountValue,",
                "            dbc.CreationUserId as CreationUserId,",
                "            dbc.CloseUserId as CloseUserId,",
                "            dbc.ServiceTaxValue as ServiceTaxValue,",
                "            dbc.ServiceTaxUserId as ServiceTaxUserId,",
                "            dbc.SaleZoneAreaObjectId as SaleZoneAreaObjectId,",
                "            dbc.Terminal as Terminal,",
                "            dbc.Bar as Bar",
                "       FROM DocBodysCanceled AS dbc",
                "       LEFT JOIN DocHeadersCanceled AS dhc",
                "              ON dhc.DocumentTypeId = dbc.DocumenttypeId AND dhc.SerieId = dbc.SerieId AND dhc.Number = dbc.Number",
                "      WHERE DATE(dbc.CloseDate) >= DATE('",
                    StartDate.ToString("yyyy-MM-dd"), "')",
                "            AND",
                "            DATE(dbc.CloseDate) <= DATE('",
                    EndDate.ToString("yyyy-MM-dd"), "')",
                "    )",
                "    AS Documents",
                "    LEFT JOIN XConfigDocumentsTypes AS DocType",
                "           ON DocType.Id = Documents.DocumentTypeId",
                "    LEFT JOIN XConfigDocumentsSeries As DocSerie",
                "           ON DocSerie.Id = Documents.SerieId",
                "    LEFT JOIN Items",
                "           ON Items.KeyId = Documents.ItemKeyId",
                "    LEFT JOIN ItemsGroups AS Groups",
                "           ON Groups.Id = Items.GroupId",
                "    LEFT JOIN XConfigTaxes AS Taxes",
                "           ON Taxes.Id = Documents.TaxId",
                "  Where Doctype.DocumentType = 0 and DocSerie.SourceBilling <> "
                    , 4
                    , (string.IsNullOrEmpty(IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria) ? "" : " and DocSerie.CertificationNumber = '" + IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria.Replace("'", "''") + "'"));

            // Stays unassigned until either the query result or null is stored below.
            DataTable dt;

            try
            {
                // Uses the class's own GetDataTable rather than Db.CurrentDatabase, unlike
                // GetMenuComposition.
                dt = GetDataTable(sqlstring);
            }
            catch (Exception ex)
            {
                // A failed query is logged and reported as a null table, not rethrown, so callers
                // see null rather than an exception.
                Log.Write(ex);
                dt = null;
            }

            // Returns the table as the query produced it. The SQL has no ORDER BY, so row order is
            // whatever SQLite yields.
            return dt;
        }
        #endregion

        #region Methods::Table::InvoicePaymentDetails

        /// <summary>
        /// Inserts one InvoicePaymentDetails row from the entity's fields and returns whatever
        /// ExecuteCommand returns. Id is not in the column list, so the stored Id does not come
        /// from the entity. Failures are logged and rethrown, so the caller sees the exception.
        /// </summary>
        public int InvoicePaymentDetailsInsert(InvoicePaymentDetailsBE invoicePaymentDetail)
        {
            // The twelve slots are filled in the same order as in InvoicePaymentDetailsUpdate.
            // Each value is bound by its @ name, so slot position does not have to match column
            // order.
            SqliteParameter[] _p = new SqliteParameter[12];

            string query = "Insert into InvoicePaymentDetails(" +
                "\tInvoiceNumber, SerieId, DocumentTypeId, CurrencyId, CurrencyRate, PaymentTypeId, Total, PaymentMechanism, IsChange, TipValue, ChildGuid" +
                ")" +
                "values(" +
                "\t@p_invoiceNumber, @p_serieId, @p_documentTypeId, @p_currencyId, @p_currencyRate, @p_paymentTypeId, @p_total, @p_paymentMechanism, @p_isChange, @p_tipValue, @p_childGuid" +
                "\t);";

            try
            {
                _p[0] = new SqliteParameter("@p_id", DbType.Int32);
                _p[0].Value = invoicePaymentDetail.Id;
                _p[1] = new SqliteParameter("@p_invoiceNumber", DbType.Int32);
                _p[1].Value = invoicePaymentDetail.InvoiceNumber;
                _p[2] = new SqliteParameter("@p_serieId", DbType.Int32);
                _p[2].Value = invoicePaymentDetail.SerieId;
                _p[3] = new SqliteParameter("@p_documentTypeId", DbType.Int32);
                _p[3].Value = invoicePaymentDetail.DocumentTypeId;
                _p[4] = new SqliteParameter("@p_currencyId", DbType.Int32);
                _p[4].Value = invoicePaymentDetail.CurrencyId;
                _p[5] = new SqliteParameter("@p_currencyRate", DbType.Decimal);
                _p[5].Value = invoicePaymentDetail.CurrencyRate;
                // Size 12 is set on the currency rate and total decimals only. TipValue, also a
                // decimal, has no size set.
                _p[5].Size = 12;
                _p[6] = new SqliteParameter("@p_paymentTypeId", DbType.Int32);
                _p[6].Value = invoicePaymentDetail.PaymentTypeId;
                _p[7] = new SqliteParameter("@p_total", DbType.Decimal);
                _p[7].Value = invoicePaymentDetail.Total;
                _p[7].Size = 12;
                _p[8] = new SqliteParameter("@p_paymentMechanism", DbType.String);
                _p[8].Value = invoicePaymentDetail.PaymentMechanism;
                _p[9] = new SqliteParameter("@p_isChange", DbType.Boolean);
                _p[9].Value = invoicePaymentDetail.IsChange;
                _p[10] = new SqliteParameter("@p_tipValue", DbType.Decimal);
                _p[10].Value = invoicePaymentDetail.TipValue;
                _p[11] = new SqliteParameter("@p_childGuid", DbType.String);
                // ChildGuid is stored as the text form of the entity's value, not as a binary
                // GUID, so readers must parse it back from text.
                _p[11].Value = invoicePaymentDetail.ChildGuid.ToString();

                // The return value is passed through from ExecuteCommand unchanged.
                return ExecuteCommand(query, _p);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                // Unlike the reader methods, the writers rethrow after logging, so a failed insert
                // never returns a value.
                throw ex;
            }
        }

        /// <summary>
        /// Overwrites every column of the InvoicePaymentDetails row whose Id equals the entity's Id
        /// with the entity's current values. Nothing is merged, so fields left unset on the entity
        /// replace what was stored. If no row has that Id, the statement changes nothing. The
        /// result comes from ExecuteCommand.
        /// </summary>
        public int InvoicePaymentDetailsUpdate(InvoicePaymentDetailsBE invoicePaymentDetail)
        {
            SqliteParameter[] _p = new SqliteParameter[12];

            string query = "Update InvoicePaymentDetails" +
                "\tSet " +
                "\t\tInvoiceNumber = @p_invoiceNumber, SerieId = @p_serieId, DocumentTypeId = @p_documentTypeId, CurrencyId = @p_currencyId" +
                "\t\t, CurrencyRate = @p_currencyRate, PaymentTypeId = @p_paymentTypeId, Total = @p_total, PaymentMechanism = @p_paymentMechanism " +
                "      , IsChange = @p_isChange, TipValue = @p_tipValue, ChildGuid = @p_childGuid " +
                "\tWhere " +
                "\t\tId = @p_id;";

            try
            {
                // Only here does @p_id appear in the SQL, in the WHERE clause that picks the
                // single row to change.
                _p[0] = new SqliteParameter("@p_id", DbType.Int32);
                _p[0].Value = invoicePaymentDetail.Id;
                _p[1] = new SqliteParameter("@p_invoiceNumber", DbType.Int32);
                _p[1].Value = invoicePaymentDetail.InvoiceNumber;
                _p[2] = new SqliteParameter("@p_serieId", DbType.Int32);
                _p[2].Value = invoicePaymentDetail.SerieId;
                _p[3] = new SqliteParameter("@p_documentTypeId", DbType.Int32);
                _p[3].Value = invoicePaymentDetail.DocumentTypeId;
                _p[4] = new SqliteParameter("@p_currencyId", DbType.Int32);
                _p[4].Value = invoicePaymentDetail.CurrencyId;
                _p[5] = new SqliteParameter("@p_currencyRate", DbType.Decimal);
                _p[5].Value = invoicePaymentDetail.CurrencyRate;
                _p[5].Size = 12;
                _p[6] = new SqliteParameter("@p_paymentTypeId", DbType.Int32);
                _p[6].Value = invoicePaymentDetail.PaymentTypeId;
                _p[7] = new SqliteParameter("@p_total", DbType.Decimal);
                _p[7].Value = invoicePaymentDetail.Total;
                _p[7].Size = 12;
                _p[8] = new SqliteParameter("@p_paymentMechanism", DbType.String);
                _p[8].Value = invoicePaymentDetail.PaymentMechanism;
                _p[9] = new SqliteParameter("@p_isChange", DbType.Boolean);
                _p[9].Value = invoicePaymentDetail.IsChange;
                _p[10] = new SqliteParameter("@p_tipValue", DbType.Decimal);
                _p[10].Value = invoicePaymentDetail.TipValue;
                _p[11] = new SqliteParameter("@p_childGuid", DbType.String);
                // ChildGuid is written as text, matching the form used on insert.
                _p[11].Value = invoicePaymentDetail.ChildGuid.ToString();

                return ExecuteCommand(query, _p);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                // Errors are logged and then rethrown, as in the insert.
                throw ex;
            }
        }

        /// <summary>
        /// Deletes the InvoicePaymentDetails row matching the entity's Id; no other field of the
        /// entity is used. Failures are logged and rethrown.
        /// </summary>
        public int InvoicePaymentDetailsDelete(InvoicePaymentDetailsBE invoicePaymentDetail)
        {
            SqliteParameter[] _p = new SqliteParameter[1];

            string query = "Delete from InvoicePaymentDetails"
                + "\tWhere"
                + "\t\tId = @p_id;";

            try
            {
                _p[0] = new SqliteParameter("@p_id", DbType.Int32);
                // Only Id is bound, so two entities that share an Id delete the same row.
                _p[0].Value = invoicePaymentDetail.Id;

                // The return value is passed through from ExecuteCommand; an Id with no row
                // deletes nothing.
                return ExecuteCommand(query, _p);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        #endregion
    }
}
