/*
 * Builds a report of sales totals per bar, with a grid, a bar chart and SQL that depends on the
 * database type. GetQuery chooses the SQLite or MySQL text. The returned rows hold one signed
 * amount per document body line. GetTableValuesFromDataTable folds those rows into one row per
 * BarId, using the four grid columns set up in the constructor. The Chart property then reads
 * BarId and Total from ValuesTable to draw the chart. The column order fixed in the constructor is
 * relied on by index when result rows are filled.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using static XRest.XDctrGridViewColumn;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;


namespace XRest
{
    /// <summary>
    /// Per-bar totals report whose name comes from the same translation id given in the attribute.
    /// </summary>
    [ClassTranslation(10351)]
    public class TotalPerBarSyvoVan : SyvoVanBase
    {

        /// <summary>
        /// Cast to int and written straight into the WHERE clause of both queries, so only
        /// documents of this type are counted.
        /// </summary>
        private EDocumentType _documentType ; 

        /// <summary>
        /// Field names here must match the aliases produced by the SQL, because the aggregation
        /// step reads source rows by these names.
        /// </summary>
        private List<Settings> _gridColumns = new List<Settings>();

        /// <summary>
        /// The order of these Add calls matters: indices 0 to 3 are used as BarId, Description,
        /// Total and TotalCashier when result rows are built.
        /// </summary>
        public TotalPerBarSyvoVan()
        {

            _gridColumns.Add(new Settings("BarId", typeof(string))
            {
                Caption = Language.Translate(2071),
                HorizontalAlignment = HAlignment.right
            });
            _gridColumns.Add(new Settings("Description", typeof(string))
            {
                Caption = Language.Translate(4028),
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

        /// <summary>
        /// True for any program edition other than POSStarter, and also for POSStarter while a
        /// debugger is attached.
        /// </summary>
        public static bool CanShowReport => SolroMex.XDProgram != RalnoRa.License.XDProg.POSStarter || Debugger.IsAttached;


        public override string Name
        {
            get { return Language.Translate(10351); }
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
        /// Returns null when there is no data or when building the chart throws; any exception is
        /// caught, so callers only ever see an image or null.
        /// </summary>
        public override System.Drawing.Image Chart {
            get
            {

                if (ValuesTable == null) return null;

                try
                {
                    // One bar per aggregated row, so labels and values share an index with
                    // ValuesTable rows.
                    string[] columns = new string[ValuesTable.Rows.Count];
                    double[] amounts = new double[ValuesTable.Rows.Count];
                    bool showMiles = false;

                    //Generate result...
                    XCChart chartPrinter = new XCChart();

                    // If reading a row fails, the loop stops there and the remaining slots keep
                    // null labels and zero amounts, but a chart is still drawn from them.
                    try
                    {
                        for (int row = 0; row < ValuesTable.Rows.Count; row++)
                        {
                            columns[row] = ValuesTable.Rows[row]["BarId"].ToString();

                            amounts[row] = StringUtils.StringToDouble(ValuesTable.Rows[row]["Total"]);

                            // Any single bar above 5000 switches the whole chart to thousands, so
                            // every bar stays on the same scale.
                            if (amounts[row] > 5000) showMiles = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex);
                    }

                    var xAsis = Language.Translate(2071);
                    var yAsis = Language.Translate(70);

                    // For example, amounts 12000 and 800 become 12 and 0.8, and the y-axis caption
                    // gets the thousands suffix added in brackets.
                    if (showMiles)
                    {
                        yAsis = Language.Translate(70) + "  (" +
                                Language.Translate(10339) +
                                ")";

                        for (var i = 0; i < amounts.Length; i++)
                        {
                            amounts[i] = amounts[i] / 1000;
                        }

                    }



                    System.Drawing.Color[] colors = new System.Drawing.Color[]
                    {
                        System.Drawing.Color.CornflowerBlue,
                        System.Drawing.Color.White,
                        System.Drawing.Color.CornflowerBlue
                    };

                    System.Drawing.Color[] backColors = new System.Drawing.Color[]
                    {
                        System.Drawing.Color.White,
                        System.Drawing.Color.CornflowerBlue
                    };
                    
                    // Labels and amounts are passed as parallel arrays together with the two color
                    // sets and the axis captions chosen above.
                    return
                        chartPrinter.CreateBarChart(Name, false, xAsis, 90, yAsis, 90,
                        columns, amounts, colors, backColors, 8);

                }
                catch
                {
                    // ignored
                }

                return null;
            }
        }

        

        /// <summary>
        /// Only SQLite gets its own query text; every other DbType uses the MySQL text.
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


        /// <summary>
        /// Sums Total and TotalCashier per BarId across all detail rows. Amounts are parsed with
        /// StringToDecimal, so the values stay decimal rather than becoming double.
        /// </summary>
        protected override DataTable GetTableValuesFromDataTable(DataTable data)
        {
            Dictionary<string, string> bar = new Dictionary<string, string>();
            Dictionary<string, decimal> total = new Dictionary<string, decimal>();
            Dictionary<string, decimal> totalCashier = new Dictionary<string, decimal>();

            foreach (DataRow r in data.Rows)
            {
                string barId = r["BarId"].ToString();
                decimal totalRow = StringUtils.StringToDecimal(r["Total"]);
                decimal totalCashierRow = StringUtils.StringToDecimal(r["TotalCashier"]);

                // The Description is taken from the first row seen for a bar; later rows for the
                // same bar only add to its totals.
                if (!bar.ContainsKey(barId))
                {
                    bar.Add(barId, r["Description"].ToString());
                    total.Add(barId, totalRow);
                    totalCashier.Add(barId, totalCashierRow);
                }
                else
                {
                    total[barId] += totalRow;
                    totalCashier[barId] += totalCashierRow;
                }

            }

            DataTable result = new DataTable();

            for (int i = 0; i < _gridColumns.Count; i++)
            {
                // Result columns take their names and types from the grid settings, so the table
                // matches what the grid expects.
                result.Columns.Add(_gridColumns[i].Field, _gridColumns[i].DataType);

            }
            // Add Row to result
            foreach (KeyValuePair<string, string> item in bar)
            {
                DataRow newRow = result.NewRow();
                // Key and description come from the bar dictionary; both totals are looked up
                // under the same key, which always exists because all three dictionaries are
                // filled together.
                newRow[_gridColumns[0].Field] = item.Key;
                newRow[_gridColumns[1].Field] = item.Value;
                newRow[_gridColumns[2].Field] = total[item.Key];
                newRow[_gridColumns[3].Field] = totalCashier[item.Key];
                result.Rows.Add(newRow);
            }



            // BarId text is left-padded with zeros to 20 characters before sorting, so numeric ids
            // sort by value: "2" becomes ...0002 and sorts before "10" (...0010).
            if (result.Rows.Count > 0)
            {
                return
                    result.AsEnumerable()
                        .OrderBy(
                            x => x.Field<string>(_gridColumns[0].Field).PadLeft(20, '0'))
                        .CopyToDataTable();
            }

            // With no source rows the method returns null instead of an empty table, which makes
            // the Chart getter return null as well.
            return null;
        }

        #region Queries
        /// <summary>
        /// Returns one row per document body line. Total holds the non-'CAS' amount, TotalCashier
        /// holds the 'CAS' amount. CashierFlow 1 adds the amount, 2 subtracts it, and any other
        /// value gives 0. Rows with the listed ItemKeyId values or Bar 0 are left out. The close
        /// time must fall in one of two windows inside the date range. When a series criterion is
        /// configured, it is appended to the SQL as raw text.
        /// </summary>
        private string GetMySql()
        {
            return @"
						SELECT 
							DocumentsBodys.Id,
                            xconfigterminals.Description as Description,
							DocumentsBodys.Number,
							DocumentsBodys.SerieId,
							DocumentsBodys.DocumentTypeId,
							DocumentsBodys.Bar AS BarId,
							DocumentsBodys.CloseDate as  CloseDate,
							(CASE  
								WHEN Doctype.CashierFlow = 1 THEN( CASE WHEN DocType.InvoiceType <> 'CAS' THEN TotalAmount ELSE 0 END )  
								WHEN Doctype.CashierFlow = 2 THEN( ( -1 )  * ( CASE WHEN DocType.InvoiceType <> 'CAS' THEN TotalAmount ELSE 0 END ) )  
								ELSE 0.00 
						     END )  AS Total,
                            (CASE  
								WHEN Doctype.CashierFlow = 1 THEN( CASE WHEN DocType.InvoiceType = 'CAS' THEN TotalAmount ELSE 0 END )  
								WHEN Doctype.CashierFlow = 2 THEN( ( -1 )  * ( CASE WHEN DocType.InvoiceType = 'CAS' THEN TotalAmount ELSE 0 END ) )  
								ELSE 0.00 
						     END )  AS TotalCashier
							FROM DocumentsBodys
							LEFT JOIN XConfigDocumentsTypes AS DocType ON 
								DocType.Id = DocumentsBodys.DocumentTypeId
							LEFT JOIN XConfigDocumentsSeries ON 
								XConfigDocumentsSeries.Id = DocumentsBodys.SerieId
                            LEFT JOIN
                                xconfigterminals ON xconfigterminals.id = DocumentsBodys.Terminal
							 WHERE 
								 ( 
                                    DocumentsBodys.ItemKeyId not in ('9002','9014','9015','9016')
                                    AND
									(DATE(DocumentsBodys.Closedate) >= DATE(@initialDate) AND DATE(DocumentsBodys.Closedate) <= DATE(@finalDate)) 
								 	AND  
								 	( 
								 	TIME(DocumentsBodys.CloseDate) >= TIME(@initialTime) and TIME(DocumentsBodys.CloseDate) <= TIME(@initialSecondTime) 
								 		OR 
								 		TIME(DocumentsBodys.CloseDate) >= TIME(@finalSecondTime) and TIME(DocumentsBodys.CloseDate) <= TIME(@finalTime) 
								 	) 
								  ) And DocType.DocumentType = " + ((int)(_documentType)) + @" and DocumentsBodys.Bar <> 0 "
                                +
                                (!string.IsNullOrEmpty(IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria)
                                    ? " and xconfigdocumentsseries.CertificationNumber = " +
                                      IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria
                                    : "")
                            + @";";

        }

        /// <summary>
        /// Same columns, filters and sign rules as the MySQL text, including the optional series
        /// criterion, so either database returns rows the aggregation step reads the same way.
        /// </summary>
        private string GetSqlLite()
        {
            return @"
								SELECT 
									DocumentsBodys.Id,
                                    xconfigterminals.Description as Description,
									DocumentsBodys.Number,
									DocumentsBodys.SerieId,
									DocumentsBodys.DocumentTypeId,
									DocumentsBodys.Bar AS BarId,
									DocumentsBodys.CloseDate as  CloseDate,
									(CASE  
										WHEN Doctype.CashierFlow = 1 THEN( CASE WHEN DocType.InvoiceType <> 'CAS' THEN TotalAmount ELSE 0 END )  
										WHEN Doctype.CashierFlow = 2 THEN( ( -1 )  * ( CASE WHEN DocType.InvoiceType <> 'CAS' THEN TotalAmount ELSE 0 END ) )  
										ELSE 0.00 
								     END )  AS Total,
                                    (CASE  
										WHEN Doctype.CashierFlow = 1 THEN( CASE WHEN DocType.InvoiceType = 'CAS' THEN TotalAmount ELSE 0 END )  
										WHEN Doctype.CashierFlow = 2 THEN( ( -1 )  * ( CASE WHEN DocType.InvoiceType = 'CAS' THEN TotalAmount ELSE 0 END ) )  
										ELSE 0.00 
								     END )  AS TotalCashier
									FROM DocumentsBodys
									LEFT JOIN XConfigDocumentsTypes AS DocType ON 
										DocType.Id = DocumentsBodys.DocumentTypeId
									LEFT JOIN XConfigDocumentsSeries 
							          ON XConfigDocumentsSeries.Id = DocumentsBodys.SerieId 
                                    LEFT JOIN
                                        xconfigterminals ON xconfigterminals.id = DocumentsBodys.Terminal
									 WHERE 
										 ( 
                                            DocumentsBodys.ItemKeyId not in ('9002','9014','9015','9016')
                                            AND
											(DATE(DocumentsBodys.Closedate) >= DATE(@initialDate) AND DATE(DocumentsBodys.Closedate) <= DATE(@finalDate)) 
										 	AND  
										 	( 
										 	TIME(DocumentsBodys.CloseDate) >= TIME(@initialTime) and TIME(DocumentsBodys.CloseDate) <= TIME(@initialSecondTime) 
										 		OR 
										 		TIME(DocumentsBodys.CloseDate) >= TIME(@finalSecondTime) and TIME(DocumentsBodys.CloseDate) <= TIME(@finalTime) 
										 	) 
										  ) And DocType.DocumentType = " + ((int)(_documentType)) + @" and DocumentsBodys.Bar <> 0 "
                        +
                        (!string.IsNullOrEmpty(IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria)
                            ? " and xconfigdocumentsseries.CertificationNumber = " +
                              IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria
                            : "")
                        + @";";
        }
        #endregion
    }
}
