/*
 * Builds a report of document lines per creating user, shown as a grid and a bar chart. Unlike the
 * closing report, the SQL returns one row per document line without grouping. The grouping by
 * UserId, the per-line rounding, the summing and the ordering all happen in
 * GetTableValuesFromDataTable. Chart reads the resulting ValuesTable, and GetQuery picks the
 * SQLite or MySQL text from the configured database type.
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
using System.Linq;

namespace XRest
{
    [ClassTranslation(10328)]
    public class TopEmployeeOpeningSyvoVan: SyvoVanBase
    {

        /// <summary>
        /// The integer value of this enum is pasted into both SQL texts as the DocumentType filter.
        /// This class never assigns it.
        /// </summary>
        private EDocumentType _documentType;

        /// <summary>
        /// GetTableValuesFromDataTable fills each row from an object array by index. Element i of
        /// that array must correspond to column i of this list.
        /// </summary>
        private readonly List<XDctrGridViewColumn.Settings> _gridColumns = new List<Settings>();


        /// <summary>
        /// Qnt is declared as int because it receives a row count. Only ServiceTaxValue and
        /// SubTotal have a display format set.
        /// </summary>
        public TopEmployeeOpeningSyvoVan()
        {
            _gridColumns.Add(new Settings("UserId", typeof(string), true, false) { Caption = Language.Translate(10327), HorizontalAlignment = HAlignment.right });
            _gridColumns.Add(new Settings("UserName", typeof(string), true, false) { Caption = Language.Translate(10012) });
            _gridColumns.Add(new Settings("Qnt", typeof(int), true, false) { Caption = "Nº Artigos" });
            _gridColumns.Add(new Settings("ServiceTaxValue", typeof(decimal), true, false) { Caption = Language.Translate(12256), Format = "0.00" });
            _gridColumns.Add(new Settings("SubTotal", typeof(decimal), true, false) { Caption = Language.Translate(20332), Format = TotalFormat });
            _gridColumns.Add(new Settings("Total", typeof(decimal), true, false) { Caption = Language.Translate(10202) });
            _gridColumns.Add(new Settings("TotalCashier", typeof(decimal), true, false) { Caption = Language.Translate(38825) });
        }


        public override string Name
        {
            get
            {
                return Language.Translate(10328);
            }
        }

        /// <summary>
        /// Returns the same list instance that the constructor filled.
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
        /// Returns null when ValuesTable is null or when anything throws. Bars are labelled with
        /// UserId and sized by Total.
        /// </summary>
        public override Image Chart
        {
            get
            {
                if (ValuesTable != null)
                {
                    try
                    {
                        var qnt = ValuesTable.Rows.Count;
                        var labels = new string[qnt];
                        double[] quantity = new double[qnt];

                        bool chageScale = false;

                        int i = 0;
                        foreach (DataRow row in ValuesTable.Rows)
                        {
                            labels[i] = row["UserId"].ToString();
                            quantity[i] = StringUtils.StringToDouble(row["Total"]);
                            // One total of 5000 or more divides every value by 1000. Example: 7500
                            // becomes 7.5.
                            if (quantity[i] >= 5000)
                            {
                                chageScale = true;
                            }
                            i++;

                        }

                        var labelX = Language.Translate(10326);
                        var labelY = Language.Translate(10202) + " (" + GlobalVars.GlobalActualCurrency.Symbol + ")";
                        if (chageScale)
                        {
                            // In this branch the label text is built directly instead of coming
                            // from the translation used for the unscaled label.
                            labelY = "Total (mill " + GlobalVars.GlobalActualCurrency.Symbol + ")";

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
        /// Any database type other than SQLite uses the MySQL text.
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
        /// Returns null, rather than an empty table, when data has no rows or when any step of the
        /// aggregation throws.
        /// </summary>
        protected override DataTable GetTableValuesFromDataTable(DataTable data)
        {
            if (data.Rows.Count > 0)
            {
                // Cria o table
                DataTable _table_values = new DataTable();
                foreach (Settings column in _gridColumns)
                {
                    _table_values.Columns.Add(column.Field, column.DataType);
                }

                try
                {
                    foreach (var item in ReportInfoBO.FillAllReports(data, false).AsEnumerable().GroupBy(c => new { UserId = c["UserId"] })
                         .Select(ril => { return new object[]{
                        ril.Key.UserId,
                        ril.First(x => Convert.ToInt32(x["UserId"]) == Convert.ToInt32(ril.Key.UserId))["UserName"].ToString(),
                        ril.Count(),
                        ril.Sum(x => Math.Round(StringUtils.StringToDecimal(x["ServiceTaxValue"]), 2, MidpointRounding.AwayFromZero)),
                        ril.Sum(x => Math.Round(StringUtils.StringToDecimal(x["SubTotal"]), 2, MidpointRounding.AwayFromZero)),
                        ril.Sum(x => Math.Round(StringUtils.StringToDecimal(x["Total"]), 2, MidpointRounding.AwayFromZero)),
                        ril.Sum(x => Math.Round(StringUtils.StringToDecimal(x["TotalCashier"]), 2, MidpointRounding.AwayFromZero))
                    };
                         }).OrderBy(x => { decimal trash; return  StringUtils.TryGetDecimal(x[0].ToString(), out trash) ? trash: new decimal(999999999); }).ThenBy(x => x[0]))
                    {
                        DataRow row = _table_values.NewRow();
                        // The loop runs over _gridColumns.Count, so the array built above must
                        // have at least as many elements as there are columns.
                        for (int i = 0; i < _gridColumns.Count; i++)
                        {
                            row[_gridColumns[i].Field] = item[i];
                        }
                        _table_values.Rows.Add(row);
                    }

                    return _table_values;
                }
                catch
                {
                }                
            }
            return null;
        }

        /// <summary>
        /// Returns one signed row per document line. CashierFlow 1 keeps the sign, 2 negates it,
        /// and any other value yields 0. Lines of 'CAS' documents put TotalAmount into TotalCashier
        /// only; all others put it into SubTotal, and Total adds ServiceTaxValue. The LEFT JOIN to
        /// Users keeps lines even when the creating user has no Users row.
        /// </summary>
        private string GetMySql()
        {
            // The filter uses the line's CreationDate: the date must lie within the range and the
            // time must fall in either of the two windows.
            string sql = @"SELECT DocumentsBodys.Id AS Id, 
		Number, 
		SerieId, 
		DocumenttypeId, 
		CreationUserId AS UserId,
        DocUsers.Name AS UserName, 
		(CASE 
			WHEN DocType.CashierFlow = 1 THEN( ServiceTaxValue )  
			WHEN DocType.CashierFlow = 2 THEN( ( -1 )  *( ServiceTaxValue )  )  
			ELSE 0.000
		END ) AS ServiceTaxValue, 
		(CASE 
			WHEN DocType.CashierFlow = 1 THEN( CASE WHEN DocType.InvoiceType <> 'CAS' THEN TotalAmount ELSE 0 END )  
			WHEN DocType.CashierFlow = 2 THEN( ( -1 )  *( CASE WHEN DocType.InvoiceType <> 'CAS' THEN TotalAmount ELSE 0 END )  )  
			ELSE 0.000
		END ) AS SubTotal, 
		(CASE 
			WHEN DocType.CashierFlow = 1 THEN( CASE WHEN DocType.InvoiceType <> 'CAS' THEN TotalAmount ELSE 0 END + ServiceTaxValue )  
			WHEN DocType.CashierFlow = 2 THEN( ( -1 )  *( CASE WHEN DocType.InvoiceType <> 'CAS' THEN TotalAmount ELSE 0 END + ServiceTaxValue )  )  
			ELSE 0.000
		END ) AS Total,
        (CASE 
            WHEN DocType.CashierFlow = 1 THEN( CASE WHEN DocType.InvoiceType = 'CAS' THEN TotalAmount ELSE 0 END )  
            WHEN DocType.CashierFlow = 2 THEN( ( -1 )  *( CASE WHEN DocType.InvoiceType = 'CAS' THEN TotalAmount ELSE 0 END )  )  
            ELSE 0.000
        END ) AS TotalCashier
  FROM DocumentsBodys
  LEFT JOIN Users AS DocUsers 
		ON DocumentsBodys.CreationUserId = DocUsers.Id
  LEFT JOIN XConfigDocumentsTypes AS DocType 
		ON DocType.Id = DocumentsBodys.DocumentTypeId
  LEFT JOIN XConfigDocumentsSeries 
		ON XConfigDocumentsSeries.Id = DocumentsBodys.SerieId
  WHERE 
  (
	(DATE(DocumentsBodys.CreationDate) >= DATE(@initialDate) AND DATE(DocumentsBodys.CreationDate) <= DATE(@finalDate))
	AND 
	(
		TIME(DocumentsBodys.CreationDate) >= TIME(@initialTime) and TIME(DocumentsBodys.CreationDate) <= TIME(@initialSecondTime)
		OR
		TIME(DocumentsBodys.CreationDate) >= TIME(@finalSecondTime) and TIME(DocumentsBodys.CreationDate) <= TIME(@finalTime)
	)
  )  AND DocType.DocumentType = " + (int)_documentType + @" <<CERTIFICATIONNUMBER>>
  ORDER BY DocumentsBodys.Id,Number,SerieId,DocumenttypeId; ";

            // When the series criteria setting is empty the placeholder is removed. Otherwise its
            // text is appended directly after "CertificationNumber =".
            sql = sql.Replace("<<CERTIFICATIONNUMBER>>", !string.IsNullOrEmpty(IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria) ? " and xconfigdocumentsseries.CertificationNumber = " + IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria : "");

            return sql;
        }

        /// <summary>
        /// Returns the same per-line rows as GetMySql, written for SQLite.
        /// </summary>
        private string GetSqlLite()
        {
            // Adding a real literal forces REAL arithmetic in SQLite so the summed amounts are not
            // truncated to integers.
            string sql = @"SELECT DocumentsBodys.Id,
        DocumentsBodys.Number,
        DocumentsBodys.SerieId,
        DocumentsBodys.DocumenttypeId,
        DocumentsBodys.CreationUserId AS UserId,
        DocUsers.Name AS UserName,
        ( CASE 
                WHEN DocType.CashierFlow = 1 THEN( DocumentsBodys.ServiceTaxValue + 0.000000 )  
                WHEN DocType.CashierFlow = 2 THEN( ( -1 )  *( DocumentsBodys.ServiceTaxValue + 0.000000 )  )  
                ELSE 0.000
        END )  AS ServiceTaxValue,
        ( CASE 
                WHEN DocType.CashierFlow = 1 THEN( CASE WHEN DocType.InvoiceType <> 'CAS' THEN TotalAmount ELSE 0 END + 0.000000 )  
                WHEN DocType.CashierFlow = 2 THEN( ( -1 )  *( CASE WHEN DocType.InvoiceType <> 'CAS' THEN TotalAmount ELSE 0 END + 0.000000 )  )  
                ELSE 0.000
        END )  AS SubTotal,
        ( CASE 
                WHEN DocType.CashierFlow = 1 THEN( CASE WHEN DocType.InvoiceType <> 'CAS' THEN TotalAmount ELSE 0 END + 0.000000 + DocumentsBodys.ServiceTaxValue + 0.000000 )  
                WHEN DocType.CashierFlow = 2 THEN( ( -1 )  *( CASE WHEN DocType.InvoiceType <> 'CAS' THEN TotalAmount ELSE 0 END + 0.000000 + DocumentsBodys.ServiceTaxValue + 0.000000 )  )  
                ELSE 0.000
        END )  AS Total,
        ( CASE 
                WHEN DocType.CashierFlow = 1 THEN( CASE WHEN DocType.InvoiceType = 'CAS' THEN TotalAmount ELSE 0 END + 0.000000 )  
                WHEN DocType.CashierFlow = 2 THEN( ( -1 )  *( CASE WHEN DocType.InvoiceType = 'CAS' THEN TotalAmount ELSE 0 END + 0.000000 )  )  
                ELSE 0.000
        END )  AS TotalCashier
   FROM DocumentsBodys
        LEFT JOIN Users AS DocUsers
               ON DocumentsBodys.CreationUserId = DocUsers.Id
        LEFT JOIN XConfigDocumentsTypes AS DocType
               ON DocType.Id = DocumentsBodys.DocumentTypeId
        LEFT JOIN XConfigDocumentsSeries
               ON XConfigDocumentsSeries.Id = DocumentsBodys.SerieId
  WHERE 
  (
	(DATE(DocumentsBodys.CreationDate) >= DATE(@initialDate) AND DATE(DocumentsBodys.CreationDate) <= DATE(@finalDate))
	AND 
	(
		TIME(DocumentsBodys.CreationDate) >= TIME(@initialTime) and TIME(DocumentsBodys.CreationDate) <= TIME(@initialSecondTime)
		OR
		TIME(DocumentsBodys.CreationDate) >= TIME(@finalSecondTime) and TIME(DocumentsBodys.CreationDate) <= TIME(@finalTime)
	)
  )  AND DocType.DocumentType = " + (int)_documentType + @" <<CERTIFICATIONNUMBER>>
  ORDER BY DocumentsBodys.Id,
            Number,
            SerieId,
            DocumenttypeId; ";

            // Fills the placeholder with the same series condition as the MySQL text.
            sql = sql.Replace("<<CERTIFICATIONNUMBER>>", !string.IsNullOrEmpty(IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria) ? " and xconfigdocumentsseries.CertificationNumber = " + IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria : "");

            return sql;
        }
    }
}
