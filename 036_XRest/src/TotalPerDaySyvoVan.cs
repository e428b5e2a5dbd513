/*
 * Builds a report of document totals per closing day, with a grid, a bar chart and SQL chosen by
 * database type. GetQuery returns SQL that already groups by date and sums signed amounts. Each
 * returned row therefore maps directly onto the six grid columns defined in the constructor. The
 * Chart property reads Date and Total from ValuesTable and draws one bar per row, scaling to
 * thousands when any day reaches 5000.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using static XRest.XDctrGridViewColumn;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;


namespace XRest
{
    [ClassTranslation(10336)]
	public class TotalPerDaySyvoVan : SyvoVanBase
	{
        /// <summary>
        /// Cast to int and embedded in the WHERE clause of both queries to limit the totals to one
        /// document type.
        /// </summary>
        private EDocumentType _documentType;

        /// <summary>
        /// Field names must match the aliases in the SQL, because query rows feed these columns by
        /// name.
        /// </summary>
        private List<Settings> _gridColumns = new List<Settings>();

        /// <summary>
        /// Tax columns use a fixed two-decimal format, while SubTotal, Total and TotalCashier use
        /// the shared TotalFormat.
        /// </summary>
        public TotalPerDaySyvoVan()
        {
            _gridColumns.Add(new Settings("Date", typeof(string))
            {
                Caption = Language.Translate(10337)
            });
            _gridColumns.Add(new Settings("TotalHoldingTaxes", typeof(decimal))
            {
                Caption = Language.Translate(401),
                Format = "0.00"
            });
            _gridColumns.Add(new Settings("TotalServiceTax", typeof(decimal))
            {
                Caption = Language.Translate(20014),
                Format = "0.00"
            });
            _gridColumns.Add(new Settings("SubTotal", typeof(decimal))
            {
                Caption = Language.Translate(20332),
                Format = TotalFormat
            });
            _gridColumns.Add(new Settings("Total", typeof(decimal))
            {
                Caption = Language.Translate(10202),
                Format = TotalFormat
            });
            _gridColumns.Add(new Settings("TotalCashier", typeof(decimal))
            {
                Caption = Language.Translate(38825),
                Format = TotalFormat
            });
        }

        public override string Name
        {
        get { return Language.Translate(10336); }
        }

        public override List<Settings> GridColumns
        {
        get { return _gridColumns; }
        }

        public override bool HasChart
        {
        get { return true; }
        }

        /// <summary>
        /// Returns null when there is no data or when anything in building the chart throws.
        /// </summary>
        public override Image Chart
        {
            get
            {
                if (ValuesTable == null) return null;

                try
                {
                    int numCols = ValuesTable.Rows.Count;

                    bool showMiles = false;

                    string[] label = new string[numCols];
                    double[] valores = new double[numCols];
                    int count = 0;

                    foreach (DataRow r in ValuesTable.Rows)
                    {
                        // The queries already return Date as yyyy-MM-dd text. The format pattern
                        // only changes the output when the value is a DateTime, and a string
                        // passes through unchanged.
                        label[count] = string.Format("{0:yyyy-MM-dd}",r["Date"]);
                        valores[count] = StringUtils.StringToDouble(r["Total"]);
                        // Unlike the per-bar chart, exactly 5000 also triggers the switch to
                        // thousands.
                        if (valores[count] >= 5000)
                        {
                            showMiles = true;
                        }
                        count++;
                    }

                    var xAsis = Language.Translate(10338);
                    // The y-axis caption carries the current currency symbol; when scaled it also
                    // gets the thousands suffix before the symbol.
                    var yAsis = Language.Translate(10202) + " (" + GlobalVars.GlobalActualCurrency.Symbol + ")";

                    // Example: daily totals 5000 and 250 become 5 and 0.25.
                    if (showMiles)
                    {
                        yAsis = Language.Translate(10202) + " (" +
                                Language.Translate(10339) + " " + 
                                 GlobalVars.GlobalActualCurrency.Symbol + ")";

                        for (var i = 0; i < valores.Length; i++)
                        {
                            valores[i] = valores[i] / 1000;
                        }
                    }

                    Color[] colors = new[]
                    {
                        Color.CornflowerBlue,
                        Color.White,
                        Color.CornflowerBlue
                    };

                    Color[] backColors =  new[]{
                                Color.White,
                                Color.CornflowerBlue
                    };

                    //Generate result...
                    XCChart chartPrinter = new XCChart();

                    // Dates serve as bar labels, in the row order of ValuesTable.
                    return chartPrinter.CreateBarChart(Name, false, xAsis, 90, yAsis, 90,
                        label, valores, colors, backColors,8);

                }
                catch
                {
                    // ignored
                }

                return null;
            }
        }

        /// <summary>
        /// SQLite gets its own text; every other DbType uses the MySQL text.
        /// </summary>
        public override RalnoRa.GC.Reports.Model.ReportQuery GetQuery()
        {
            if (IniFile.DbType == DbTypes.SQLITE)
            {
                return new RalnoRa.GC.Reports.Model.ReportQuery
                {
                Sql = GetSqlLite()
                };
            }

            return new RalnoRa.GC.Reports.Model.ReportQuery
            {
                Sql = GetMySql()
            };
        }

        #region Queries
        /// <summary>
        /// Groups by calendar day and sums per document header. CashierFlow 1 adds, 2 subtracts and
        /// any other value counts 0. Total is the rounded non-'CAS' amount plus service tax, and
        /// TotalCashier is the rounded 'CAS' amount. Date is formatted as %Y-%m-%d, so it matches
        /// the SQLite output. When a series criterion is configured, it is appended to the SQL as
        /// raw text.
        /// </summary>
        private string GetMySql()
        {
            return @"SELECT date_format(DocumentsHeaders.CloseDate,'%Y-%m-%d') AS Date,
		day(CloseDate ) AS Day, 
		sum( CASE 
			 WHEN Doctype.CashierFlow = 1 THEN( DocumentsHeaders.TotalHoldingTaxes ) 
			 WHEN Doctype.CashierFlow = 2 THEN( ( -1 )  *( DocumentsHeaders.TotalHoldingTaxes )  ) 
			 ELSE 0.000 
		END )  AS TotalHoldingTaxes,
        sum( CASE 
            WHEN Doctype.CashierFlow = 1 THEN( DocumentsHeaders.TotalServiceTax ) 
            WHEN Doctype.CashierFlow = 2 THEN( ( -1 )  *( DocumentsHeaders.TotalServiceTax )  ) 
            ELSE 0.000000 
        END )  AS TotalServiceTax,
        sum( CASE 
            WHEN Doctype.CashierFlow = 1 THEN( ROUND(CASE WHEN DocType.InvoiceType <> 'CAS' THEN Total ELSE 0 END,2) ) 
            WHEN Doctype.CashierFlow = 2 THEN( ( -1 )  *( ROUND(CASE WHEN DocType.InvoiceType <> 'CAS' THEN Total ELSE 0 END,2) )  ) 
            ELSE 0.000000 
        END )  AS SubTotal,
        sum( CASE 
            WHEN Doctype.CashierFlow = 1 THEN( ROUND(CASE WHEN DocType.InvoiceType <> 'CAS' THEN Total ELSE 0 END,2) + DocumentsHeaders.TotalServiceTax ) 
            WHEN Doctype.CashierFlow = 2 THEN( ( -1 )  *( ROUND(CASE WHEN DocType.InvoiceType <> 'CAS' THEN Total ELSE 0 END,2) + DocumentsHeaders.TotalServiceTax )  ) 
            ELSE 0.000000 
        END )  AS Total,
        sum( CASE 
            WHEN Doctype.CashierFlow = 1 THEN( ROUND(CASE WHEN DocType.InvoiceType = 'CAS' THEN Total ELSE 0 END,2) ) 
            WHEN Doctype.CashierFlow = 2 THEN( ( -1 )  *( ROUND(CASE WHEN DocType.InvoiceType = 'CAS' THEN Total ELSE 0 END,2) )  ) 
            ELSE 0.000000 
        END )  AS TotalCashier
   FROM DocumentsHeaders
        LEFT JOIN XConfigDocumentsTypes AS DocType 
               ON DocType.Id = DocumentsHeaders.DocumentTypeId
        LEFT JOIN XConfigDocumentsSeries 
               ON XConfigDocumentsSeries.Id = DocumentsHeaders.SerieId
  WHERE 
  ( 
	(DATE(DocumentsHeaders.CloseDate) >= DATE(@initialDate) AND DATE(DocumentsHeaders.CloseDate) <= DATE(@finalDate)) 
	AND 
	(
		TIME(DocumentsHeaders.CloseDate) >= TIME(@initialTime) and TIME(DocumentsHeaders.CloseDate) <= TIME(@initialSecondTime)
		OR
		TIME(DocumentsHeaders.CloseDate) >= TIME(@finalSecondTime) and TIME(DocumentsHeaders.CloseDate) <= TIME(@finalTime)
	)
  ) And DocType.DocumentType = " + ((int)(_documentType)) + @" "
                +
                (!string.IsNullOrEmpty(IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria)
                    ? " and xconfigdocumentsseries.CertificationNumber = " +
                      IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria
                    : "")
                + @"
  GROUP BY DATE(DocumentsHeaders.CloseDate);";
        }

        /// <summary>
        /// Same sums as the MySQL text, but amounts are not rounded and no series join or criterion
        /// is applied. Adding 0.000000 makes SQLite treat the values as real numbers, and rows are
        /// grouped by the %Y-%m-%d text of the close date.
        /// </summary>
        private string GetSqlLite()
        {
            return @"SELECT strftime('%Y-%m-%d', DocumentsHeaders.CloseDate ) AS Date,
		strftime( '%d', CloseDate ) AS Day, 
		sum( CASE 
			 WHEN Doctype.CashierFlow = 1 THEN( (DocumentsHeaders.TotalHoldingTaxes + 0.000000) ) 
			 WHEN Doctype.CashierFlow = 2 THEN( ( -1.00 )  *( (DocumentsHeaders.TotalHoldingTaxes + 0.000000) )  ) 
			 ELSE 0.000000 
		END )  AS TotalHoldingTaxes, 
		sum( CASE 
			 WHEN Doctype.CashierFlow = 1 THEN( (DocumentsHeaders.TotalServiceTax + 0.000000) ) 
			 WHEN Doctype.CashierFlow = 2 THEN( ( -1.00 )  *( (DocumentsHeaders.TotalServiceTax + 0.000000) )  ) 
			 ELSE 0.000000 
		END )  AS TotalServiceTax, 
		sum( CASE 
			 WHEN Doctype.CashierFlow = 1 THEN( (CASE WHEN DocType.InvoiceType <> 'CAS' THEN Total ELSE 0 END + 0.000000) ) 
			 WHEN Doctype.CashierFlow = 2 THEN( ( -1.00 )  *( (CASE WHEN DocType.InvoiceType <> 'CAS' THEN Total ELSE 0 END + 0.000000) )  ) 
			 ELSE 0.000000 
		END )  AS SubTotal,
        sum( CASE 
            WHEN Doctype.CashierFlow = 1 THEN( ( CASE WHEN DocType.InvoiceType <> 'CAS' THEN Total ELSE 0 END + DocumentsHeaders.TotalServiceTax + 0.000000 ) ) 
            WHEN Doctype.CashierFlow = 2 THEN( ( -1.00 ) * ( CASE WHEN DocType.InvoiceType <> 'CAS' THEN Total ELSE 0 END + DocumentsHeaders.TotalServiceTax + 0.000000) )
            ELSE 0.000000 
        END )  AS Total,
        sum( CASE 
            WHEN Doctype.CashierFlow = 1 THEN( (CASE WHEN DocType.InvoiceType = 'CAS' THEN Total ELSE 0 END + 0.000000) ) 
            WHEN Doctype.CashierFlow = 2 THEN( ( -1.00 )  *( (CASE WHEN DocType.InvoiceType = 'CAS' THEN Total ELSE 0 END + 0.000000) )  ) 
            ELSE 0.000000 
        END )  AS TotalCashier
   FROM DocumentsHeaders
        LEFT JOIN XConfigDocumentsTypes AS DocType 
               ON DocType.Id = DocumentsHeaders.DocumentTypeId
  WHERE 
  ( 
	(DATE(DocumentsHeaders.Closedate) >= DATE(@initialDate) AND DATE(DocumentsHeaders.Closedate) <= DATE(@finalDate)) 
	AND 
	(
		TIME(DocumentsHeaders.CloseDate) >= TIME(@initialTime) and TIME(DocumentsHeaders.CloseDate) <= TIME(@initialSecondTime)
		OR
		TIME(DocumentsHeaders.CloseDate) >= TIME(@finalSecondTime) and TIME(DocumentsHeaders.CloseDate) <= TIME(@finalTime)
	)
  ) And DocType.DocumentType = " + ((int)(_documentType)) + @" GROUP BY strftime('%Y-%m-%d', DocumentsHeaders.CloseDate );";
        }
        #endregion
    }
}
