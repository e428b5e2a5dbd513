/*
 * Builds reporting data on closed accounting documents for a date range, writing SQL that differs
 * for MySQL and for any other database type. GetAllAccountingDocuments returns line items from
 * three body/header table pairs. It signs their amounts by the document type's CashierFlow and
 * adds type, series, item, group and tax details. GetTotalHoldingTaxesTotal sums one header column
 * over a range of the same form. Both pass dates through GetDateTimeAsDate to make the end day
 * inclusive, and both may filter on a series criterion read from the terminal configuration.
 * InsertRoundingValuesLines works on a table shaped like the first query's result and appends one
 * rounding line per document.
 */
using System;
using System.Data;
using System.Linq;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Data.Providers
{
    public class InvoiceResumeProvider
    {
        #region Fields

        /// <summary>
        /// Set once by a constructor. Its DbType also decides which SQL dialect the queries use.
        /// </summary>
        private readonly DbUniversal _currentDb;

        #endregion

        #region Constructors

        public InvoiceResumeProvider()
        {
            // Reads Db.CurrentDatabase once, so a later change of the current database does not
            // affect this instance.
            _currentDb = Db.CurrentDatabase;
        }

        public InvoiceResumeProvider(DbUniversal currentDb)
        {
            _currentDb = currentDb;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Unlike GetTotalHoldingTaxesTotal, this method catches every exception and returns null,
        /// so callers must check for null.
        /// </summary>
        public DataTable GetAllAccountingDocuments(DateTime startDate, DateTime endDate)
        {
            // Turns an inclusive end day into an exclusive bound. An end value of day D at 14:30
            // becomes D+1 at 00:00, and the "<" comparisons then cover all of day D.
            endDate = endDate.Date.AddDays(1);

            string endDateDb = GetDateTimeAsDate(endDate);
            // GetDateTimeAsDate drops the time of day, so the start bound is always midnight of
            // startDate's day whatever time it carries.
            string startDateDb = GetDateTimeAsDate(startDate);

          
// The inner UNION ALL combines regular, manual and canceled document lines; Deleted is 0 for the
// first two and 1 for the canceled ones. Rows with ItemType 12 or TaxId 0 are excluded.
// CashierFlow 1 keeps amounts and quantity as they are, 2 negates them, and anything else gives
// zero. The outer WHERE keeps only DocumentType 0 with a nonzero CashierFlow, which also drops
// rows with no matching type. ItemKeyIdSort left-pads the key with '#' to 25 characters, so key
// "42" becomes 23 '#' followed by "42". When set, the series criterion is appended to the SQL text
// as it stands.
string query =
    "SELECT Documents.DocumentTypeId AS DocumentTypeId,        Documents.SerieId AS SerieId,        Documents.Number AS Number,        Documents.CloseDate AS CloseDate,        DATE(Documents.CloseDate) AS OrderDate,        Documents.TaxId AS TaxId,        round(Documents.TaxValue,2) AS TaxValue,        CASE              WHEN Doctype.CashierFlow = 1 THEN ( Documents.TotalIncomeBody )             WHEN Doctype.CashierFlow = 2 THEN ( -1 * Documents.TotalIncomeBody )             ELSE 0.000000         END AS TotalIncomeBody,        CASE              WHEN Doctype.CashierFlow = 1 THEN ( Documents.TotalIncomeHeader )             WHEN Doctype.CashierFlow = 2 THEN ( -1 * Documents.TotalIncomeHeader )             ELSE 0.000000         END AS TotalIncomeHeader,        CASE              WHEN Doctype.CashierFlow = 1 THEN ( Documents.TotalBody )             WHEN Doctype.CashierFlow = 2 THEN ( -1 * Documents.TotalBody )             ELSE 0.000000         END AS TotalBody,        CASE              WHEN Doctype.CashierFlow = 1 THEN ( Documents.TotalHeader )             WHEN Doctype.CashierFlow = 2 THEN ( -1 * Documents.TotalHeader )             ELSE 0.000000         END AS TotalHeader,        CASE              WHEN Doctype.CashierFlow = 1 THEN ( Documents.RoundValue )             WHEN Doctype.CashierFlow = 2 THEN ( -1 * Documents.RoundValue )             ELSE 0.000000         END AS TotalRoundValue,        ifnull(Documents.Deleted,0) AS Deleted,        Documents.EntityKeyId AS EntityKeyId,        Documents.EntityDescription As EntityDescription,        Documents.EntityVat AS EntityVat,        Documents.ItemType AS ItemType,        Documents.IsOffer as IsOffer,        Documents.SortLevel as ItemSortLevel,        ifnull(Groups.Id,0) AS GroupId,        ifnull(Groups.Description,'') AS GroupDescription,        DocSerie.Description AS SerieDescription,        DocType.KeyId AS DocumentKeyId,        Taxes.TaxCode AS TaxCode,        Taxes.Description AS TaxDescription,        Taxes.DocumentDescription AS TaxDocumentDescription,        Documents.Shift as Shift,        Documents.ItemKeyId as ItemKeyId, " +
    (_currentDb.DbType == DataBaseType.MySQL
        ? "       LPAD(Documents.ItemKeyId, 25, '#') as ItemKeyIdSort, "
        : "       substr('#########################' || Documents.ItemKeyId, -25, 25) as ItemKeyIdSort, ") +
    "       Documents.ItemDescription as ItemDescription,        CASE            WHEN Doctype.CashierFlow = 1 THEN(Documents.Quantity)            WHEN Doctype.CashierFlow = 2 THEN(-1 * Documents.Quantity)            ELSE 0.000000        END AS Quantity,        Documents.DiscountValue AS DiscountValue,        Documents.CreationUserId as CreationUserId,        Documents.CloseUserId as CloseUserId,        Documents.ServiceTaxValue as ServiceTaxValue,        Documents.ServiceTaxUserId as ServiceTaxUserId,        Documents.SaleZoneAreaObjectId as SaleZoneAreaObjectId,        Doctype.CashierFlow as CashierFlow,        Documents.Terminal as Terminal,        Documents.Bar as Bar,        Documents.IdShop as IdShop,        Doctype.InvoiceType as InvoiceType,        CASE WHEN DocType.InvoiceType = 'CAS' THEN 1 ELSE 0 END AS CashierOrSales   FROM   (     SELECT db.DocumentTypeId AS DocumentTypeId,            db.SerieId AS SerieId,            db.Number AS Number,            db.CloseDate AS CloseDate,            db.TaxId AS TaxId,            db.TaxValue AS TaxValue,            db.TotalNetamount + 0.000000 as TotalIncomeBody,            db.TotalAmount + 0.000000 as TotalBody,            db.ItemKeyId AS ItemKeyId,            db.ItemDescription AS ItemDescription,            db.Quantity AS Quantity,            db.ItemType AS ItemType,            db.SortLevel as SortLevel,            db.IsOffer AS IsOffer,            dh.Total + 0.000000 AS TotalHeader,            dh.TotalNetAmount + 0.000000 as TotalIncomeHeader,            CAST(0 AS UNSIGNED ) AS Deleted,            dh.EntityKeyId AS EntityKeyId,            dh.EntityDescription As EntityDescription,            dh.EntityVat AS EntityVat,            dh.Shift AS Shift,            dh.DiscountValue AS DiscountValue,            db.CreationUserId as CreationUserId,            db.CloseUserId as CloseUserId,            db.ServiceTaxValue as ServiceTaxValue,            db.ServiceTaxUserId as ServiceTaxUserId,            db.SaleZoneAreaObjectId as SaleZoneAreaObjectId,            dh.Terminal as Terminal,            db.Bar as Bar,            db.IdShop as IdShop, dh.RoundValue       FROM DocumentsBodys AS db       LEFT JOIN DocumentsHeaders AS dh              ON dh.DocumentTypeId = db.DocumenttypeId AND dh.SerieId = db.SerieId AND dh.Number = db.Number      WHERE db.CloseDate >= " + startDateDb + "           AND            db.CloseDate < " + endDateDb + "           AND db.ItemType<> 12 AND db.TaxId <> 0     UNION ALL     SELECT dbm.DocumentTypeId AS DocumentTypeId,            dbm.SerieId AS SerieId,            dbm.Number AS Number,            dbm.CloseDate AS CloseDate,            dbm.TaxId AS TaxId,            dbm.TaxValue AS TaxValue,            dbm.TotalNetamount + 0.000000 as TotalIncomeBody,            dbm.TotalAmount + 0.000000 as TotalBody,            dbm.ItemKeyId AS ItemKeyId,            dbm.ItemDescription AS ItemDescription,            dbm.Quantity AS Quantity,            dbm.ItemType AS ItemType,            dbm.SortLevel as SortLevel,            dbm.IsOffer AS IsOffer,            dhm.Total + 0.000000 AS TotalHeader,            dhm.TotalNetAmount + 0.000000 as TotalIncomeHeader,            CAST(0 AS UNSIGNED ) AS Deleted,            dhm.EntityKeyId AS EntityKeyId,            dhm.EntityDescription As EntityDescription,            dhm.EntityVat AS EntityVat,            dhm.Shift AS Shift,            dhm.DiscountValue AS DiscountValue,            dbm.CreationUserId as CreationUserId,            dbm.CloseUserId as CloseUserId,            dbm.ServiceTaxValue as ServiceTaxValue,            dbm.ServiceTaxUserId as ServiceTaxUserId,            dbm.SaleZoneAreaObjectId as SaleZoneAreaObjectId,            dhm.Terminal as Terminal,            dbm.Bar as Bar,            dbm.IdShop as IdShop, dhm.RoundValue       FROM DocBodysManual AS dbm       LEFT JOIN DocHeadersManual AS dhm              ON dhm.DocumentTypeId = dbm.DocumenttypeId AND dhm.SerieId = dbm.SerieId AND dhm.Number = dbm.Number      WHERE dbm.CloseDate >= " + startDateDb + "           AND            dbm.CloseDate < " + endDateDb + "           AND dbm.ItemType<> 12 and dbm.TaxId <> 0     UNION ALL     SELECT dbc.DocumentTypeId AS DocumentTypeId,            dbc.SerieId AS SerieId,            dbc.Number AS Number,            dbc.CloseDate AS CloseDate,            dbc.TaxId AS TaxId,            dbc.TaxValue AS TaxValue,            dbc.TotalNetamount + 0.000000 as TotalIncomeBody,            dbc.TotalAmount + 0.000000 as TotalBody,            dbc.ItemKeyId AS ItemKeyId,            dbc.ItemDescription AS ItemDescription,            dbc.Quantity AS Quantity,            dbc.ItemType AS ItemType,            dbc.SortLevel as SortLevel,            dbc.IsOffer AS IsOffer,            dhc.Total + 0.000000 AS TotalHeader,            dhc.TotalNetAmount + 0.000000 as TotalIncomeHeader,            CAST(1 AS UNSIGNED ) AS Deleted,            dhc.EntityKeyId AS EntityKeyId,            dhc.EntityDescription As EntityDescription,            dhc.EntityVat AS EntityVat,            dhc.Shift AS Shift,            dhc.DiscountValue AS DiscountValue,            dbc.CreationUserId as CreationUserId,            dbc.CloseUserId as CloseUserId,            dbc.ServiceTaxValue as ServiceTaxValue,            dbc.ServiceTaxUserId as ServiceTaxUserId,            dbc.SaleZoneAreaObjectId as SaleZoneAreaObjectId,            dhc.Terminal as Terminal,            dbc.Bar as Bar,            dbc.IdShop as IdShop, dhc.RoundValue       FROM DocBodysCanceled AS dbc       LEFT JOIN DocHeadersCanceled AS dhc              ON dhc.DocumentTypeId = dbc.DocumenttypeId AND dhc.SerieId = dbc.SerieId AND dhc.Number = dbc.Number      WHERE dbc.CloseDate >= " + startDateDb + "           AND dbc.CloseDate < " + endDateDb + "           AND dbc.ItemType<> 12 and dbc.TaxId <> 0    )    AS Documents    LEFT JOIN XConfigDocumentsTypes AS DocType           ON DocType.Id = Documents.DocumentTypeId    LEFT JOIN XConfigDocumentsSeries As DocSerie           ON DocSerie.Id = Documents.SerieId    LEFT JOIN Items           ON Items.KeyId = Documents.ItemKeyId    LEFT JOIN ItemsGroups AS Groups           ON Groups.Id = Items.GroupId    LEFT JOIN XConfigTaxes AS Taxes           ON Taxes.Id = Documents.TaxId Where Doctype.DocumentType = 0 and Doctype.CashierFlow <> 0 " +
    (!string.IsNullOrEmpty(IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria)
        ? " and DocSerie.CertificationNumber = " +
          IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria
        : "");

            try
            {
                // A null result here means either an error or a null from GetDataTable. Both cases
                // look the same to the caller.
                return _currentDb.GetDataTable(query);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return null;
            }
        }

        /// <summary>
        /// Obtem a data a formatar para consulta na BD consoante o tipo da BD a usar
        /// </summary>
        /// <param name="value">Valor a converter</param>
        /// <returns>Data formatada para efeitos de consulta</returns>
        private string GetDateTimeAsDate(DateTime value)
        {
            // Only the zero-padded year-month-day part of the value is written. MySQL receives
            // DATE('…') and any other database type receives DATETIME('…'). The result is inserted
            // into the SQL as an expression, not as a parameter.
            return _currentDb.DbType != DataBaseType.MySQL
                ? string.Format("DATETIME('{0:yyyy-MM-dd}')", value)
                : string.Format("DATE('{0:yyyy-MM-dd}')", value);
        }
        
        /// <summary>
        /// Sums TotalHoldingTaxes from DocumentsHeaders only; the manual and canceled tables are
        /// not included, and the sum also requires Deleted = 0. documentTypeWhereClause is appended
        /// as it stands at the end of the WHERE clause, so it must be empty or begin with its own
        /// AND. Exceptions are not caught here.
        /// </summary>
        public decimal GetTotalHoldingTaxesTotal(DateTime startDate, DateTime endDate, string documentTypeWhereClause)
        {
            endDate = endDate.Date.AddDays(1);

            string endDateDb = GetDateTimeAsDate(endDate);
            string startDateDb = GetDateTimeAsDate(startDate);

            // The trailing space keeps the next line of the WHERE clause apart from the criterion
            // value.
            string whereClause =
                !string.IsNullOrEmpty(IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria)
                    ? " and DocSerie.CertificationNumber = " +
                      IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria + " "
                    : string.Empty;

            string query = @"SELECT
    SUM(ifnull(TotalHoldingTaxes,0)) AS TotalHoldingTaxesSum
    FROM DocumentsHeaders AS DH
    INNER JOIN XConfigDocumentsSeries As DocSerie ON DocSerie.Id = DH.SerieId
    INNER JOIN XConfigDocumentsTypes AS DocType ON DocType.Id = DH.DocumentTypeId
    WHERE 
        DocType.DocumentType = 0 and DocType.CashierFlow <> 0 
        " + whereClause + @"
        AND CloseDate >= " + startDateDb + " AND CloseDate < " + endDateDb + @"
        AND Deleted = 0
    " + documentTypeWhereClause;

            var dr = _currentDb.GetDataRow(query);
            if (dr != null)
            {
                // A null column (for example SUM over no matching rows) is handled by
                // GetValueOrFallback. When the query returns no row at all, the method returns 0.
                return SystemDataExtensions.GetValueOrFallback<decimal>(dr, "TotalHoldingTaxesSum");
            }

            return 0;
        }
        
        /// <summary>
        /// Este método pega num table InvoiceData e agrupa os documentos, assim caso se queira adicionar uma linha de arrendondamento pode-se o fazer
        /// </summary>
        /// <param name="documentsDataTable"></param>
        public static void InsertRoundingValuesLines(DataTable documentsDataTable)
        {
            // Expects the column set produced by GetAllAccountingDocuments. Any exception is
            // logged and reported to the user instead of being thrown.
            try
            {
                // Keeps only lines with a nonzero TotalRoundValue and groups them by
                // DocumentKeyId, SerieId and Number, taking the first line of each group. A
                // document with three item lines of 0.02 rounding therefore gets one extra 0.02
                // line, not three. GroupBy reads the whole source before the first group is
                // returned, so adding rows inside the loop does not change the set being
                // enumerated.
                foreach (var row in documentsDataTable.AsEnumerable()
                             .Where(x => StringUtils.StringToDecimal(x["TotalRoundValue"]) != decimal.Zero)
                             .GroupBy(x => new {docKeyId = x["DocumentKeyId"], serieId = x["SerieId"], number = x["Number"]})
                             .Select(rows => rows.First()))
                {
                    // TotalRoundValue was already signed by CashierFlow in the query, so the
                    // rounding line can be negative.
                    var roundValue = SystemDataExtensions.GetValueOrFallback<decimal>(row, "TotalRoundValue", decimal.Zero);

                    DataRow newRow = documentsDataTable.NewRow();
                    // Copying the whole row keeps the document-level columns, such as dates,
                    // entity, series, shift and terminal. The rounding line therefore groups with
                    // its document, and only the item and tax fields are overwritten below.
                    newRow.ItemArray = row.ItemArray.Clone() as object[];

                    // The query removed every line with TaxId 0, so in its result the rounding
                    // lines are the only rows with TaxId 0.
                    newRow["TaxId"] = 0;
                    newRow["TaxValue"] = 0m;
                    // Both income and gross totals carry the rounding amount, and Quantity is set
                    // to 1 below, so the line adds exactly that amount.
                    newRow["TotalIncomeBody"] = roundValue;
                    newRow["TotalBody"] = roundValue;
                    newRow["ItemType"] = (int)ItemTypes.Service;
                    newRow["IsOffer"] = 0;
                    newRow["ItemSortLevel"] = 1;
                    newRow["GroupId"] = 0;
                    // The same translated text labels the group, both tax descriptions and the
                    // item description.
                    newRow["GroupDescription"] = Language.Translate(37187);
                    newRow["TaxCode"] = "0";
                    newRow["TaxDescription"] = Language.Translate(37187);
                    newRow["TaxDocumentDescription"] = Language.Translate(37187);
                    // Both the key and its padded sort form are emptied, so the line has no item
                    // key.
                    newRow["ItemKeyId"] = string.Empty;
                    newRow["ItemKeyIdSort"] = string.Empty;
                    newRow["ItemDescription"] = Language.Translate(37187);
                    newRow["Quantity"] = 1m;
                    newRow["DiscountValue"] = 0m;
                    newRow["ServiceTaxValue"] = 0m;

                    // The new line is appended at the end of the table, not placed next to its
                    // document's rows.
                    documentsDataTable.Rows.Add(newRow);
                }
            }
            catch (Exception e)
            {
                Log.Write(e);
                // Rows added before the failure stay in the table. The user sees the full
                // exception text.
                Framework.MessageDispatcher.ViewMessage(Framework.ViewMessageImage.Critical,
                    Language.Translate(10388), e.ToString());
            }
        }

        #endregion
    }
}
