/*
 * Builds a sales report grouped by user and item. GetQuery picks SQLite or MySQL text that returns
 * one row per document line, with a signed quantity and total: CashierFlow 1 adds, 2 subtracts,
 * and any other value gives zero. GetTableValuesFromDataTable folds those lines into one row per
 * user and item and sorts the result. Chart reads ValuesTable and needs UserName and Total columns
 * in it. The column list built in the constructor fixes the folded table's columns and its two
 * sort keys, so their order matters.
 */
using System;
using RalnoRa.Utils;
using System.Collections.Generic;
using static XRest.XDctrGridViewColumn;
using System.Data;
using static RalnoRa.Utils.Localization;
using System.Data.Common;
using System.Linq;
using RalnoRa.Entities;
using System.Drawing;
using RalnoRa.GC.Reports.Model;

namespace XRest
{
    /// <summary>
    /// Informe por vendedor
    /// </summary>
    [ClassTranslation(5060)]
    public class SalesBySalesmanSyvoVan : SyvoVanBase
    {
        /// <summary>
        /// Its integer value is written straight into both SQL texts as the DocType.DocumentType
        /// filter.
        /// </summary>
        private EDocumentType _documentType;
        /// <summary>
        /// Order matters: GetTableValuesFromDataTable creates columns in this order and sorts by
        /// index 0 (UserId) and then index 2 (ItemKeyId).
        /// </summary>
        private readonly List<Settings> _gridColumns = new List<Settings>();

        #region ctor

        public SalesBySalesmanSyvoVan()
        {
            // UserId is typed as string, so the result sort pads it with zeros to get numeric
            // order.
            _gridColumns.Add(new Settings("UserId", typeof(string))
            {
                Caption = Language.Translate(6006),
                HorizontalAlignment = HAlignment.right
            });
            _gridColumns.Add(new Settings("UserName", typeof(string))
            {
                Caption = Language.Translate(10012)
            });
            _gridColumns.Add(new Settings("ItemKeyId", typeof(string))
            {
                Caption = Language.Translate(10312),
                HorizontalAlignment = HAlignment.right
            });
            _gridColumns.Add(new Settings("ItemDescription", typeof(string))
            {
                Caption = Language.Translate(70)
            });
            // Qnt and Total must stay decimal, because the folding step casts the stored cell to
            // decimal before adding to it.
            _gridColumns.Add(new Settings("Qnt", typeof(decimal))
            {
                Caption = Language.Translate(10323),
                Format = QuantityFormat
            });
            _gridColumns.Add(new Settings("Total", typeof(decimal))
            {
                Caption = Language.Translate(10202),
                Format = TotalFormat
            });
        }

        #endregion

        #region Propietarios

        public override string Name => Language.Translate(5060);
        public override List<Settings> GridColumns => _gridColumns;
        public override bool HasChart => true;
        /// <summary>
        /// Returns null when ValuesTable is null or when any step throws, because the catch block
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
                        // One bar per table row. A user with several item rows gets several bars
                        // that share the same label.
                        int numItems = ValuesTable.Rows.Count,
                            i = 0;

                        bool gte15000 = false;

                        string[] name = new string[numItems];
                        double[] total = new double[numItems];
                        var chart = new XCChart();

                        foreach (DataRow dr in ValuesTable.Rows)
                        {
                            name[i] = dr["UserName"].ToString();

                            total[i] = dr["Total"].StringToDouble();

                            // If any single total reaches 5000, every total is divided by 1000 and
                            // the axis title changes. Example: totals 7500 and 300 are drawn as
                            // 7.5 and 0.3.
                            if (total[i] >= 5000)
                            {
                                gte15000 = true;
                            }

                            i++;
                        }

                        chart.Title = Language.Translate(5060);

                        var xTitle = Language.Translate(1007);

                        var yTitle = Language.Translate(10202) + " (" + GlobalVars.GlobalActualCurrency.Symbol + ")";

                        if (gte15000)
                        {
                            yTitle = "Total (mill " + GlobalVars.GlobalActualCurrency.Symbol + ")";

                            for (int pos = 0; pos < total.Length; pos++)
                            {
                                total[pos] /= 1000;
                            }
                        }

                        var gColors = new[] { Color.CornflowerBlue, Color.White, Color.CornflowerBlue };

                        var aColors = new[] { Color.White, Color.CornflowerBlue };

                        return new XCChart().CreateBarChart(Name, false, xTitle, 0F, yTitle, 90F, name, total, gColors, aColors, 8);
                    }
                    catch
                    {
                        // ignored
                    }
                }

                return null;
            }
        }

        #endregion

        #region Sentencias

        /// <summary>
        /// Any DbType other than SQLITE gets the MySQL text.
        /// </summary>
        public override ReportQuery GetQuery()
        {
            return IniFile.DbType == DbTypes.SQLITE
                ? new ReportQuery { Sql = GetSqlLite() }
                : new ReportQuery { Sql = GetMySql() };
        }

        #endregion

        #region Métodos

        /// <summary>
        /// Creates an empty table from the grid columns and adds one row per distinct (UserId,
        /// ItemKeyId) pair, summing Qnt and Total over the source lines. It then returns a sorted
        /// copy, or null when the input has no rows.
        /// </summary>
        protected override DataTable GetTableValuesFromDataTable(DataTable data)
        {
            var table = new DataTable();

            for (int i = 0; i < _gridColumns.Count; i++)
            {
                table.Columns.Add(_gridColumns[i].Field, _gridColumns[i].DataType);
            }

            // Maps user to item to the row already in the table. A repeated pair therefore
            // accumulates into that row instead of adding a new one.
            var rows = new Dictionary<string, Dictionary<string, DataRow>>();

            foreach (DataRow rw in data.Rows)
            {
                var userId = rw["UserId"].ToString();

                var itemKeyId = rw["ItemKeyId"].ToString();

                if (!rows.ContainsKey(userId))
                {
                    rows.Add(userId, new Dictionary<string, DataRow>());
                }

                DataRow row;

                if (rows[userId].ContainsKey(itemKeyId))
                {
                    row = rows[userId][itemKeyId];
                }
                else
                {
                    // The first source line for a pair supplies UserName and ItemDescription.
                    // Later lines for the same pair only add to Qnt and Total.
                    row = table.NewRow();

                    row["UserId"] = userId;
                    row["UserName"] = rw["UserName"].ToString();
                    row["ItemKeyId"] = itemKeyId;
                    row["ItemDescription"] = rw["ItemDescription"];
                    row["Qnt"] = 0M;
                    row["Total"] = 0M;

                    rows[userId].Add(itemKeyId, row);
                    table.Rows.Add(row);
                }

                // StringToDecimal converts the source value. Quantities are summed without
                // rounding.
                row["Qnt"] = (decimal)row["Qnt"] + rw["Qnt"].StringToDecimal();
                // Each line total is rounded to 2 decimals, away from zero, before it is added.
                // Example: lines of 1.005 and 1.005 add 1.01 + 1.01 = 2.02, not round(2.01) =
                // 2.01.
                row["Total"] = (decimal)row["Total"] + Math.Round(rw["Total"].StringToDecimal(), 2, MidpointRounding.AwayFromZero);
            }

            if (table.Rows.Count > 0)
            {
                // Left-padding to 20 characters with '0' makes numeric keys sort by value. For
                // example, "9" sorts before "10". Keys longer than 20 characters are compared
                // unchanged. CopyToDataTable returns a new table in this order.
                return table.AsEnumerable()
                            .OrderBy(x => x.Field<string>(_gridColumns[0].Field).PadLeft(20, '0'))
                            .ThenBy(x => x.Field<string>(_gridColumns[2].Field).PadLeft(20, '0'))
                            .CopyToDataTable();
            }

            // An empty input gives null, not an empty table.
            return null;
        }

        private string GetMySql()
        {
            //Enviar como parametros las fechas para el uso de indices.

            return
                $@"SELECT DocumentsBodys.Id,
        DocumentsBodys.Number,
        DocumentsBodys.SerieId,
        DocumentsBodys.DocumentTypeId,
        DocumentsBodys.CreationUserId as UserId,
        Users.Name AS UserName,
        DocumentsBodys.ItemKeyId as ItemKeyId ,
        DocumentsBodys.ItemDescription as ItemDescription ,
        ( CASE 
            WHEN Doctype.CashierFlow = 1 THEN( DocumentsBodys.Quantity + 0.000000 ) 
            WHEN Doctype.CashierFlow = 2 THEN( ( -1 ) * ( DocumentsBodys.Quantity + 0.000000 ) ) 
            ELSE 0.000000
        END ) AS Qnt,
        ( CASE 
            WHEN Doctype.CashierFlow = 1 THEN( DocumentsBodys.TotalAmount ) 
            WHEN Doctype.CashierFlow = 2 THEN( ( -1 ) * ( DocumentsBodys.TotalAmount ) ) 
            ELSE 0.000000
        END ) AS Total
   FROM DocumentsBodys
        LEFT JOIN Users 
               ON DocumentsBodys.CreationUserId = Users.Id
        LEFT JOIN XConfigDocumentsTypes AS DocType 
               ON DocType.Id = DocumentsBodys.DocumentTypeId
        LEFT JOIN XConfigDocumentsSeries 
               ON XConfigDocumentsSeries.Id = DocumentsBodys.SerieId
  WHERE 	(
	(DATE(DocumentsBodys.Closedate) >= DATE(@initialDate) AND DATE(DocumentsBodys.Closedate) <= DATE(@finalDate))
	AND 	(
		TIME(DocumentsBodys.CloseDate) >= TIME(@initialTime) and TIME(DocumentsBodys.CloseDate) <= TIME(@initialSecondTime)
		OR
		TIME(DocumentsBodys.CloseDate) >= TIME(@finalSecondTime) and TIME(DocumentsBodys.CloseDate) <= TIME(@finalTime)
	)
)
 AND DocType.DocumentType = {(int)_documentType}
 <<CERTIFICATIONNUMBER>>;".Replace("<<CERTIFICATIONNUMBER>>", !String.IsNullOrEmpty(IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria) ? " and xconfigdocumentsseries.CertificationNumber = " + IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria : "");
        }

        /// <summary>
        /// Same selection and filters as GetMySql, except that 0.000000 is also added to
        /// TotalAmount, as it is to Quantity. Both signed columns therefore come back as fractional
        /// values.
        /// </summary>
        private string GetSqlLite()
        {
            //Enviar como parametros las fechas para el uso de indices.

            return
                $@"SELECT DocumentsBodys.Id,
        DocumentsBodys.Number,
        DocumentsBodys.SerieId,
        DocumentsBodys.DocumentTypeId,
        DocumentsBodys.CreationUserId as UserId,
        Users.Name AS UserName,
        DocumentsBodys.ItemKeyId as ItemKeyId ,
        DocumentsBodys.ItemDescription as ItemDescription ,
        ( CASE 
            WHEN Doctype.CashierFlow = 1 THEN( DocumentsBodys.Quantity + 0.000000 ) 
            WHEN Doctype.CashierFlow = 2 THEN( ( -1 ) * ( DocumentsBodys.Quantity + 0.000000 ) ) 
            ELSE 0.000000
        END ) AS Qnt,
        ( CASE 
            WHEN Doctype.CashierFlow = 1 THEN( DocumentsBodys.TotalAmount + 0.000000 ) 
            WHEN Doctype.CashierFlow = 2 THEN( ( -1 ) * ( DocumentsBodys.TotalAmount + 0.000000 ) ) 
            ELSE 0.000000
        END ) AS Total
   FROM DocumentsBodys
        LEFT JOIN Users 
               ON DocumentsBodys.CreationUserId = Users.Id
        LEFT JOIN XConfigDocumentsTypes AS DocType 
               ON DocType.Id = DocumentsBodys.DocumentTypeId
        LEFT JOIN XConfigDocumentsSeries 
               ON XConfigDocumentsSeries.Id = DocumentsBodys.SerieId
  WHERE 	(
	(DATE(DocumentsBodys.Closedate) >= DATE(@initialDate) AND DATE(DocumentsBodys.Closedate) <= DATE(@finalDate))
	AND 	(
		TIME(DocumentsBodys.CloseDate) >= TIME(@initialTime) and TIME(DocumentsBodys.CloseDate) <= TIME(@initialSecondTime)
		OR
		TIME(DocumentsBodys.CloseDate) >= TIME(@finalSecondTime) and TIME(DocumentsBodys.CloseDate) <= TIME(@finalTime)
	)
)
        AND DocType.DocumentType = {(int)_documentType}
 <<CERTIFICATIONNUMBER>>;".Replace("<<CERTIFICATIONNUMBER>>", !String.IsNullOrEmpty(IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria) ? " and xconfigdocumentsseries.CertificationNumber = " + IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria : "");
        }

        #endregion
    }
}
