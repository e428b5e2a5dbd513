/*
 * Builds the accounting export table: one row per taxed document line closed within a date range.
 * The rows come from the regular, manual and canceled document tables, each line joined to its own
 * header, and are enriched with document type, series, item group and tax data. Only document type
 * 0 and series whose SourceBilling is not 4 are kept. Lines from the canceled tables carry Deleted
 * = 1 and the others 0, so callers can tell them apart in one table. The SQL is assembled as one
 * string, run through GetDataTable with a single parameter, and any failure ends in a null result
 * instead of an exception.
 */
using System;
using System.Data;
using MySql.Data.MySqlClient;

using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    public partial class MySqlDA
    {
        /// <summary>
        /// Função que retorna todos os documentos de uma data para exportar.
        /// </summary>
        public System.Data.DataTable GetAllAccountingDocuments(DateTime StartDate, DateTime EndDate)
        {
            // Read from the terminal configuration before the query is built. When it is null or
            // empty, no certification-number filter is appended. Otherwise only series whose
            // CertificationNumber equals this value are exported.
            string seriesCriteria = IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria;
            // The three UNION ALL branches share one column list and the same filters. CloseDate
            // is compared by its DATE() part against StartDate and EndDate formatted as
            // yyyy-MM-dd, so both bounds are inclusive whole days and the time on the arguments is
            // ignored. Lines with ItemType 12 or TaxId 0 are left out. The outer query signs the
            // four totals by CashierFlow: for TotalBody 10.5, flow 1 gives 10.5, flow 2 gives
            // -10.5 and any other flow gives 0. TaxValue is rounded to two decimals, and a line
            // with no item group gets GroupId 0 and an empty GroupDescription.
            string queryDocuments =
                "SELECT Documents.DocumentTypeId AS DocumentTypeId,        Documents.SerieId AS SerieId,        Documents.Number AS Number,        Documents.CloseDate AS CloseDate,        DATE(Documents.CloseDate) AS OrderDate,        Documents.TaxId AS TaxId,        round(Documents.TaxValue,2) AS TaxValue,        CASE              WHEN Doctype.CashierFlow = 1 THEN ( Documents.TotalIncomeBody )             WHEN Doctype.CashierFlow = 2 THEN ( -1 * Documents.TotalIncomeBody )             ELSE 0.000000         END AS TotalIncomeBody,        CASE              WHEN Doctype.CashierFlow = 1 THEN ( Documents.TotalIncomeHeader )             WHEN Doctype.CashierFlow = 2 THEN ( -1 * Documents.TotalIncomeHeader )             ELSE 0.000000         END AS TotalIncomeHeader,        CASE              WHEN Doctype.CashierFlow = 1 THEN ( Documents.TotalBody )             WHEN Doctype.CashierFlow = 2 THEN ( -1 * Documents.TotalBody )             ELSE 0.000000         END AS TotalBody,        CASE              WHEN Doctype.CashierFlow = 1 THEN ( Documents.TotalHeader )             WHEN Doctype.CashierFlow = 2 THEN ( -1 * Documents.TotalHeader )             ELSE 0.000000         END AS TotalHeader,        Documents.Deleted AS Deleted,        Documents.EntityKeyId AS EntityKeyId,        Documents.EntityDescription As EntityDescription,        Documents.EntityVat AS EntityVat,        Documents.ItemType AS ItemType,        Documents.IsOffer as IsOffer,        ifnull(Groups.Id,0) AS GroupId,        ifnull(Groups.Description,'') AS GroupDescription,        DocSerie.Description AS SerieDescription,        DocType.KeyId AS DocumentKeyId,        Taxes.TaxCode AS TaxCode,        Taxes.Description AS TaxDescription,        Taxes.DocumentDescription AS TaxDocumentDescription,        Documents.Shift as Shift,        Documents.ItemKeyId as ItemKeyId,        Documents.ItemDescription as ItemDescription,        Documents.SortLevel as ItemSortLevel,        Documents.Quantity as Quantity,        Documents.DiscountValue AS DiscountValue,        Documents.CreationUserId as CreationUserId,        Documents.CloseUserId as CloseUserId,        Documents.ServiceTaxValue as ServiceTaxValue,        Documents.ServiceTaxUserId as ServiceTaxUserId,        Documents.SaleZoneAreaObjectId as SaleZoneAreaObjectId,        Doctype.CashierFlow as CashierFlow,        Documents.Terminal as Terminal,        Documents.Bar as Bar,        Documents.IdShop as IdShop   FROM   (     SELECT db.DocumentTypeId AS DocumentTypeId,            db.SerieId AS SerieId,            db.Number AS Number,            db.CloseDate AS CloseDate,            db.TaxId AS TaxId,            db.TaxValue AS TaxValue,            db.TotalNetamount as TotalIncomeBody,            db.TotalAmount as TotalBody,            db.ItemKeyId AS ItemKeyId,            db.ItemDescription AS ItemDescription,            db.Quantity AS Quantity,            db.ItemType AS ItemType,            db.SortLevel as SortLevel,            db.IsOffer AS IsOffer,            dh.Total AS TotalHeader,            dh.TotalNetAmount as TotalIncomeHeader,            CAST(0 AS UNSIGNED ) AS Deleted,            dh.EntityKeyId AS EntityKeyId,            dh.EntityDescription As EntityDescription,            dh.EntityVat AS EntityVat,            dh.Shift AS Shift,            dh.DiscountValue AS DiscountValue,            db.CreationUserId as CreationUserId,            db.CloseUserId as CloseUserId,            db.ServiceTaxValue as ServiceTaxValue,            db.ServiceTaxUserId as ServiceTaxUserId,            db.SaleZoneAreaObjectId as SaleZoneAreaObjectId,            db.Terminal as Terminal,            db.Bar as Bar,            db.IdShop as IdShop       FROM DocumentsBodys AS db       LEFT JOIN DocumentsHeaders AS dh              ON dh.DocumentTypeId = db.DocumenttypeId AND dh.SerieId = db.SerieId AND dh.Number = db.Number      WHERE DATE(db.CloseDate) >= DATE('" + StartDate.ToString("yyyy-MM-dd") +
                @"')            AND            DATE(db.CloseDate) <= DATE('" + EndDate.ToString("yyyy-MM-dd") + @"')           AND db.ItemType<> 12 AND db.TaxId <> 0     UNION ALL     SELECT dbm.DocumentTypeId AS DocumentTypeId,            dbm.SerieId AS SerieId,            dbm.Number AS Number,            dbm.CloseDate AS CloseDate,            dbm.TaxId AS TaxId,            dbm.TaxValue AS TaxValue,            dbm.TotalNetamount as TotalIncomeBody,            dbm.TotalAmount as TotalBody,            dbm.ItemKeyId AS ItemKeyId,            dbm.ItemDescription AS ItemDescription,            dbm.Quantity AS Quantity,            dbm.ItemType AS ItemType,            dbm.SortLevel as SortLevel,            dbm.IsOffer AS IsOffer,            dhm.Total AS TotalHeader,            dhm.TotalNetAmount as TotalIncomeHeader,            CAST(0 AS UNSIGNED ) AS Deleted,            dhm.EntityKeyId AS EntityKeyId,            dhm.EntityDescription As EntityDescription,            dhm.EntityVat AS EntityVat,            dhm.Shift AS Shift,            dhm.DiscountValue AS DiscountValue,            dbm.CreationUserId as CreationUserId,            dbm.CloseUserId as CloseUserId,            dbm.ServiceTaxValue as ServiceTaxValue,            dbm.ServiceTaxUserId as ServiceTaxUserId,            dbm.SaleZoneAreaObjectId as SaleZoneAreaObjectId,            dbm.Terminal as Terminal,            dbm.Bar as Bar,            dbm.IdShop as IdShop       FROM DocBodysManual AS dbm       LEFT JOIN DocHeadersManual AS dhm              ON dhm.DocumentTypeId = dbm.DocumenttypeId AND dhm.SerieId = dbm.SerieId AND dhm.Number = dbm.Number      WHERE DATE(dbm.CloseDate) >= DATE('" + StartDate.ToString("yyyy-MM-dd") +
                @"')            AND            DATE(dbm.CloseDate) <= DATE('" + EndDate.ToString("yyyy-MM-dd") + @"')            AND dbm.ItemType<> 12 and dbm.TaxId <> 0     UNION ALL     SELECT dbc.DocumentTypeId AS DocumentTypeId,            dbc.SerieId AS SerieId,            dbc.Number AS Number,            dbc.CloseDate AS CloseDate,            dbc.TaxId AS TaxId,            dbc.TaxValue AS TaxValue,            dbc.TotalNetamount as TotalIncomeBody,            dbc.TotalAmount as TotalBody,            dbc.ItemKeyId AS ItemKeyId,            dbc.ItemDescription AS ItemDescription,            dbc.Quantity AS Quantity,            dbc.ItemType AS ItemType,            dbc.SortLevel as SortLevel,            dbc.IsOffer AS IsOffer,            dhc.Total AS TotalHeader,            dhc.TotalNetAmount as TotalIncomeHeader,            CAST(1 AS UNSIGNED ) AS Deleted,            dhc.EntityKeyId AS EntityKeyId,            dhc.EntityDescription As EntityDescription,            dhc.EntityVat AS EntityVat,            dhc.Shift AS Shift,            dhc.DiscountValue AS DiscountValue,            dbc.CreationUserId as CreationUserId,            dbc.CloseUserId as CloseUserId,            dbc.ServiceTaxValue as ServiceTaxValue,            dbc.ServiceTaxUserId as ServiceTaxUserId,            dbc.SaleZoneAreaObjectId as SaleZoneAreaObjectId,            dbc.Terminal as Terminal,            dbc.Bar as Bar,            dbc.IdShop as IdShop       FROM DocBodysCanceled AS dbc       LEFT JOIN DocHeadersCanceled AS dhc              ON dhc.DocumentTypeId = dbc.DocumenttypeId AND dhc.SerieId = dbc.SerieId AND dhc.Number = dbc.Number      WHERE DATE(dbc.CloseDate) >= DATE('" + StartDate.ToString("yyyy-MM-dd") + @"')            AND DATE(dbc.CloseDate) <= DATE('" + EndDate.ToString("yyyy-MM-dd") +
                @"')            AND dbc.ItemType<> 12 and dbc.TaxId <> 0    )    AS Documents    LEFT JOIN XConfigDocumentsTypes AS DocType           ON DocType.Id = Documents.DocumentTypeId    LEFT JOIN XConfigDocumentsSeries As DocSerie           ON DocSerie.Id = Documents.SerieId    LEFT JOIN Items           ON Items.KeyId = Documents.ItemKeyId    LEFT JOIN ItemsGroups AS Groups           ON Groups.Id = Items.GroupId    LEFT JOIN XConfigTaxes AS Taxes           ON Taxes.Id = Documents.TaxId Where Doctype.DocumentType = 0" +
                @" and DocSerie.SourceBilling <> 4" +
                (String.IsNullOrEmpty(seriesCriteria) ? "" : " and DocSerie.CertificationNumber = @p_seriesCriteria");
            // The parameter is always created and passed, even when seriesCriteria is empty and
            // the query text has no @p_seriesCriteria placeholder. Only the appended clause
            // decides whether the value is used.
            MySqlParameter[] dbPars = new MySqlParameter[1];
            dbPars[0] = new MySqlParameter("@p_seriesCriteria", seriesCriteria);
            try
            {
                // The final WHERE tests DocType and DocSerie columns. A line whose type or series
                // has no configuration row gets NULL there and is excluded despite the LEFT JOINs.
                return GetDataTable(queryDocuments, dbPars);
            }
            catch (Exception e)
            {
                // Any error from building or running the query is written to the log and
                // swallowed. The method then returns null, so callers must check for null before
                // reading Rows; an empty range still yields whatever GetDataTable returns for zero
                // rows.
                Log.Write(e);
                return null;
            }
        }
    }
}
