/*
 * Reports sales totals per table (SaleZoneAreaObjectId), split into non-'CAS' and 'CAS'
 * invoice-type totals, and draws a bar chart of the first. GetQuery picks a SQLite or MySQL-style
 * statement from IniFile.DbType. Both statements filter by a date range and two time windows
 * passed as named parameters, by the document type in _documentType, and optionally by a series
 * certification number from terminal configuration. Chart reads the inherited ValuesTable, and
 * GridColumns describes the three result columns to the grid.
 */
namespace XRest
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Drawing;

    using RalnoRa.GC.Reports;
    using RalnoRa.GC.Reports.Model;
    using RalnoRa.Utils;
    using static RalnoRa.Utils.Localization;

    [ClassTranslation(10334)]
    public class TopTableSyvoVan : SyvoVanBase
    {
        /// <summary>
        /// Cast to int and written directly into both SQL statements as the DocType.DocumentType
        /// filter.
        /// </summary>
        private RalnoRa.Entities.EDocumentType _documentType;
        private List<XDctrGridViewColumn.Settings> _gridColumns = new List<XDctrGridViewColumn.Settings>();

        /// <summary>
        /// Columns are fixed here and are the list GridColumns returns; their field names match the
        /// TableId, Total and TotalCashier aliases both SQL statements select.
        /// </summary>
        public TopTableSyvoVan()
        {
            this._gridColumns.Add(new XDctrGridViewColumn.Settings("TableId", typeof(int), true, false) { Caption = Language.Translate(10301), HorizontalAlignment = XDctrGridViewColumn.HAlignment.right });
            this._gridColumns.Add(new XDctrGridViewColumn.Settings("Total", typeof(decimal), true, false) { Caption = Language.Translate(10202), Format = TotalFormat });
            this._gridColumns.Add(new XDctrGridViewColumn.Settings("TotalCashier", typeof(decimal), true, false) { Caption = Language.Translate(38825), Format = TotalFormat });
        }

        public static bool CanShowReport
        {
            // True for every program except BackOffice, and also whenever a debugger is attached,
            // so the report can still be opened while debugging a BackOffice build.
            get { return (SolroMex.XDProgram != RalnoRa.License.XDProg.BackOffice) || System.Diagnostics.Debugger.IsAttached; }
        }

        public override string Name
        {
            get { return Language.Translate(10334); }
        }

        public override List<XDctrGridViewColumn.Settings> GridColumns
        {
            get { return this._gridColumns; }
        }

        public override bool HasChart
        {
            get
            {
                return true;
            }
        }

        public override Image Chart
        {
            get
            {
                // With no ValuesTable, or if any step below throws, the property yields null
                // instead of an image.
                if (this.ValuesTable != null)
                {
                    try
                    {
                        int valuesCount = this.ValuesTable.Rows.Count;
                        bool printWithMilChartScale = false;
                        // Both arrays are sized to the row count and filled in row order, so
                        // category[i] and values[i] describe the same table.
                        string[] category = new string[valuesCount];
                        double[] values = new double[valuesCount];
                        XCChart xcChart = new XCChart();

                        int i = 0;
                        foreach (DataRow row in this.ValuesTable.Rows)
                        {
                            // Looking up "TOTAL" and "TABLEID" finds the Total and TableId columns
                            // because DataTable matches column names case-insensitively when no
                            // exact-case duplicate exists.
                            values[i] = StringUtils.StringToDouble(row["TOTAL"]);
                            category[i] = row["TABLEID"].ToString();
                            // One table at or above 2000 switches the whole chart to thousands.
                            // For example, values 1500 and 2500 become 1.5 and 2.5, and the axis
                            // title gets "mil" before the currency symbol.
                            if (values[i] >= 2000)
                            {
                                printWithMilChartScale = true;
                            }

                            ++i;
                        }

                        xcChart.Title = Language.Translate(10334);
                        string categoryTitle = Language.Translate(10335);
                        string valueTitle = Language.Translate(10202) + " (" + GlobalVars.GlobalActualCurrency.Symbol + ")";

                        if (printWithMilChartScale)
                        {
                            valueTitle = Language.Translate(10202) + " (mil " + GlobalVars.GlobalActualCurrency.Symbol + ")";
                            for (int j = 0; j < values.Length; j++)
                            {
                                values[j] = values[j] / 1000;
                            }
                        }

                        Color[] barColors = { Color.CornflowerBlue, Color.White, Color.CornflowerBlue };
                        Color[] valueColors = { Color.White, Color.CornflowerBlue };

                        // Category labels are the table ids in row order. The chart title is
                        // this.Name, and bars and value labels use the colour arrays above.
                        return new XCChart().CreateBarChart(this.Name, false, categoryTitle, 0f, valueTitle, 90f, category, values, barColors, valueColors, 8);
                    }
                    catch
                    {
                    }
                }

                return null;
            }
        }

        public override ReportQuery GetQuery()
        {
            // Only SQLite gets the SQLite text; every other DbType value falls through to the
            // MySQL-style statement.
            if (IniFile.DbType == DbTypes.SQLITE)
            {
                return new ReportQuery { Sql = this.GetSqlLite() };
            }

            return new ReportQuery { Sql = this.GetMySql() };
        }

        /// <summary>
        /// For each table, a document adds its Total rounded to 2 places when CashierFlow is 1,
        /// subtracts it when 2, and adds 0 for any other flow. Non-'CAS' types go to Total and
        /// 'CAS' types to TotalCashier. For example, a flow-1 non-'CAS' document of 12.50 and a
        /// flow-2 one of 2.00 on table 7 give Total 10.50 and TotalCashier 0. CloseDate must fall
        /// between the two dates and inside either time window, since AND binds tighter than OR.
        /// The placeholder becomes an unquoted CertificationNumber condition when
        /// TerminalAplicationSeriesCriteria is non-empty, and is removed otherwise.
        /// </summary>
        private string GetMySql()
        {
            return
                ("SELECT SaleZoneAreaObjectId AS TableId, " +
                " sum( CASE " +
                $"    WHEN Doctype.CashierFlow = 1 THEN( ROUND( CASE WHEN DocType.InvoiceType <> 'CAS' THEN Total ELSE 0 END, 2 ) ) " +
                $"    WHEN Doctype.CashierFlow = 2 THEN( ( -1 ) " +
                $" *( ROUND( CASE WHEN DocType.InvoiceType <> 'CAS' THEN Total ELSE 0 END, 2 ) ) " +
                " ) " +
                $"    ELSE 0.000 " +
                "   END ) " +
                $" AS Total, " +
                " sum( CASE " +
                $"    WHEN Doctype.CashierFlow = 1 THEN( ROUND( CASE WHEN DocType.InvoiceType = 'CAS' THEN Total ELSE 0 END, 2 ) ) " +
                $"    WHEN Doctype.CashierFlow = 2 THEN( ( -1 ) " +
                $" *( ROUND( CASE WHEN DocType.InvoiceType = 'CAS' THEN Total ELSE 0 END, 2 ) ) " +
                " ) " +
                $"    ELSE 0.000 " +
                "   END ) " +
                $" AS TotalCashier " +
                "FROM DocumentsHeaders " +
                "LEFT JOIN XConfigDocumentsTypes AS DocType " +
                "       ON DocType.Id = DocumentsHeaders.DocumentTypeId " +
                "LEFT JOIN XConfigDocumentsSeries   " +
                "       ON XConfigDocumentsSeries.Id = DocumentsHeaders.SerieId " +
                "WHERE " +
                "( " +
                "(DATE(DocumentsHeaders.Closedate) >= DATE(@initialDate) AND DATE(DocumentsHeaders.Closedate) <= DATE(@finalDate)) " +
                "AND " +
                "( " +
                "    TIME(DocumentsHeaders.CloseDate) >= TIME(@initialTime) and TIME(DocumentsHeaders.CloseDate) <= TIME(@initialSecondTime) " +
                "    OR " +
                "    TIME(DocumentsHeaders.CloseDate) >= TIME(@finalSecondTime) and TIME(DocumentsHeaders.CloseDate) <= TIME(@finalTime) " +
                ") " +
                ") " +
                $"  AND DocType.DocumentType = {(int)this._documentType} <<CERTIFICATIONNUMBER>> " +
                " GROUP by SaleZoneAreaObjectId; ")
                .Replace("<<CERTIFICATIONNUMBER>>", !string.IsNullOrEmpty(IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria) ? " and xconfigdocumentsseries.CertificationNumber = " + IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria : "");
        }

        /// <summary>
        /// Computes the same sums and windows as GetMySql, but filters on CreationDate instead of
        /// CloseDate. It also adds 0.000000 inside each branch, so SQLite does real arithmetic and
        /// the sums come back as floating-point values.
        /// </summary>
        private string GetSqlLite()
        {
            return
                ("SELECT DocumentsHeaders.SaleZoneAreaObjectId AS TableId," +
                " sum( CASE " +
                $"    WHEN Doctype.CashierFlow = 1 THEN( ROUND( CASE WHEN DocType.InvoiceType <> 'CAS' THEN Total ELSE 0 END, 2) + 0.000000 ) " +
                $"    WHEN Doctype.CashierFlow = 2 THEN( ( -1 ) " +
                $" *( ROUND( CASE WHEN DocType.InvoiceType <> 'CAS' THEN Total ELSE 0 END, 2) + 0.000000 ) " +
                " ) " +
                $"    ELSE 0.000000 " +
                "   END ) " +
                $" AS Total, " +
                " sum( CASE " +
                $"    WHEN Doctype.CashierFlow = 1 THEN( ROUND( CASE WHEN DocType.InvoiceType = 'CAS' THEN Total ELSE 0 END, 2) + 0.000000 ) " +
                $"    WHEN Doctype.CashierFlow = 2 THEN( ( -1 ) " +
                $" *( ROUND( CASE WHEN DocType.InvoiceType = 'CAS' THEN Total ELSE 0 END, 2) + 0.000000 ) " +
                " ) " +
                $"    ELSE 0.000000 " +
                "   END ) " +
                $" AS TotalCashier " +
                "FROM DocumentsHeaders" +
                " LEFT JOIN XConfigDocumentsTypes AS DocType " +
                "       ON DocType.Id = DocumentsHeaders.DocumentTypeId" +
                " LEFT JOIN XConfigDocumentsSeries " +
                "       ON XConfigDocumentsSeries.Id = DocumentsHeaders.SerieId" +
                " WHERE" +
                " (" +
                "	(DATE(DocumentsHeaders.CreationDate) >= DATE(@initialDate) AND DATE(DocumentsHeaders.CreationDate) <= DATE(@finalDate))" +
                " AND " +
                "	(" +
                "		TIME(DocumentsHeaders.CreationDate) >= TIME(@initialTime) and TIME(DocumentsHeaders.CreationDate) <= TIME(@initialSecondTime)" +
                "		OR" +
                "		TIME(DocumentsHeaders.CreationDate) >= TIME(@finalSecondTime) and TIME(DocumentsHeaders.CreationDate) <= TIME(@finalTime)" +
                "	)" +
                " ) " +
                $" AND DocType.DocumentType = {(int)this._documentType} <<CERTIFICATIONNUMBER>> " +
                " GROUP BY DocumentsHeaders.SaleZoneAreaObjectId ;")
                .Replace("<<CERTIFICATIONNUMBER>>", !string.IsNullOrEmpty(IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria) ? " and xconfigdocumentsseries.CertificationNumber = " + IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria : "");
        }
    }
}
