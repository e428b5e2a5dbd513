/*
 * Reports covers and takings per calendar month. GetQuery chooses SQL for either SQLite or any
 * other database; each version groups documents by year and month and sums person counts,
 * non-cashier totals and cashier totals. GetTableValuesFromDataTable copies those rows into the
 * six columns set up in the constructor and recomputes the per-person Average with a zero guard.
 * Chart plots Total divided by Peoples for every row, labelled Year/Month. The two SQL texts
 * select documents and count persons differently, as noted on each.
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
    [ClassTranslation(10320)]
    public class AverageConsumptionByHeadSyvoVan : SyvoVanBase
    {
        /// <summary>
        /// Its integer value is written into both SQL texts as the DocType.DocumentType filter.
        /// </summary>
        private EDocumentType _documentType;
        /// <summary>
        /// GetTableValuesFromDataTable writes by index 0 to 5, so Year, Month, Peoples, Average,
        /// Total and TotalCashier must stay in the order added below.
        /// </summary>
        private List<Settings> _gridColumns = new List<Settings>();

        public AverageConsumptionByHeadSyvoVan()
        {
            _gridColumns.Add(
                new Settings("Year", typeof(int), true, false)
                {
                    Caption = Language.Translate(10346)
                }
            );

            _gridColumns.Add(
                new Settings("Month", typeof(int), true, false)
                {
                    Caption = Language.Translate(10321)
                }
            );
            
            // Peoples is the month's person count, with a document of zero persons counted as one.
            _gridColumns.Add(
                new Settings("Peoples", typeof(int), true, false)
                {
                    Caption = Language.Translate(10313)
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
            
            _gridColumns.Add(
                new Settings("TotalCashier", typeof(decimal), true, false)
                {
                    Caption = Language.Translate(38825),
                    Format = TotalFormat
                }
            );
        }

        public override string Name
        {
            get { return RalnoRa.Utils.Localization.Language.Translate(10320); }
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
                // A null ValuesTable, or any exception inside the loop, ends with a null image.
                if (ValuesTable != null)
                {
                    try
                    {
                        int peoples = 0;
                        double average = 0;

                        string xTitle = Language.Translate(10151);
                        string yTitle =
                            Language.Translate(10317) + " (" +
                            GlobalVars.GlobalActualCurrency.Symbol + ")";

                        string[] xValues = new string[ValuesTable.Rows.Count];
                        double[] yValues = new double[ValuesTable.Rows.Count];

                        Color[] innerColors = new[]
                        {
                            Color.CornflowerBlue, Color.White, Color.CornflowerBlue
                        };
                        Color[] outerColors = new[]
                            { Color.White, Color.CornflowerBlue };

                        int count = 0;
                        foreach (DataRow row in ValuesTable.Rows)
                        {
                            // A zero Peoples gives a bar of 0 instead of a division. The values
                            // are plotted as they are, with no scaling.
                            peoples =
                                Convert.ToInt32(row["Peoples"]);

                            average = peoples == 0
                                ? 0
                                : StringUtils.StringToDouble(row["Total"]) /
                                  peoples;

                            // The label joins Year and Month exactly as they are held in
                            // ValuesTable, with a slash between them.
                            xValues[count] =
                                row["Year"] + "/" + row["Month"];
                            yValues[count] = average;

                            count++;
                        }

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
            // Only SQLite gets the SQLite text; every other DbType runs GetMySql's.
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
            // Built fresh with one typed column per settings entry. With null data it comes back
            // empty but with all six columns.
            DataTable valores = new DataTable();

            foreach (Settings setting in _gridColumns)
            {
                valores.Columns.Add(setting.Field, setting.DataType);
            }

            if (data != null)
            {
                foreach (DataRow row in data.Rows)
                {
                    // Peoples can be zero or negative from the MySQL text, where CashierFlow 2
                    // subtracts persons and other flows add none.
                    int peoples = Convert.ToInt32(row["Peoples"]);
                    decimal total = StringUtils.StringToDecimal(row["Total"]);

                    DataRow validRow = valores.NewRow();

                    // Convert.ToInt32 also accepts digit strings, so SQLite's strftime text such
                    // as '03' for Month becomes 3. A DBNull here throws.
                    validRow[_gridColumns[0].Field] = Convert.ToInt32(row["Year"]);
                    validRow[_gridColumns[1].Field] = Convert.ToInt32(row["Month"]);
                    validRow[_gridColumns[2].Field] = peoples;
                    // The zero guard stores 0 rather than dividing. Otherwise 1000.00 over 3
                    // people is 333.333..., rounded away from zero to 333.33. Total keeps its
                    // sign, so a negative month yields a negative average.
                    validRow[_gridColumns[3].Field] = peoples == 0 ? 0 : Decimal.Round(total / peoples, 2, MidpointRounding.AwayFromZero);
                    validRow[_gridColumns[4].Field] = total;
                    // TotalCashier is read by column name rather than by index, and it keeps its
                    // sign.
                    validRow[_gridColumns[5].Field] = StringUtils.StringToDecimal(row["TotalCashier"]);

                    valores.Rows.Add(validRow);
                }
            }

            return valores;
        }

        /// <summary>
        /// A trimmed whole number adds a CertificationNumber condition built from the parsed long;
        /// empty or non-numeric settings add nothing.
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

        /// <summary>
        /// Groups by YEAR and MONTH of CloseDate after the same date range and two time-of-day
        /// windows used by the table report. Peoples is signed by CashierFlow: flow 1 adds the
        /// persons, flow 2 subtracts them and any other flow adds 0, with zero persons counted as
        /// one. MySQL returns NULL for Total / Peoples when Peoples is 0, and IFNULL turns that
        /// into 0 before rounding.
        /// </summary>
        private string GetMySql()
        {
            return
                $@"SELECT
	Year,
	Month,
	Peoples,
	Total,
	ROUND(IFNULL((Total / Peoples),0),2) AS Average,
	TotalCashier
FROM (
	SELECT
		YEAR(CloseDate) AS Year, 
		MONTH(CloseDate) AS Month,
        CloseDate as CloseDate,
		SUM(	CASE
            WHEN Doctype.CashierFlow = 1 THEN( CASE WHEN NumberPersons = 0 THEN 1 ELSE NumberPersons END )
            WHEN Doctype.CashierFlow = 2 THEN( ( -1 )  *( CASE WHEN NumberPersons = 0 THEN 1 ELSE NumberPersons END ) ) 
            ELSE 0
		END) AS Peoples,
		
		sum(	CASE 
            WHEN Doctype.CashierFlow = 1 THEN( ROUND( CASE WHEN DocType.InvoiceType <> 'CAS' THEN Total ELSE 0 END, 2 ) )
            WHEN Doctype.CashierFlow = 2 THEN( ( -1 )  *( ROUND( CASE WHEN DocType.InvoiceType <> 'CAS' THEN Total ELSE 0 END, 2 ) ) ) 
            ELSE 0.00
		END) AS Total,
		
		sum(	CASE 
            WHEN Doctype.CashierFlow = 1 THEN( ROUND( CASE WHEN DocType.InvoiceType = 'CAS' THEN Total ELSE 0 END, 2 ) )
            WHEN Doctype.CashierFlow = 2 THEN( ( -1 )  *( ROUND( CASE WHEN DocType.InvoiceType = 'CAS' THEN Total ELSE 0 END, 2 ) ) ) 
            ELSE 0.00
		END) AS TotalCashier
	FROM DocumentsHeaders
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
       AND DocType.DocumentType = {(int)_documentType} <<CERTIFICATIONNUMBER>>
	 GROUP BY Year,
			  Month
) AS View1; "
                    .Replace("<<CERTIFICATIONNUMBER>>", GetCertificationNumberCriteria());
        }
        
        /// <summary>
        /// Filters by year only. strftime('%Y', CreationDate) must equal InitialDate formatted as
        /// 'yyyy', which is written into the SQL as a literal, so the time parameters and FinalDate
        /// play no part. Peoples sums persons for every document regardless of CashierFlow. Year
        /// and Month come back as text from strftime.
        /// </summary>
        private string GetSqlLite()
        {
            return
                $@"SELECT
    View1.Year AS Year,
    View1.Month AS Month,
    View1.Peoples AS Peoples,
    View1.Total AS Total,
    ROUND(IFNULL((View1.Total / View1.Peoples),0),2) AS Average,
    View1.TotalCashier AS TotalCashier
FROM
  (
 SELECT strftime( '%Y', CreationDate ) AS Year,
         strftime( '%m', CreationDate ) AS Month,
         sum( CASE WHEN NumberPersons = 0 THEN 1 ELSE NumberPersons END ) AS Peoples,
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
                ON DocType.Id = DocumentTypeId
  LEFT JOIN XConfigDocumentsSeries 
          ON XConfigDocumentsSeries.Id = DocumentsHeaders.SerieId
  WHERE ( strftime( '%Y', CreationDate ) = '{SyvoVanBase.InitialDate.ToString("yyyy")}' )
  AND DocType.DocumentType = {(int)_documentType} <<CERTIFICATIONNUMBER>>
  GROUP BY strftime( '%Y', CreationDate ),
            strftime( '%m', CreationDate ) ) AS View1; "
                    .Replace("<<CERTIFICATIONNUMBER>>", GetCertificationNumberCriteria());
        }
    }
}
