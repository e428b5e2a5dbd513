/*
 * Builds a report that totals payments by payment type and currency over a date and time window,
 * shown in a grid with eight declared columns. The constructor declares the columns and one
 * grouped-mode parameter. GetQuery returns SQL for SQLite or for the other database type, and the
 * grouped-mode value decides whether rows are also split by creation date. After the query runs,
 * GetTableValuesFromDataTable drops the date column when not grouping by day and subtracts the
 * summed receipt amounts from one row flagged for the checking account. The grouped-mode parameter
 * is the state that the query builders and the post-processing share.
 */
using System;
using System.Data;
using System.Collections.Generic;
using static XRest.XDctrGridViewColumn;
using RalnoRa.GC.Reports.Model;
using RalnoRa.Utils;
using RalnoRa.Data;
using static RalnoRa.Utils.Localization;
using RalnoRa.Entities;

namespace XRest
{
    /// <summary>
    /// Supplies a report name, grid column settings, a query and a step that post-processes the
    /// returned rows, all through the overrides of SyvoVanBase.
    /// </summary>
    [ClassTranslation(206)]
    public class TotalByPaymentTypeSyvoVan : SyvoVanBase
    {
        #region Fields
        /// <summary>
        /// Column settings in display order. GetTableValuesFromDataTable relies on index 6 being
        /// the CreationDate column, so inserting or reordering entries changes which column it
        /// removes.
        /// </summary>
        private List<Settings> _gridColumns = new List<Settings>();
        /// <summary>
        /// Its integer value is concatenated straight into the WHERE clause of both queries to
        /// select the matching document type.
        /// </summary>
        private EDocumentType _documentType;
        /// <summary>
        /// Selected grouping. The value 1 groups rows by creation date as well as by payment type
        /// and currency, and keeps the CreationDate column. Any other value leaves the date out.
        /// </summary>
        private ReportParameterList<int> _groupedMode;
        #endregion

        #region Constructor
        /// <summary>
        /// Declares the eight grid columns and registers the grouped-mode selector as the only
        /// parameter in a new parameter group.
        /// </summary>
        public TotalByPaymentTypeSyvoVan()
        {
            // Shows the payment type id that the query casts to text, right-aligned. Tip rows from
            // the query appear here as 0 or -1.
            _gridColumns.Add(new Settings("Id", typeof(string), true, false)
            {
                Caption = "Id",
                HorizontalAlignment = HAlignment.right
            });
            _gridColumns.Add(new Settings("Description", typeof(string), true, false)
            {
                Caption = Language.Translate(10306)
            });
            _gridColumns.Add(new Settings("SubTotal", typeof(decimal), true, false)
            {
                Caption = Language.Translate(20332),
                Format = TotalFormat
            });
            _gridColumns.Add(new Settings("CurrencyDescription", typeof(string), true, false)
            {
                Caption = Language.Translate(14013) + " " + Language.Translate(5005)
            });
            _gridColumns.Add(new Settings("Total", typeof(decimal), true, false)
            {
                Caption = Language.Translate(10202),
                Format = TotalFormat
            });
            _gridColumns.Add(new Settings("GlobalCurrencyDescription", typeof(string), true, false)
            {
                Caption = Language.Translate(14013)
            });
            // Index 6. It is removed from the result table unless grouped mode is 1, because
            // without date grouping each row spans the whole date range.
            _gridColumns.Add(new Settings("CreationDate", typeof(DateTime), true, false)
            {
                Caption = Language.Translate(10151),
                Format = "dd/MM/yyyy"
            });
            // Holds the signed sum of amounts from 'CAS' invoice types, which the query keeps out
            // of Total and SubTotal.
            _gridColumns.Add(new Settings("TotalCashier", typeof(decimal), true, false)
            {
                Caption = Language.Translate(38825),
                Format = TotalFormat
            });

            // Offers two choices, 0 and 1, with 0 as the default. Only the value 1 changes the
            // GROUP BY and keeps the date column.
            this._groupedMode = new ReportParameterList<int>()
            {
                Name = "GroupedMode",
                Caption = Language.Translate(43221) + ":",
                CaptionWidth = 120,
                ValueList = new List<KeyValuePair<int, string>>() {
                    new KeyValuePair<int, string>(0, Language.Translate(10392)),
                    new KeyValuePair<int, string>(1, Language.Translate(10393))
                },
                Value = 0,
                ParamHolder = "@groupedMode"
            };


            ParameterGroups.Add(new ReportParameterGroup()
            {
                Parameters = new List<ReportParameter>() {
                    this._groupedMode,
                }
            });
        }
        #endregion

        #region Overrides
        /// <summary>
        /// Uses the same translation id as the class translation attribute.
        /// </summary>
        public override string Name
        {
            get { return Language.Translate(206); }
        }
        public override bool VerifyColumns
        {
            get
            {
                return true;
            }
        }
        /// <summary>
        /// Returns the list built in the constructor itself, so changes made through this property
        /// affect every later read.
        /// </summary>
        public override List<Settings> GridColumns
        {
            get
            {
                return _gridColumns;
            }
        }

        /// <summary>
        /// Chooses the SQL dialect from the configured database type. SQLite gets GetSqlLite, and
        /// every other type gets GetMySql.
        /// </summary>
        public override ReportQuery GetQuery()
        {

            if (IniFile.DbType == DbTypes.SQLITE)
            {
                return new ReportQuery() { Sql = GetSqlLite() };
            }

            return new ReportQuery() { Sql = GetMySql() };
        }

        /// <summary>
        /// Post-processes the query result in place. It first trims the date column when not
        /// grouping by day. It then subtracts the summed receipt amounts from at most one row
        /// flagged for the checking account.
        /// </summary>
        protected override DataTable GetTableValuesFromDataTable(DataTable data)
        {

            // Any value other than 1 drops CreationDate (index 6). With 1 the column stays,
            // because the query then groups by day.
            if (_groupedMode.Value != 1)
            {
                data.Columns.Remove(this._gridColumns[6].Field);

            }

            // Sums receipt amounts across all rows. Values that TryGetDecimal rejects add nothing.
            // Example: rows with 10.00 and 5.50 give 15.50.
            decimal totalRecibos = 0;
            for (int i = 0; i < data.Rows.Count; i++)
            {
                decimal recibo = 0;
                if (StringUtils.TryGetDecimal(data.Rows[i]["ReceiptTotal"].ToString(), out recibo))
                {
                    totalRecibos += recibo;
                }
            }

            // Only a positive receipt sum is moved. A zero or negative sum leaves every row
            // unchanged.
            if (totalRecibos > 0)
            {
                for (int i = 0; i < data.Rows.Count; i++)
                {
                    bool sendToCheckingAccount = false;
                    if (DbUtil.GetBoolean(data.Rows[i]["SendToCheckingAccount"]))
                    {
                        sendToCheckingAccount = true;
                    }
                    // First preference is the first row whose Id is "12" and which is flagged for
                    // the checking account. The loop breaks after that row, so only one row is
                    // reduced.
                    if (data.Rows[i]["Id"].ToString() == "12" && sendToCheckingAccount)
                    {
                        // Both amounts drop by the whole receipt sum. For example, Total 100.00
                        // with a receipt sum of 15.50 becomes 84.50.
                        data.Rows[i]["Total"] = StringUtils.StringToDecimal(data.Rows[i]["Total"].ToString()) - totalRecibos;
                        data.Rows[i]["SubTotal"] = StringUtils.StringToDecimal(data.Rows[i]["SubTotal"].ToString()) - totalRecibos;
                        // Zeroing the sum keeps the fallback loop below from subtracting it a
                        // second time.
                        totalRecibos = 0;
                        break;
                    }
                }
            }

            // Fallback when no Id "12" row matched: the receipt sum goes to the first row flagged
            // for the checking account, whatever its Id. If no row is flagged, the rows are
            // returned unchanged.
            if (totalRecibos > 0)
            {
                for (int i = 0; i < data.Rows.Count; i++)
                {
                    if (DbUtil.GetBoolean(data.Rows[i]["SendToCheckingAccount"]))
                    {
                        data.Rows[i]["Total"] = StringUtils.StringToDecimal(data.Rows[i]["Total"].ToString()) - totalRecibos;
                        data.Rows[i]["SubTotal"] = StringUtils.StringToDecimal(data.Rows[i]["SubTotal"].ToString()) - totalRecibos;
                        totalRecibos = 0;
                        break;
                    }

                }
            }

            // Returns the same table instance, after changing it in place.
            return data;
        }


        #endregion

        #region private methos

        /// <summary>
        /// Builds the MySQL query: an inner union of invoice payments, tips and receipts, joined to
        /// configuration tables, then filtered and summed per payment type and currency.
        /// </summary>
        private string GetMySql()
        {
            // GlobalView unions three sources. Invoice payments use the line amount, or the header
            // total when the line has none. Tips with TipValue above 0 take payment type 0 for
            // mechanism 'NU' and -1 otherwise. Non-deleted receipts also fill ReceiptTotal. Total
            // divides by CurrencyRate, while SubTotal keeps the original amount. The outer sums
            // add CashierFlow 1, subtract CashierFlow 2 and ignore other flows, with 'CAS' invoice
            // types counted only in TotalCashier.
            var sql = @" SELECT GlobalView.Creationdate AS Creationdate,
         GlobalView.Terminal AS Terminal,
         XConfigTerminals.Description AS TDescription,
         cast(GlobalView.PaymentTypeId as char(11)) AS Id,
         ifnull(xconfigpaymenttypes.Description, case when GlobalView.paymentmechanism = 'NU' then '<<TIP>>' else '<<REPIQUE>>' end) AS Description,
         ifnull(xconfigpaymenttypes.SendToCheckingAccount, '0') AS SendToCheckingAccount,
         sum(CASE WHEN xconfigDocumentsTypes.CashierFlow = 1 THEN (CASE WHEN xconfigDocumentsTypes.InvoiceType <> 'CAS' THEN GlobalView.Total ELSE 0 END) WHEN xconfigDocumentsTypes.CashierFlow = 2 THEN ( ( - 1) * (CASE WHEN xconfigDocumentsTypes.InvoiceType <> 'CAS' THEN GlobalView.Total ELSE 0 END) ) ELSE 0 END) AS Total,
         Sum(GlobalView.ReceiptTotal + 0) AS ReceiptTotal,
         GlobalView.CurrencyId AS CurrencyId,
         GlobalView.CurrencyRate AS CurrencyRate,
         GlobalView.PaymentMechanism AS PaymentMechanism,
         xconfigCurrency.Description CurrencyDescription,
         sum(CASE WHEN xconfigDocumentsTypes.CashierFlow = 1 THEN (CASE WHEN xconfigDocumentsTypes.InvoiceType <> 'CAS' THEN GlobalView.SubTotal ELSE 0 END) WHEN xconfigDocumentsTypes.CashierFlow = 2 THEN ( ( - 1) * (CASE WHEN xconfigDocumentsTypes.InvoiceType <> 'CAS' THEN GlobalView.SubTotal ELSE 0 END) ) ELSE 0 END) AS SubTotal,
         (Select description from xconfigcurrency inner join xconfig on xconfig.DefaultCurrency = xconfigcurrency.Id) as GlobalCurrencyDescription,
         sum(CASE WHEN xconfigDocumentsTypes.CashierFlow = 1 THEN (CASE WHEN xconfigDocumentsTypes.InvoiceType = 'CAS' THEN GlobalView.Total ELSE 0 END) WHEN xconfigDocumentsTypes.CashierFlow = 2 THEN ( ( - 1) * (CASE WHEN xconfigDocumentsTypes.InvoiceType = 'CAS' THEN GlobalView.Total ELSE 0 END) ) ELSE 0 END) AS TotalCashier
    FROM (
             SELECT DHM.CreationDate AS CreationDate,
                    DHM.Number AS Number,
                    DHM.SerieId AS SerieId,
                    DHM.DocumentTypeId AS DocumentTypeId,
                    DHM.Terminal AS Terminal,
                    IPD.CurrencyId,
                    IPD.CurrencyRate,
                    IPD.PaymentMechanism,
                    CASE WHEN IPD.PaymentTypeId IS NULL THEN DHM.PaymentType ELSE IPD.PaymentTypeId END AS PaymentTypeId,
                    CASE WHEN IPD.Total IS NULL THEN Round(DHM.Total / IPD.CurrencyRate, 2) ELSE Round(IPD.Total / IPD.CurrencyRate, 2) END AS Total,
                    0 AS ReceiptTotal,
                    CASE WHEN IPD.Total IS NULL THEN Round(DHM.Total, 2) ELSE Round(IPD.Total, 2) END AS SubTotal
               FROM (
                        SELECT CreationDate,
                               Number,
                               SerieId,
                               DocumentTypeId,
                               Terminal,
                               PaymentType,
                               Total + 0 AS Total
                          FROM documentsheaders 
                         WHERE (
                               (DATE(documentsheaders.CreationDate) >= DATE(@initialDate) AND DATE(documentsheaders.CreationDate) <= DATE(@finalDate))
                               AND
                               (
                                   TIME(documentsheaders.CreationDate) >= TIME(@initialTime) and TIME(documentsheaders.CreationDate) <= TIME(@initialSecondTime)
                                   OR
                                   TIME(documentsheaders.CreationDate) >= TIME(@finalSecondTime) and TIME(documentsheaders.CreationDate) <= TIME(@finalTime)
                               )
                         )
                    )
                    AS DHM
                    INNER JOIN
                    invoicepaymentdetails AS IPD ON DHM.Number = IPD.InvoiceNumber AND
                                                     DHM.SerieId = IPD.SerieId AND
                                                     DHM.DocumentTypeId = IPD.DocumentTypeId
             UNION ALL
             SELECT DH.Creationdate,
                    IPD.InvoiceNumber AS Number,
                    IPD.SerieId AS SerieId,
                    IPD.DocumentTypeId AS DocumentTypeId,
                    DH.Terminal AS Terminal,
                    IPD.CurrencyId,
                    IPD.CurrencyRate,
                    IPD.PaymentMechanism,
                    case when ipd.PaymentMechanism = 'NU' then 0 else -1 end AS PaymenttypeId,
                    (IPD.TipValue / IPD.CurrencyRate) + 0 AS Total,
                    0 AS ReceiptTotal,
                    IPD.TipValue + 0 AS SubTotal
               FROM DocumentsHeaders AS DH
                    INNER JOIN
                    InvoicePaymentDetails AS IPD ON DH.Number = IPD.InvoiceNumber AND
                                                     DH.SerieId = IPD.SerieId AND
                                                     DH.DocumentTypeId = IPD.DocumentTypeId
              WHERE (
                    (DATE(DH.CreationDate) >= DATE(@initialDate) AND DATE(DH.CreationDate) <= DATE(@finalDate))
                    AND
                    (
                        TIME(DH.CreationDate) >= TIME(@initialTime) and TIME(DH.CreationDate) <= TIME(@initialSecondTime)
                        OR
                        TIME(DH.CreationDate) >= TIME(@finalSecondTime) and TIME(DH.CreationDate) <= TIME(@finalTime)
                    )
              )
                AND IPD.TipValue > 0
             UNION ALL
             SELECT receiptsheaders.CreationDate AS CreationDate,
                    receiptsheaders.Number AS Number,
                    receiptsheaders.SerieId AS SerieId,
                    receiptsheaders.DocumentTypeId AS DocumentTypeId,
                    receiptsheaders.Terminal AS Terminal,
                    receiptspaymentdetails.CurrencyId,
                    receiptspaymentdetails.CurrencyRate,
                    receiptspaymentdetails.PaymentMechanism,
                    receiptspaymentdetails.PaymentTypeId AS PaymentTypeId,
                    Round( (receiptspaymentdetails.NetAmount / receiptspaymentdetails.CurrencyRate) + 0, 2) AS Total,
                    Round( (receiptspaymentdetails.NetAmount / receiptspaymentdetails.CurrencyRate) + 0, 2) AS ReceiptTotal,
                    Round(receiptspaymentdetails.NetAmount + 0, 2) AS SubTotal
               FROM receiptsheaders
                    LEFT JOIN
                    receiptspaymentdetails ON receiptsheaders.Guid = receiptspaymentdetails.DocumentGuid
             WHERE (
                   (DATE(receiptsheaders.CreationDate) >= DATE(@initialDate) AND DATE(receiptsheaders.CreationDate) <= DATE(@finalDate))
                   AND
                   (
                       TIME(receiptsheaders.CreationDate) >= TIME(@initialTime) and TIME(receiptsheaders.CreationDate) <= TIME(@initialSecondTime)
                       OR
                       TIME(receiptsheaders.CreationDate) >= TIME(@finalSecondTime) and TIME(receiptsheaders.CreationDate) <= TIME(@finalTime)
                   )
             )
             AND receiptsHeaders.deleted = 0
         )
         AS GlobalView
         LEFT JOIN
         xconfigpaymenttypes ON xconfigpaymenttypes.Id = GlobalView.PaymentTypeId
         LEFT JOIN
         xconfigdocumentstypes ON xconfigdocumentstypes.Id = GlobalView.DocumentTypeId
         LEFT JOIN
         xconfigdocumentsSeries ON xconfigdocumentsSeries.Id = GlobalView.SerieId
         LEFT JOIN
         XConfigTerminals ON XConfigTerminals.Id = GlobalView.Terminal
         LEFT JOIN
         XConfigCurrency ON XConfigCurrency.Id = GlobalView.CurrencyId
   WHERE (xconfigdocumentstypes.DocumentType = " + ((int)_documentType).ToString() + @" OR xconfigdocumentstypes.InvoiceType = 'RE' OR xconfigdocumentstypes.IsAdvancement = 1) and ifnull(xconfigpaymenttypes.SendToCheckingAccount,0) <> 1 AND xconfigdocumentstypes.CashierFlow <> 0 " +
              " <<CERTIFICATIONNUMBER>> " +
         @"  GROUP BY GlobalView.PaymentTypeId,
            GlobalView.CurrencyId ";

            // Placeholders are filled after the string is built. <<TIP>> and <<REPIQUE>> become
            // translated labels for rows with no payment-type configuration.
            // <<CERTIFICATIONNUMBER>> becomes an extra series filter with the configured criteria
            // text appended as is, or nothing.
            sql = sql.Replace("<<TIP>>", Language.Translate(45770))
                .Replace("<<CERTIFICATIONNUMBER>>", !string.IsNullOrEmpty(IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria) ? " and xconfigdocumentsseries.CertificationNumber = " + IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria : "");
            sql = sql.Replace("<<REPIQUE>>", Language.Translate(45771));

            // The SQL ends with the GROUP BY list, so grouped mode appends the day as another
            // grouping key. The other branch only terminates the statement.
            if (_groupedMode.Value == 1)
            {
                return sql + " , DATE(GlobalView.CreationDate) ";
            }

            return sql + ";";


        }


        /// <summary>
        /// SQLite variant. Its query text and placeholder handling match GetMySql except for layout
        /// and the casing of the series table name, so changes to the report logic must be applied
        /// to both to keep results the same.
        /// </summary>
        private string GetSqlLite()
        {
            // A record is kept when its date lies between @initialDate and @finalDate and its time
            // falls within either @initialTime to @initialSecondTime or @finalSecondTime to
            // @finalTime. Example: with 08:00–12:00 and 14:00–18:00, a document at 13:00 is
            // excluded and one at 15:30 is kept.
            var sql = @" SELECT GlobalView.Creationdate AS Creationdate,
         GlobalView.Terminal AS Terminal,
         XConfigTerminals.Description AS TDescription,
         cast(GlobalView.PaymentTypeId as char(11)) AS Id,
         ifnull(xconfigpaymenttypes.Description, case when GlobalView.paymentmechanism = 'NU' then '<<TIP>>' else '<<REPIQUE>>' end) AS Description,
         ifnull(xconfigpaymenttypes.SendToCheckingAccount, '0') AS SendToCheckingAccount,
         sum(CASE WHEN xconfigDocumentsTypes.CashierFlow = 1 THEN (CASE WHEN xconfigDocumentsTypes.InvoiceType <> 'CAS' THEN GlobalView.Total ELSE 0 END) WHEN xconfigDocumentsTypes.CashierFlow = 2 THEN ( ( - 1) * (CASE WHEN xconfigDocumentsTypes.InvoiceType <> 'CAS' THEN GlobalView.Total ELSE 0 END) ) ELSE 0 END) AS Total,
         Sum(GlobalView.ReceiptTotal + 0) AS ReceiptTotal,
         GlobalView.CurrencyId AS CurrencyId,
         GlobalView.CurrencyRate AS CurrencyRate,
         GlobalView.PaymentMechanism AS PaymentMechanism,
         xconfigCurrency.Description CurrencyDescription,
         sum(CASE WHEN xconfigDocumentsTypes.CashierFlow = 1 THEN (CASE WHEN xconfigDocumentsTypes.InvoiceType <> 'CAS' THEN GlobalView.SubTotal ELSE 0 END) WHEN xconfigDocumentsTypes.CashierFlow = 2 THEN ( ( - 1) * (CASE WHEN xconfigDocumentsTypes.InvoiceType <> 'CAS' THEN GlobalView.SubTotal ELSE 0 END) ) ELSE 0 END) AS SubTotal,
         (Select description from xconfigcurrency inner join xconfig on xconfig.DefaultCurrency = xconfigcurrency.Id) as GlobalCurrencyDescription,
         sum(CASE WHEN xconfigDocumentsTypes.CashierFlow = 1 THEN (CASE WHEN xconfigDocumentsTypes.InvoiceType = 'CAS' THEN GlobalView.Total ELSE 0 END) WHEN xconfigDocumentsTypes.CashierFlow = 2 THEN ( ( - 1) * (CASE WHEN xconfigDocumentsTypes.InvoiceType = 'CAS' THEN GlobalView.Total ELSE 0 END) ) ELSE 0 END) AS TotalCashier
    FROM (
             SELECT DHM.CreationDate AS CreationDate,
                    DHM.Number AS Number,
                    DHM.SerieId AS SerieId,
                    DHM.DocumentTypeId AS DocumentTypeId,
                    DHM.Terminal AS Terminal,
                    IPD.CurrencyId,
                    IPD.CurrencyRate,
                    IPD.PaymentMechanism,
                    CASE WHEN IPD.PaymentTypeId IS NULL THEN DHM.PaymentType ELSE IPD.PaymentTypeId END AS PaymentTypeId,
                    CASE WHEN IPD.Total IS NULL THEN Round(DHM.Total / IPD.CurrencyRate, 2) ELSE Round(IPD.Total / IPD.CurrencyRate, 2) END AS Total,
                    0 AS ReceiptTotal,
                    CASE WHEN IPD.Total IS NULL THEN Round(DHM.Total, 2) ELSE Round(IPD.Total, 2) END AS SubTotal
               FROM (
                        SELECT CreationDate,
                               Number,
                               SerieId,
                               DocumentTypeId,
                               Terminal,
                               PaymentType,
                               Total + 0 AS Total
                          FROM documentsheaders 
                         WHERE (
                               (DATE(documentsheaders.CreationDate) >= DATE(@initialDate) AND DATE(documentsheaders.CreationDate) <= DATE(@finalDate))
                               AND
                               (
                                   TIME(documentsheaders.CreationDate) >= TIME(@initialTime) and TIME(documentsheaders.CreationDate) <= TIME(@initialSecondTime)
                                   OR
                                   TIME(documentsheaders.CreationDate) >= TIME(@finalSecondTime) and TIME(documentsheaders.CreationDate) <= TIME(@finalTime)
                               )
                         )
                    )
                    AS DHM
                    INNER JOIN
                    invoicepaymentdetails AS IPD ON DHM.Number = IPD.InvoiceNumber AND
                                                     DHM.SerieId = IPD.SerieId AND
                                                     DHM.DocumentTypeId = IPD.DocumentTypeId
             UNION ALL
             SELECT DH.Creationdate,
                    IPD.InvoiceNumber AS Number,
                    IPD.SerieId AS SerieId,
                    IPD.DocumentTypeId AS DocumentTypeId,
                    DH.Terminal AS Terminal,
                    IPD.CurrencyId,
                    IPD.CurrencyRate,
                    IPD.PaymentMechanism,
                    case when ipd.PaymentMechanism = 'NU' then 0 else -1 end AS PaymenttypeId,
                    (IPD.TipValue / IPD.CurrencyRate) + 0 AS Total,
                    0 AS ReceiptTotal,
                    IPD.TipValue + 0 AS SubTotal
               FROM DocumentsHeaders AS DH
                    INNER JOIN
                    InvoicePaymentDetails AS IPD ON DH.Number = IPD.InvoiceNumber AND
                                                     DH.SerieId = IPD.SerieId AND
                                                     DH.DocumentTypeId = IPD.DocumentTypeId
              WHERE (
                    (DATE(DH.CreationDate) >= DATE(@initialDate) AND DATE(DH.CreationDate) <= DATE(@finalDate))
                    AND
                    (
                        TIME(DH.CreationDate) >= TIME(@initialTime) and TIME(DH.CreationDate) <= TIME(@initialSecondTime)
                        OR
                        TIME(DH.CreationDate) >= TIME(@finalSecondTime) and TIME(DH.CreationDate) <= TIME(@finalTime)
                    )
              )
                AND IPD.TipValue > 0
             UNION ALL
             SELECT receiptsheaders.CreationDate AS CreationDate,
                    receiptsheaders.Number AS Number,
                    receiptsheaders.SerieId AS SerieId,
                    receiptsheaders.DocumentTypeId AS DocumentTypeId,
                    receiptsheaders.Terminal AS Terminal,
                    receiptspaymentdetails.CurrencyId,
                    receiptspaymentdetails.CurrencyRate,
                    receiptspaymentdetails.PaymentMechanism,
                    receiptspaymentdetails.PaymentTypeId AS PaymentTypeId,
                    Round( (receiptspaymentdetails.NetAmount / receiptspaymentdetails.CurrencyRate) + 0, 2) AS Total,
                    Round( (receiptspaymentdetails.NetAmount / receiptspaymentdetails.CurrencyRate) + 0, 2) AS ReceiptTotal,
                    Round(receiptspaymentdetails.NetAmount + 0, 2) AS SubTotal
               FROM receiptsheaders
                    LEFT JOIN
                    receiptspaymentdetails ON receiptsheaders.Guid = receiptspaymentdetails.DocumentGuid
             WHERE (
                   (DATE(receiptsheaders.CreationDate) >= DATE(@initialDate) AND DATE(receiptsheaders.CreationDate) <= DATE(@finalDate))
                   AND
                   (
                       TIME(receiptsheaders.CreationDate) >= TIME(@initialTime) and TIME(receiptsheaders.CreationDate) <= TIME(@initialSecondTime)
                       OR
                       TIME(receiptsheaders.CreationDate) >= TIME(@finalSecondTime) and TIME(receiptsheaders.CreationDate) <= TIME(@finalTime)
                   )
             )
             AND receiptsHeaders.deleted = 0
         )
         AS GlobalView
         LEFT JOIN
           xconfigpaymenttypes ON xconfigpaymenttypes.Id = GlobalView.PaymentTypeId
         LEFT JOIN
           xconfigdocumentstypes ON xconfigdocumentstypes.Id = GlobalView.DocumentTypeId
         LEFT JOIN
           XConfigDocumentsSeries  ON XConfigDocumentsSeries.Id = GlobalView.SerieId
         LEFT JOIN
         XConfigTerminals ON XConfigTerminals.Id = GlobalView.Terminal
         LEFT JOIN
         XConfigCurrency ON XConfigCurrency.Id = GlobalView.CurrencyId
   WHERE (xconfigdocumentstypes.DocumentType = " + ((int)_documentType).ToString() + @" OR xconfigdocumentstypes.InvoiceType = 'RE' OR xconfigdocumentstypes.IsAdvancement = 1) and ifnull(xconfigpaymenttypes.SendToCheckingAccount,0) <> 1 AND xconfigdocumentstypes.CashierFlow <> 0 " +
              " <<CERTIFICATIONNUMBER>> " +
        @"  GROUP BY GlobalView.PaymentTypeId,
            GlobalView.CurrencyId ";

            // Same substitutions as the MySQL branch. When TerminalAplicationSeriesCriteria is
            // null or empty, no series filter is added and every series is included.
            sql = sql.Replace("<<TIP>>", Language.Translate(45770)).Replace("<<CERTIFICATIONNUMBER>>",
                    !string.IsNullOrEmpty(IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria)
                        ? " and xconfigdocumentsseries.CertificationNumber = " +
                          IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria
                        : "");
            sql = sql.Replace("<<REPIQUE>>", Language.Translate(45771));
            // Grouped mode 1 adds the day as a third GROUP BY key, giving one row per payment
            // type, currency and date.
            if (_groupedMode.Value == 1)
            {
                return sql + " , DATE(GlobalView.CreationDate) ";
            }

            return sql + ";";


        }
        #endregion
    }
}
