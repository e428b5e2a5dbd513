/*
 * Builds a per-table report of covers and takings. GetQuery returns SQL for either SQLite or any
 * other database; both versions group documents by SaleZoneAreaObjectId and sum person counts,
 * non-cashier totals and cashier totals inside a date range and two time-of-day windows.
 * GetTableValuesFromDataTable copies raw rows into the five columns declared in the constructor
 * and recomputes Average from them. Chart reads ValuesTable to draw a bar chart of Total divided
 * by Capacity for each table. Both SQL builders splice in the same optional certification-number
 * filter.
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
    [ClassTranslation(10316)]
    public class AverageCapacityTableSyvoVan : SyvoVanBase
    {
        /// <summary>
        /// Its integer value is written straight into both SQL texts as the DocType.DocumentType
        /// filter.
        /// </summary>
        private EDocumentType _documentType;
        /// <summary>
        /// Column order matters. GetTableValuesFromDataTable creates its result columns from this
        /// list and then addresses them by index 0 to 4. TableId, Capacity, Average, Total and
        /// TotalCashier must therefore stay in the order the constructor adds them.
        /// </summary>
        private List<Settings> _gridColumns = new List<Settings>();

        public AverageCapacityTableSyvoVan()
        {
            _gridColumns.Add(
                new Settings("TableId", typeof(string), true, false)
                {
                    Caption = Language.Translate(10301),
                    HorizontalAlignment = HAlignment.right
                }
            );

            // Capacity is the summed person count of the table's documents, with a document that
            // has zero persons counted as one.
            _gridColumns.Add(
                new Settings("Capacity", typeof(int), true, false)
                {
                    Caption = Language.Translate(10319),
                    Format = TotalFormat
                }
            );

            _gridColumns.Add(
                new Settings("Average", typeof(decimal), true, false)
                {
                    Caption = Language.Translate(10317),
                    Format = TotalFormat
                }
            );

            _gridColumns.Add(
                new Settings("Total", typeof(decimal), true, false)
                {
                    Caption = Language.Translate(10202),
                    Format = TotalFormat
                }
            );
            
            // TotalCashier sums only documents whose type has InvoiceType 'CAS'. Total excludes
            // those documents.
            _gridColumns.Add(
                new Settings("TotalCashier", typeof(decimal), true, false)
                {
                    Caption = Language.Translate(38825),
                    Format = TotalFormat
                }
            );
        }

        /// <summary>
        /// True when the running program is anything other than XDProg.Token, or whenever a
        /// debugger is attached. The report is hidden only for that program in a normal run.
        /// </summary>
        public static bool CanShowReport
        {
            get
            {
                if (SolroMex.XDProgram != RalnoRa.License.XDProg.Token ||
                    System.Diagnostics.Debugger.IsAttached) return true;
                return false;
            }
        }
        
        public override string Name
        {
            get { return RalnoRa.Utils.Localization.Language.Translate(10316); }
        }

        public override List<Settings> GridColumns
        {
            get { return _gridColumns; }
        }
        
        public override bool HasChart
        {
            get { return true; }
        }

        public override Image Chart
        {
            get
            {
                // With no values table the chart is null. Any exception while building it is
                // swallowed by the empty catch and also yields null.
                if (ValuesTable != null)
                {
                    try
                    {
                        bool hasBigValues = false;

                        int rowsCount = ValuesTable.Rows.Count;
                        string[] xValues = new string[rowsCount];
                        double[] yValues = new double[rowsCount];

                        int count = 0;
                        foreach (DataRow row in ValuesTable.Rows)
                        {
                            // The bar label is the table id followed by a tab character.
                            string xRow = row["TableId"] + "\t";
                            xValues[count] = xRow;
        
                            // Capacity is read through its string form. An empty value, such as
                            // DBNull's, makes Convert.ToInt32 throw, and the catch then returns a
                            // null chart.
                            int capacityValue = Convert.ToInt32(
                                row["Capacity"].ToString());
                            
                            double valueTotal = StringUtils.StringToDouble(row["Total"]);
                            
                            // Unlike the grid's Average, this keeps the sign of Total and is not
                            // rounded: a Total of -300 over capacity 4 plots -75.
                            yValues[count] = (double)(valueTotal / capacityValue);
                            
                            // A single bar at or above 5000 switches the whole chart to the scaled
                            // axis below.
                            if ((double)yValues[count] >= 5000)
                            {
                                hasBigValues = true;
                            }
                            
                            count++;
                        }

                        string xTitle = Language.Translate(10301);
                        string yTitle =
                            Language.Translate(10318) + " (" +
                            GlobalVars.GlobalActualCurrency.Symbol + ")";

                        // Scaling example: bars of 7500 and 1200 become 7.5 and 1.2. The y-axis
                        // title gets 'mill' before the currency symbol.
                        if (hasBigValues)
                        {
                            yTitle =
                                Language.Translate(10318) + " (mill " +
                                GlobalVars.GlobalActualCurrency.Symbol + ")";
                            for (int i = 0; i < yValues.Length; i++)
                            {
                                yValues[i] = yValues[i] / 1000;
                            }
                        }

                        Color[] innerColors = new[]
                        {
                            Color.CornflowerBlue, Color.White, Color.CornflowerBlue
                        };
                        
                        Color[] outerColors = new[]
                            { Color.White, Color.CornflowerBlue };

                        XCChart chart = new XCChart();
                        return chart.CreateBarChart(
                            Name, false, xTitle, 90, yTitle, 90, xValues, yValues,
                            innerColors, outerColors, 8);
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
            // Only a SQLite database gets the SQLite text; every other DbType gets the text built
            // by GetMySql.
            if (IniFile.DbType == DbTypes.SQLITE)
            {
                return new ReportQuery
                {
                    Sql = GetSqlLite()
                };
            }
            
            return new ReportQuery
            {
                Sql = GetMySql()
            };
        }

        protected override DataTable GetTableValuesFromDataTable(DataTable data)
        {
            // The result table is built fresh with one typed column per entry of _gridColumns.
            // With null data it comes back empty but still has all five columns.
            DataTable valores = new DataTable();

            foreach (Settings setting in _gridColumns)
            {
                valores.Columns.Add(setting .Field, setting.DataType);
            }
            
            if (data != null)
            {
                foreach (DataRow row in data.Rows)
                {
                    // Capacity is also the divisor for Average below. The SQL counts a document
                    // with zero persons as one, which keeps a zero person count from making the
                    // divisor zero.
                    int capacityValue = Convert.ToInt32(
                        row[_gridColumns[1].Field]);

                    // Total is made non-negative first. Both the stored Total and the Average are
                    // therefore magnitudes even when CashierFlow 2 documents outweigh CashierFlow
                    // 1 ones.
                    decimal valueTotal = Math.Abs(
                        StringUtils.StringToDecimal(
                            row[_gridColumns[3].Field]));
                    
                    DataRow validRow = valores.NewRow();
                    
                    validRow[_gridColumns[0].Field] = row[_gridColumns[0].Field].ToString();
                    validRow[_gridColumns[1].Field] = capacityValue;
                    // Average is recomputed here rather than taken from the SQL. Example: Total
                    // -250.50 over capacity 4 becomes 250.50 / 4 = 62.625, rounded away from zero
                    // to 62.63.
                    validRow[_gridColumns[2].Field] =
                        Decimal.Round(valueTotal / capacityValue, 2,
                            MidpointRounding.AwayFromZero);
                    validRow[_gridColumns[3].Field] = valueTotal;
                    // TotalCashier is read by column name rather than by index, and it keeps its
                    // sign.
                    validRow[_gridColumns[4].Field] = StringUtils.StringToDecimal(row["TotalCashier"]);
                    
                    valores.Rows.Add(validRow);
                }
            }

            return valores;
        }

        /// <summary>
        /// Returns an extra SQL condition only when the terminal's series criteria setting parses
        /// as a whole number after trimming. ' 123 ' yields ' and
        /// xconfigdocumentsseries.CertificationNumber = 123'; an empty or non-numeric value such as
        /// 'abc' yields an empty string and no filter. The number is re-emitted from the parsed
        /// long, so only digits and an optional minus sign reach the SQL.
        /// </summary>
        private static string GetCertificationNumberCriteria()
        {
            string criteria = IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria;
            long certificationNumber;

            if (string.IsNullOrEmpty(criteria) || !long.TryParse(criteria.Trim(), out certificationNumber))
            {
                return "";
            }

            return " and xconfigdocumentsseries.CertificationNumber = " + certificationNumber;
        }

        private string GetMySql()
        {
            return
                $@"SELECT
   SaleZoneAreaObjectId AS TableId,
   Notacao AS Capacity,
   Total,
   ROUND((Total / Notacao),2) as Average,
   TotalCashier 
 FROM
 (
    SELECT
    	SaleZoneAreaObjectId, 
    	SUM(CASE WHEN NumberPersons = 0 THEN 1 ELSE NumberPersons END) AS Notacao, 
    	sum(CASE 
        WHEN Doctype.CashierFlow = 1 THEN (ROUND( CASE WHEN DocType.InvoiceType <> 'CAS' THEN Total ELSE 0 END, 2 ))
        WHEN Doctype.CashierFlow = 2 THEN ((- 1) * (ROUND( CASE WHEN DocType.InvoiceType <> 'CAS' THEN Total ELSE 0 END, 2 )))
        ELSE 0.00
    END) AS Total,
    sum(CASE 
        WHEN Doctype.CashierFlow = 1 THEN (ROUND( CASE WHEN DocType.InvoiceType = 'CAS' THEN Total ELSE 0 END, 2 ))
        WHEN Doctype.CashierFlow = 2 THEN ((- 1) * (ROUND( CASE WHEN DocType.InvoiceType = 'CAS' THEN Total ELSE 0 END, 2 )))
        ELSE 0.00
    END) AS TotalCashier
 FROM DocumentsHeaders
 LEFT JOIN XConfigDocumentsTypes as DocType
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
       AND DocType.DocumentType = {(int)_documentType} <<CERTIFICATIONNUMBER>>
 GROUP BY SaleZoneAreaObjectId
) AS View1; "
                    .Replace("<<CERTIFICATIONNUMBER>>", GetCertificationNumberCriteria());
        }
        
        /// <summary>
        /// Same shape as GetMySql, but the date and time filters use CreationDate instead of
        /// CloseDate. Each rounded amount has 0.000000 added and the ELSE branches yield 0.000000,
        /// so every summed value is a SQLite REAL.
        /// </summary>
        private string GetSqlLite()
        {
            return
                $@"SELECT View1.SaleZoneAreaObjectId AS TableId,
        View1.Notacao AS Capacity,
        View1.Total AS Total,
        (ROUND(View1.Total / View1.Notacao ,2)) as Average,
        View1.TotalCashier AS TotalCashier
   FROM
   ( SELECT SaleZoneAreaObjectId as SaleZoneAreaObjectId,
        sum( CASE WHEN NumberPersons = 0 THEN 1 ELSE NumberPersons END ) as Notacao,
        sum( CASE 
            WHEN Doctype.CashierFlow = 1 THEN( ROUND( CASE WHEN DocType.InvoiceType <> 'CAS' THEN Total ELSE 0 END, 2 ) + 0.000000 ) 
            WHEN Doctype.CashierFlow = 2 THEN( ( -1 )  *( ROUND( CASE WHEN DocType.InvoiceType <> 'CAS' THEN Total ELSE 0 END, 2 ) + 0.000000 ) ) 
            ELSE 0.000000 
         END )  AS Total,
        sum( CASE 
            WHEN Doctype.CashierFlow = 1 THEN( ROUND( CASE WHEN DocType.InvoiceType = 'CAS' THEN Total ELSE 0 END, 2 ) + 0.000000 ) 
            WHEN Doctype.CashierFlow = 2 THEN( ( -1 )  *( ROUND( CASE WHEN DocType.InvoiceType = 'CAS' THEN Total ELSE 0 END, 2 ) + 0.000000 ) ) 
            ELSE 0.000000 
         END )  AS TotalCashier

   FROM DocumentsHeaders
LEFT JOIN XConfigDocumentsTypes AS DocType
          ON DocType.Id = DocumentsHeaders.DocumentTypeId
LEFT JOIN XConfigDocumentsSeries
          ON XConfigDocumentsSeries.Id = DocumentsHeaders.SerieId
 WHERE 
 (
	(DATE(DocumentsHeaders.CreationDate) >= DATE(@initialDate) AND DATE(DocumentsHeaders.CreationDate) <= DATE(@finalDate))
	AND 
	(
		TIME(DocumentsHeaders.CreationDate) >= TIME(@initialTime) and TIME(DocumentsHeaders.CreationDate) <= TIME(@initialSecondTime)
		OR
		TIME(DocumentsHeaders.CreationDate) >= TIME(@finalSecondTime) and TIME(DocumentsHeaders.CreationDate) <= TIME(@finalTime)
	)
 )
       AND DocType.DocumentType = {(int)_documentType} <<CERTIFICATIONNUMBER>>
 GROUP BY DocumentsHeaders.SaleZoneAreaObjectId 
 ) AS View1; "
                    .Replace("<<CERTIFICATIONNUMBER>>", GetCertificationNumberCriteria());
        }
    }
}
