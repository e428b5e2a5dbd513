/*
 * Builds a report that totals closed documents per closing user, shown as a grid and a bar chart.
 * GetQuery chooses the SQLite or MySQL text from the configured database type. Both texts group
 * rows by CloseUserID inside the database. GetTableValuesFromDataTable then copies each aggregated
 * row into a table typed by _gridColumns. Chart reads that filled ValuesTable, so it only draws
 * something once the table has been built.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using static XRest.XDctrGridViewColumn;
using RalnoRa.Entities;
using RalnoRa.GC.Reports.Model;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
    [ClassTranslation(10324)]
    public class TopEmployeeClosingSyvoVan: SyvoVanBase
    {

        /// <summary>
        /// The integer value of this enum is pasted directly into both SQL texts as the
        /// DocumentType filter. This class reads it but never assigns it.
        /// </summary>
        private EDocumentType _documentType;

        /// <summary>
        /// The order of this list sets the column order of the built table.
        /// GetTableValuesFromDataTable also maps data by index into it, so each Field must match an
        /// alias produced by the SQL.
        /// </summary>
        private readonly List<XDctrGridViewColumn.Settings> _gridColumns = new List<Settings>();


        /// <summary>
        /// Adds seven columns. Only the four money columns get TotalFormat; Qnt keeps its default
        /// display.
        /// </summary>
        public TopEmployeeClosingSyvoVan()
        {
            _gridColumns.Add(new Settings("Id", typeof(string), true, false) { Caption = Language.Translate(10327), HorizontalAlignment = HAlignment.right });
            _gridColumns.Add(new Settings("Name", typeof(string), true, false) { Caption = Language.Translate(10012) });
            _gridColumns.Add(new Settings("Qnt", typeof(decimal), true, false) { Caption = Language.Translate(10348) });
            _gridColumns.Add(new Settings("TotalServiceTax", typeof(decimal), true, false) { Caption = Language.Translate(12256), Format = TotalFormat });
            _gridColumns.Add(new Settings("SubTotal", typeof(decimal), true, false) { Caption = Language.Translate(20332), Format = TotalFormat });
            _gridColumns.Add(new Settings("Total", typeof(decimal), true, false) { Caption = Language.Translate(10202), Format = TotalFormat });
           _gridColumns.Add(new Settings("TotalCashier", typeof(decimal), true, false) { Caption = Language.Translate(38825),  Format = TotalFormat });
        }


        public override string Name
        {
            get
            {
                return Language.Translate(10324);
            }
        }

        /// <summary>
        /// Returns the same list instance that the constructor filled, so any change a caller makes
        /// to it changes this report's columns.
        /// </summary>
        public override List<Settings> GridColumns
        {
            get
            {
                return _gridColumns;
            }
        }

        public override bool HasChart
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Returns null when ValuesTable is null or when any step throws, because the empty catch
        /// swallows every exception.
        /// </summary>
        public override Image Chart
        {
            get
            {
                if (ValuesTable != null)
                {
                    try
                    {
                        // The label and value arrays are sized from the row count, so an empty
                        // table produces empty arrays rather than null.
                        var qnt = ValuesTable.Rows.Count;
                        var labels = new string[qnt];
                        double[] quantity = new double[qnt];

                        bool chageScale = false;

                        int i = 0;
                        foreach (DataRow row in ValuesTable.Rows)
                        {
                            // The table column is named "Id"; this lookup relies on DataTable
                            // resolving column names without regard to case.
                            labels[i] = row["ID"].ToString();
                            quantity[i] = StringUtils.StringToDouble(row["Total"]);
                            // A single total of 5000 or more switches the whole chart to
                            // thousands.
                            if (quantity[i] >= 5000)
                            {
                                chageScale = true;
                            }
                            i++;

                        }

                        var labelX = Language.Translate(10326);
                        var labelY = Language.Translate(10202) + " (" + GlobalVars.GlobalActualCurrency.Symbol + ")";
                        // Example: totals 12000 and 800 become 12 and 0.8, and the Y label gains
                        // the "mil" prefix.
                        if (chageScale)
                        {
                            labelY = Language.Translate(10202) + " (mil " + GlobalVars.GlobalActualCurrency.Symbol + ")";

                            for (int j = 0; j < quantity.Length; j++)
                            {
                                quantity[j] = (quantity[j] / 1000);
                            }
                        }

                        var colorList1 = new System.Drawing.Color[]
                        {
                        Color.CornflowerBlue,
                        Color.White,
                        Color.CornflowerBlue
                        };
                        var colorList2 = new System.Drawing.Color[]
                        {
                        Color.White,
                        Color.CornflowerBlue
                        };

                        XCChart chart = new XCChart();

                        // The two 90 arguments and the trailing 8 are passed to the chart builder
                        // unchanged along with the two colour lists.
                        return chart.CreateBarChart(Name, false, labelX, 90, labelY, 90, labels, quantity, colorList1, colorList2, 8);
                    }
                    catch
                    {
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Any database type other than SQLite falls through to the MySQL text.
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
        /// Always returns a table with every grid column defined. When data is null the table has
        /// no rows.
        /// </summary>
        protected override DataTable GetTableValuesFromDataTable(DataTable data)
        {

            DataTable _table_values = new DataTable();
            foreach (Settings column in _gridColumns)
            {
                _table_values.Columns.Add(column.Field, column.DataType);
            }

            if (data != null)
            {
                foreach (DataRow dr in data.Rows)
                {                     
                    DataRow row = _table_values.NewRow();
                    // Rows are copied by index into _gridColumns, so reordering that list changes
                    // which conversion is applied to which field. Id is stored as its text form.
                    row[_gridColumns[0].Field] = dr[_gridColumns[0].Field].ToString();
                    row[_gridColumns[1].Field] = dr[_gridColumns[1].Field];
                    // The quantity and money fields go through StringToDecimal before they are
                    // stored in the decimal columns.
                    row[_gridColumns[2].Field] = StringUtils.StringToDecimal(dr[_gridColumns[2].Field]);
                    row[_gridColumns[3].Field] = StringUtils.StringToDecimal(dr[_gridColumns[3].Field]);
                    row[_gridColumns[4].Field] = StringUtils.StringToDecimal(dr[_gridColumns[4].Field]);
                    row[_gridColumns[5].Field] = StringUtils.StringToDecimal(dr[_gridColumns[5].Field]);
                    // This reads the source column by its literal name, while the other columns
                    // are read through _gridColumns.
                    row[_gridColumns[6].Field] = StringUtils.StringToDecimal(dr["TotalCashier"]);
                    _table_values.Rows.Add(row);
                }
            }

            return _table_values;
        }


        /// <summary>
        /// Builds one row per closing user. CashierFlow 1 adds a document's amounts and 2 subtracts
        /// them; any other value adds 0. Documents whose InvoiceType is 'CAS' count only toward
        /// TotalCashier, while all others count toward SubTotal. Total is the SubTotal part plus
        /// TotalServiceTax. Example: a non-CAS document with Total 10.004 and tax 1 gives SubTotal
        /// 10.00 and Total 11.00 under flow 1, or -10.00 and -11.00 under flow 2.
        /// </summary>
        private string GetMySql()
        {

            // Qnt counts distinct Number values, so documents that share a number count once. The
            // INNER JOIN drops documents whose closing user has no Users row. A close time
            // qualifies if its date lies within the date range and its time falls in either of the
            // two windows.
            string sql = @"SELECT DocumentsHeaders.CloseUserID AS Id,
        DocUsers.Name AS Name,
        count(DISTINCT DocumentsHeaders.Number) as Qnt,
		SUM( CASE 
			WHEN DocType.CashierFlow = 1 THEN( DocumentsHeaders.TotalServiceTax )  
			WHEN DocType.CashierFlow = 2 THEN( ( -1 )  *( DocumentsHeaders.TotalServiceTax )  )  
			ELSE 0.000
		END ) AS TotalServiceTax,
		SUM( CASE 
			WHEN DocType.CashierFlow = 1 THEN( ROUND(CASE WHEN DocType.InvoiceType <> 'CAS' THEN Total ELSE 0 END, 2) )  
			WHEN DocType.CashierFlow = 2 THEN( ( -1 )  *( ROUND(CASE WHEN DocType.InvoiceType <> 'CAS' THEN Total ELSE 0 END, 2) )  )  
			ELSE 0.000
		END ) AS SubTotal,
		SUM( CASE 
			WHEN DocType.CashierFlow = 1 THEN( ROUND(CASE WHEN DocType.InvoiceType <> 'CAS' THEN Total ELSE 0 END,2) + DocumentsHeaders.TotalServiceTax )  
			WHEN DocType.CashierFlow = 2 THEN( ( -1 )  *( ROUND(CASE WHEN DocType.InvoiceType <> 'CAS' THEN Total ELSE 0 END,2) + DocumentsHeaders.TotalServiceTax )  )  
			ELSE 0.000
		END ) AS Total,
    SUM( CASE 
			WHEN DocType.CashierFlow = 1 THEN( ROUND(CASE WHEN DocType.InvoiceType = 'CAS' THEN Total ELSE 0 END, 2) )  
			WHEN DocType.CashierFlow = 2 THEN( ( -1 )  *( ROUND(CASE WHEN DocType.InvoiceType = 'CAS' THEN Total ELSE 0 END, 2) )  )  
			ELSE 0.000
		END ) AS TotalCashier
  FROM DocumentsHeaders
  INNER JOIN Users AS DocUsers
          ON DocumentsHeaders.CloseUserId = DocUsers.Id
   LEFT JOIN XConfigDocumentsTypes AS DocType
          ON DocType.Id = DocumentsHeaders.DocumentTypeId
   LEFT JOIN XConfigDocumentsSeries
          ON XConfigDocumentsSeries.Id = DocumentsHeaders.SerieId
  WHERE 
  (
	(DATE(DocumentsHeaders.Closedate) >= DATE(@initialDate) AND DATE(DocumentsHeaders.Closedate) <= DATE(@finalDate))
	AND 
	(
		TIME(DocumentsHeaders.CloseDate) >= TIME(@initialTime) and TIME(DocumentsHeaders.CloseDate) <= TIME(@initialSecondTime)
		OR
		TIME(DocumentsHeaders.CloseDate) >= TIME(@finalSecondTime) and TIME(DocumentsHeaders.CloseDate) <= TIME(@finalTime)
	)
  )
        AND DocType.DocumentType = " + (int)_documentType + @" <<CERTIFICATIONNUMBER>>
  GROUP BY DocumentsHeaders.CloseUserID; ";

            // When the series criteria setting is empty the placeholder is removed. Otherwise its
            // text is appended as-is after "CertificationNumber =".
            sql = sql.Replace("<<CERTIFICATIONNUMBER>>", !string.IsNullOrEmpty(IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria) ? " and xconfigdocumentsseries.CertificationNumber = " + IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria : "");

            return sql;
        }


        /// <summary>
        /// Returns the same per-user aggregation as GetMySql, written for SQLite.
        /// </summary>
        private string GetSqlLite()
        {
            // Adding a real literal makes SQLite evaluate the arithmetic as REAL, so integer
            // columns do not produce integer sums.
            string sql = @"SELECT DocumentsHeaders.CloseUserID AS Id,
        DocUsers.Name AS Name,
        count( DISTINCT DocumentsHeaders.Number ) AS Qnt,
        sum( CASE 
            WHEN Doctype.CashierFlow = 1 THEN( DocumentsHeaders.TotalServiceTax + 0.0000000 )  
            WHEN Doctype.CashierFlow = 2 THEN( ( -1 )  *( DocumentsHeaders.TotalServiceTax + 0.0000000 )  )  
            ELSE 0.00
        END )  AS TotalServiceTax,
        sum( CASE 
            WHEN Doctype.CashierFlow = 1 THEN( ROUND( CASE WHEN DocType.InvoiceType <> 'CAS' THEN Total ELSE 0 END, 2) + 0.000000 )  
            WHEN Doctype.CashierFlow = 2 THEN( ( -1 )  *( ROUND( CASE WHEN DocType.InvoiceType <> 'CAS' THEN Total ELSE 0 END, 2) + 0.000000 )  )  
            ELSE 0.00
        END )  AS SubTotal,
        sum( CASE 
            WHEN Doctype.CashierFlow = 1 THEN( ROUND( CASE WHEN DocType.InvoiceType <> 'CAS' THEN Total ELSE 0 END, 2) + 0.000000 + DocumentsHeaders.TotalServiceTax + 0.000000 )  
            WHEN Doctype.CashierFlow = 2 THEN( ( -1 )  *( ROUND( CASE WHEN DocType.InvoiceType <> 'CAS' THEN Total ELSE 0 END, 2) + 0.000000 + DocumentsHeaders.TotalServiceTax + 0.000000 )  )  
            ELSE 0.00
        END )  AS Total,
        sum( CASE 
            WHEN Doctype.CashierFlow = 1 THEN( ROUND( CASE WHEN DocType.InvoiceType = 'CAS' THEN Total ELSE 0 END, 2) + 0.000000 )  
            WHEN Doctype.CashierFlow = 2 THEN( ( -1 )  *( ROUND( CASE WHEN DocType.InvoiceType = 'CAS' THEN Total ELSE 0 END, 2) + 0.000000 )  )  
            ELSE 0.00
        END )  AS TotalCashier
   FROM DocumentsHeaders
        INNER JOIN Users AS DocUsers
                ON DocumentsHeaders.CloseUserId = DocUsers.Id
        LEFT JOIN XConfigDocumentsTypes AS DocType
               ON DocType.Id = DocumentsHeaders.DocumentTypeId
        LEFT JOIN XConfigDocumentsSeries
               ON XConfigDocumentsSeries.Id = DocumentsHeaders.SerieId
  WHERE 
   (
	(DATE(DocumentsHeaders.Closedate) >= DATE(@initialDate) AND DATE(DocumentsHeaders.Closedate) <= DATE(@finalDate))
	AND 
	(
		TIME(DocumentsHeaders.CloseDate) >= TIME(@initialTime) and TIME(DocumentsHeaders.CloseDate) <= TIME(@initialSecondTime)
		OR
		TIME(DocumentsHeaders.CloseDate) >= TIME(@finalSecondTime) and TIME(DocumentsHeaders.CloseDate) <= TIME(@finalTime)
	)
  )
        AND DocType.DocumentType = " + (int)_documentType + @" <<CERTIFICATIONNUMBER>>
  GROUP BY CloseUserID;";

            // Fills the placeholder with the same series condition as the MySQL text.
            sql = sql.Replace("<<CERTIFICATIONNUMBER>>", !string.IsNullOrEmpty(IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria) ? " and xconfigdocumentsseries.CertificationNumber = " + IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria : "");

            return sql;
        }

    }
}
