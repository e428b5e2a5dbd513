/*
 * Lists, per customer, the signed total of the documents created in a date range, only for
 * customers whose total reaches a limit value, largest first. GetQuery returns SQLite or MySQL
 * text that sums the header totals by the document type's CashierFlow: positive for 1, negative
 * for 2 and zero for any other value. The grid columns match the query's column names. The Chart
 * property reads the filled ValuesTable and draws one bar per customer, labelled with the customer
 * description.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using static XRest.XDctrGridViewColumn;
using RalnoRa.Entities;
using RalnoRa.GC.Reports;
using RalnoRa.GC.Reports.Model;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
    [ClassTranslation(200)]
    public class CustomerTotalSummarySyvoVan : SyvoVanBase
    {
        private readonly ReportParameter<decimal> _limitValue;

        private readonly List<Settings> _gridColumns = new List<Settings>();

        public CustomerTotalSummarySyvoVan()
        {
            // EntityKeyId is a string column but is aligned right.
            _gridColumns.Add(new Settings("EntityKeyId", typeof(string))
            {
                Caption = Language.Translate(6006),
                HorizontalAlignment = HAlignment.right
            });
            _gridColumns.Add(new Settings("EntityDescription", typeof(string))
            {
                Caption = Language.Translate(10012)
            });
            _gridColumns.Add(new Settings("EntityVat", typeof(string))
            {
                Caption = Language.Translate(20002)
            });
            _gridColumns.Add(new Settings("Total", typeof(decimal))
            {
                Caption = Language.Translate(10202), Format = TotalFormat
            });

            _limitValue = new ReportParameter<decimal>
            {
                Name = "LimitValue",
                Caption = Language.Translate(10153) + ":",
                Value = new decimal(25000),
                ParamHolder = "@limitValue"
            };

            ParameterGroups.Add(new ReportParameterGroup
            {
                Parameters = new List<ReportParameter> { _limitValue }
            });
        }

        public override string Name => Language.Translate(200);

        public override List<Settings> GridColumns => _gridColumns;

        /// <summary>
        /// Only the date range is asked for, as neither query filters by time.
        /// </summary>
        public override bool ShowTimeParameters => false;

        public override bool HasChart => true;

        /// <summary>
        /// Returns null when ValuesTable is not set yet, and also when any exception is thrown
        /// while the chart is built.
        /// </summary>
        public override Image Chart
        {
            get
            {
                if (ValuesTable != null)
                {
                    try
                    {
                        var rowCount = ValuesTable.Rows.Count;
                        var isThousands = false;
                        var labels = new string[rowCount];
                        var values = new double[rowCount];
                        var count = 0;

                        foreach (DataRow dr in ValuesTable.Rows)
                        {
                            labels[count] = dr["EntityDescription"].ToString();
                            // Each total is turned into a whole number before it is stored as a
                            // bar value.
                            values[count] = Convert.ToInt32(dr["Total"]);

                            // A single total of 5000 or more switches the whole chart to
                            // thousands.
                            if (values[count] >= 5000)
                                isThousands = true;

                            count++;
                        }

                        var xAxisLabel = Language.Translate(10012);
                        var yAxisLabel = Language.Translate(10202);

                        // All bars are then divided by 1000 and the axis label gets a translated
                        // suffix; for example, totals 30000 and 4000 are drawn as 30 and 4.
                        if (isThousands)
                        {
                            yAxisLabel = Language.Translate(10202) + " (" + Language.Translate(10339) + ")";

                            for (var i = 0; i < values.Length; i++)
                            {
                                values[i] /= 1000;
                            }
                        }

                        var colors = new[] { Color.CornflowerBlue, Color.White, Color.CornflowerBlue };
                        var labelsColors = new[] { Color.White, Color.CornflowerBlue };

                        return new XCChart().CreateBarChart(Name, false, xAxisLabel, 0, yAxisLabel, 90, labels, values, colors, labelsColors, 8);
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
            switch (IniFile.DbType)
            {
                case DbTypes.SQLITE:
                    return new ReportQuery { Sql = GetSqlLite() };

                default:
                    return new ReportQuery { Sql = GetMySql() };
            }
        }

        /// <summary>
        /// MySQL text: rounds each header total to 2 decimals before signing and summing. Only
        /// headers with DocumentType '0' and EntityKeyId other than 0 are counted, and HAVING
        /// filters on the summed Total alias.
        /// </summary>
        private string GetMySql()
        {
            return "	SELECT " +
                   "		EntityKeyId, " +
                   "		EntityDescription, " +
                   "		EntityVat, " +
                   "		SUM(CASE " +
                   "			WHEN Doctype.CashierFlow = 1 THEN( ROUND( Total, 2 ) ) " +
                   "			WHEN Doctype.CashierFlow = 2 THEN( ( -1 )*( ROUND( Total, 2 ) ) ) " +
                   "			ELSE 0.000 " +
                   "		END ) AS Total " +
                   "	FROM " +
                   "		DocumentsHeaders " +
                   "	LEFT JOIN  XConfigDocumentsTypes AS DocType " +
                   "		   ON DocType.Id = DocumentTypeId " +
                   "	WHERE DATE (CreationDate) >= DATE(@initialDate)" +
                   "          AND" +
                   "          DATE (CreationDate) <= DATE(@finalDate)" +
                   "		  AND" +
                   "          EntityKeyId <> 0" +
                   "          AND" +
                   "          DocumentType = '0' " +
                   "   GROUP BY EntityKeyId   Having Total >= @limitValue   ORDER BY Total DESC;";
        }

        /// <summary>
        /// SQLite text: ROUND(Total * 100) / 100 keeps two decimals, e.g. 12.344 gives 1234.4, then
        /// 1234, then 12.34. The sum is wrapped in a subquery so the outer WHERE can compare the
        /// cast total with the limit. It counts only EntityKeyId greater than 0.
        /// </summary>
        private string GetSqlLite()
        {
            return "Select " +
                   "	EntityKeyId, " +
                   "	EntityDescription, " +
                   "	EntityVat, " +
                   "	Total FROM ( " +
                   "	SELECT " +
                   "		EntityKeyId, " +
                   "		EntityDescription, " +
                   "		EntityVat, " +
                   "		SUM(CASE " +
                   "			WHEN Doctype.CashierFlow = 1 THEN( (  ROUND(Total * 100 ) / 100 ) ) " +
                   "			WHEN Doctype.CashierFlow = 2 THEN( ( -1 )*( ROUND(Total * 100 ) / 100 ) ) " +
                   "			ELSE 0.000 " +
                   "		END ) AS Total " +
                   "	FROM " +
                   "		DocumentsHeaders " +
                   "	LEFT JOIN  XConfigDocumentsTypes AS DocType " +
                   "		   ON DocType.Id = DocumentTypeId " +
                   "	WHERE DATE (CreationDate) >= DATE(@initialDate)" +
                   "          AND" +
                   "          DATE (CreationDate) <= DATE(@finalDate)" +
                   "          AND" +
                   "          EntityKeyId > 0 " +
                   "          AND" +
                   "          DocumentType = '0' " +
                   "	GROUP BY EntityKeyId ) AS View1 WHERE 	cast(View1.Total as decimal(18,6)) >= @limitValue ORDER BY View1.Total DESC; ";
        }
    }
}
